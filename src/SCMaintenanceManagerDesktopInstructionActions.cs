/*
 * Runs a numbered tutorial for a maintenance-desktop task. Each step first resets every screen and
 * icon to the dimmed, cleared state. It then lights particular screens or icons, shows symbols or
 * results, waits for a key, or starts a looping symbol demo. Q and P, or ButtonPressed, record a
 * button number, which WaitForButton polls before telling the controller to continue. Steps 9 and
 * 12 store their demo coroutine in animationCoroutine, and the next step or CleanUp stops it.
 * Setup records the original dim amount, which every reset relies on.
 */
using GameCommon;

using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using I18n = GameCommon.I18n;

public class SCMaintenanceManagerDesktopInstructionActions : InstructionActions
{
    public InstructionController instructionController;
    /// <summary>
    /// Steps use index 0 alongside the electrician symbol and index 1 alongside the engineer
    /// symbol.
    /// </summary>
    public UIDimmable[] icons;
    /// <summary>
    /// Demo locations run from 0 to 2, so at least three screens are indexed.
    /// </summary>
    public InstructionScreen[] screens;
    public float demoIdleSec;
    public float demoBetweenSec;
    public KeyboardKey engineerKeyboardKey;
    public KeyboardKey electrictionKeyboardKey;

    /// <summary>
    /// Read from icons[0] in Setup and applied to every icon and screen when resetting.
    /// </summary>
    float originalDimAmount;
    IEnumerator animationCoroutine;
    /// <summary>
    /// Null means no press has been recorded since WaitForButton started.
    /// </summary>
    int? buttonPressed;

    [System.Serializable]
    public class InstructionScreen
    {
        public UIDimmable dimmable;
        public SCMaintenanceManagerScreen screen;
    }

    public override void Setup()
    {
        originalDimAmount = icons[0].dimAmount;
    }

    public override void DoInstruction(int n, InstructionBox instructionBox)
    {
        // Every step starts from the same dimmed, cleared state, so highlights from one step never
        // carry into the next.
        CommonInstructionSetup();
        switch (n)
        {
            case 1:
                instructionBox.FormatText(companyNameShort);
                break;

            case 2:
                break;

            case 3:
                screens[0].dimmable.dimAmount = 0;
                screens[0].screen.ShowSymbol(MaintenanceManagerTrial.Symbol.Electrician);
                break;

            case 4:
                screens[2].dimmable.dimAmount = 0;
                screens[2].screen.ShowSymbol(MaintenanceManagerTrial.Symbol.Engineer);
                break;

            case 5:
                screens[0].screen.ShowSymbol(MaintenanceManagerTrial.Symbol.Electrician);
                icons[0].dimAmount = 0;
                break;

            case 6:
                // Screen taps are disabled, so only the matching key press can move the tutorial
                // on.
                instructionController.AllowScreenTap = false;
                screens[0].screen.ShowSymbol(MaintenanceManagerTrial.Symbol.Electrician);
                screens[0].dimmable.dimAmount = 0;
                icons[0].dimAmount = 0;
                icons[1].dimAmount = 0;
                StartCoroutine(electrictionKeyboardKey.StartDemo(0.4f));
                // The electrician step waits for button 0, which is Q in Update.
                StartCoroutine(WaitForButton(0));
                break;

            case 7:
                // Stops the key demo that the previous step started.
                electrictionKeyboardKey.StopDemo();
                screens[2].screen.ShowSymbol(MaintenanceManagerTrial.Symbol.Engineer);
                icons[1].dimAmount = 0;
                break;

            case 8:
                instructionController.AllowScreenTap = false;
                screens[2].screen.ShowSymbol(MaintenanceManagerTrial.Symbol.Engineer);
                screens[2].dimmable.dimAmount = 0;
                icons[0].dimAmount = 0;
                icons[1].dimAmount = 0;
                StartCoroutine(engineerKeyboardKey.StartDemo(0.4f));
                // The engineer step waits for button 1, which is P.
                StartCoroutine(WaitForButton(1));
                break;

            case 9:
                engineerKeyboardKey.StopDemo();
                animationCoroutine = SymbolsAppearAndDisappear(PseudoRandomSymbols());
                StartCoroutine(animationCoroutine);
                break;

            case 10:
                // Stops the looping demo from step 9; the screens were already reset at the top of
                // this step.
                StopCoroutine(animationCoroutine);
                foreach (var screen in screens)
                {
                    screen.dimmable.dimAmount = 0;
                    screen.screen.ShowResult(MaintenanceManagerTrial.Result.Missed);
                }
                break;

            case 11:
                break;

            case 12:
                animationCoroutine = SymbolsAppearAndDisappear(OrderedSymbols());
                StartCoroutine(animationCoroutine);
                break;

            case 13:
                StopCoroutine(animationCoroutine);
                screens[0].dimmable.dimAmount = 0;
                screens[0].screen.ShowSymbol(MaintenanceManagerTrial.Symbol.Electrician);
                screens[0].screen.ShowResult(MaintenanceManagerTrial.Result.Match);
                break;

            case 14:
                screens[0].dimmable.dimAmount = 0;
                screens[0].screen.ShowSymbol(MaintenanceManagerTrial.Symbol.Electrician);
                screens[0].screen.ShowResult(MaintenanceManagerTrial.Result.Mismatch);
                break;

            case 15:
                foreach (var screen in screens)
                {
                    screen.dimmable.dimAmount = 0;
                    screen.screen.ShowResult(MaintenanceManagerTrial.Result.Early);
                }
                break;
        }
    }

