// The TitleScreen scene: the title menu, the rooftop's bird, and the login with its dialogs.
using GameCommon;
using UnityEngine;
using UnityEngine.UI;

public static class TitleScreen {
    /// <summary>
    /// Wrapped in a TextAsset for the terms dialog's content.
    /// </summary>
    public const string TERMS = "Terms and conditions: your answers are recorded and sent to the organisation that invited you, "
        + "which uses them only to assess your application. Do you accept?";

    public static void Build() {
        // Sets up the controller and the animations holder side by side, then the menu, credits,
        // bird, login box and the dialogs the controller opens.
        var root = UI.Object("TitleScreen").transform;
        var controller = root.gameObject.AddComponent<TitleScreenController>();
        var animations = root.gameObject.AddComponent<SCTitleLevelAnimations>();
        controller.screenFade = UI.ScreenFade(root);
        controller.audioManager = UI.AudioManager(root);
        controller.loadingIndicator = UI.Object("Loading", root, false);
        // The background plays at half volume and both music tracks at 0.7.
        controller.backgroundVolume = 0.5f;
        controller.titleScreenMusicVolume = 0.7f;
        controller.welcomeMusicVolume = 0.7f;
        controller.rooftopSound = UI.Clip("rooftop");
        controller.officeSound = UI.Clip("office");
        controller.titleBGM = UI.Clip("title_bgm");
        controller.welcomeBGM = UI.Clip("welcome_bgm");

        animations.titleMenu = UI.Object("TitleMenu", root);
        // The menu buttons are not stored; they act only through their listeners.
        UI.Button("Play", animations.titleMenu.transform, "_(Play)tsbtn", controller.PlayPressed);
        UI.Button("Credits", animations.titleMenu.transform, "_(Credits)tsbtn", controller.CreditsPressed);
        UI.Button("Quit", animations.titleMenu.transform, "_(Quit)tsbtn", controller.QuitPressed);
        // Credits and the login box start inactive and appear only when switched on.
        animations.credits = UI.Object("Credits", root, false);
        UI.Text("CreditsText", animations.credits.transform, "_(Skyrise City, by the assessment team)lbl");
        Bird(root, controller.audioManager);

        var box = UI.Add<TitleScreenInputBox>("LoginBox", root, false);
        animations.loginBox = box.gameObject;
        box.messageText = UI.Text("Login", box.transform);
        box.waitText = UI.Text("Wait", box.transform, "_(Please wait...)lbl");
        box.usernameInputField = UI.InputField("Username", box.transform);
        // One field serves as the box's password field and the controller's pin box.
        box.passwordInputField = controller.pinInputBox = UI.InputField("Pin", box.transform);
        // The same submit button is the box's and the controller's, and it calls the box's
        // SubmitPressed.
        box.submitButton = controller.loginSubmitButton = UI.Button("Submit", box.transform, "_(Submit)tsbtn", box.SubmitPressed);
        controller.loginInputBox = box;
        controller.loginReturnButton = UI.Button("Back", box.transform, "_(Back)tsbtn", controller.ReturnToTitleScreenPressed);

        controller.welcomeDialog = UI.MessageDialog("Welcome", root);
        // The search must include inactive children, because MessageDialog leaves the dialog
        // inactive; without true the welcome text would not be found.
        controller.welcomeText = controller.welcomeDialog.GetComponentInChildren<TextWrapper>(true);
        controller.loginErrorDialog = UI.MessageDialog("LoginError", root);
        controller.resumeDialog = UI.YesNoDialog("SavedLogin", root, "Resume", "_(Resume)tsbtn", "Discard", "_(Discard)tsbtn");
        controller.termsDialog = UI.YesNoDialog("Terms", root, "Accept", "_(Accept)tsbtn", "Decline", "_(Decline)tsbtn");
        controller.termsContent = new TextAsset(TERMS);
        controller.plaque = UI.Object("Plaque", root);
        // The terms buttons are the terms dialog's own Yes and No objects.
        controller.termsButtons = new[] { controller.termsDialog.yesButton.gameObject, controller.termsDialog.noButton.gameObject };
        controller.instructionDialog = UI.MessageDialog("Instructions", root);
        controller.honestyDialog = UI.MessageDialog("Honesty", root);
    }

    // Flies its path over the rooftop; squawks when clicked.
    static void Bird(Transform root, SimpleAudioManager audioManager) {
        // The bird is a button with an empty label, so a click reaches the listener added below.
        var bird = UI.Button("Bird", root, string.Empty).gameObject.AddComponent<Bird>();
        // Three points, left to right, rising to y 360 at the middle.
        bird.path = new[] { new Vector3(-400, 300, 0), new Vector3(0, 360, 0), new Vector3(400, 300, 0) };
        bird.flyTime = 12f;
        bird.animator = bird.gameObject.AddComponent<Animator>();
        bird.audioManager = audioManager;
        bird.squawk = UI.Clip("squawk");
        // At least 2 seconds between squawks.
        bird.squackCoodown = 2f;
        bird.GetComponent<Button>().onClick.AddListener(bird.OnClick);
    }
}
