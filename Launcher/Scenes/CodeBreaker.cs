// The CodeBreaker scene: stop the spinning segment over the code's digit (Space) to open the vault's four locks of five digits.
using GameCommon;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public static class CodeBreaker {
    public static void Build() {
        var level = Level.Root<CodeBreakerLevelController>("CodeBreaker");
        var root = level.transform;
        var animations = root.gameObject.AddComponent<SCCodeBreakerLevelAnimations>();
        // There are twenty stages, matching four locks of five digits. Every stage has size 0.5,
        // speed 0, a radar pattern and clockwise direction. Its digit is i % 10, so stages 0 to 9
        // use digits 0 to 9 and stages 10 to 19 repeat them.
        level.stages = new CodeBreakerLevelController.Stage[20];
        for (int i = 0; i < 20; i++) {
            level.stages[i] = new CodeBreakerLevelController.Stage {
                size = 0.5f, speed = 0f, pattern = CodeRing.Pattern.RADAR, direction = CodeRing.Direction.CLOCKWISE, digit = i % 10
            };
        }
        level.backgroundVolume = 0.5f;
        level.backgroundSound = UI.Clip("codebreaker_bgm");
        // The chained assignments give the level and its animations one shared audio manager and
        // one shared screen fade.
        level.audioManager = animations.audioManager = UI.AudioManager(root);
        level.screenFade = animations.screenFade = UI.ScreenFade(root);
        level.pleaseWaitText = Level.PleaseWait(root);
        level.evSystem = root.gameObject.AddComponent<EventSystem>();

        // The level's dial gets ten digit labels, "0" to "9", and its over-target event calls
        // level.OverTarget.
        level.codeRing = Ring("Dial", root, level.OverTarget, 10);
        level.digitsDisplay = UI.Add<CodeDigitsDisplay>("Code", root);
        // One code shows five digits, "Digit1" to "Digit5", with white as the normal colour and
        // the light highlight colour.
        level.digitsDisplay.digits = new TextWrapper[5];
        for (int d = 0; d < 5; d++) level.digitsDisplay.digits[d] = UI.Text("Digit" + (d + 1), level.digitsDisplay.transform);
        level.digitsDisplay.colorNormal = Color.white;
        level.digitsDisplay.colorHighlight = GlobalConsts.LIGHT_HIGHLIGHT_COLOUR;
        level.lockLights = new CodeBreakerLight[4];
        // There are four lock lights, "Lock1" to "Lock4".
        for (int i = 0; i < 4; i++) level.lockLights[i] = Light("Lock" + (i + 1), root);
        // The left and right Stop buttons both call ButtonPressed. They and the Quit button start
        // inactive.
        level.leftButton = UI.Button("LeftStop", root, "_(Stop)cbbtn", level.ButtonPressed, false);
        level.rightButton = UI.Button("RightStop", root, "_(Stop)cbbtn", level.ButtonPressed, false);
        level.quitButton = UI.Button("Quit", root, "_(Quit)cbbtn", level.QuitButtonPressed, false);
        level.quitDialog = UI.YesNoDialog("QuitDialog", root, "QuitYes", "_(Yes)btn", "QuitNo", "_(No)btn");
        level.endSummaryDialog = UI.MessageDialog("Summary", root);
        level.desktopUI = UI.Object("KeyHints", root, false);
        // The Space key hint is kept so that both instruction action sets can use it as their stop
        // key.
        var space = Level.Key(level.desktopUI.transform, KeyCode.Space, "_(Space: stop)cblbl");

        // The pages show their own dial and light, so that help does not stop the level's spin.
        var actions = Level.Instructions<CodeBreakerDesktopInstructionActions>(root, "desktop");
        // The quit pages get a second controller and action set, stored separately as
        // desktopQuitInstructions.
        var quitActions = Level.Instructions<CodeBreakerDesktopInstructionActions>(root, "desktopquit");
        level.desktopInstructions = actions.GetComponent<InstructionController>();
        level.desktopQuitInstructions = quitActions.GetComponent<InstructionController>();
        Level.Mute(root);
        var help = Level.Help(root, level.desktopInstructions, null, level.OnHelpPressed, level.OnHelpDismissed);
        // Help starts non-interactable.
        help.button.interactable = false;
        level.helpButton = help.button;
        var example = level.desktopInstructions.instructionBox.transform;
        // The example dial has no digit labels and is placed in the desktop instructions' box. Its
        // over-target event goes to the desktop actions' OnSegmentOverTarget, not to the level.
        var exampleRing = Ring("ExampleDial", example, actions.OnSegmentOverTarget, 0);
        var exampleLight = Light("ExampleLock", example);
        // Both action sets share the one example dial and light, the key hints, the Space key, the
        // help button and the audio manager. Each gets its own "stop" clip from its own UI.Clip
        // call.
        foreach (var a in new[] { actions, quitActions }) {
            a.ring = exampleRing;
            a.unlockLight = exampleLight;
            a.desktopUI = level.desktopUI;
            a.stopKeyboardKey = space;
            a.helpButton = help.gameObject;
            a.audioManager = level.audioManager;
            a.stopSound = UI.Clip("stop");
        }

        // Timings and door-struggle distances for the level's animations.
        animations.doorStruggleTime = 1f;
        animations.doorStruggleDistMin = 20f;
        animations.doorStruggleDistMax = 60f;
        animations.missPauseSec = 1f;
        animations.hitPauseSec = 0.5f;
        animations.trophyDisplaySec = 2f;
        animations.unlockPauseSec = 0.5f;
        animations.doorStruggleSound = UI.Clip("door_struggle");
        animations.correctSound = UI.Clip("correct");
        animations.incorrectSound = UI.Clip("incorrect");
        animations.unlockSound = UI.Clip("unlock");
        // The left door is a plain object, while the right door and the background are images.
        animations.doorLeft = UI.Object("DoorLeft", root);
        animations.doorRight = UI.Add<Image>("DoorRight", root).gameObject;
        animations.doorBackground = UI.Add<Image>("DoorBackground", root);
        animations.lockedIndicator = UI.Object("Locked", root);
        // The locked indicator starts shown and the unlocked one hidden.
        animations.unlockedIndicator = UI.Object("Unlocked", root, false);
    }

    // A dial, with labels for its first `labels` digits (named as the dial).
    static CodeRing Ring(string name, Transform parent, UnityAction onOverTarget, int labels) {
        // A dial has four child images: the moving segment, the target, and the outer and inner
        // rings.
        var ring = UI.Add<CodeRing>(name, parent);
        ring.movingSegment = UI.Add<Image>("Segment", ring.transform);
        ring.targetSegment = UI.Add<Image>("Target", ring.transform);
        ring.outerImage = UI.Add<Image>("Outer", ring.transform);
        ring.innerImage = UI.Add<Image>("Inner", ring.transform);
        ring.digitLabels = new TextWrapper[labels];
        // Every label takes the dial's name, and its text is its digit. For example, "Dial" gets
        // ten children named "Dial" showing "0" to "9".
        for (int d = 0; d < labels; d++) ring.digitLabels[d] = UI.Text(name, ring.transform, d.ToString());
        ring.digitNormalColour = Color.white;
        ring.digitHighlightColour = GlobalConsts.LIGHT_HIGHLIGHT_COLOUR;
        ring.outerNormalSprite = new Sprite { name = "outer" };
        ring.outerWrongSprite = new Sprite { name = "outer_wrong" };
        ring.innerNormalSprite = new Sprite { name = "inner" };
        ring.innerWrongSprite = new Sprite { name = "inner_wrong" };
        // Each dial gets its own new UnityEvent, so listeners never cross between the level's dial
        // and the example dial.
        ring.onOverTarget = new UnityEvent();
        ring.onOverTarget.AddListener(onOverTarget);
        return ring;
    }

    // A lock's light: one child image.
    static CodeBreakerLight Light(string name, Transform parent) {
        // The light holds its three sprites, and its child image is named "Light".
        var light = UI.Add<CodeBreakerLight>(name, parent);
        UI.Add<Image>("Light", light.transform);
        light.normalLight = new Sprite { name = "light" };
        light.openLight = new Sprite { name = "light_open" };
        light.errorLight = new Sprite { name = "light_error" };
        return light;
    }
}
