// The CoreData scene: six numbers of a sequence, one of them missing ("?"). Type the missing one with the digit keys (or
// click "Keypad0".."Keypad9"), Minus ("Minus") and Backspace ("Delete"); Return ("Enter") asks to confirm it, and Return
// again ("ConfirmOK") gives it; Backspace ("ConfirmCancel") goes back to change it.
using GameCommon;
using UnityEngine;
using UnityEngine.UI;

public static class CoreData {
    public static void Build() {
        var level = Level.Root<CoreDataLevelController>("CoreData");
        var root = level.transform;
        level.backgroundVolume = 0.5f;
        level.backgroundSound = UI.Clip("coredata_bgm");
        level.audioManager = UI.AudioManager(root);
        level.screenFade = UI.ScreenFade(root);
        level.sceneLoadingIndicator = Level.PleaseWait(root);
        level.itemLoadingIndicator = UI.Object("ItemLoading", root, false);
        level.messageDialog = level.LevelErrorDialog;

        // The data core's room, panned into view by the intro and away by the outro.
        level.sceneContainer = UI.Object("DataCore", root);
        var scene = level.sceneContainer.transform;
        level.timerText = UI.Text("Timer", scene);
        level.timeoutText = level.timerText.gameObject.AddComponent<UIAnimateGraphicColor>();
        level.timeoutText.colors = new[] { Color.white, Color.red };
        level.timeoutText.framesPerSecond = 4f;
        level.timeoutText.enabled = false;
        level.itemNumberText = UI.Text("Question", scene);
        level.timeoutLight = UI.Add<Image>("Light", scene).gameObject.AddComponent<CoreDataLight>();
        level.timeoutLight.cyanSprite = new Sprite { name = "light_cyan" };
        level.timeoutLight.redSprite = new Sprite { name = "light_red" };
        level.sequenceDisplaysContainer = UI.Add<CanvasGroup>("Sequence", scene);
        level.sequenceDisplays = new NumberSequenceDisplay[6];
        for (int i = 0; i < 6; i++) level.sequenceDisplays[i] = Number("Number" + (i + 1), level.sequenceDisplaysContainer.transform);

        level.keypad = UI.Add<CanvasGroup>("Keypad", scene);
        level.keypadButtons = level.keypad.gameObject;
        for (int i = 0; i < 10; i++) {
            string digit = i.ToString();
            UI.Button("Keypad" + digit, level.keypad.transform, string.Empty, () => level.OnKeypadNumberPressed(digit));
        }
        var minus = UI.Button("Minus", level.keypad.transform, "-", level.OnMinusPressed);
        var delete = UI.Button("Delete", level.keypad.transform, "_(Delete)btn", level.OnDeletePressed);
        var enter = UI.Button("Enter", level.keypad.transform, "_(Enter)btn", level.OnEnterPresed);
        level.confirmation = UI.Add<CanvasGroup>("Confirmation", scene, false);
        UI.Text("Confirmation", level.confirmation.transform, "_(Is this your answer?)lbl");
        level.confirmButtons = new[] {
            UI.Button("ConfirmOK", level.confirmation.transform, "_(OK)btn", level.PressConfirmationConfirm),
            UI.Button("ConfirmCancel", level.confirmation.transform, "_(Cancel)btn", level.PressConfirmationCancel) };

        // The instructions show an example sequence on the level's displays and walk through the keypad.
        var actions = Level.Instructions<CoreDataInstrucionActions>(root, "desktop");
        level.desktopInstructions = actions.GetComponent<InstructionController>();
        actions.numberSequenceDisplays = level.sequenceDisplays;
        actions.numberSequenceDisplaysContainer = level.sequenceDisplaysContainer;
        actions.keypad = level.keypadButtons;
        actions.confirmation = level.confirmation.gameObject;
        actions.keypadMinus = minus.GetComponent<Image>();
        actions.keypadDelete = delete.GetComponent<Image>();
        actions.keypadEnter = enter.GetComponent<Image>();
        actions.confirmButtonImage = level.confirmButtons[0].GetComponent<Image>();
        actions.normalSprite = new Sprite { name = "key" };
        actions.disabledSprite = new Sprite { name = "key_disabled" };

        var help = Level.Help(root, Keys(root, "desktophelp", level, minus, delete, enter), null, level.OnHelpStarted, level.OnHelpFinished);
        level.helpButton = help.button;
        actions.helpButton = help.gameObject;
        Level.Mute(root);

        // The intro: the player's pass to the data core fades in, then the room pans into view.
        var intro = level.gameObject.AddComponent<SCCoreDataIntroController>();
        intro.sceneContainer = level.sceneContainer;
        intro.startPos = new Vector3(0f, -1080f, 0f);
        intro.panTime = 1.5f;
        intro.idCard = UI.Add<Image>("Pass", root).gameObject;
        intro.IDCardLabel = UI.Text("Pass", intro.idCard.transform, "_({0} DATA CORE PASS)lbl");
        intro.desktopIntroInstructions = Keys(root, "desktopintro", level, minus, delete, enter);
        var outro = level.gameObject.AddComponent<CoreDataOutroController>();
        outro.sceneContainer = level.sceneContainer;
        outro.endPos = new Vector3(0f, 1080f, 0f);
        outro.panTime = 1.5f;
    }

    // A number of the sequence: its text, underline and highlight (shown on the missing number).
    static NumberSequenceDisplay Number(string name, Transform parent) {
        var display = UI.Add<NumberSequenceDisplay>(name, parent);
        display.text = UI.Text(name, display.transform);
        display.underline = UI.Add<Image>(name + "Underline", display.transform);
        display.highlight = UI.Add<Image>(name + "Highlight", display.transform, false);
        display.textNormalColor = display.underlineNormalColor = Color.white;
        display.textHighlightColor = display.underlineHighlightColor = new Color(0f, 1f, 1f, 1f);
        return display;
    }

    // Pages that show the level's keypad and confirmation (the help's and the intro's).
    static InstructionController Keys(Transform root, string pages, CoreDataLevelController level, Button minus, Button delete, Button enter) {
        var actions = Level.Instructions<CoreDataHelpInstructionActions>(root, pages);
        actions.keypad = level.keypadButtons;
        actions.confirmation = level.confirmation.gameObject;
        actions.keypadMinus = minus;
        actions.keypadDelete = delete;
        actions.keypadEnter = enter;
        return actions.GetComponent<InstructionController>();
    }
}
