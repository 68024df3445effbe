// The MaintenanceManager scene: a symbol shows on one of three screens; Q for the electrician's, P for the engineer's,
// wherever it shows, ever faster. A practice round first, which may be repeated.
using System.Linq;
using GameCommon;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Builds the MaintenanceManager level: a controller root gets its timings, trial counts and
/// sounds, then three screens, two answer buttons with their keys, the desktop instructions and the
/// practice and start dialogs are made and assigned to it. The instructions are handed the very
/// icons and screens the level uses, so the demo dims and drives the same displays the task later
/// shows. A Screens component reads those displays after every frame and prints them as one line of
/// text.
/// </summary>
public static class MaintenanceManager {
    public static void Build() {
        var level = Level.Root<MaintenanceManagerController>("MaintenanceManager");
        var root = level.transform;
        level.normalIdleSec = 1f;
        level.normalBetweenSec = 0.5f;
        level.practiceStartSpeedModifier = 0.5f;
        level.practiceEndSpeedModifier = 0.9f;
        level.slowStartSpeedModifier = 0.5f;
        level.fastEndSpeedBaselineModifierModifier = 1f;
        // The chained assignment sets each of the three practice counts to 2.
        level.numPracticeCongruentTrials = level.numPracticeIncongruentTrials = level.numPracticeNeutralTrials = 2;
        // For the slow phase only the congruent count is set here.
        level.numSlowCongruentTrials = 2;
        level.numNormalCongruentTrials = level.numNormalIncongruentTrials = level.numNormalNeutralTrials = 2;
        level.numFastCongruentTrials = level.numFastIncongruentTrials = level.numFastNeutralTrials = 2;
        level.numTrialsPerNoReactionCheck = 3;
        level.numFastNoReactionChecksBeforeFinish = 2;
        level.betweenResultDisplayAmount = 0.5f;
        level.normalIdleDesktopModifier = 1f;
        level.backgroundVolume = 0.5f;
        level.backgroundSound = UI.Clip("maintenancemanager_bgm");
        level.correctSound = UI.Clip("correct");
        level.incorrectSound = UI.Clip("incorrect");
        level.missedSound = UI.Clip("missed");
        level.earlySound = UI.Clip("early");
        level.lateSound = UI.Clip("late");
        level.countdownSound = UI.Clip("countdown");
        level.audioManager = UI.AudioManager(root);
        level.screenFade = UI.ScreenFade(root);
        level.loadingIndicator = Level.PleaseWait(root);

        // The screens are made left, middle, right, and the displays array keeps that order, which
        // Screens prints from left to right.
        level.displays = new[] { "LeftScreen", "MiddleScreen", "RightScreen" }.Select(name => Screen(name, root)).ToArray();
        // The text object only carries the Screens component; its level field is what lets the
        // component reach the displays.
        UI.Text("Screens", root).gameObject.AddComponent<Screens>().level = level;
        // The electrician answer is index 0 and the engineer answer index 1 in ButtonPressed.
        level.electritionButton = UI.Button("Electrician", root, "_(Electrician)mmbtn", () => level.ButtonPressed(0)).gameObject;
        level.engineerButton = UI.Button("Engineer", root, "_(Engineer)mmbtn", () => level.ButtonPressed(1)).gameObject;
        level.electritionDesktopKey = Level.Key(root, KeyCode.Q, "_(Q: electrician)mmlbl");
        level.enginieerDesktopKey = Level.Key(root, KeyCode.P, "_(P: engineer)mmlbl");
        level.electrictianIcon = UI.Add<UIDimmable>("ElectricianIcon", root, false).gameObject;
        level.engineerIcon = UI.Add<UIDimmable>("EngineerIcon", root, false).gameObject;
        level.leftArrow = UI.Object("LeftArrow", root, false);
        level.rightArrow = UI.Object("RightArrow", root, false);
        level.instructionBackground = UI.Add<Image>("InstructionBackground", root, false);

        var actions = Level.Instructions<SCMaintenanceManagerDesktopInstructionActions>(root, "desktop");
        actions.instructionController = level.desktopInstructions = actions.GetComponent<InstructionController>();
        actions.icons = new[] { level.electrictianIcon, level.engineerIcon }.Select(icon => icon.GetComponent<UIDimmable>()).ToArray();
        // The cast holds because every display was made by Screen, which returns an
        // SCMaintenanceManagerScreen.
        actions.screens = level.displays.Select(display => new SCMaintenanceManagerDesktopInstructionActions.InstructionScreen {
            dimmable = display.GetComponent<UIDimmable>(), screen = (SCMaintenanceManagerScreen)display }).ToArray();
        actions.demoIdleSec = 1f;
        actions.demoBetweenSec = 0.5f;
        actions.electrictionKeyboardKey = level.electritionDesktopKey;
        actions.engineerKeyboardKey = level.enginieerDesktopKey;
        // The level's dimmables are the two icons followed by the three screens, taken from the
        // actions so both share the same components.
        level.instructionsDimmables = actions.icons.Concat(actions.screens.Select(screen => screen.dimmable)).ToArray();

        level.startPracticeDialog = UI.MessageDialog("StartPractice", root, "_(First, a practice round.)mmmsg");
        level.repeatPracticeDialog = UI.YesNoDialog("RepeatPractice", root, "PracticeAgain", "_(Practise again)mmbtn",
            "StartTask", "_(Start the task)mmbtn");
        // The question is set after the dialog is made, because this YesNoDialog call takes only
        // the two buttons' names and labels.
        level.repeatPracticeDialog.messageText.text = "_(Would you like to practise again?)mmmsg";
        var ready = UI.Object("Ready", root, false);
        UI.Text("Ready", ready.transform, "_(Put your fingers on Q and P, and press Return to start.)mmmsg");
        level.desktopStartLevelDialog = ready.AddComponent<GameCommon.Dialogs.PressKeysToContinueDialog>();
        // Only Return closes the ready dialog; Q and P are just named in its text.
        level.desktopStartLevelDialog.keys = new[] { KeyCode.Return };
    }

