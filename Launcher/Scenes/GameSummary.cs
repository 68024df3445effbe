// The GameSummary scene: saves the results, thanks the player ("ThankYouOK" or Return), shows the game's score, then Continue,
// the survey ("Survey" opens its address) and back to the title.
using UnityEngine;
using UnityEngine.UI;

public static class GameSummary {
    public static void Build() {
        var root = UI.Object("GameSummary").transform;
        var summary = root.gameObject.AddComponent<GameSummaryController>();
        // The summary controller and its animations sit on the same root and share the objects
        // assigned to both below.
        var animations = root.gameObject.AddComponent<SCGameSummaryLevelAnimations>();
        summary.screenFade = UI.ScreenFade(root);
        summary.audioManager = UI.AudioManager(root);
        summary.officeSound = UI.Clip("office");
        summary.rooftopSound = UI.Clip("rooftop");
        summary.backgroundVolume = 0.5f;
        // This wait is the controller's own. The animations have a separate receptionWaitTime of
        // 0.5.
        summary.receptionWaitTime = 1f;
        summary.loadingIndicator = UI.Object("Loading", root, false);
        summary.savingIndicator = UI.Object("Saving", root, false);
        UI.Text("Saving", summary.savingIndicator.transform, "_(Saving your results...)lbl");
        summary.messageDialog = UI.MessageDialog("UploadError", root);

        // The thank-you screen starts hidden and is shared by the controller and the animations.
        // It holds the reception image and the ThankYou dialog.
        summary.thankYouScreen = animations.thankYouScreen = UI.Object("ThankYouScreen", root, false);
        UI.Add<Image>("Reception", summary.thankYouScreen.transform);
        summary.thankYouDialog = UI.MessageDialog("ThankYou", summary.thankYouScreen.transform);
        animations.receptionWaitTime = 0.5f;
        animations.receptionfadeTime = 0.5f;

        summary.sceneElements = animations.sceneElements = UI.Object("SceneElements", root);
        // The score objects sit under the scene elements and start hidden, with a CanvasGroup for
        // the animations to fade.
        summary.scoreObjects = animations.scoreObjects = UI.Add<CanvasGroup>("ScoreObjects", summary.sceneElements.transform, false).gameObject;
        UI.Text("ScoreLabel", summary.scoreObjects.transform, "_(Total score)lbl");
        summary.scoreText = UI.Text("Score", summary.scoreObjects.transform);
        summary.resultsSavedText = UI.Text("ResultsSaved", summary.sceneElements.transform, "_(Your results have been saved.)lbl").gameObject;
        summary.thankYouForPlayingText = UI.Text("ThankYouForPlaying", summary.sceneElements.transform, "_(Thank you for playing!)lbl").gameObject;
        // Both closing texts start inactive.
        summary.resultsSavedText.SetActive(false);
        summary.thankYouForPlayingText.SetActive(false);
        // Continue starts inactive, calls ContinueButton, and is shared with the animations.
        summary.continueButton = animations.continueButton = UI.Button("Continue", summary.sceneElements.transform, "_(Continue)btn", summary.ContinueButton, false).gameObject;
        animations.scoreObjectsFadeTime = 0.5f;
        animations.screenSlideTime = 1f;

        // The survey dialog starts hidden. Its "Survey" button calls SurveyContinueButton.
        summary.SurveyDialog = UI.Add<CanvasGroup>("SurveyDialog", root, false).gameObject;
        UI.Text("SurveyDialog", summary.SurveyDialog.transform, "_(Please tell us about your experience in a short survey.)lbl");
        UI.Button("Survey", summary.SurveyDialog.transform, "_(Continue)btn", summary.SurveyContinueButton);
    }
}
