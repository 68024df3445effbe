// The LevelSummary scene: the score lines and total of the level just played, then Continue (or Return) goes on.
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Builds the level summary screen: one root object gets a controller and an animation component,
/// and each of their fields is filled with a newly made child object, text, clip or sprite. The
/// controller holds the score texts, fade, audio and Continue button; the animations hold the
/// doors, progress pips and lift sounds.
/// </summary>
public static class LevelSummary {
    public static void Build() {
        var root = UI.Object("LevelSummary").transform;
        var summary = root.gameObject.AddComponent<LevelSummaryController>();
        var animations = root.gameObject.AddComponent<SCLevelSummaryAnimations>();
        summary.screenFade = UI.ScreenFade(root);
        summary.audioManager = UI.AudioManager(root);
        summary.backgroundSound = UI.Clip("lift_music");
        summary.backgroundVolume = 0.5f;
        summary.loadingIndicator = UI.Object("Loading", root, false);
        summary.levelProgressionText = UI.Text("LevelsDone", root);
        summary.breakdownScoreLabelText = UI.Text("ScoreNames", root);
        summary.breakdownScoreQuantityText = UI.Text("ScoreQuantities", root);
        summary.breakdownScoreText = UI.Text("Scores", root);
        summary.totalScoreLabelText = UI.Text("TotalLabel", root);
        summary.totalScoreText = UI.Text("Total", root);
        // The controller keeps the game object of this text rather than the text, so it can show
        // or hide it as a whole.
        summary.fallbackText = UI.Text("NoScores", root, "_(Task complete)lbl").gameObject;
        // The click goes straight to the controller's ContinuePressed, which is why the controller
        // is added to the root before any button exists.
        summary.continueButton = UI.Button("Continue", root, "_(Continue)btn", summary.ContinuePressed);

        animations.leftDoor = UI.Object("LeftDoor", root);
        animations.rightDoor = UI.Object("RightDoor", root);
        animations.progressionPipHolder = UI.Object("Pips", root);
        // Only the game object of this image is kept, as the model that the pips are made from.
        animations.pipPrefab = UI.Add<Image>("Pip", root, false).gameObject;
        // A sprite here carries nothing but its name, which is all that tells one picture from
        // another.
        animations.pipOnSprite = new Sprite { name = "pip_on" };
        animations.liftPing = UI.Clip("lift_ping");
        animations.liftDoors = UI.Clip("lift_doors");
    }
}