    // A screen: its texts ("Too Late", the countdown) bear its name.
    static SCMaintenanceManagerScreen Screen(string name, Transform parent) {
        // Each part below is a child of the screen, so it moves and hides with it.
        var screen = UI.Add<SCMaintenanceManagerScreen>(name, parent);
        screen.gameObject.AddComponent<UIDimmable>();
        screen.lightScreenSprite = new Sprite { name = "screen_light" };
        screen.darkScreenSprite = new Sprite { name = "screen_dark" };
        screen.engineerSprite = new Sprite { name = "engineer" };
        screen.electrictionSprite = new Sprite { name = "electrician" };
        screen.clockSprite = new Sprite { name = "clock" };
        screen.tickSprite = new Sprite { name = "tick" };
        screen.crossSprite = new Sprite { name = "cross" };
        screen.backgroundImage = UI.Add<Image>("Background", screen.transform, false);
        screen.wipeImage = UI.Add<Image>("Wipe", screen.transform, false);
        // Of the four images, only Symbol and Overlay are read by Screens.
        screen.symbolImage = UI.Add<Image>("Symbol", screen.transform, false);
        screen.overlayImage = UI.Add<Image>("Overlay", screen.transform, false);
        screen.symbolText = UI.Text(name, screen.transform);
        screen.countdownText = UI.Text(name, screen.transform);
        return screen;
    }

    // The headless screen's picture of the three screens, left to right: the symbol's and the overlay's pictures on each
    // (electrician, engineer, clock; tick, cross), "-" for a blank one; nothing when all are blank.
    class Screens : MonoBehaviour {
        /// <summary>
        /// Set by Build right after the component is added; nothing here checks it for null.
        /// </summary>
        public MaintenanceManagerController level;

        /// <summary>
        /// LateUpdate runs after the frame's updates, so the text shows the state the screens ended
        /// that frame in.
        /// </summary>
        void LateUpdate() {
            // For each screen the names of the active symbol and overlay sprites are joined with a
            // space, e.g. an active electrician symbol over an active tick overlay gives
            // "electrician tick", and neither active gives "".
            var screens = level.displays.Cast<SCMaintenanceManagerScreen>().Select(screen => string.Join(" ",
                new[] { screen.symbolImage, screen.overlayImage }.Where(image => image.gameObject.activeSelf).Select(image => image.sprite.name)));
            // For example, screens reading "engineer", "" and "clock cross" print "engineer | - |
            // clock cross".
            GetComponent<TextWrapper>().text = screens.All(s => s == "") ? "" : string.Join(" | ", screens.Select(s => s == "" ? "-" : s));
        }
    }
}
