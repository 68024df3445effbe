// The Navigation scene: answer the way the middle arrow points (LeftArrow, RightArrow), whatever the arrows around it do;
// press nothing when crosses surround it. A practice round first, which may be repeated.
using System.Collections.Generic;
using System.Linq;
using GameCommon;
using GameCommon.Dialogs;
using UnityEngine;
using UnityEngine.UI;
using Trial = NavigationLevelTrial.TrialTypes;

/// <summary>
/// Builds the Navigation level: the controller gets its trial mix, keys and sounds, the animator
/// its chain of states, and then three rows of flanker images, the target, feedback objects,
/// buttons and key hints are made. Many of these same objects are passed to the desktop
/// instructions, so the demo moves the rows and keys the task itself uses. An Arrows component
/// turns the rows into text after every frame by comparing each image's sprite with the sprites
/// assigned to the controller here.
/// </summary>
public static class Navigation {
    public static void Build() {
        var level = Level.Root<NavigationLevelController>("Navigation");
        var root = level.transform;
        // Keys and values are parallel arrays, so the n-th value belongs to the n-th trial type;
        // the four values add up to 100 (30 + 30 + 20 + 20).
        level.trialPercentages = new NavigationLevelController.TrialPercentageDistributionDict {
            keys = new[] { Trial.Congruent, Trial.Incongruent, Trial.Neutral, Trial.GoNoGo },
            values = new[] { 30, 30, 20, 20 },
        };
        level.desktopLeftKey = KeyCode.LeftArrow;
        level.desktopRightKey = KeyCode.RightArrow;
        level.prevenButtonMashing = true;
        level.backgroundVolume = 0.5f;
        level.backgroundSound = UI.Clip("navigation_bgm");
        level.slowSound = UI.Clip("slow");
        level.correctSound = UI.Clip("correct");
        level.errorSound = UI.Clip("error");
        level.desktopCountdownSound = UI.Clip("countdown");
        // This audio manager is only added to the root and is not kept in any field here.
        root.gameObject.AddComponent<SimpleAudioManager>();
        level.screenFade = UI.ScreenFade(root);
        level.pleaseWaitText = Level.PleaseWait(root);

        var animations = root.gameObject.AddComponent<SCNavigationLevelAnimations>();
        animations.animator = root.gameObject.AddComponent<Animator>();
        animations.animator.Play("Start");
        // The table maps a pair of current state and name to the next state, giving the chain
        // Start, CameraMoveIn, EndIdle, CameraMoveOut, EndLevelIdle, with StartCameraMove used
        // twice.
        animations.animator.transitions[("Start", "StartCameraMove")] = "CameraMoveIn";
        animations.animator.transitions[("CameraMoveIn", null)] = "EndIdle";
        animations.animator.transitions[("EndIdle", "StartCameraMove")] = "CameraMoveOut";
        animations.animator.transitions[("CameraMoveOut", null)] = "EndLevelIdle";
        animations.cloudScroller = UI.Add<AutoScrolling>("Clouds", root);
        // A negative x speed moves the clouds left, and the scroller repeats after 1920 units.
        animations.cloudScroller.speed = new Vector3(-20, 0, 0);
        animations.cloudScroller.repeatDistance = 1920;

        // Arrows tells bars and crosses from arrows by comparing sprites with these three objects,
        // so they must stay the ones given to the images.
        level.flankerImage = new Sprite { name = "arrow" };
        level.neutralImage = new Sprite { name = "bar" };
        level.goNoGoImage = new Sprite { name = "cross" };
        level.topFlankers = Flankers("TopFlankers", root);
        level.midFlankers = Flankers("MidFlankers", root);
        level.bottomFlankers = Flankers("BottomFlankers", root);
        level.target = UI.Add<Image>("Target", root, false).gameObject;
        // The target's sprite is neither the bar nor the cross, so Arrows prints it as an arrow by
        // the sign of its x scale.
        level.target.GetComponent<Image>().sprite = new Sprite { name = "target" };
        level.targetSquare = UI.Object("TargetSquare", root, false);
        UI.Text("Arrows", root).gameObject.AddComponent<Arrows>().level = level;
        level.correct = Feedback("Correct", root, "_(Correct)navlbl");
        level.incorrect = Feedback("Incorrect", root, "_(Wrong)navlbl");
        // Too slow has no text, only its object.
        level.tooSlow = Feedback("TooSlow", root);
        level.remainingText = UI.Text("Remaining", root);
        level.countdownText = UI.Text("Countdown", root);
        level.countdownText.gameObject.SetActive(false);

        // Left is direction 0 and right is direction 1 in DirectionSelected.
        level.leftButton = UI.Button("Left", root, "_(Left)navbtn", () => level.DirectionSelected(0));
        level.rightButton = UI.Button("Right", root, "_(Right)navbtn", () => level.DirectionSelected(1));
        level.desktopElements = UI.Object("KeyHints", root, false);
        // Both key hints are children of KeyHints, so showing or hiding desktopElements shows or
        // hides them together.
        level.leftKeyboardUIKey = Level.Key(level.desktopElements.transform, KeyCode.LeftArrow, "_(Left arrow key: left)navlbl");
        level.rightKeyboardUIKey = Level.Key(level.desktopElements.transform, KeyCode.RightArrow, "_(Right arrow key: right)navlbl");
        level.muteButton = Level.Mute(root).gameObject;
        level.muteButton.SetActive(false);

        var actions = Level.Instructions<SCNavigationDesktopInstructionActions>(root, "desktop");
        level.desktopInstructions = actions.gameObject;
        actions.lvlController = level;
        // The rows and target are the level's own, not copies, so whatever the instructions do to
        // them shows on the task's screen.
        actions.topFlankers = level.topFlankers;
        actions.midFlankers = level.midFlankers;
        actions.bottomFlankers = level.bottomFlankers;
        actions.target = level.target;
        actions.buttonGlows = UI.Object("KeyGlows", root, false);
        actions.targetGlow = UI.Object("TargetGlow", root, false);
        actions.leftKey = level.leftKeyboardUIKey;
        actions.rightKey = level.rightKeyboardUIKey;
        actions.errorOverlay = Feedback("ErrorOverlay", root);

        level.startPracticeDialog = UI.MessageDialog("StartPractice", root, "_(First, a practice round.)navmsg");
        level.repeatPracticeDialog = UI.YesNoDialog("RepeatPractice", root, "PracticeAgain", "_(Practise again)navbtn",
            "StartTask", "_(Start the task)navbtn");
        level.repeatPracticeDialog.messageText.text = "_(Would you like to practise again?)navmsg";
        var ready = UI.Object("Ready", root, false);
        UI.Text("Ready", ready.transform, "_(Put your fingers on the Left and Right arrow keys, and press both together to start.)navmsg");
        level.desktopReadyDialog = ready.AddComponent<PressKeysToContinueDialog>();
        // Both arrow keys are listed, matching the text that asks for both to be pressed together.
        level.desktopReadyDialog.keys = new[] { KeyCode.LeftArrow, KeyCode.RightArrow };
    }

