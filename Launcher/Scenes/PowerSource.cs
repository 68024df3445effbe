// The PowerSource scene: pull one of four levers (Position0..3) again and again; each hides a deck of rewards and penalties.
using GameCommon;
using GameCommon.Animations;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Builds the PowerSource level: the controller gets a selection count, four decks, result colours
/// and sounds, then a power bar with five scale labels, four lever buttons each with a glow, a
/// result box and the help instructions. Each lever button gets three click listeners in a set
/// order inside the loop, and its index ties the button, its lever and its glow together.
/// </summary>
public static class PowerSource {
    public static void Build() {
        var level = Level.Root<PowerSourceLevelController>("PowerSource");
        var root = level.transform;
        // The level allows ten selections.
        level.numSelections = 10;
        // Each Deck call gives a reward per card and then the penalties of five cards; those
        // penalties add up to 700, 700, 100 and 100 for the four decks.
        level.decks = new[] {
            Deck(100, 0, 150, 0, 300, 250),
            Deck(100, 0, 0, 0, 0, 700),
            Deck(50, 0, 50, 0, 50, 0),
            Deck(50, 0, 0, 0, 0, 100),
        };
        level.resultColourPositive = new Color(0f, 1f, 0f);
        level.resultColourNegative = Color.red;
        level.resultColourNeutral = Color.white;
        level.backgroundVolume = 0.5f;
        level.backgroundSound = UI.Clip("powersource_bgm");
        level.leverSound = UI.Clip("lever");
        level.gainPowerSound = UI.Clip("gain_power");
        level.audioManager = UI.AudioManager(root);
        level.screenFade = UI.ScreenFade(root);
        level.pleaseWaitText = Level.PleaseWait(root);

        var elements = UI.Object("LevelElements", root).transform;
        var animations = root.gameObject.AddComponent<SCPowerSourceAnimations>();
        animations.levelElements = (RectTransform)elements;
        level.animations = animations;

        var bar = UI.Add<PowerBar>("PowerBar", elements);
        bar.bar = UI.Add<Image>("Bar", bar.transform);
        bar.gainDisplayBar = UI.Add<Image>("Gain", bar.transform, false);
        bar.lossDisplayBar = UI.Add<Image>("Loss", bar.transform, false);
        level.powerBar = bar;
        level.powerValues = new TextWrapper[5];
        // The five scale texts all share the name Scale and are told apart only by their place in
        // the array.
        for (int i = 0; i < 5; i++) level.powerValues[i] = UI.Text("Scale", bar.transform);

        level.positionsObject = UI.Object("Positions", elements);
        level.levers = new Lever[4];
        level.glows = new AnimBase[4];
        // A click clears the last result (so that the same result prints again), selects, and pulls the lever down.
        for (int i = 0; i < 4; i++) {
            // The loop value is copied so each listener captures its own position, 0 to 3, and not
            // the shared loop variable.
            int position = i;
            // The empty label leaves the lever with no text.
            var button = UI.Button("Position" + i, level.positionsObject.transform, string.Empty, level.ClearResultText);
            button.onClick.AddListener(() => level.OptionPressed(position));
            var lever = level.levers[i] = button.gameObject.AddComponent<Lever>();
            lever.leverUpSprite = new Sprite { name = "lever_up" };
            lever.leverDownSprite = new Sprite { name = "lever_down" };
            button.onClick.AddListener(lever.Down);
            // The glow is a child of its button and stored at the same index as the lever.
            level.glows[i] = UI.Add<PunchAnim>("Glow", button.transform);
        }

        var result = UI.Add<PunchAnim>("Result", elements);
        level.resultBox = result;
        level.powerGainedText = UI.Text("Gained", result.transform);
        level.powerLostText = UI.Text("Lost", result.transform);
        level.netPowerText = UI.Text("Net", result.transform);
        level.endDialog = UI.MessageDialog("End", root);

        var actions = Level.Instructions<SCPowerSourceDesktopHelpActions>(root, "desktop");
        level.desktopInstructionContoller = actions.GetComponent<InstructionController>();
        level.helpButton = Level.Help(elements, level.desktopInstructionContoller, null, level.HelpStarted, level.HelpEnded).button;
    }

    /// <summary>
    /// The penalties are taken as a params array, so a deck's cards are simply listed after its
    /// reward.
    /// </summary>
    static PowerSourceLevelController.Deck Deck(int rewardPerCard, params int[] cardPenalties) {
        return new PowerSourceLevelController.Deck { rewardPerCard = rewardPerCard, cardPenalties = cardPenalties };
    }
}
