/*
 * Runs one timed aptitude level. Start builds an item buffer from the level start info and
 * launches SequenceErrorHandler. That method runs Sequence and turns any exception into an error
 * message and a return to the title screen. Sequence fades the level in, then either shows the
 * instructions or resumes the buffer. It then loops over the items: show the current item, wait
 * for a confirmed answer or for the timer to run out, submit the answer, hide the item and
 * advance. UI callbacks write the shared flags selectedAnswer, answerConfirmed and showingHelp,
 * and ShowError writes showingError; the loop polls all of these. After the loop, Sequence stops
 * the timer, ends the buffer, waits for help to close, fades out and reports a fixed score.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class StickyNotesLevelController : AptitudeGameLevel
{
    public float audioFadeOutSecs;
    public float itemFadeTime;

    [Header("Object references")]
    public GameCommon.TextWrapper timerText;
    public GameCommon.TextWrapper itemNumberText;
    public GameObject sceneLoadingIndicator;
    public GameObject okButton;
    public GameObject itemLoadingIndicators;
    public UnityEngine.UI.Image introImage;
    public UnityEngine.UI.Image outroImage;
    public GameCommon.UIAnimateGraphicColor timerTextFlash;
    public CanvasGroup itemGroup;
    public InstructionController instructionsController;
    public InstructionController desktopInstructionsController;
    public GameObject[] questionScreens;
    public GameObject[] answerButtons;
    public UnityEngine.UI.Button helpButton;
    public GameCommon.ScreenFade screenFade;
    public GameCommon.Dialogs.MessageDialog messageDialog;

    [Header("Sound")]
    public AudioClip backgroundSound;
    [Range(0f, 1f)]
    public float backgroundVolume;
    public GameCommon.SimpleAudioManager audioManager;

    private GameMetricsApi.IAPI api;
    private GameCommon.TimeLimit timer;
    private bool shouldResume;
    private bool answerConfirmed;
    private int? selectedAnswer;
    private bool showingHelp;
    private bool showingError;
    private GameCommon.Aptitude.ItemBuffer<GameCommon.Aptitude.AbstractReasoningSequence, int> itemBuffer;

    public override void Start()
    {
        base.Start();

        api = SCAPI.aptitudeInstance;
        AptitudeGameLevel.LevelStartInfo levelStartInfo = GetLevelStartInfo();
        timer = levelStartInfo.timeLimit;
        shouldResume = levelStartInfo.resuming;

        // The number of items already done becomes the starting position, so a resumed level
        // continues where it left off. For example, 20 total items with 5 remaining starts at 15.
        // ShowError, ReturnToTitleScreen and StartCoroutine are passed in so the buffer can report
        // errors and run coroutines on this object.
        itemBuffer = new GameCommon.Aptitude.ItemBuffer<GameCommon.Aptitude.AbstractReasoningSequence, int>(
            api,
            levelId,
            ShowError,
            LevelUtils.ReturnToTitleScreen,
            StartCoroutine,
            new GameCommon.Aptitude.AbstractReasoningSequenceFactory(),
            levelStartInfo.totalItems - levelStartInfo.itemsRemaining,
            levelStartInfo.totalItems,
            SessionInfo.instance.supportEmail,
            SCConnectivityChecker.instance.StartChecks
        );

        UpdateItemNumberText();
        SetTimerText();

        // A zero-length CrossFadeAlpha makes the outro image transparent at once.
        outroImage.CrossFadeAlpha(0.0f, 0.0f, true);
        outroImage.gameObject.SetActive(false);
        introImage.gameObject.SetActive(true);
        okButton.gameObject.SetActive(false);

        // Answers stay locked and items stay invisible until ShowItems fades in the first item.
        DisableInput();
        itemGroup.alpha = 0.0f;

        StartCoroutine(SequenceErrorHandler());
    }

    private void SetTimerText()
    {
        // Splits the remaining seconds into minutes and seconds, truncating the fractions: 125.7
        // seconds shows as 02:05.
        timerText.text = GameCommon.I18n.FormatString("{0:d2}:{1:d2}", (int)(timer.timeLeft / 60), (int)(timer.timeLeft % 60));
    }

    private void Update()
    {
        SetTimerText();
    }

    /// <summary>
    /// ResetButtons clears every highlight first, so at most one answer is highlighted. Pressing
    /// the already selected answer deselects it and hides OK. Pressing any other answer selects
    /// that one instead. Comparing a null selection with an int is false, so the first press always
    /// selects.
    /// </summary>
    public void AnswerSelected(int answer)
    {
        api.Log("answer_pressed", levelId, answer);

        ResetButtons();

        if (selectedAnswer == answer)
        {
            selectedAnswer = null;
            okButton.SetActive(false);
            answerButtons[answer].GetComponent<StickyNotesAnswerButton>().SetNormal();
        }
        else
        {
            selectedAnswer = answer;
            okButton.SetActive(true);
            answerButtons[answer].GetComponent<StickyNotesAnswerButton>().SetHighlighted();
        }
    }

    public void OnHelpStart()
    {
        showingHelp = true;

        DisableInput();
    }

    /// <summary>
    /// Input is re-enabled whether or not it was enabled before help opened.
    /// </summary>
    public void OnHelpEnd()
    {
        showingHelp = false;

        EnableInput();
    }

    /// <summary>
    /// The press is logged even when no answer is chosen, but without a selection nothing else
    /// happens. Setting answerConfirmed releases the wait loop in Sequence.
    /// </summary>
    public void AnswerConfirmed()
    {
        api.Log("ok_pressed", levelId, null);

        if (selectedAnswer == null)
        {
            return;
        }

        answerConfirmed = true;

        DisableInput();
    }

    private void UpdateItemNumberText()
    {
        // itemNumber + 1 is clamped so the label stays between 1 and totalItems: with 20 items,
        // itemNumber 20 still shows 20/20.
        itemNumberText.text = GameCommon.I18n.FormatString(
            GameCommon.I18n._("lbl", "Question {0}/{1}"),
            Mathf.Clamp(itemBuffer.itemNumber + 1, 1, itemBuffer.totalItems),
            itemBuffer.totalItems
        );
    }

    private void EnableInput()
    {
        foreach (var button in answerButtons)
        {
            button.GetComponent<Button>().interactable = true;
        }

        okButton.GetComponent<Button>().interactable = true;
    }

    private void DisableInput()
    {
        foreach (var button in answerButtons)
        {
            button.GetComponent<Button>().interactable = false;
        }

        okButton.GetComponent<Button>().interactable = false;
    }

    private void ResetButtons()
    {
        foreach (var button in answerButtons)
        {
            button.GetComponent<StickyNotesAnswerButton>().SetNormal();
        }
    }

    private IEnumerator HideItems()
    {
        DisableInput();
        // Fades from the current alpha, so a group that is only partly visible reaches zero
        // sooner. Max keeps the alpha from going negative.
        float startAlpha = itemGroup.alpha;
        foreach (float v in GameCommon.LerpUtils.LerpOverTime(itemFadeTime))
        {
            itemGroup.alpha = Mathf.Max(startAlpha - v, 0f);
            yield return new WaitForFixedUpdate();
        }
    }

    private IEnumerator ShowItems()
    {
        foreach (float v in GameCommon.LerpUtils.LerpOverTime(itemFadeTime))
        {
            itemGroup.alpha = v;
            yield return new WaitForFixedUpdate();
        }
        // Answers become clickable only after the fade-in finishes.
        EnableInput();
    }

    private IEnumerator ItemIn(GameCommon.Aptitude.AbstractReasoningStep[] questionSymbols, int missingIndex, GameCommon.Aptitude.AbstractReasoningStep[] answerSymbols)
    {
        itemLoadingIndicators.SetActive(true);

        selectedAnswer = null;
        answerConfirmed = false;

        // Question symbols
        for (int i = 0; i < questionScreens.Length; i++)
        {
            questionScreens[i].gameObject.SetActive(true);
            questionScreens[i].GetComponent<AbstractItemDisplay>().ShowSymbols(questionSymbols[i]);
        }

        // Answer symbols

        for (int i = 0; i < answerButtons.Length; i++)
        {
            // Buttons beyond the number of choices are hidden: 6 buttons with 4 choices hide the
            // last 2.
            if (i < answerSymbols.Length)
            {
                answerButtons[i].gameObject.SetActive(true);
                answerButtons[i].GetComponent<AbstractItemDisplay>().ShowSymbols(answerSymbols[i]);
            }
            else
            {
                answerButtons[i].SetActive(false);
            }
        }

        itemLoadingIndicators.SetActive(false);
        yield return new WaitForFixedUpdate();
        yield return StartCoroutine(ShowItems());
    }

    private IEnumerator ItemOut()
    {
        yield return StartCoroutine(HideItems());
        ResetButtons();
    }

    private IEnumerator WithLoadingIndicator(IEnumerator coroutine)
    {
        itemLoadingIndicators.SetActive(true);

        yield return StartCoroutine(coroutine);

        itemLoadingIndicators.SetActive(false);
    }

    /// <summary>
    /// While showingError is true, the wait loop in Sequence locks input. The extra frame delays
    /// clearing the flag until after the dialog has closed.
    /// </summary>
    private IEnumerator ShowError(string message)
    {
        showingError = true;
        yield return StartCoroutine(messageDialog.DisplayMessage(message));
        yield return null;
        showingError = false;
    }

    private IEnumerator SequenceErrorHandler()
    {
        System.Exception exceptionThrown = null;

        // CoroutineUtils reports an exception through the callback instead of throwing it here.
        // The U001 message mentions the support email only when one is set.
        yield return GameCommon.CoroutineUtils.StartCoroutine(this, Sequence(), exception => exceptionThrown = exception);
        if (exceptionThrown != null)
        {
            string errorMessage = string.IsNullOrEmpty(SessionInfo.instance.supportEmail)
                ? string.Format(GameCommon.I18n._("msg", "An error has occurred (code {0}). Please contact the support email address provided in your invitation."), "U001")
                : string.Format(GameCommon.I18n._("msg", "An error has occurred (code {0}). Please contact support on {1}."), "U001", SessionInfo.instance.supportEmail);

            Debug.LogException(exceptionThrown);
            yield return StartCoroutine(DisplayErrorAndReturnToTitleScreen(errorMessage));
        }
    }

    private IEnumerator Sequence()
    {
        // A resumed level skips the intro image, the instructions and the start log.
        if (shouldResume)
        {
            introImage.gameObject.SetActive(false);
        }

        yield return StartCoroutine(DoLevelStart());
        // The audio fade-in is not awaited, so it runs alongside the screen fade.
        StartCoroutine(GameCommon.AudioUtils.FadeAudioIn(1.0f));

        yield return StartCoroutine(screenFade.FadeIn());

        audioManager.PlayFancy(backgroundSound, backgroundVolume);
        UpdateItemNumberText();

        if (!shouldResume)
        {
            LogStartOfAptitudeLevel();

            //Start of instructions
            if (GameCommon.DeviceUtils.IsDesktopOS())
            {
                yield return StartCoroutine(desktopInstructionsController.ShowInstructions(levelId, 0, null));
            }
            else
            {
                yield return StartCoroutine(instructionsController.ShowInstructions(levelId, 0, null));
            }

            //End of instructions

            yield return StartCoroutine(WithLoadingIndicator(itemBuffer.Begin()));
            // The timer starts only after the instructions and the first buffer load, so that time
            // is not counted.
            timer.StartTimer();
            api.Log("timer_started", levelId);

            answerConfirmed = false;
            selectedAnswer = null;
        }
        else
        {
            yield return StartCoroutine(WithLoadingIndicator(itemBuffer.Resume()));
        }

        helpButton.interactable = true;

        while (true)
        {
            if (itemBuffer.itemsCompleted)
            {
                break;
            }

            UpdateItemNumberText();
            yield return StartCoroutine(ItemIn(itemBuffer.currentItem.values, itemBuffer.currentItem.missingIndex, itemBuffer.currentItem.choices));

            ResetButtons();
            api.Log("item", levelId, itemBuffer.currentItem.id);
            selectedAnswer = null;
            answerConfirmed = false;

            // Checks once per fixed update until an answer is confirmed or the timer runs out. An
            // open error dialog locks input until it closes.
            while (!answerConfirmed)
            {
                if (showingError)
                {
                    DisableInput();
                    yield return new WaitUntil(() => !showingError);
                    EnableInput();
                }

                if (timer.elapsed)
                {
                    LogEndOfAptitudeLevel();
                    break;
                }

                yield return new WaitForFixedUpdate();
            }

            // Leaving the wait without a confirmed answer means time ran out, so the whole item
            // loop ends.
            if (!answerConfirmed)
            {
                break;
            }

            //Hide IOK Button
            okButton.SetActive(false);

            api.Log("item_response", levelId, selectedAnswer.Value);
            itemBuffer.Answer(selectedAnswer.Value);
            yield return StartCoroutine(ItemOut());

            // The end of the level is logged as soon as the last item is answered, before the
            // buffer advances.
            if (itemBuffer.isLastItem)
            {
                LogEndOfAptitudeLevel();
            }

            yield return StartCoroutine(WithLoadingIndicator(itemBuffer.Advance()));

            if (itemBuffer.itemsCompleted)
            {
                // Logs the end here when the buffer finishes before itemNumber reaches totalItems.
                if (itemBuffer.itemNumber < itemBuffer.totalItems) LogEndOfAptitudeLevel();
                break;
            }
        }

        // The fade-out is not awaited, so the timer handling below runs while items disappear.
        StartCoroutine(HideItems());
        helpButton.interactable = false;

        if (timer.elapsed)
        {
            api.Log("time_elapsed", levelId);
            timerTextFlash.enabled = true;
            DisableInput();
        }
        else
        {
            api.Log("items_complete", levelId);
        }

        timer.StopTimer();
        api.Log("timer_stopped", levelId);

        yield return StartCoroutine(WithLoadingIndicator(itemBuffer.End()));

        // Waits until help is closed, so the fade-out never happens underneath an open help panel.
        while (showingHelp)
        {
            yield return new WaitForFixedUpdate();
        }

        StartCoroutine(GameCommon.AudioUtils.FadeAudioOut(audioFadeOutSecs));
        yield return StartCoroutine(screenFade.FadeOut());

        // The reported score is a single fixed entry of 1000, whatever the answers were.
        List<SessionInfo.LevelScoreItem> scoreItems = new List<SessionInfo.LevelScoreItem>{
            new SessionInfo.LevelScoreItem{
                name = GameCommon.I18n._("lbl", "Task Complete"),
                quantityHundredths = null,
                score = 1000
            }
        };

        yield return StartCoroutine(DoLevelEnd(sceneLoadingIndicator, scoreItems));
    }
}
