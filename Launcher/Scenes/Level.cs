// The parts that every level scene holds, so that each level's builder stays short: the root with the level controller and
// its error dialog, the "please wait" text, the instructions with their box, the help and mute buttons, desktop key hints,
// and an aptitude level's timer and answer drop-down.
// (The screen fade and audio manager are UI.ScreenFade and UI.AudioManager.)
using System;
using GameCommon;
using GameCommon.Dialogs;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

public static class Level {
    // The scene's root, named after the scene, holding the level controller and its error dialog "LevelError".
    public static T Root<T>(string scene) where T : GameLevel {
        var root = UI.Object(scene).transform;
        var level = root.gameObject.AddComponent<T>();
        level.LevelErrorDialog = UI.MessageDialog("LevelError", root);
        return level;
    }

    public static GameObject PleaseWait(Transform parent) {
        var pleaseWait = UI.Object("PleaseWait", parent, false);
        UI.Text("PleaseWait", pleaseWait.transform, "_(Please wait...)lbl");
        return pleaseWait;
    }

    // An InstructionController that shows the pages of that name from Resources/instructions/<level id>.json, with its
    // actions T beside it. Its box shows a page as "[Instructions] <text>"; "Next" (a tap anywhere) or Return goes on,
    // "SkipInstructions" dismisses them when the level offers it.
    public static T Instructions<T>(Transform parent, string pages) where T : InstructionActions {
        var controller = UI.Add<InstructionController>(pages + "Instructions", parent);
        controller.pages = pages;
        controller.instructionBox = UI.Add<InstructionBox>("InstructionBox", controller.transform, false);
        controller.instructionBox.text = UI.Text("Instructions", controller.instructionBox.transform);
        UI.Button("Next", controller.instructionBox.transform, string.Empty, controller.ScreenTapped);
        controller.dismissButton = UI.Button("SkipInstructions", controller.instructionBox.transform, "_(Skip)btn", controller.DismissPressed).gameObject;
        var actions = controller.gameObject.AddComponent<T>();
        actions.companyName = "Galvofen Industries";
        actions.companyNameShort = "Galvofen";
        actions.emphasisColour = "#F7A800";
        return actions;
    }

    // "Help": replays the instructions (all pages), calling onStarted before and onFinished after. It has the Animator
    // whose "Normal" and "Disabled" states the instruction actions play.
    public static HelpButton Help(Transform parent, InstructionController desktopInstructions, InstructionController instructions,
        UnityAction onStarted, UnityAction onFinished) {
        var help = UI.Button("Help", parent, string.Empty).gameObject.AddComponent<HelpButton>();
        help.gameObject.AddComponent<Animator>();
        help.desktopInstructions = desktopInstructions;
        help.instructions = instructions;
        help.onHelpStarted.AddListener(onStarted);
        help.onHelpFinished.AddListener(onFinished);
        help.button.onClick.AddListener(help.OnClick);
        return help;
    }

    // "Mute": turns the sound off and on, logging it to the scene's API.
    public static MuteButton Mute(Transform parent) {
        var mute = UI.Button("Mute", parent, string.Empty).gameObject.AddComponent<MuteButton>();
        mute.muteIcon = new Sprite { name = "mute" };
        mute.soundIcon = new Sprite { name = "sound" };
        mute.GetComponent<Button>().onClick.AddListener(mute.OnClick);
        return mute;
    }

    // A desktop key hint "<key>Key", showing its hint text; it looks pressed while the key is held.
    public static KeyboardKey Key(Transform parent, KeyCode keyCode, string hint) {
        var key = UI.Add<KeyboardKey>(keyCode + "Key", parent);
        key.gameObject.AddComponent<Image>();
        key.key = keyCode;
        key.upSprite = new Sprite { name = keyCode + "_up" };
        key.downSprite = new Sprite { name = keyCode + "_down" };
        UI.Text(keyCode + "Key", key.transform, hint);
        return key;
    }

    // A ProgressIndicator "<name>" with its fill image.
    public static ProgressIndicator ProgressBar(string name, Transform parent, bool active = true) {
        var bar = UI.Add<ProgressIndicator>(name, parent, active);
        bar.fill = bar.gameObject.AddComponent<Image>();
        return bar;
    }

    // An aptitude level's timer "Timer", its bar "TimerBar", and its throb as the time runs out (off until the level starts it).
    public static (TextWrapper, ProgressIndicator, UIAlphaThrob) Timer(Transform parent) {
        var text = UI.Text("Timer", parent);
        var bar = ProgressBar("TimerBar", text.transform);
        var throb = text.gameObject.AddComponent<UIAlphaThrob>();
        throb.frequency = 2f;
        throb.minAlpha = 0.3f;
        throb.enabled = false;
        return (text, bar, throb);
    }

    // An aptitude level's answer drop-down "AnswerModal": "Answer" opens the list "AnswerList" of the options made in it,
    // with "Confirm" and "Cancel".
    public static Modal AnswerModal(Transform parent, Func<Transform, Button[]> options) {
        var modal = UI.Add<Modal>("AnswerModal", parent);
        modal.trigger = UI.Button("Answer", modal.transform, "_(Choose an answer)btn");
        modal.modalWindow = UI.Object("AnswerList", modal.transform, false);
        modal.dropdownOptions = options(modal.modalWindow.transform);
        modal.confirm = UI.Button("Confirm", modal.modalWindow.transform, "_(Confirm)btn");
        modal.cancel = UI.Button("Cancel", modal.modalWindow.transform, "_(Cancel)btn");
        return modal;
    }

    // The actions of pages that are text only (the levels that have no InstructionActions of their own):
    // they fill the pages' <color={0}> tags with the emphasis colour.
    public class TextPages : InstructionActions {
        public override void Setup() { }
        public override void DoInstruction(int x, InstructionBox instructionBox) => instructionBox.FormatText(emphasisColour);
        public override void CleanUp() { }
    }
}
