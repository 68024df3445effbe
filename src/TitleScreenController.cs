/*
 * Runs the title flow: title animations, a welcome screen, then a login loop that validates the
 * player against two metrics APIs (personality and aptitude) in parallel and routes into the game.
 * Start fills text and grabs both API instances, then launches TitleSequence. TitleSequence chains
 * TitleScreenSequence, ShowWelcomeScreen and LoginSequence. LoginSequence uploads pending
 * sessions, picks credentials from a deep link, a saved login or typed input, and branches on the
 * pair of API codes. Button handlers and Update only set flags (playPressed, creditsPressed,
 * screenTapped) that the coroutines poll, and termsAccepted is the state shared between the terms
 * step and the outer loop.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using TMPro;
using GameCommon;
using GameCommon.Dialogs;
using GameMetricsApi;
using LitJson;

/// <summary>
/// The component is fetched in Start and drives every intro, outro, credits and terms animation, so
/// the coroutines below depend on it being present.
/// </summary>
[RequireComponent(typeof(ITitleLevelAnimations))]
public class TitleScreenController : MonoBehaviour {
    /// <summary>
    /// Key read from each validation response by GetServerTime to get the server's session start
    /// time.
    /// </summary>
    private const string SESSION_START_TIME_KEY = "server_time";

    /// <summary>
    /// API result codes compared in LoginSequence; only their pairing across the two APIs decides
    /// which branch runs.
    /// </summary>
    private const int API_CODE_PLAYER_NOT_CREATED = 1011;
    private const int API_CODE_SUCCESS = 1014;
    private const int API_CODE_SESSION_RESUMED = 1015;
    private const int API_CODE_PLAYER_ALREADY_CREATED = 1016;
    private const int API_CODE_OUTDATED_VERSION = 1021;

    [Header("Config")]
    public float audioFadeInSeconds;
    public float audioFadeOutSeconds;

    [Header("Welcome screen")]
    public MessageDialog welcomeDialog;
    public TextWrapper welcomeText;

    [Header("Login references")]
    public MessageDialog loginErrorDialog;
    public YesNoDialog termsDialog;
    public YesNoDialog resumeDialog;
    public TitleScreenInputBox loginInputBox;
    public TMP_InputField pinInputBox;
    public Button loginSubmitButton;
    public Button loginReturnButton;

    [Header("Terms references")]
    public GameObject plaque;
    public TextWrapper termsText;
    public GameObject[] termsButtons;
    public MessageDialog instructionDialog;
    public MessageDialog honestyDialog;
    public TextAsset termsContent;

    [Header("Other References")]
    public ScreenFade screenFade;
    public GameObject loadingIndicator;

    [Header("Sounds")]
    [Range(0, 1)]
    public float backgroundVolume;
    [Range(0, 1)]
    public float titleScreenMusicVolume;
    [Range(0, 1)]
    public float welcomeMusicVolume;
    public AudioClip rooftopSound;
    public AudioClip officeSound;
    public AudioClip titleBGM;
    public AudioClip welcomeBGM;

    public float audioTransitionTime = 0.5f;
    public float loginResumePauseSeconds = 1.0f;
    public float welcomeWait = 1.0f;

    public SimpleAudioManager audioManager;

    /// <summary>
    /// Personality and aptitude API clients; every login step calls both so that the two sessions
    /// stay in step.
    /// </summary>
    private IAPI apiPrs;
    private IAPI apiApt;

    /// <summary>
    /// Input flags set by UI callbacks and Update and polled by the coroutines; playPressed and
    /// creditsPressed are cleared by TitleScreenSequence once handled, and termsAccepted ends the
    /// outer loop in TitleSequence.
    /// </summary>
    private bool playPressed = false;
    private bool creditsPressed = false;
    private bool screenTapped = false;
    private bool termsAccepted = false;

    /// <summary>
    /// Current audio handles; the crossfade callbacks replace them with the new loop's handle, so
    /// later fades act on the sound that is actually playing.
    /// </summary>
    private SimpleAudioManager.Handle ambientSoundHandle;
    private SimpleAudioManager.Handle bgmSoundHandle;

    private LevelType levelOrderSelected;
    private ITitleLevelAnimations levelAnimations;

    /// <summary>
    /// Kept as a field so the chosen username survives across passes of the login loop; it is set
    /// to null after an unknown-username error so the next pass asks again.
    /// </summary>
    private string inputPlayerKey;
    /// <summary>
    /// Player key from the deep link, compared with inputPlayerKey to decide whether the username
    /// box should be prefilled and locked.
    /// </summary>
    private string deepLinkPlayerKey;
    private GameObject deepLinkObject;
    private DeepLinkCredentials deepLinkCredentials;

    /// <summary>
    /// The terms and welcome text must be set before TitleSequence starts, because the dialogs that
    /// show them are opened from inside that coroutine.
    /// </summary>
    public void Start() {
        levelAnimations = GetComponent<ITitleLevelAnimations>();

        if (termsText) {
            termsText.text = termsContent.text;
        }
        if (welcomeText) {
            welcomeText.text = I18n._(GlobalConsts.WELCOME_MESSAGE_TEXT);
        }

        apiPrs = SCAPI.personalityInstance;
        apiApt = SCAPI.aptitudeInstance;

        StartCoroutine(TitleSequence());
    }

    /// <summary>
    /// Starts the ambient loop and the title music, fades in, then repeats title screen, welcome
    /// and login while termsAccepted is false. The loop runs again only after LoginSequence
    /// returns, for example when it throws and the error path sends the player back to the title
    /// screen.
    /// </summary>
    private IEnumerator TitleSequence() {
        if (rooftopSound != null) {
            ambientSoundHandle = audioManager.PlayFancy(rooftopSound, backgroundVolume, true, 1.0f, 0);
        }
        if (titleBGM != null) {
            bgmSoundHandle = audioManager.PlayFancy(titleBGM, titleScreenMusicVolume, false, 1.0f, 0);
        }
        // Not awaited, so the audio fade runs alongside the screen fade-in rather than before it.
        StartCoroutine(AudioUtils.FadeAudioIn(audioFadeInSeconds));

        yield return StartCoroutine(screenFade.FadeIn());

        // Loop back here to go to Terms & Conditions when user selects "Decline"
        while (!termsAccepted) {
            // Waits until Play is pressed and the outro animation finishes before the audio
            // switches to the office sounds.
            yield return StartCoroutine(TitleScreenSequence());

            if (officeSound != null) {
                // Each crossfade runs unawaited and swaps the stored handle through its callback;
                // a missing clip leaves the previous sound playing.
                StartCoroutine(
                    AudioUtils.CrossFadeLoops(
                        ambientSoundHandle,
                        officeSound,
                        audioManager,
                        audioTransitionTime,
                        backgroundVolume,
                        (SimpleAudioManager.Handle newHandle) => ambientSoundHandle = newHandle
                    )
                );
            }

            if (welcomeBGM != null) {
                StartCoroutine(
                    AudioUtils.CrossFadeLoops(
                        bgmSoundHandle,
                        welcomeBGM,
                        audioManager,
                        audioTransitionTime,
                        welcomeMusicVolume,
                        (SimpleAudioManager.Handle newHandle) => bgmSoundHandle = newHandle
                    )
                );
            }

            if (welcomeDialog) {
                yield return StartCoroutine(ShowWelcomeScreen());
            }

            // Clear error message
            loginInputBox.Reset(string.Empty, showInputField: true, animateInputField: false);

            // Login page loop, and start/resume game
            Exception exceptionThrown = null;
            // Runs LoginSequence through a helper that reports any exception through the callback
            // rather than letting it end TitleSequence, so the error dialog below can be shown.
            yield return CoroutineUtils.StartCoroutine(this, LoginSequence(), (exception) => exceptionThrown = exception);
            if (exceptionThrown != null) {
                // The support address is included in the message only when the session supplied
                // one; otherwise the generic invitation text is used, with the same code in both.
                string errorMessage = string.IsNullOrEmpty(SessionInfo.instance.supportEmail)
                    ? I18n.FormatString(I18n._("msg", "An error has occurred (code {0}). Please contact the support email address provided in your invitation."), "U001")
                    : I18n.FormatString(I18n._("msg", "An error has occurred (code {0}). Please contact support on {1}."), "U001", SessionInfo.instance.supportEmail);
                Debug.LogException(exceptionThrown);
                yield return StartCoroutine(ShowError(errorMessage));

                // Go back to the intro loop
                ReturnToTitleScreenPressed();
            }
        }
    }

    /// <summary>
    /// A mouse press anywhere counts as a screen tap, the same as TappedOnLogoText.
    /// </summary>
    public void Update() {
        if (Input.GetMouseButtonDown(0)) {
            screenTapped = true;
        }

        // On desktop, focus goes back to the username field every frame while both fields are
        // empty, so typing works without clicking first.
        if (loginInputBox.usernameInputField.text == string.Empty &&
            loginInputBox.passwordInputField.text == string.Empty &&
            DeviceUtils.IsDesktopOS()) {
            loginInputBox.usernameInputField.Select();
            loginInputBox.usernameInputField.ActivateInputField();
        }
    }

    public void CreditsPressed() {
        creditsPressed = true;
    }

    public void PlayPressed() {
        playPressed = true;
    }

    public void QuitPressed() {
        Application.Quit();
    }

    public void ReturnToTitleScreenPressed() {
        StartCoroutine(LevelUtils.ReturnToTitleScreen());
    }

    public void TappedOnLogoText() {
        screenTapped = true;
    }

    /// <summary>
    /// Plays the intro, then polls each fixed step: Play ends the loop, while Credits plays the
    /// credits animation and then clears its flag. Clearing playPressed before the break means a
    /// later pass through the title screen waits for a fresh press.
    /// </summary>
    public IEnumerator TitleScreenSequence() {
        yield return StartCoroutine(levelAnimations.TitleIntroAnimation());

        while (true) {
            if (playPressed) {
                playPressed = false;
                break;
            }
            if (creditsPressed) {
                yield return StartCoroutine(levelAnimations.ShowCredits());
                creditsPressed = false;
            }

            // Waiting one fixed update per pass keeps the poll from spinning within a single
            // frame.
            yield return new WaitForFixedUpdate();
        }

        yield return StartCoroutine(levelAnimations.TitleScreenOutroAnimation());
    }

    /// <summary>
    /// Each pass of this endless loop uploads pending offline sessions, chooses credentials,
    /// validates both APIs together and then either reports an error and loops, or starts the game.
    /// Errors do not leave the loop; they show a dialog and fall through to the next pass.
    /// </summary>
    public IEnumerator LoginSequence() {
        const bool UPLOAD_SUCCESS = true;

        while (true) {
            // Handle any saved personality & aptitude sessions
            foreach (SessionUploader sessionUploader in new SessionUploader[] { LevelUtils.PersonalitySessionUploader(), LevelUtils.AptitudeSessionUploader() }) {
                // An uploader with no saved sessions is skipped, so the input controls are locked
                // only while there is something to send.
                if ( sessionUploader.CountSavedSessions() == 0 ) {
                    continue;
                }

                // Show waiting indicator and disable input
                loginInputBox.waitText.enabled = true;
                // Input is disabled during the upload so that a login cannot start while earlier
                // sessions are still unsent; the return button exists only on desktop, so only
                // there is it toggled.
                loginInputBox.usernameInputField.interactable = false;
                pinInputBox.interactable = false;
                loginSubmitButton.interactable = false;
                if (DeviceUtils.IsDesktopOS()) {
                    loginReturnButton.interactable = false;
                }

                // Retries the upload until it succeeds, showing an error after each failure.
                // Connectivity failures get a plain message, and other failures get a code built
                // from the last response.
                do {
                    yield return StartCoroutine(sessionUploader.UploadSavedSessions());
                    // uploadSuccessful is compared with a named constant that equals true.
                    if (sessionUploader.uploadSuccessful != UPLOAD_SUCCESS) {
                        string message = null;
                        switch (sessionUploader.uploadResult) {
                        case SessionUploader.Result.ConnectivityError:
                            // Special case message for connectivity error
                            message = I18n._("msg", "Please check your internet connection");
                            break;
                        default:
                            message = I18n.FormatString(I18n._("msg", "An error has occurred (code {0}). Please contact the support email address provided in your invitation."), MetricsApiUtils.FormatErrorCode(sessionUploader.lastFailureResponse));
                            break;
                        }
                        yield return StartCoroutine(ShowError(message));
                    }
                } while (sessionUploader.uploadSuccessful != UPLOAD_SUCCESS);

                // Re-enable input after upload completes
                loginInputBox.waitText.enabled = false;
                loginInputBox.usernameInputField.interactable = true;
                pinInputBox.interactable = true;
                loginSubmitButton.interactable = true;
                if (DeviceUtils.IsDesktopOS()) {
                    loginReturnButton.interactable = true;
                }
            }

            // Check for a locally saved login
            SCSavedLogin savedLogin = SCSavedLogin.Load(DeviceUtils.GetDataDirectory());

            // Check for a username in the deep link
            string pin = null;
            // The deep link is picked up by finding an object named DeepLinkCredentials in the
            // scene. Its key only overrides a saved login that belongs to a different player, and
            // in that case the saved login is deleted.
            deepLinkObject = GameObject.Find("DeepLinkCredentials");
            if (deepLinkObject != null) {
                deepLinkCredentials = deepLinkObject.GetComponent<DeepLinkCredentials>();
                deepLinkPlayerKey = deepLinkCredentials.playerKey;
                // When the deep-link key matches the saved login's key, nothing changes here and
                // the resume prompt below decides.
                if (!string.IsNullOrEmpty(deepLinkPlayerKey)) {
                    if (savedLogin == null) {
                        // If the username in the deeplink is new and there isn't locally saved data: skip manual "username" entry
                        inputPlayerKey = deepLinkPlayerKey;
                        pin = deepLinkCredentials.passwordHash;
                    } else if (savedLogin.playerKey != deepLinkPlayerKey) {
                        // If the username in the deeplink is new but there's a different locally saved data: discard local save, skip manual "username" entry
                        inputPlayerKey = deepLinkPlayerKey;
                        pin = deepLinkCredentials.passwordHash;
                        SCSavedLogin.Delete(DeviceUtils.GetDataDirectory()); // Wipe local save
                        savedLogin = null;
                    }
                }
            }

            // A saved login that is still present here either matches the deep link or there is no
            // deep link, so the player chooses between resuming it and discarding it.
            if (savedLogin != null) {
                // Found: ask whether to resume or discard local save
                bool resumeSave = false;
                yield return StartCoroutine(resumeDialog.DisplayChoice(
                    (bool answer) => { resumeSave = answer; },
                    message: I18n.FormatString(I18n._("msg", "You have a saved assessment with username \"{0}\".\nWould you like to resume this assessment, or discard it?"), savedLogin.playerKey),
                    customYesLabel: I18n._("tsbtn", "Resume"),
                    customNoLabel: I18n._("tsbtn", "Discard")));

                if (resumeSave) {
                    // Resume: use the username and pin of the saved local data
                    inputPlayerKey = savedLogin.playerKey;
                    pin = savedLogin.pin;
                } else {
                    // Discard: wipe local save
                    SCSavedLogin.Delete(DeviceUtils.GetDataDirectory());
                    savedLogin = null;
                }
            }

            // With no saved login left, credentials come from the deep link (both fields locked
            // and prefilled) or from typed input.
            if (savedLogin == null) {
                pinInputBox.text = string.Empty;

                // This case holds only when inputPlayerKey was set from the deep link earlier in
                // this pass or in an earlier one.
                if (!string.IsNullOrEmpty(inputPlayerKey) && inputPlayerKey == deepLinkPlayerKey) {
                    // Prefill username and disable textbox if a username was in the deeplink and the local save was discarded
                    loginInputBox.usernameInputField.interactable = false;
                    loginInputBox.usernameInputField.text = inputPlayerKey;
                    pinInputBox.interactable = false;
                    pinInputBox.text = pin;
                } else {
                    // See if player already has a level in progress
                    loginInputBox.usernameInputField.interactable = true;
                    pinInputBox.interactable = true;
                    do {
                        // Input is lowercased and trimmed and the prompt repeats until it is
                        // non-empty; for example "  Ab12 " becomes "ab12", while "   " asks again.
                        yield return StartCoroutine(loginInputBox.AwaitInput(I18n._("lbl", "Enter your username"), (string input) => inputPlayerKey = input.ToLower().Trim()));
                    } while (inputPlayerKey.Length == 0);
                }

                // The pin is read back from the box even in the deep-link case, where it was just
                // filled with the password hash.
                pin = pinInputBox.text;
            }

            // Show waiting indicator
            SessionInfo.instance.Clear();
            loginInputBox.waitText.enabled = true;

            // Sets the routing prefix from the username before any request is made, so both
            // validations go to the same route.
            ParseAndSetDynamicRoutingPrefix(inputPlayerKey);

            string sessionKeyPrs = string.Empty;
            string sessionKeyApt = string.Empty;
            // Stored session keys are reused only when the saved login belongs to this username;
            // otherwise empty keys are sent.
            if (savedLogin != null && savedLogin.playerKey == inputPlayerKey) {
                sessionKeyPrs = savedLogin.sessionKeyPrs;
                sessionKeyApt = savedLogin.sessionKeyApt;
            }

            // Get timezone offset in hours
            double timezoneOffset = TimeZone.CurrentTimeZone.GetUtcOffset(System.DateTime.Now).TotalHours;

            // Add language and timezone as metadata
            apiApt.AddSessionMeta(new Dictionary<string, string> {
                { "lang", I18n.currentLocale },
                { "tz", timezoneOffset.ToString() }
            });
            apiPrs.AddSessionMeta(new Dictionary<string, string> {
                { "lang", I18n.currentLocale },
                { "tz", timezoneOffset.ToString() }
            });

            INetworkResponse responsePrs = null;
            INetworkResponse responseApt = null;
            // Each API gets its own request id from its own client.
            int[] requestOperationIdPrs = new int[]{ apiPrs.GenerateRequestId(), 0 };
            int[] requestOperationIdApt = new int[]{ apiApt.GenerateRequestId(), 0 };

            responsePrs = apiPrs.ValidateSession(inputPlayerKey, sessionKeyPrs, pin, requestOperationIdPrs);
            responseApt = apiApt.ValidateSession(inputPlayerKey, sessionKeyApt, pin, requestOperationIdApt);

            // Both requests run at once, and the loop polls every 0.1 s until both have finished,
            // so a slow API delays the whole login.
            while (!responsePrs.isFinished || !responseApt.isFinished) {
                yield return new WaitForSeconds(0.1f);
            }

            IDictionary dictResponsePrs = responsePrs.serverResponse;
            IDictionary dictResponseApt = responseApt.serverResponse;

            int? apiCodePrs = MetricsApiUtils.GetApiCode(responsePrs);
            int? apiCodeApt = MetricsApiUtils.GetApiCode(responseApt);

            // Codes that count as acceptable from either API. The branches below are checked in
            // order, so the two NOT_CREATED and ALREADY_CREATED cases are handled before this list
            // is consulted.
            List<int> okApiCodes = new List<int> {
                API_CODE_SUCCESS,
                API_CODE_SESSION_RESUMED,
                API_CODE_PLAYER_ALREADY_CREATED,
                API_CODE_PLAYER_NOT_CREATED
            };

            // Check if there was a network error
            if (responsePrs.httpStatusCode <= 0L || responseApt.httpStatusCode <= 0L) {
                // A non-positive HTTP status from either API is treated as a network failure; the
                // connectivity checker is started and the player retries.
                SCConnectivityChecker.instance.StartChecks();
                yield return StartCoroutine(ShowError(I18n._("msg", "Please check your internet connection or try again later.")));
            } else if (!apiCodePrs.HasValue || !apiCodeApt.HasValue) {
                SCConnectivityChecker.instance.StartChecks(); // note this is for one of the two APIs

                string logMessage = "Didn't get API code from both APIs";
                var responses = new Dictionary<string, INetworkResponse> { { "Prs", responsePrs}, { "Apt", responseApt } };
                MetricsApiUtils.FormatAndLogError(logMessage, responses);

                // The error code is built from both responses, because at least one of them
                // carried no API code.
                yield return StartCoroutine(ShowError(I18n.FormatString(I18n._("msg", "There was an error verifying your login details (code {0}). Please contact the support email address provided in your invitation."), MetricsApiUtils.FormatErrorCode(responsePrs, responseApt))));
            } else if (apiCodePrs == API_CODE_PLAYER_NOT_CREATED
                       && apiCodeApt == API_CODE_PLAYER_NOT_CREATED) {
                // Let user retry if player not found

                // Delete the locally saved player key if that's what caused this error
                if (savedLogin != null && savedLogin.playerKey == inputPlayerKey) {
                    SavedLogin.Delete(DeviceUtils.GetDataDirectory());
                    savedLogin = null;
                }

                // Delete this method of input
                if (deepLinkObject != null) {
                    deepLinkCredentials.playerKey = null;
                    deepLinkCredentials.passwordHash = null;
                    deepLinkObject = null;
                }

                // Only when both APIs report NOT_CREATED: the matching saved login and the
                // deep-link credentials are cleared so the next pass asks for a new username.
                yield return StartCoroutine(ShowError(I18n._("msg", "Username not recognized")));

                // Reset username input
                inputPlayerKey = null;
            } else if (apiCodePrs == API_CODE_OUTDATED_VERSION
                       || apiCodeApt == API_CODE_OUTDATED_VERSION) {
                // The download link is taken from the personality response first and from the
                // aptitude response only if the first has none.
                string appDownloadUrl = null;
                if (dictResponsePrs.Contains("app_download_url")) {
                    appDownloadUrl = (string)(JsonData)dictResponsePrs["app_download_url"];
                } else if (dictResponseApt.Contains("app_download_url")) {
                    appDownloadUrl = (string)(JsonData)dictResponseApt["app_download_url"];
                }
                if (appDownloadUrl != null) {
                    string msg = DeviceUtils.IsDesktopOS()
                        ? I18n._("msg", "You are using an older version of the assessment and must update to the latest version. Press OK to be taken to our webpage where you can download the latest version.")
                        : I18n._("msg", "You are using an older version of the assessment and must update to the latest version. Press OK to be taken to the app store where you can download the latest version.");
                    yield return StartCoroutine(ShowError(msg));

                    // Download the app, and then quit
                    Application.OpenURL(appDownloadUrl);
                    // On desktop the app quits after opening the link; on other platforms it stays
                    // open and the loop continues.
                    if (DeviceUtils.IsDesktopOS()) {
                        Application.Quit();
                    }
                } else {
                    yield return StartCoroutine(ShowError(I18n._("msg", "You are using an older version of the assessment. Please download the latest version of the assessment from your device's app store.")));
                }
            } else if ((apiCodePrs == API_CODE_PLAYER_ALREADY_CREATED || apiCodePrs == API_CODE_PLAYER_NOT_CREATED)
                       && (apiCodeApt == API_CODE_PLAYER_ALREADY_CREATED || apiCodeApt == API_CODE_PLAYER_NOT_CREATED)) {

                // Delete locally saved state
                if (savedLogin != null && savedLogin.playerKey == inputPlayerKey) {
                    // Reached for mixes such as Prs = PLAYER_ALREADY_CREATED and Apt =
                    // PLAYER_NOT_CREATED, because the case where both are NOT_CREATED was handled
                    // earlier. The player is treated as already finished and the matching saved
                    // login is removed.
                    SCSavedLogin.Delete(DeviceUtils.GetDataDirectory());
                    savedLogin = null;
                }

                yield return StartCoroutine(ShowError(I18n._("msg", "You have already taken this assessment!")));
            } else if (okApiCodes.Contains(apiCodePrs.Value) && okApiCodes.Contains(apiCodeApt.Value)) {
                // By this point each code is in the list and the pair is not an
                // all-NOT_CREATED/ALREADY_CREATED mix, so at least one API returned SUCCESS or
                // SESSION_RESUMED. Example: Prs = SUCCESS, Apt = PLAYER_ALREADY_CREATED reaches
                // here. Session keys from the server replace the ones sent.
                if (dictResponsePrs.Contains("session_key")) {
                    sessionKeyPrs = (string)(JsonData)dictResponsePrs["session_key"];
                }
                if (dictResponseApt.Contains("session_key")) {
                    sessionKeyApt = (string)(JsonData)dictResponseApt["session_key"];
                }

                if (dictResponsePrs.Contains("currency_symbol")) {
                    I18n.customCurrencySymbol = (string)(JsonData)dictResponsePrs["currency_symbol"];
                }

                // Each session uses its own API's server time; a missing time is only logged when
                // both are absent, and a null start time is still passed to CreateSession.
                var prsStartTime = GetServerTime(dictResponsePrs);
                var aptStartTime = GetServerTime(dictResponseApt);

                if (!prsStartTime.HasValue && !aptStartTime.HasValue) {
                    string logMessage = "Couldn't verify server time, falling back to device time";
                    var responses = new Dictionary<string, INetworkResponse> { { "Prs", responsePrs}, { "Apt", responseApt } };
                    MetricsApiUtils.FormatAndLogError(logMessage, responses);
                }

                // Create separate sessions on APT & PRS
                apiPrs.CreateSession(inputPlayerKey, sessionKeyPrs, pin, DeviceUtils.GetDeviceInfo(SCAPI.GAME_VERSION), prsStartTime);
                // The key is read back from the client after CreateSession, and that value is the
                // one saved and reported below.
                sessionKeyPrs = apiPrs.sessionKey;

                apiApt.CreateSession(inputPlayerKey, sessionKeyApt, pin, DeviceUtils.GetDeviceInfo(SCAPI.GAME_VERSION), aptStartTime);
                sessionKeyApt = apiApt.sessionKey;

                // SessionInfo is filled from both responses here, and it drives the level checks,
                // the instructions and the scene choice that follow.
                SessionFiller.FillSessionInfo(responsePrs, responseApt, apiCodePrs.Value, apiCodeApt.Value, inputPlayerKey, sessionKeyPrs, sessionKeyApt);

                // If no valid level came back, the player sees an L-prefixed error and the pass
                // restarts; nothing is saved to disk.
                if (SessionInfo.instance.hasNoLevels) {
                    string logMessage = "Server specified levels but none was valid";
                    var responses = new Dictionary<string, INetworkResponse> { { "Prs", responsePrs}, { "Apt", responseApt } };
                    MetricsApiUtils.FormatAndLogError(logMessage, responses);

                    string error;
                    string userCode = "001";
                    if (string.IsNullOrEmpty(SessionInfo.instance.supportEmail)) {
                        error = I18n.FormatString(I18n._("msg", "Error resuming assessment (code L{0}). Please contact the support email address provided in your invitation."), userCode);
                    } else {
                        error = I18n.FormatString(I18n._("msg", "Error resuming assessment (code L{0}). Please contact support on {1}"), userCode, SessionInfo.instance.supportEmail);
                    }

                    yield return StartCoroutine(ShowError(error));
                    continue;
                }

                // Log start game metric for login as long as the session is not resumed
                if (apiCodePrs != API_CODE_SESSION_RESUMED
                    && apiCodeApt != API_CODE_SESSION_RESUMED) {
                    // The gamestart metric is logged only when neither API reports a resumed
                    // session.
                    SCAPI.LogBoth("gamestart");
                }

                // Save this session to disk
                SCSavedLogin.Save(DeviceUtils.GetDataDirectory(), inputPlayerKey, sessionKeyPrs, sessionKeyApt, pin);

                // Tell the error reporter what we're doing
                SCErrorReporter.instance.SetSessionInfo(inputPlayerKey, sessionKeyPrs + "|" + sessionKeyApt);

                // Display the welcome message
                string startMessage = null;
                // The wording is Resuming when either API resumed its session.
                if (apiCodePrs == API_CODE_SESSION_RESUMED || apiCodeApt == API_CODE_SESSION_RESUMED) {
                    startMessage = I18n._("msg", "Resuming assessment...");
                } else {
                    startMessage = I18n._("msg", "Starting assessment...");
                }

                // The success text stays up for loginResumePauseSeconds before the flow moves on.
                yield return StartCoroutine(loginInputBox.DisplaySuccess(startMessage, loginResumePauseSeconds));

                // Start the game or resume the level in progress
                if (!SessionInfo.instance.hasStartedGame) {
                    // Go to TnF->instruction->honesty->summary if this is the first time login
                    yield return StartCoroutine(ShowIntroAndStartIfTermsAccepted());
                } else {
                    // Otherwise go to the appropriate level/summary screen
                    yield return StartCoroutine(AttemptToGoToAppropriateScene());
                }
            } else  {
                // Any other pair of codes, such as an unlisted code from either API, is logged
                // with both responses and shown with a combined code.
                string logMessage = "Error response from one or more APIs";
                var responses = new Dictionary<string, INetworkResponse> { { "Prs", responsePrs }, { "Apt", responseApt } };
                MetricsApiUtils.FormatAndLogError(logMessage, responses);

                yield return StartCoroutine(ShowError(I18n.FormatString(I18n._("msg", "There was an error verifying your username (Code {0}). \nPlease contact the support email address provided in your invitation."), MetricsApiUtils.FormatErrorCode(responsePrs, responseApt))));
            }
        }
    }

    /// <summary>
    /// A username of exactly eight characters uses its first two characters as the prefix; for
    /// example "ab123456" gives "ab". Any other length clears the prefix. Both API clients get the
    /// same value.
    /// </summary>
    private void ParseAndSetDynamicRoutingPrefix(string username) {
        string prefix = string.Empty;

        // this is required for eligibility codes
        if (username.Length == 8) {
            prefix = username.Substring(0,2);
        }

        SCAPI.aptitudeInstance.SetRoutingPrefix(prefix);
        SCAPI.personalityInstance.SetRoutingPrefix(prefix);
    }

    /// <summary>
    /// First-login path: terms, then instructions, honesty statement, outro and scene load, in that
    /// order. Declining deletes the saved login, fades out and reloads the title screen.
    /// </summary>
    private IEnumerator ShowIntroAndStartIfTermsAccepted() {
        yield return StartCoroutine(levelAnimations.TermsAndConditionsIntroAnimation());

        // Show terms & conditions, and if accepted, start game
        bool? isAccept = null;
        // The choice arrives through the callback, and isAccept stays null until the dialog
        // reports it.
        yield return StartCoroutine(ShowTerms(choice => isAccept = choice));
        // The result is polled each fixed update in case the dialog coroutine returns before
        // invoking the callback.
        while (isAccept == null) {
            yield return new WaitForFixedUpdate();
        }
        // termsAccepted is set before the remaining steps so the outer loop in TitleSequence stops
        // once LoginSequence returns.
        if (isAccept == true) {
            // Start game
            termsAccepted = true;

            // Hide terms & conditions
            plaque.SetActive(false);
            foreach (var go in termsButtons) {
                go.gameObject.SetActive(false);
            }

            // Show instruction dialog
            yield return StartCoroutine(ShowInstructions());

            // Show honesty statement and honesty button
            yield return StartCoroutine(ShowHonestyStatement());

            // Show outro
            yield return StartCoroutine(ShowOutro());

            // Go to the appropriate level/summary screen
            yield return StartCoroutine(AttemptToGoToAppropriateScene());
        } else {
            // Removing the saved login means the next login on this device asks for credentials or
            // a deep link again instead of offering to resume.
            SCSavedLogin.Delete(DeviceUtils.GetDataDirectory());

            yield return StartCoroutine(screenFade.FadeOut());
            StartCoroutine(LevelUtils.ReturnToTitleScreen());
        }
    }

    /// <summary>
    /// Every error in the login flow goes through this one dialog and waits until it is dismissed.
    /// </summary>
    private IEnumerator ShowError(string errorMessage) {
        yield return StartCoroutine(loginErrorDialog.DisplayMessage(errorMessage));
    }

    private IEnumerator ShowHonestyStatement() {
        honestyDialog.gameObject.SetActive(true);
        yield return StartCoroutine(honestyDialog.DisplayMessage(I18n._("msg", GlobalConsts.HONESTY_STATEMENT_TEXT), I18n._("hsbtn", "Agree")));
    }

    /// <summary>
    /// Returns a {low, high} pair of minutes, rounded to multiples of 5, for the instruction text.
    /// </summary>
    private int[] EstimatePlayTime() {
        // Personality levels use a fixed estimate per id, and aptitude levels use their time limit
        // plus one minute; other level types add nothing.
        float minutes = 0f;
        foreach (var levelInfo in SessionInfo.instance.levels) {
            switch (levelInfo.type) {
            case LevelType.PERSONALITY:
                minutes += GlobalConsts.PERSONALITY_LEVEL_ESTIMATED_MINS[levelInfo.id];
                break;
            case LevelType.APTITUDE:
                minutes += (levelInfo.totalSeconds / 60f) + 1f; // add 1 minute for transition
                break;
            }
        }

        // Example: one aptitude level of 600 s gives 10 + 1 = 11; adding 5 makes 16.
        minutes += 5; // add 5 minutes for cushion

        // Continuing the example: 16 / 5 = 3.2, which rounds to 3 and gives 15. Math.Round uses
        // banker's rounding, so 22.5 / 5 = 4.5 gives 20, not 25.
        int playTime = (int)Math.Round(minutes / 5f) * 5;
        // The range is ±5 around the rounded value, clamped to at least 5 and 10, so the example
        // yields 10–20 minutes; with no levels, 5 / 5 = 1 gives 5–10.
        return new int[] { Mathf.Max(playTime - 5, 5), Mathf.Max(playTime + 5, 10) };
    }

    private IEnumerator ShowInstructions() {
        SCAPI.LogBoth("show_instruction");

        // The estimate needs SessionInfo.levels, which are filled during login, so this runs only
        // after a successful validation.
        int[] estimatedTimeRange = EstimatePlayTime();

        instructionDialog.gameObject.SetActive(true);
        // Desktop and mobile use different instruction texts, each pluralised by level count and
        // then formatted with the count and the low and high minutes.
        if (DeviceUtils.IsDesktopOS()) {

            string textToDisplay = I18n._n("msg", GlobalConsts.DESKTOP_INSTRUCTIONS_TEXT[0],
                                           GlobalConsts.DESKTOP_INSTRUCTIONS_TEXT[1], SessionInfo.instance.levels.Count);
            yield return StartCoroutine(instructionDialog.DisplayMessage(
                                            I18n.FormatString(textToDisplay, SessionInfo.instance.levels.Count, estimatedTimeRange[0], estimatedTimeRange[1])));
        } else {

            string textToDisplay = I18n._n("msg", GlobalConsts.INSTRUCTIONS_TEXT[0],
                                           GlobalConsts.INSTRUCTIONS_TEXT[1], SessionInfo.instance.levels.Count);
            yield return StartCoroutine(instructionDialog.DisplayMessage(
                                            I18n.FormatString(textToDisplay, SessionInfo.instance.levels.Count, estimatedTimeRange[0], estimatedTimeRange[1])));
        }

        SCAPI.LogBoth("dismiss_instruction");
    }

    /// <summary>
    /// Logs show and dismiss around the dialog; the choice goes to the caller through
    /// resultCallback.
    /// </summary>
    private IEnumerator ShowTerms(Action<bool> resultCallback) {
        SCAPI.LogBoth("show_terms_and_conditions");

        termsDialog.gameObject.SetActive(true);
        // The dialog text comes straight from the termsContent asset, the same text Start places
        // in termsText.
        yield return StartCoroutine(termsDialog.DisplayChoice(resultCallback, termsContent.text));

        SCAPI.LogBoth("dismiss_terms_and_conditions");
    }

    /// <summary>
    /// Intro animation, a pause of welcomeWait seconds, the dialog until OK, then the outro, all
    /// awaited in order.
    /// </summary>
    private IEnumerator ShowWelcomeScreen() {
        yield return StartCoroutine(levelAnimations.WelcomeScreenIntroAnimation());

        yield return new WaitForSeconds(welcomeWait);

        welcomeDialog.gameObject.SetActive(true);
        yield return StartCoroutine(welcomeDialog.DisplayMessage(I18n.FormatString(I18n._("msg", GlobalConsts.WELCOME_MESSAGE_TEXT), "Galvofen"), I18n._("btn", "OK")));

        yield return StartCoroutine(levelAnimations.WelcomeScreenOutroAnimation());
    }

    private IEnumerator ShowOutro() {
        yield return StartCoroutine(levelAnimations.OutroOutroAnimation());
    }

    /// <summary>
    /// Audio fade-out runs unawaited alongside the screen fade; the loading indicator appears only
    /// once the screen is dark.
    /// </summary>
    private IEnumerator AttemptToGoToAppropriateScene() {
        StartCoroutine(GameCommon.AudioUtils.FadeAudioOut(audioFadeOutSeconds));

        yield return StartCoroutine(screenFade.FadeOut());

        loadingIndicator.SetActive(true);

        // Go to
        // 1. Game Summary if all levels completed
        // 2. Current level if in progress
        // 3. Next level if none in progress

        string sceneName = null;
        // Example: a session with no level in progress goes to GetNextLevelId, and that level's
        // type decides whether the personality or the aptitude scene map is used.
        if (SessionInfo.instance.allLevelsCompleted) {
            sceneName = "GameSummary";
        } else if (SessionInfo.instance.levelInProgress != null) {
            SessionInfo.LevelInfo levelInfo = SessionInfo.instance.GetLevelInfo(SessionInfo.instance.levelInProgress.id);
            sceneName = levelInfo.type == LevelType.PERSONALITY
                ? GlobalConsts.PERSONALITY_LEVEL_ID_TO_SCENE[levelInfo.id]
                : GlobalConsts.APTITUDE_LEVEL_ID_TO_SCENE[levelInfo.id];
        } else {
            var levelInfo = SessionInfo.instance.GetLevelInfo(SessionInfo.instance.GetNextLevelId());
            if (levelInfo.type == LevelType.PERSONALITY) {
                sceneName = GlobalConsts.PERSONALITY_LEVEL_ID_TO_SCENE[levelInfo.id];
            } else {
                sceneName = GlobalConsts.APTITUDE_LEVEL_ID_TO_SCENE[levelInfo.id];
            }
        }

        // Yielding the async operation keeps this coroutine alive until the new scene loads and
        // replaces this one.
        yield return SceneManager.LoadSceneAsync(sceneName);
    }

    /// <summary>
    /// Returns null when the key is absent or its value is null, and callers treat that as "use
    /// device time".
    /// </summary>
    private DateTime? GetServerTime(IDictionary dictResponse) {
        if ( dictResponse.Contains(SESSION_START_TIME_KEY)
             && dictResponse[SESSION_START_TIME_KEY] != null ) {

            // The value is converted to text and parsed with DateTime.Parse, which uses the
            // current culture and throws on text it cannot read.
            string strTimestamp = dictResponse[SESSION_START_TIME_KEY].ToString();
            return DateTime.Parse(strTimestamp);
        }
        return null;
    }
}