    public void Update()
    {
        // Q maps to button 0 and P maps to button 1, so the keyboard matches the on-screen
        // buttons.
        if (Input.GetKeyDown(KeyCode.Q))
        {
            ButtonPressed(0);
        }
        if (Input.GetKeyDown(KeyCode.P))
        {
            ButtonPressed(1);
        }
    }

    public void ButtonPressed(int buttonNum)
    {
        buttonPressed = buttonNum;
    }

    public override void CleanUp()
    {
        foreach (var icon in icons)
        {
            icon.dimAmount = originalDimAmount;
        }
        foreach (var screen in screens)
        {
            screen.screen.Clear();
            screen.dimmable.dimAmount = originalDimAmount;
        }

        StopCoroutine(animationCoroutine);
    }

    void CommonInstructionSetup()
    {
        foreach (var screen in screens)
        {
            screen.dimmable.dimAmount = originalDimAmount;
            screen.screen.Clear();
        }
        foreach (var icon in icons)
        {
            icon.dimAmount = originalDimAmount;
        }
        instructionController.AllowScreenTap = true;
    }

    IEnumerator WaitForButton(int button)
    {
        buttonPressed = null;
        // Comparing a null int? with the button is always unequal, so the loop keeps waiting, and
        // a press of the other button is also ignored.
        while (buttonPressed != button)
            yield return new WaitForFixedUpdate();

        // Lets the controller advance now that screen taps are off.
        instructionController.ContinueInstructions = true;
    }

    class DemoSymbol
    {
        public int location;
        public MaintenanceManagerTrial.Symbol symbol;
    }

    IEnumerator<DemoSymbol> PseudoRandomSymbols()
    {
        // Pairs the next value from two separate sequences; the casts below are needed because
        // their Current is untyped.
        var symbols =
            RandomUtils.ShuffledRoundRobin(System.Enum.GetValues(typeof(MaintenanceManagerTrial.Symbol)));
        var locations =
            RandomUtils.ShuffledRoundRobin(new int[] { 0, 1, 2 });

        while (true)
        {
            locations.MoveNext();
            symbols.MoveNext();
            yield return new DemoSymbol { location = (int)locations.Current, symbol = (MaintenanceManagerTrial.Symbol)symbols.Current };
        }
    }

    IEnumerator<DemoSymbol> OrderedSymbols()
    {
        while (true)
        {
            // Shows each symbol in enum order at locations 0, 1 and 2 before moving to the next
            // symbol, repeating forever. With two symbols the cycle is six entries long.
            foreach (MaintenanceManagerTrial.Symbol symbol in System.Enum.GetValues(typeof(MaintenanceManagerTrial.Symbol)))
            {
                for (var i = 0; i < 3; ++i)
                {
                    yield return new DemoSymbol { location = i, symbol = symbol };
                }
            }
        }
    }

    /// <summary>
    /// Lights all screens, then loops: it shows the next symbol, advances its wipe from 0 to 1 over
    /// demoIdleSec, clears it and waits demoBetweenSec.
    /// </summary>
    IEnumerator SymbolsAppearAndDisappear(IEnumerator<DemoSymbol> symbolPattern)
    {
        foreach (var screen in screens)
        {
            screen.dimmable.dimAmount = 0;
            screen.screen.Clear();
        }

        while (true)
        {
            symbolPattern.MoveNext();
            var symbol = symbolPattern.Current;
            screens[symbol.location].screen.ShowSymbol(symbol.symbol);

            var startTime = Time.time;
            while (Time.time - startTime < demoIdleSec)
            {
                // With demoIdleSec at 2, after 0.5 s the wipe is 0.25; the clamp keeps it within 0
                // to 1.
                screens[symbol.location].screen.UpdateWipe(Mathf.Clamp((Time.time - startTime) / demoIdleSec, 0, 1));
                yield return new WaitForFixedUpdate();
            }

            screens[symbol.location].screen.Clear();
            yield return new WaitForSeconds(demoBetweenSec);
        }
    }
}
