// The TeamTablet scene: each round pick a Low or High price and Confirm; Team Jupiter picks too, and the table pays both.
using GameCommon;
using UnityEngine;

public static class TeamTablet {
    public static void Build() {
        // Sets the game's rules and sounds on the level, then the intro scenery, the HUD with its
        // price table, and the instructions and help wired to the same objects.
        var level = Level.Root<TeamTabletLevelController>("TeamTablet");
        var root = level.transform;
        level.opponentStrategy = TeamTabletLevelController.OpponentStrategy.Tit4Tat;
        level.numTrials = 18;
        // The four results, one per price pair; the label groups below show which cell gets which
        // result.
        level.competeSuccessResult = 60;
        level.cooperateSuccessResult = 40;
        level.competeFailResult = 20;
        level.cooperateFailResult = 10;
        level.midGameDialogText = "Halfway there! Keep setting your prices.";
        // Team Jupiter takes between 1 and 3 seconds to pick each round.
        level.opponentMinThinkTime = 1f;
        level.opponentMaxThinkTime = 3f;
        level.doInstructions = true;
        level.backgroundVolume = 0.5f;
        level.backgroundSound = UI.Clip("teamtablet_bgm");
        level.audioManager = UI.AudioManager(root);
        level.screenFade = UI.ScreenFade(root);
        level.loadingIndicator = Level.PleaseWait(root);
        level.pressedButtonSprite = new Sprite { name = "button_pressed" };
        level.buttonSprite = new Sprite { name = "button" };

        var intro = root.gameObject.AddComponent<TeamTabletIntro>();
        intro.gameObjects = UI.Object("Background", root);
        // The background is raised 540 units above the root.
        intro.gameObjects.transform.localPosition = new Vector3(0, 540, 0);
        var clouds = UI.Add<AutoScrolling>("Clouds", intro.gameObjects.transform);
        // The clouds drift right at 20 units a second and repeat every 1920 units.
        clouds.speed = new Vector3(20, 0, 0);
        clouds.repeatDistance = 1920;
        intro.clouds = clouds.gameObject;
        // The chained assignments give fades of 1 second each way and pans of 3 seconds each way.
        intro.fadeInTime = intro.fadeOutTime = 1f;
        intro.introPanTime = intro.outroPanTime = 3f;

        var hud = UI.Add<CanvasGroup>("HUD", root).transform;
        intro.uiElements = hud.gameObject;
        level.playerScoreText = UI.Text("PlayerScore", hud);
        level.opponentScoreText = UI.Text("JupiterScore", hud);
        level.totalScoreText = UI.Text("TotalScore", hud);
        level.playerThoughtBubbleText = UI.Text("PlayerPrice", hud);
        level.opponentThoughtBubbleText = UI.Text("JupiterPrice", hud);
        level.opponentThoughtBubbleText.gameObject.AddComponent<CanvasRenderer>();
        // A CanvasRenderer goes on before the UIAlphaThrob, which pulses Jupiter's price once a
        // second.
        level.opponentThoughtBubbleText.gameObject.AddComponent<UIAlphaThrob>().frequency = 1f;
        // Each Box call also hands back its two labels through out parameters, used for the
        // outcome groups below.
        level.playerLowOppLowBox = Box(hud, "LowLow", out var lowLowYou, out var lowLowJupiter);
        level.playerLowOppHighBox = Box(hud, "LowHigh", out var lowHighYou, out var lowHighJupiter);
        level.playerHighOppLowBox = Box(hud, "HighLow", out var highLowYou, out var highLowJupiter);
        level.playerHighOppHighBox = Box(hud, "HighHigh", out var highHighYou, out var highHighJupiter);
        // Low is the compete price and High the cooperate one: in LowHigh your label is a compete
        // success (60) and Jupiter's a cooperate failure (10), and both Low pays 20 each while
        // both High pays 40 each.
        level.competeFailLabels = new[] { lowLowYou, lowLowJupiter };
        level.competeSuccessLabels = new[] { lowHighYou, highLowJupiter };
        level.cooperateFailLabels = new[] { lowHighJupiter, highLowYou };
        level.cooperateSuccessLabels = new[] { highHighYou, highHighJupiter };
        // Low sends 0 to OnButtonClick and High sends 1.
        level.lowButton = UI.Button("Low", hud, "_(Low price)btn", () => level.OnButtonClick(0));
        level.highButton = UI.Button("High", hud, "_(High price)btn", () => level.OnButtonClick(1));
        level.confirmButton = UI.Button("Confirm", hud, "_(Confirm)btn", level.ConfirmClicked);
        // The UIButton is added here so that the GetComponent at the end finds it; moving this
        // after that line would give the instructions null.
        level.confirmButton.gameObject.AddComponent<UIButton>();
        level.midGameDialog = UI.MessageDialog("MidGame", root);
        level.outcomeDialog = UI.MessageDialog("Outcome", root);

        var actions = Level.Instructions<SCTeamTabletDesktopInstructionActions>(root, "desktop");
        level.desktopInstructions = actions.GetComponent<InstructionController>();
        var helpActions = Level.Instructions<SCTeamTabletDesktopHelpActions>(root, "desktophelp");
        // Help sits under the HUD and plays its own "desktophelp" instructions, separate from the
        // desktop instructions above.
        var help = Level.Help(hud, helpActions.GetComponent<InstructionController>(), null, level.OnHelpStarted, level.OnHelpEnded);
        level.helpButton = help.button;
        // The instructions get the help object's Animator, not its button.
        actions.helpButton = help.GetComponent<Animator>();
        actions.levelController = level;
        actions.playerLowOppLowBox = level.playerLowOppLowBox;
        actions.playerLowOppHighBox = level.playerLowOppHighBox;
        actions.playerHighOppLowBox = level.playerHighOppLowBox;
        actions.playerHighOppHighBox = level.playerHighOppHighBox;
        actions.opponentThoughtBubbleText = level.opponentThoughtBubbleText;
        actions.confirmButton = level.confirmButton.GetComponent<UIButton>();
    }

    // A cell of the table: what you and Team Jupiter earn for one pair of prices.
    static CanvasGroup Box(Transform parent, string name, out TextWrapper you, out TextWrapper jupiter) {
        var box = UI.Add<CanvasGroup>(name, parent);
        you = UI.Text(name + "You", box.transform);
        jupiter = UI.Text(name + "Jupiter", box.transform);
        return box;
    }
}
