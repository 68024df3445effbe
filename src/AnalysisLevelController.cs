/*
 * Runs one timed numerical-reasoning chart level as a single long coroutine. Start builds the
 * timer and item buffer from the saved level state, then launches Sequence under
 * SequenceErrorHandler, which turns any thrown exception into a support message. Sequence
 * downloads chart images through AptitudeImageDownloader and, for new sessions only, runs the
 * practice questions with their instructions. It then loops over ItemBuffer items until they are
 * completed or the timer runs out. Each item fades in through ItemIn, waits for OnConfirmPressed
 * to set answerConfirmed, and is passed on with itemBuffer.Answer. Answer-modal, help and error
 * events set shared flags, and ShouldInputBeEnabled combines them to decide whether the modal and
 * help button accept input.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.IO.IsolatedStorage;

using GameCommon;
using GameCommon.Aptitude;
using GameCommon.Dialogs;

using GameMetricsApi;

using TMPro;

using UnityEngine;
using UnityEngine.Assertions;
using UnityEngine.Networking;
using UnityEngine.UI;

#pragma warning disable 618

public class AnalysisLevelController : AptitudeGameLevel
{
    [Header("Settings")]
    public float introFadeTime = 1.0f;
    public float outroFadeTime = 1.0f;
    public float itemTransitionTime = 0.5f;
    public float chartTransitionTime = 0.5f;
    const float DIM_AMOUNT = 0.5f;
    [Multiline]
    public string englishOnlyMessage = "Please note, this part of the assessment is only available in English.";
    public string practiceTimerLabel = "(No time limit)";

    public float audioFadeInSec  = 1.0f;
    public float audioFadeOutSec = 1.0f;
    [Range(0f, 1f)]
    public float backgroundVolume = 1.0f;

    public AnalysisExampleQuestion[] practiceQuestions;

    [Header("Object References")]
    public Image chartImage;
    public TextWrapper questionText;
    public TextWrapper timerText;
    public ProgressIndicator timerProgress;
    public UIAlphaThrob timerAnim;
    public TextWrapper itemNumberText;
    public ProgressIndicator itemNumberProgress;

    public ProgressIndicator imageDownloadProgress;

    public Button confirmButton;
    public Modal answerModal;
    public GameObject[] answerButtons;

    public MessageDialog messageDialog;
    public MessageDialog startPracticeDialog;
    public YesNoDialog repeatPracticeDialog;

    public Button helpButton;
    public InstructionController mobileInstructions;
    public InstructionController desktopInstructions;

    public UIDimmable[] instructionsBackground;
    public UIDimmable[] instructionsGui;

    public ScreenFade screenFade;

    public GameObject itemLoadingIndicator;
    public GameObject sceneLoadingIndicator;


    [Header("Audio")]
    public SimpleAudioManager audioManager;
    public AudioClip backgroundSound;

    /// <summary>
    /// Evaluates to 2.91 (355 / 121.8 = 2.9146, rounded to two places). SetImageFromBytes logs any
    /// chart whose rounded width/height ratio is more than 0.1 away from this value, but still
    /// displays it.
    /// </summary>
    private readonly double targetImageRatio = Math.Round(355.0/(355.0 - 233.2), 2);

    IAPI api;

    TimeLimit timer;
    /// <summary>
    /// Null until an option is picked. The answer loops read .Value only after answerConfirmed is
    /// set, and OnConfirmPressed sets that only when this is non-null.
    /// </summary>
    int? selectedAnswer = null;

    bool shouldResume = false;
    bool showingHelp = false;
    bool showingError = false;
    bool answerConfirmed = false;

    ItemBuffer<NumericalReasoningChartQuestion, int> itemBuffer;

    /// <summary>
    /// Stem id of the chart currently on screen. ItemIn swaps and fades the chart only when an
    /// item's stemId differs from this value.
    /// </summary>
    int lastChartId = 0;

    AptitudeImageDownloader imageDownloader;
    /// <summary>
    /// True only while Sequence runs the download loop, so Update drives the download progress bar
    /// only during that time.
    /// </summary>
    bool isDownloadingImages;
    
    /// <summary>
    /// A single texture reused for every chart; LoadImage replaces its contents and size on each
    /// call.
    /// </summary>
    private Texture2D imageTexture;

    public override void Start()
    {
        base.Start();

        LevelStartInfo lsInfo = GetLevelStartInfo();

        // Built from the level's total seconds and, when resuming, from the stored start time.
        timer = lsInfo.timeLimit;

        imageDownloader = gameObject.AddComponent<AptitudeImageDownloader>();

        answerModal.onOptionSelectedEvent += OnOptionSelected;
        answerModal.onModalOpenEvent += OnOptionMenuOpened;
        answerModal.onModalCloseEvent += OnOptionMenuClosed;

        confirmButton.onClick.AddListener(OnConfirmPressed);

        api = GetApi();
        shouldResume = lsInfo.resuming;

        // The starting item number is the count already answered; for example, 20 total items with
        // 5 remaining begins at 15. ShowError is the buffer's error callback, so buffer errors
        // raise showingError and pause input in the answer loops.
        itemBuffer = new ItemBuffer<NumericalReasoningChartQuestion, int>(
            api,
            levelId,
            ShowError,
            LevelUtils.ReturnToTitleScreen,
            StartCoroutine,
            new NumericalReasoningChartQuestionFactory(),
            lsInfo.totalItems - lsInfo.itemsRemaining,
            lsInfo.totalItems,
            SessionInfo.instance.supportEmail,
            SCConnectivityChecker.instance.StartChecks
        );

        // Sequence runs inside the handler so that an exception anywhere in the level is logged
        // and reported as code U001.
        StartCoroutine(SequenceErrorHandler());
    }

    string FormatTimerText(int minutes, int seconds) => I18n.FormatString("{0:d2}:{1:d2}", true, minutes, seconds);

    public void Update()
    {
        if(timer.started && !timer.stopped)
        {
            // The cast applies to timeLeft before the division, so 125.7 seconds displays as
            // 02:05.
            timerText.text = FormatTimerText((int) timer.timeLeft / 60, (int) timer.timeLeft % 60);
            timerProgress.progress = timer.progress;
        }

        if (isDownloadingImages)
        {
            // Both counters are floats, so this gives a true fraction; for example, 3 of 12 images
            // gives 0.25.
            imageDownloadProgress.progress = imageDownloader.currentImageBeingDownloaded /
                                             imageDownloader.totalImagesToDownload;
        }
    }

    /// <summary>
    /// Called by the answer modal and ignored while input is gated. A null index clears the
    /// selection without logging, which leaves confirm with nothing to accept.
    /// </summary>
    public void OnOptionSelected(int? optionIndex)
    {
        if(!ShouldInputBeEnabled())
        {
            return;
        }

        selectedAnswer = optionIndex;

        if(selectedAnswer != null)
        {
            api.Log("answer_pressed", levelId, selectedAnswer.Value);
        }
    }

    /// <summary>
    /// Refreshes the gating before deciding whether to log, so the modal and help button reflect
    /// the current flags whenever the menu opens or closes.
    /// </summary>
    public void OnOptionMenuOpened()
    {

        UpdateInputEnabledState();

        if(!ShouldInputBeEnabled())
        {
            return;
        }

        api.Log("answer_menu_open", levelId);
    }

    public void OnOptionMenuClosed()
    {

        UpdateInputEnabledState();

        if(!ShouldInputBeEnabled())
        {
            return;
        }

        api.Log("answer_menu_closed", levelId);
    }

    /// <summary>
    /// Only a press made while input is enabled and an answer is selected counts. Setting
    /// answerConfirmed releases the answer loop that Sequence is waiting in.
    /// </summary>
    public void OnConfirmPressed()
    {
        if(ShouldInputBeEnabled() && selectedAnswer != null)
        {
            api.Log("ok_pressed", levelId);

            answerConfirmed = true;
            answerModal.HideModalWindow();
        }
    }

    /// <summary>
    /// Closing the modal and gating input stop answers from being chosen while help is shown.
    /// Sequence also waits for showingHelp to clear before it fades out.
    /// </summary>
    public void OnHelpStarted()
    {
        showingHelp = true;
        answerModal.HideModalWindow();
        UpdateInputEnabledState();
    }

    public void OnHelpFinished()
    {
        showingHelp = false;
        UpdateInputEnabledState();
    }

    /// <summary>
    /// Fades every dimmable together from fr to to over a fixed half second, one step per physics
    /// tick. The transition-time settings do not apply to this fade.
    /// </summary>
    IEnumerator LerpDimmables(UIDimmable[] dims, float fr, float to)
    {
        foreach(float t in LerpUtils.LerpOverTime(1f / 2f))
        {
            foreach(UIDimmable dim in dims)
            {
                dim.dimAmount = Mathf.Lerp(fr, to, t);
            }

            yield return new WaitForFixedUpdate();
        }
    }

    IEnumerator Dim(UIDimmable[] dimmables)
    {
        yield return LerpDimmables(dimmables, 0f, DIM_AMOUNT);
    }

    IEnumerator UnDim(UIDimmable[] dimmables)
    {
        yield return LerpDimmables(dimmables, DIM_AMOUNT, 0f);
    }

    /// <summary>
    /// Decodes image bytes into the chart sprite. A failed decode throws ArgumentException, which
    /// ItemIn catches and turns into error 102; a wrong aspect ratio is only logged.
    /// </summary>
    void SetImageFromBytes(byte[] responseBytes)
    {
        if (imageTexture == null)
        {
            imageTexture = new Texture2D(0, 0, TextureFormat.RGBA32, false);
        }

        bool loadedImage = imageTexture.LoadImage(responseBytes);
        if (!loadedImage)
        {
            throw new ArgumentException("Image couldn't be loaded to texture");
        }

        // Uses a bottom-left pivot and the texture's full size.
        Sprite image = Sprite.Create(imageTexture, new Rect(0, 0, imageTexture.width, imageTexture.height), new Vector2(0f, 0f));

        double imageRatio = Math.Round(image.bounds.size.x / image.bounds.size.y, 2);
        
        if (Math.Abs(imageRatio - targetImageRatio) > 0.1)
        {
            var imageException = new ArgumentException(
                $"Image failed to load, due to it being the incorrect proportions, x: {image.bounds.size.x * 100}, y: {image.bounds.size.y * 100}");
            Debug.LogException(imageException);
        }

        chartImage.sprite = image;
    }

    /// <summary>
    /// Clears the selection and resets the answer options first, so a confirm left over from the
    /// previous item cannot carry over. The chart block runs only when stemId changes. It fades the
    /// old chart out (skipped when fadeIn is false), sets the override sprite or decodes the
    /// downloaded bytes, fades the chart back in and records the new stem. The question text fades
    /// in last.
    /// </summary>
    IEnumerator ItemIn(NumericalReasoningChartQuestion numericalChart, Sprite chartImageOverride = null, bool fadeIn = true)
    {
        selectedAnswer = null;
        answerConfirmed = false;

        questionText.text = numericalChart.questionText;

        ResetAnswerModal(numericalChart.options);

        if(numericalChart.stemId != lastChartId)
        {
            if(fadeIn)
            {
                foreach(float t in LerpUtils.LerpOverTime(chartTransitionTime / 2f))
                {
                    chartImage.SetFade(Mathf.Lerp(1f, 0f, t));

                    yield return new WaitForFixedUpdate();
                }

            }

            if(chartImageOverride != null)
            {
                chartImage.sprite = chartImageOverride;
            }
            else
            {
                bool error = false;

                Dictionary<int, byte[]> sprites = imageDownloader.spritesDictionary;


                // A missing key and a null entry both count as missing. The downloader stores
                // entries only for stems it finished before stopping.
                if(sprites.ContainsKey(numericalChart.stemId) && sprites[numericalChart.stemId] != null)
                {
                    byte[] responseBytes = sprites[numericalChart.stemId];

                    try
                    {
                        SetImageFromBytes(responseBytes);
                    }
                    catch(ArgumentException exception)
                    {
                        Debug.LogException(exception);
                        error = true;
                    }
                }
                else
                {
                    Debug.LogError($"Image at {numericalChart.stemId} is not in dictionary");
                    error = true;
                }

                if(error)
                {
                    string missingEmailString = I18n._("msg","There was an issue loading the required data (L{0}). Please contact the support email address provided in your invitation.", false);
                    string filledEmailString = I18n._("msg","There was an issue loading the required data (L{0}). Please contact support on {1}.", false);
                    // Uses the generic wording when no support address is set. Codes 101 and U001
                    // follow the same pattern.
                    string errorMessage = String.IsNullOrEmpty(SessionInfo.instance.supportEmail) ? String.Format(missingEmailString, "102") :
                    String.Format(filledEmailString, "102", SessionInfo.instance.supportEmail);

                    yield return StartCoroutine(DisplayErrorAndReturnToTitleScreen(errorMessage));
                }
            }

            foreach(float t in LerpUtils.LerpOverTime(chartTransitionTime / 2f))
            {
                chartImage.SetFade(Mathf.Lerp(0f, 1f, t));

                yield return new WaitForFixedUpdate();
            }

            lastChartId = numericalChart.stemId;
        }

        foreach(float t in LerpUtils.LerpOverTime(itemTransitionTime / 2f))
        {
            questionText.SetFade(Mathf.Lerp(0f, 1f, t));

            yield return new WaitForFixedUpdate();
        }
    }

    IEnumerator ItemOut()
    {
        selectedAnswer = null;
        answerConfirmed = false;

        foreach(float t in LerpUtils.LerpOverTime(itemTransitionTime / 2f))
        {
            questionText.SetFade(Mathf.Lerp(1f, 0f, t));

            yield return new WaitForFixedUpdate();
        }
    }

    /// <summary>
    /// One of three flags that ShouldInputBeEnabled combines. Sequence clears this one between
    /// items, while help and error dialogs set their own flags, so any one of the three can block
    /// input.
    /// </summary>
    bool inputAllowedByDefault = true;
    void AllowInputByDefault()
    {
        inputAllowedByDefault = true;
        UpdateInputEnabledState();
    }

    void DisallowInputByDefault()
    {
        inputAllowedByDefault = false;
        UpdateInputEnabledState();
    }

    bool ShouldInputBeEnabled() => inputAllowedByDefault && !showingHelp && !showingError;
    /// <summary>
    /// Pushes the combined state to the answer modal and help button. Every flag change must be
    /// followed by this call, or the UI keeps its old state.
    /// </summary>
    void UpdateInputEnabledState()
    {
        bool enabled = ShouldInputBeEnabled();

        answerModal.interactable = enabled;
        helpButton.interactable = enabled;
    }

    /// <summary>
    /// Shows a 1-based count clamped to 1..total. Index 0 of 10 gives "Question 1/10" with 0.1
    /// progress, and index 10 of 10 still shows 10/10.
    /// </summary>
    void UpdateItemNumberText(int index, int total)
    {
        itemNumberText.text = I18n.FormatString("Question {0}/{1}", true, Mathf.Clamp(index + 1, 1, total), total);
        itemNumberProgress.progress = Mathf.Clamp01((float) (index + 1) / (float) total);
    }

    IEnumerator WithLoadingIndicator(IEnumerator coroutine)
    {
        itemLoadingIndicator.SetActive(true);
        yield return StartCoroutine(coroutine);
        itemLoadingIndicator.SetActive(false);
    }

    /// <summary>
    /// Passed to ItemBuffer as its error display. While showingError is raised, the answer loops
    /// turn input off; the final refresh restores the gated state once the dialog closes.
    /// </summary>
    IEnumerator ShowError(string message)
    {
        showingError = true;
        yield return StartCoroutine(messageDialog.DisplayMessage(message));
        showingError = false;
        UpdateInputEnabledState();
    }

    /// <summary>
    /// Enables one button per option, in order, and hides the rest. For example, with 5 buttons and
    /// 3 options, buttons 3 and 4 are hidden.
    /// </summary>
    void ResetAnswerModal(List<string> answerOptions)
    {
        answerModal.ResetTriggerAndModal();

        for(int i = 0; i < answerButtons.Length; i++)
        {
            if(i < answerOptions.Count)
            {
                answerButtons[i].SetActive(true);
                answerButtons[i].GetComponentInChildren<TextWrapper>(true).text = answerOptions[i];
            }
            else
            {
                answerButtons[i].SetActive(false);
            }
        }
    }

    /// <summary>
    /// Captures any exception thrown by Sequence, logs it, and passes code U001 to
    /// DisplayErrorAndReturnToTitleScreen.
    /// </summary>
    IEnumerator SequenceErrorHandler()
    {
        Exception exceptionThrown = null;

        yield return CoroutineUtils.StartCoroutine(this, Sequence(), (exception) =>
        {
            exceptionThrown = exception;
        });

        if(exceptionThrown != null)
        {
            string missingEmailString = I18n._("msg", "An error has occurred (code {0}). Please contact the support email address provided in your invitation.", false);
            string filledEmailString = I18n._("msg","An error has occurred (code {0}). Please contact support on {1}.", false);

            string errorMessage = String.IsNullOrEmpty(SessionInfo.instance.supportEmail) ?
                String.Format(missingEmailString, "U001") :
                String.Format(filledEmailString, "U001", SessionInfo.instance.supportEmail);

            Debug.LogException(exceptionThrown);

            yield return StartCoroutine(DisplayErrorAndReturnToTitleScreen(errorMessage));
        }
    }

    /// <summary>
    /// Runs the whole level in order: reset the UI, level start, image download, practice (new
    /// sessions only), buffered items, then level end. Input stays gated off except while waiting
    /// for an answer.
    /// </summary>
    IEnumerator Sequence()
    {
        DisallowInputByDefault();

        itemNumberText.text = string.Empty;
        itemNumberProgress.progress = 0f;

        chartImage.sprite = null;
        chartImage.SetFade(0f);

        timerText.text = string.Empty;
        timerProgress.progress = 0f;

        questionText.text = string.Empty;
        questionText.SetFade(0f);

        selectedAnswer = null;
        answerConfirmed = false;

        yield return StartCoroutine(DoLevelStart());

        yield return StartCoroutine(AudioUtils.FadeAudioIn(audioFadeInSec));

        yield return StartCoroutine(messageDialog.DisplayMessage("Additional data needs to be downloaded for this task, depending on your internet connection, this may take a few minutes"));

        //Downloading images
        imageDownloadProgress.gameObject.SetActive(true);

        SessionInfo.LevelInfo levelInfo = SessionInfo.instance.GetLevelInfo(levelId);

        //Some levels have a large number of items but actually only have a handful of images, therefore precursory items are used for the preload
        Dictionary<int, NumericalReasoningChart> precursoryItems = levelInfo.precursoryItemInfo;

        //This is for response errors, and they need to be handled in a different way
        bool responseError = false;
        bool connectivityError = false;

        isDownloadingImages = true;
        // Repeats the whole download while the downloader reports a connectivity error, showing a
        // connection message each time if LevelErrorDialog exists. Images already saved to disk
        // are reused on each retry.
        do
        {
            // Reset on each pass because the callback only ever sets it to true. responseError is
            // never reset, so once set it stays set.
            connectivityError = false;
            yield return StartCoroutine(imageDownloader.DownloadImagesForPrecursoryItems(precursoryItems, levelId, GetApi(), 
                () => { responseError = true; }, () => { connectivityError = true; } ));

            if (connectivityError)
            {
                string singleMessage = I18n._("msg", "Please check your internet connection", false);

                if(LevelErrorDialog != null)
                {
                    yield return StartCoroutine(LevelErrorDialog.DisplayMessage(singleMessage));
                }
            }

        } while (connectivityError);
       
        isDownloadingImages = false;
        imageDownloadProgress.gameObject.SetActive(false);

        // A server or data error ends the level with code 101 instead of retrying.
        if (responseError)
        {
            string missingEmailString = I18n._("msg", "There was an error downloading the required data ({0}). Please contact the support email address provided in your invitation.", false);
            string filledEmailString = I18n._("msg", "There was an error downloading the required data ({0}). Please contact support on {1}.", false);

            string errorMessage = String.IsNullOrEmpty(SessionInfo.instance.supportEmail) ?
                String.Format(missingEmailString, "101") :
                String.Format(filledEmailString , "101", SessionInfo.instance.supportEmail);

            yield return StartCoroutine(DisplayErrorAndReturnToTitleScreen(errorMessage));
        }

        yield return StartCoroutine(AudioUtils.FadeAudioOut(audioFadeOutSec));

        if (backgroundSound != null)
        {
            audioManager.PlayFancy(backgroundSound, backgroundVolume, true);
        }

        yield return StartCoroutine(CoroutineUtils.WhileAny(this,
            AudioUtils.FadeAudioIn(audioFadeInSec),
            screenFade.FadeIn()));

        // A resumed session skips the start log, the language notice, practice and Begin, and
        // continues the buffer from where it stopped.
        if(!shouldResume)
        {
            LogStartOfAptitudeLevel();

            // Any locale not prefixed with "en_" gets the English-only notice.
            if(!I18n.currentLocale.StartsWith("en_"))
            {
                yield return StartCoroutine(messageDialog.DisplayMessage(englishOnlyMessage));
            }

            yield return StartCoroutine(CoroutineUtils.WhileAny(this,
                Dim(instructionsBackground),
                Dim(instructionsGui)));

            // Repeats the instructions and the practice set until the player declines the repeat
            // dialog, because donePractising is set to the negation of the choice.
            bool donePractising = false;
            do
            {
                // Instructions
                InstructionController instructions = DeviceUtils.IsDesktopOS() ? desktopInstructions : mobileInstructions;
                
                if (instructions != null) {
                    yield return StartCoroutine(
                        instructions.ShowInstructions(levelId, 0)
                    );
                }

                yield return StartCoroutine(
                    startPracticeDialog.DisplayMessage()
                );

                api.Log("practicestart", levelId);

                // Instructions
                yield return StartCoroutine(
                    UnDim(instructionsGui)
                );

                timerText.text = practiceTimerLabel;
                timerProgress.progress = 1f;

                for (int practiceNum = 0; practiceNum < practiceQuestions.Length; ++practiceNum) {
                    AnalysisExampleQuestion practiceQuestion = practiceQuestions[practiceNum];

                    UpdateItemNumberText(practiceNum, practiceQuestions.Length);

                    yield return StartCoroutine(
                        ItemIn(practiceQuestion.item, practiceQuestion.chartImage, practiceNum != 0)
                    );

                    api.Log("practice_item", levelId);

                    AllowInputByDefault();

                    // Polls once per physics tick. Practice has no timer, so only a confirm ends
                    // this wait, and error dialogs pause input until they close.
                    while(!answerConfirmed)
                    {
                        if(showingError)
                        {
                            DisallowInputByDefault();

                            yield return new WaitUntil(() => !showingError);

                            AllowInputByDefault();
                        }

                        yield return new WaitForFixedUpdate();
                    }

                    DisallowInputByDefault();

                    // Practice responses are logged but never sent to the item buffer.
                    api.Log("practice_response", levelId, selectedAnswer.Value);

                    InstructionController answerInstructions = DeviceUtils.IsDesktopOS()
                        ? practiceQuestion.answerDesktopInstructions
                        : practiceQuestion.answerMobileInstructions;

                    yield return StartCoroutine(
                        answerInstructions.ShowInstructions(levelId, 0)
                    );

                    yield return StartCoroutine(
                        ItemOut()
                    );
                }

                api.Log("practicefinished", levelId);

                timerText.text = string.Empty;
                timerProgress.progress = 0f;

                yield return StartCoroutine(
                    Dim(instructionsGui)
                );
                
                yield return StartCoroutine(repeatPracticeDialog.DisplayChoice((c) => donePractising = !c));
                api.Log(donePractising ? "repeat_instructions_no" : "repeat_instructions_yes", levelId);
            }
            while(!donePractising);

            yield return StartCoroutine(CoroutineUtils.WhileAny(this,
                UnDim(instructionsBackground),
                UnDim(instructionsGui)));

            // Begin loads the first items behind the loading spinner. The timer starts only after
            // Begin finishes.
            yield return StartCoroutine(WithLoadingIndicator(itemBuffer.Begin()));

            timer.StartTimer();
            api.Log("timer_started", levelId);

            // Clears any confirm left over from the last practice item.
            answerConfirmed = false;
            selectedAnswer = null;
        }
        else
        {
            yield return StartCoroutine(WithLoadingIndicator(itemBuffer.Resume()));
        }

        //We set this so that the chart doesn't get resolved in item in as it is the first question
        lastChartId = -999;

        while(!itemBuffer.itemsCompleted)
        {
            NumericalReasoningChartQuestion numericalReasoningChart = itemBuffer.currentItem;

            UpdateItemNumberText(itemBuffer.itemNumber, itemBuffer.totalItems);

            yield return StartCoroutine(ItemIn(numericalReasoningChart));

            api.Log("item", levelId, numericalReasoningChart.id);

            AllowInputByDefault();

            // Waits for a confirmed answer or for the timer to expire. Expiry logs the level end
            // and leaves answerConfirmed false.
            while(!answerConfirmed)
            {
                if(showingError)
                {
                    DisallowInputByDefault();

                    yield return new WaitUntil(() => !showingError);

                    AllowInputByDefault();
                }

                if(timer.elapsed)
                {
                    LogEndOfAptitudeLevel();

                    break;
                }

                yield return new WaitForFixedUpdate();
            }

            // An unconfirmed exit means time ran out, so this item is not answered.
            if(!answerConfirmed)
            {
                break;
            }

            DisallowInputByDefault();

            api.Log("item_response", levelId, selectedAnswer.Value);

            itemBuffer.Answer(selectedAnswer.Value);

            yield return StartCoroutine(ItemOut());

            // The end is logged before Advance when the answered item is the last one. The check
            // after Advance logs it only when items completed with itemNumber still below
            // totalItems.
            if(itemBuffer.isLastItem)
            {
                LogEndOfAptitudeLevel();
            }

            yield return StartCoroutine(WithLoadingIndicator(itemBuffer.Advance()));

            if(itemBuffer.itemsCompleted)
            {
                if(itemBuffer.itemNumber < itemBuffer.totalItems) LogEndOfAptitudeLevel();

                break;
            }
        }

        DisallowInputByDefault();

        // Chooses the outcome log. On timeout, timerAnim is enabled so the timer throbs.
        if(timer.elapsed)
        {
            api.Log("time_elapsed", levelId);
            timerAnim.enabled = true;
        }
        else
        {
            api.Log("items_complete", levelId);
        }

        timer.StopTimer();
        api.Log("timer_stopped", levelId);

        yield return StartCoroutine(WithLoadingIndicator(itemBuffer.End()));

        // The fade-out waits until any open help has closed.
        while(showingHelp)
        {
            yield return new WaitForFixedUpdate();
        }

        yield return StartCoroutine(CoroutineUtils.WhileAny(this,
            AudioUtils.FadeAudioOut(audioFadeOutSec),
            screenFade.FadeOut()));

        // Reports a fixed score of 1000 for completion, whatever the answers were.
        List<SessionInfo.LevelScoreItem> scoreItems = new List<SessionInfo.LevelScoreItem>
        {
            new SessionInfo.LevelScoreItem
            {
                name = I18n._("lbl", "Task Complete", false),
                quantityHundredths = null,
                score = 1000
            }
        };

        yield return StartCoroutine(DoLevelEnd(sceneLoadingIndicator, scoreItems));
    }
}
