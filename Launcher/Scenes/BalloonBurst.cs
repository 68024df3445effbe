// The BalloonBurst scene: pump a balloon for money (Space) or exchange it (Return) before it bursts.
using UnityEngine;
using UnityEngine.UI;

public static class BalloonBurst {
    public static void Build() {
        var level = Level.Root<BalloonBurstLevelController>("BalloonBurst");
        var root = level.transform;
        // Each pump is counted in cents. For display, cents are multiplied by
        // cashDisplayMultiplier, so one pump of 5 cents shows as 0.05.
        level.centsPerInflation = 5;
        // Two balloons of each of the three strengths make six balloons in all.
        level.numberOfStrongBalloons = 2;
        level.numberOfMediumBalloons = 2;
        level.numberOfWeakBalloons = 2;
        level.balloonChances = new[] { 128, 32, 8 };
        level.cashDisplayMultiplier = 0.01f;
        level.backgroundVolume = 0.5f;
        level.backgroundSound = UI.Clip("balloonburst_bgm");
        level.bankSound = UI.Clip("bank");
        level.audioManager = UI.AudioManager(root);
        level.screenFade = UI.ScreenFade(root);
        level.pleaseWaitText = Level.PleaseWait(root);
        level.balloon = Balloon("Balloon", root).gameObject;
        // The balloon logic sits on the same GameObject as the image and Animator that Balloon
        // creates.
        var balloon = level.balloon.AddComponent<BalloonBurstBalloon>();
        balloon.audioManager = level.audioManager;
        balloon.inflateSound = UI.Clip("inflate");
        balloon.popSound = UI.Clip("pop");

        var hud = UI.Add<CanvasGroup>("HUD", root).transform;
        level.currentBalloonText = UI.Text("BalloonsLeft", hud);
        level.currentBankedText = UI.Text("Banked", hud);
        level.inflateButton = UI.Button("Pump", hud, "_(Pump)bbbtn", level.InflateButtonPressed);
        level.bankButton = UI.Button("Exchange", hud, string.Empty, level.BankButtonPressed);
        level.desktopUI = UI.Object("KeyHints", hud, false);
        Level.Key(level.desktopUI.transform, KeyCode.Space, "_(Space: pump)bblbl");
        Level.Key(level.desktopUI.transform, KeyCode.Return, "_(Return: exchange)bblbl");
        level.desktopBankText = UI.Text("Exchange", level.desktopUI.transform);

        var actions = Level.Instructions<SCBalloonBurstInstructionActions>(root, "desktop");
        level.desktopInstructions = actions.GetComponent<InstructionController>();
        // The example balloon, Exchange text and banked text are placed inside the instructions'
        // box, so they appear only with the pages.
        var example = actions.GetComponent<InstructionController>().instructionBox.transform;
        actions.balloon = Balloon("ExampleBalloon", example).gameObject;
        actions.balloonAnimator = actions.balloon.GetComponent<Animator>();
        actions.bankButtonText = UI.Text("ExampleExchange", example);
        actions.bankedText = UI.Text("ExampleBanked", example);
        actions.audioManager = level.audioManager;
        // The example reuses the level's clips and audio manager, so the pages sound the same as
        // play.
        actions.popSound = balloon.popSound;
        actions.inflateSound = balloon.inflateSound;
        actions.bankSound = level.bankSound;

        var help = Level.Help(hud, level.desktopInstructions, null, level.HelpButtonPressed, level.HelpDismissed);
        // Help starts non-interactable.
        help.button.interactable = false;
        // The level and the instruction actions share the single help GameObject.
        level.helpButton = actions.helpButton = help.gameObject;
        level.muteButton = Level.Mute(hud).gameObject;

        var intro = UI.Add<BalloonBurstIntroController>("Intro", root);
        intro.introImage = UI.Add<Image>("IntroImage", intro.transform);
        intro.outroImage = UI.Add<Image>("OutroImage", intro.transform);
        // The intro gets the HUD's CanvasGroup, which was added when the HUD was created.
        intro.hudElements = hud.GetComponent<CanvasGroup>();
        level.introController = intro;
    }

    /// <summary>
    /// An image with an Animator is used for both the level's balloon and the example balloon. The
    /// example reads its Animator back through GetComponent.
    /// </summary>
    static Image Balloon(string name, Transform parent) {
        var image = UI.Add<Image>(name, parent);
        image.gameObject.AddComponent<Animator>();
        return image;
    }
}