    // A row of flanker images, two each side of the target.
    static GameObject Flankers(string name, Transform parent) {
        var flankers = UI.Object(name, parent, false);
        // The images are named after the row with an index 0 to 3, in child order, which is the
        // order Arrows prints them in.
        for (int i = 0; i < 4; i++) UI.Add<Image>(name + i, flankers.transform);
        return flankers;
    }

    // Shown for a while: its text is its child of the same name.
    static GameObject Feedback(string name, Transform parent, string text = "") {
        var feedback = UI.Object(name, parent, false);
        // The default empty text leaves a feedback object with a blank child text.
        UI.Text(name, feedback.transform, text);
        return feedback;
    }

    // The headless screen's picture of the arrow images: a row for each line of them shown, the middle arrow in brackets;
    // > and < arrows, - bars, x crosses.
    class Arrows : MonoBehaviour {
        public NavigationLevelController level;

        void LateUpdate() {
            var rows = new List<string>();
            // Rows are read top, middle, bottom, so the printed rows follow that order.
            foreach (var row in new[] { level.topFlankers, level.midFlankers, level.bottomFlankers }) {
                // A hidden row adds no symbols, whatever its images hold.
                var symbols = row.activeSelf ? row.transform.Cast<Transform>().Select(Symbol).ToList() : new List<string>();
                // The target goes at Count / 2: with four mid flankers that is index 2, e.g. "> >
                // [<] > >"; if the mid row is hidden but the target shows, it prints "[<]" alone.
                if (row == level.midFlankers && level.target.activeSelf) symbols.Insert(symbols.Count / 2, "[" + Symbol(level.target.transform) + "]");
                // Rows with no symbols are dropped, so no empty row appears between the
                // separators.
                if (symbols.Count > 0) rows.Add(string.Join(" ", symbols));
            }
            // With every row hidden the text is "".
            GetComponent<TextWrapper>().text = string.Join(" / ", rows);
        }

        string Symbol(Transform image) {
            var sprite = image.GetComponent<Image>().sprite;
            // An image with the bar sprite prints "-", one with the cross prints "x", and any
            // other prints "<" when flipped with a negative x scale (e.g. -1) and ">" otherwise.
            return sprite == level.neutralImage ? "-" : sprite == level.goNoGoImage ? "x" : image.localScale.x < 0 ? "<" : ">";
        }
    }
}
