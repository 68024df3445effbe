// The BreakScreen scene: a break is recommended; Continue ("BreakOK" or Return) goes on to the next level, "Title" to the title.
using UnityEngine;

public static class BreakScreen {
    public static void Build() {
        var root = UI.Object("BreakScreen").transform;
        var breakScreen = root.gameObject.AddComponent<BreakScreenController>();
        breakScreen.screenFade = UI.ScreenFade(root);
        breakScreen.audioManager = UI.AudioManager(root);
        breakScreen.backgroundLoop = UI.Clip("break_loop");
        breakScreen.loadingIndicator = UI.Object("Loading", root, false);
        breakScreen.messageDialog = UI.MessageDialog("Break", root, buttonLabel: "_(Continue)btn", active: true);
        breakScreen.titleScreenButton = UI.Add<CanvasGroup>("TitleButton", root, false).gameObject;
        UI.Button("Title", breakScreen.titleScreenButton.transform, "_(Title screen)btn", breakScreen.TitleScreenButtonPressed);
    }
}
