/*
 * Plays numbered tutorial steps for the maintenance manager task on a row of screens and buttons.
 * Every DoInstruction call first dims all screens and buttons back to the level captured in Setup,
 * clears them and re-allows screen taps, then undims and fills only what step n needs. Practice
 * steps block taps and start WaitForButton, which polls the index that ButtonPressed stores until
 * the expected one arrives and then lets the controller continue. Demo steps start
 * SymbolsAppearAndDisappear with an endless symbol pattern and keep its enumerator so a later step
 * or CleanUp can stop it.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using GameCommon;
using System;

public class SCMaintenanceManagerInstructionActions : InstructionActions {
  public InstructionController instructionController;
  public UIDimmable[] buttons;
  public InstructionScreen[] screens;

  public float demoIdleSec;
  public float demoBetweenSec;

  [Serializable]
  public class InstructionScreen {
    public UIDimmable dimmable;
    public SCMaintenanceManagerScreen screen;
  }


  /// <summary>
  /// Dim level of the first button at Setup time; used as the resting level for every button and
  /// screen, so Setup must run before any step.
  /// </summary>
  float originalDimAmount;
  /// <summary>
  /// Demo coroutine started in steps 9 and 12; StopCoroutine needs this same enumerator instance to
  /// find it.
  /// </summary>
  IEnumerator animationCoroutine;

  public override void Setup() {
    originalDimAmount = buttons[0].dimAmount;
  }

  public override void DoInstruction(int n, InstructionBox instructionBox) {
    // Resetting first means each step shows only what it sets below, whatever the previous step
    // left lit.
    CommonInstructionSetup();
    switch (n) {

      case 1: {
        instructionBox.FormatText("Galvofen");
        break;
      }

      case 2: { break; }

      // Electrician and Engineer Intro

      case 3: {
        screens[0].dimmable.dimAmount = 0;
        screens[0].screen.ShowSymbol(MaintenanceManagerTrial.Symbol.Electrician);
        break;
      }

      case 4: {
        screens[2].dimmable.dimAmount = 0;
        screens[2].screen.ShowSymbol(MaintenanceManagerTrial.Symbol.Engineer);
        break;
      }

      case 5: {
        screens[0].screen.ShowSymbol(MaintenanceManagerTrial.Symbol.Electrician);
        buttons[0].dimAmount = 0;
        break;
      }

      // Practice first screen

      case 6: {
        instructionController.AllowScreenTap = false;
        screens[0].screen.ShowSymbol(MaintenanceManagerTrial.Symbol.Electrician);
        screens[0].dimmable.dimAmount = 0;
        buttons[0].dimAmount = 0;
        buttons[1].dimAmount = 0;
        buttons[0].GetComponent<UnityEngine.UI.Button>().interactable = true;
        // Screen taps are off, so the tutorial only moves on once button 0 is pressed.
        StartCoroutine(WaitForButton(0));
        break;
      }

      case 7: {
        buttons[0].GetComponent<UnityEngine.UI.Button>().interactable = false;
        screens[2].screen.ShowSymbol(MaintenanceManagerTrial.Symbol.Engineer);
        buttons[1].dimAmount = 0;
        break;
      }

      // Practice third screen

      case 8: {
        instructionController.AllowScreenTap = false;
        screens[2].screen.ShowSymbol(MaintenanceManagerTrial.Symbol.Engineer);
        screens[2].dimmable.dimAmount = 0;
        buttons[0].dimAmount = 0;
        buttons[1].dimAmount = 0;
        buttons[1].GetComponent<UnityEngine.UI.Button>().interactable = true;
        StartCoroutine(WaitForButton(1));
        break;
      }

      // Start of the demo

      case 9: {
        buttons[1].GetComponent<UnityEngine.UI.Button>().interactable = false;
        // Symbols and screen locations come from two separate shuffled sequences, so their
        // pairings vary.
        animationCoroutine = SymbolsAppearAndDisappear(PseudoRandomSymbols());
        StartCoroutine(animationCoroutine);
        break;
      }

      case 10: {
        // Stops the demo from step 9 before the Missed result is shown on all screens.
        StopCoroutine(animationCoroutine);
        foreach (InstructionScreen screen in screens) {
          screen.dimmable.dimAmount = 0;
          screen.screen.ShowResult(MaintenanceManagerTrial.Result.Missed);
        }
        break;
      }

      case 11: { break; }

      // Sync with Combos of Symbols

      case 12: {
        animationCoroutine = SymbolsAppearAndDisappear(OrderedSymbols());
        StartCoroutine(animationCoroutine);
        break;
      }

      case 13: {
        StopCoroutine(animationCoroutine);
        screens[0].dimmable.dimAmount = 0;
        screens[0].screen.ShowSymbol(MaintenanceManagerTrial.Symbol.Electrician);
        screens[0].screen.ShowResult(MaintenanceManagerTrial.Result.Match);
        break;       
      }

      case 14: {
        screens[0].dimmable.dimAmount = 0;
        screens[0].screen.ShowSymbol(MaintenanceManagerTrial.Symbol.Electrician);
        screens[0].screen.ShowResult(MaintenanceManagerTrial.Result.Mismatch);
        break;
      }

      // Other Reults

      case 15: {
        foreach (InstructionScreen screen in screens) {
          screen.dimmable.dimAmount = 0;
          screen.screen.ShowResult(MaintenanceManagerTrial.Result.Early);
        }
        break;
      }

    }

  }


  /// <summary>
  /// Last index passed to ButtonPressed; null means no press since WaitForButton began waiting.
  /// </summary>
  int? buttonPressed;

  public void ButtonPressed(int buttonNum) {  
    buttonPressed = buttonNum;
  }

  public override void CleanUp() {

    foreach (UIDimmable button in buttons) {
      button.dimAmount = originalDimAmount;
    }
    foreach (InstructionScreen screen in screens) {
      screen.screen.Clear();
      screen.dimmable.dimAmount = originalDimAmount;
    }

    StopCoroutine(animationCoroutine);

  }

  void CommonInstructionSetup() {
    foreach (InstructionScreen screen in screens) {
      screen.dimmable.dimAmount = originalDimAmount;
      screen.screen.Clear();
    }
    foreach (UIDimmable button in buttons) {
      button.dimAmount = originalDimAmount;
    }
    instructionController.AllowScreenTap = true;
  }

  /// <summary>
  /// Clearing first ignores any press made before this wait; presses of other buttons never end the
  /// loop, which checks once per fixed update.
  /// </summary>
  IEnumerator WaitForButton(int button) {
    buttonPressed = null;
    while (buttonPressed != button) {
      yield return new WaitForFixedUpdate();
    }
    instructionController.ContinueInstructions = true;
  }



  IEnumerator<DemoSymbol> PseudoRandomSymbols() {
    // Each MoveNext advances one of two independent enumerators, one over all Symbol values and
    // one over screen indices 0 to 2, so screens needs at least three entries.
    IEnumerator symbols = RandomUtils.ShuffledRoundRobin(Enum.GetValues(typeof(MaintenanceManagerTrial.Symbol)));
    var locations = RandomUtils.ShuffledRoundRobin(new int[] { 0, 1, 2 });

    while (true) {
      locations.MoveNext();
      symbols.MoveNext();
      yield return new DemoSymbol { location = (int)locations.Current, symbol = (MaintenanceManagerTrial.Symbol)symbols.Current };
    }
  }

  IEnumerator<DemoSymbol> OrderedSymbols() {

    while (true) {
      // Fixed order: the first Symbol value at screens 0, 1 and 2 in turn, then the next value at
      // the same three, repeating forever.
      foreach (MaintenanceManagerTrial.Symbol symbol in Enum.GetValues(typeof(MaintenanceManagerTrial.Symbol))) {
        for (int location = 0; location < 3; location++) {
          yield return new DemoSymbol { location = location, symbol = symbol };
        }
      }
    }

  }

  /// <summary>
  /// Undims and clears all screens, then loops forever: show the next symbol, grow its wipe, clear
  /// it and pause.
  /// </summary>
  IEnumerator SymbolsAppearAndDisappear(IEnumerator<DemoSymbol> symbolPattern) {

    // Make sure blank
    foreach (InstructionScreen screen in screens) {
      screen.dimmable.dimAmount = 0;
      screen.screen.Clear();
    }

    while (true) {
      symbolPattern.MoveNext();
      DemoSymbol nextSymbol = symbolPattern.Current;
      screens[nextSymbol.location].screen.ShowSymbol(nextSymbol.symbol);

      float startTime = Time.time;

      while (Time.time - startTime < demoIdleSec) {
        // Progress is elapsed time over demoIdleSec, clamped to 0..1; with demoIdleSec 2 and 0.5 s
        // elapsed the wipe is 0.25. If demoIdleSec is 0 or less the loop is skipped and the symbol
        // clears at once.
        screens[nextSymbol.location].screen.UpdateWipe(Mathf.Clamp((Time.time - startTime) / demoIdleSec, 0f, 1f));
        yield return new WaitForFixedUpdate();
      }

      screens[nextSymbol.location].screen.Clear();
      // Pause with all screens empty before the next symbol.
      yield return new WaitForSeconds(demoBetweenSec);
    }

  }

  /// <summary>
  /// One demo step: location indexes screens, symbol is what that screen shows.
  /// </summary>
  class DemoSymbol {
    public int location;
    public MaintenanceManagerTrial.Symbol symbol;
  }

}
