// The FocusGroup scene: name the emotion of each face shown by clicking its button (Angry, Disgusted, ..., Neutral).
using System;
using UnityEngine;
using UnityEngine.UI;
using Emotion = FocusGroupLevelController.Emotion;

public static class FocusGroup {
    public static void Build() {
        var level = Level.Root<FocusGroupLevelController>("FocusGroup");
        var root = level.transform;
        // Face ids, each an image in Resources/Common/FocusGroupLevel/Faces; one sequence is chosen at random.
        level.sequencesJson = new TextAsset("[[1, 2, 3], [4, 5, 6], [2, 4, 6]]");
        // Background sound, confirm sound, audio, fade and wait text follow the same pattern as
        // the other levels. The level's error dialog is the one Level.Root made.
        level.backgroundVolume = 0.5f;
        level.backgroundSound = UI.Clip("focusgroup_bgm");
        level.confirmSound = UI.Clip("confirm");
        level.audioManager = UI.AudioManager(root);
        level.screenFade = UI.ScreenFade(root);
        level.pleaseWaitText = Level.PleaseWait(root);
        level.errorDialog = level.LevelErrorDialog;
        level.faceDisplay = UI.Add<Image>("Face", root);
        level.remainingText = UI.Text("Remaining", root);

        var buttons = UI.Object("EmotionButtons", root).transform;
        // The cast requires UI.Object to give the button container a RectTransform. The bounds are
        // set to 140 by 140.
        level.buttonShiftBounds = (RectTransform)buttons;
        level.buttonShiftBounds.sizeDelta = new Vector2(140f, 140f);
        // Enum.GetValues returns the emotions sorted by value. That order sets both the
        // dictionary's keys and the buttons' left-to-right positions.
        var emotions = (Emotion[])Enum.GetValues(typeof(Emotion));
        level.emotionButtons = new FocusGroupLevelController.EmotionButtonDict { keys = emotions, values = new UIButton[emotions.Length] };
        for (int i = 0; i < emotions.Length; i++) {
            string name = emotions[i].ToString();
            // name is declared inside the loop, so each button's callback captures its own
            // emotion's name.
            var button = UI.Button(name, buttons, $"_({name})fgbtn", () => level.EmotionSelected(name));
            // x is 150 × i − 450, so i = 0 gives −450, i = 3 gives 0 and i = 6 gives 450, all at y
            // = −300.
            button.transform.localPosition = new Vector3(150f * i - 450f, -300f, 0f);
            level.emotionButtons.values[i] = button.gameObject.AddComponent<UIButton>();
        }

        var actions = Level.Instructions<FocusGroupInstructionActions>(root, "desktop");
        level.desktopInstructionController = actions.GetComponent<InstructionController>();
        actions.faceDisplay = level.faceDisplay;
        actions.faceSprite = new Sprite { name = "example_face" };
        // The example page's correct button is the Happy button, looked up through the emotion
        // dictionary.
        actions.correctButton = level.emotionButtons[Emotion.Happy];
        actions.levelController = level;
        actions.shuffleSpeed = 0.5f;

        // The help GameObject is shared by the level and the instruction actions, and its
        // callbacks are the level's own.
        level.helpButton = actions.helpButton = Level.Help(root, level.desktopInstructionController, null,
            level.HelpButtonPressed, level.HelpDismissed).gameObject;
        Level.Mute(root);
    }
}
