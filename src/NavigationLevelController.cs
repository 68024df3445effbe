/*
 * Runs the navigation level: a target image with one or three rows of flanker images appears, and
 * the player answers left or right with on-screen buttons or desktop keys. GameSequence drives the
 * whole level as one coroutine: level start, fade-in, intro animation, an
 * instructions-and-practice loop repeated until the player declines, a desktop keyboard demo and
 * countdown, the generated main trials, the outro and the score screen. Input handlers only write
 * selectedDirection, which RunTrials polls during each response window. RunTrials and
 * ButtonMashCheck share expectingPress, pressedEarly and gameStarted, which turn presses outside
 * that window into an Early result for the following trial.
 */
using UnityEngine;
using UnityEngine.UI;
using Random = System.Random;
using System.Collections;
using System.Collections.Generic;
using System;
using GameCommon;
using GameCommon.Animations;
using GameCommon.Dialogs;

[RequireComponent(typeof(SimpleAudioManager))]
[RequireComponent(typeof(INavigationLevelAnimations))]
public class NavigationLevelController : PersonalityGameLevel {
    /// <summary>
    /// Inspector-editable percentage of the main trials given to each type, passed to
    /// NavigationTrialFactory.Generate; totals above 100 make Generate throw.
    /// </summary>
    [System.Serializable]
    public class TrialPercentageDistributionDict: InspectorDict<NavigationLevelTrial.TrialTypes, int> {
    }

    [DictAttribute]
    public TrialPercentageDistributionDict trialPercentages;

    /// <summary>
    /// Missed applies only to trials that expect a press; a GoNoGo trial with no press is Correct.
    /// </summary>
    private enum Result { Correct, Incorrect, Missed, Early };

    private SimpleAudioManager audioManager;

    [HeaderAttribute("Game variables")]
    public int numberOfTrials = 80;

    [Tooltip("How many intro trials should only be one line")]
    public int numIntroSingleLine = 5;

    [Tooltip("How many of the singleLineTrialIntro trials should be only go trials")]
    public int numIntroGoTrials = 2;

    /// <summary>
    /// Response window in seconds once warmup is over; across the first numWarmupTrials trials the
    /// window moves from maxWarmupWaitTime down to this value.
    /// </summary>
    public float trialWaitTime = 1;
    public float maxWarmupWaitTime = 2;
    public int numWarmupTrials = 10;

    [Tooltip("How many of each type of trial appears in the practice round")]
    public int numEachTrialTypeForPractice = 2;

    public KeyCode desktopLeftKey;
    public KeyCode desktopRightKey;
    /// <summary>
    /// When false, ButtonMashCheck never flags a press, so no trial can end as Early.
    /// </summary>
    public bool prevenButtonMashing;

    [HeaderAttribute("GameObjects")]
    public GameObject target;
    public GameObject topFlankers;
    public GameObject midFlankers;
    public GameObject bottomFlankers;
    public GameObject correct;
    public GameObject incorrect;
    public GameObject tooSlow;
    public GameObject targetSquare;
    public GameObject pleaseWaitText;
    public GameObject instructions;
    public GameObject desktopInstructions;
    public GameObject muteButton;
    public Sprite flankerImage;
    public Sprite neutralImage;
    public Sprite goNoGoImage;
    public TextWrapper remainingText;
    public ScreenFade screenFade;
    public Button rightButton;
    public Button leftButton;
    public GameObject desktopElements;
    public PressKeysToContinueDialog desktopReadyDialog;
    public KeyboardKey leftKeyboardUIKey;
    public KeyboardKey rightKeyboardUIKey;
    public TextWrapper countdownText;
    public MessageDialog startPracticeDialog;
    public YesNoDialog repeatPracticeDialog;

    [Header("Sound settings")]
    [Range(0, 1)]
    public float backgroundVolume;
    public AudioClip backgroundSound;
    public AudioClip slowSound;
    public AudioClip correctSound;
    public AudioClip errorSound;
    public AudioClip desktopCountdownSound;

    /// <summary>
    /// Stays set while a trial's stimulus and feedback are up and is cleared only for the closing
    /// half-second pause, which is the only time ButtonMashCheck can flag an early press.
    /// </summary>
    private bool expectingPress;
    private bool gameStarted;
    private bool pressedEarly;
    private int currentTrialNum;

    private GameMetricsApi.IAPI api;
    /// <summary>
    /// Null until a press lands in the current window. 0 is left and 1 is right, matching the
    /// Direction enum values, so RunTrials can compare it with the cast target direction.
    /// </summary>
    private int? selectedDirection;
    private Random random;
    private int correctAnswers;

    private INavigationLevelAnimations levelAnimations;

    public override void Start() {
        Debug.Assert(numIntroGoTrials <= numIntroSingleLine, "There can not be more intro go trials, than the total number of intro trials");

        base.Start();

        levelAnimations = GetComponent<INavigationLevelAnimations>();

        UpdateRemainingText(0);

        // Desktop swaps the on-screen buttons for keyboard elements and shortens the timing before
        // any trial runs.
        if(DeviceUtils.IsDesktopOS()) {
            DesktopSetup();
        }

        audioManager = GetComponent<SimpleAudioManager>();

        //Start routine.
        StartCoroutine(GameSequence());
    }

    /// <summary>
    /// Keys are read every frame, on desktop only; the left key maps to 0 and the right key to 1.
    /// </summary>
    public void Update() {
        if(DeviceUtils.IsDesktopOS()) {
            if(Input.GetKeyDown(desktopLeftKey)) {
                ButtonMashCheck();
                DirectionSelected(0);
            }
            else if(Input.GetKeyDown(desktopRightKey)) {
                ButtonMashCheck();
                DirectionSelected(1);
            }
        }
    }

    /// <summary>
    /// Only records the choice. RunTrials stops waiting at the first non-null value, and a press
    /// made outside a window is reset to null when the next trial starts.
    /// </summary>
    public void DirectionSelected(int direction) {
        ButtonMashCheck();
        selectedDirection = direction;
    }

    public void EnableInput() {
        leftButton.interactable = true;
        rightButton.interactable = true;
    }

    public void DisableInput() {
        leftButton.interactable = false;
        rightButton.interactable = false;
    }

    /// <summary>
    /// Picks the sprite by type: neutral and GoNoGo trials have their own, while congruent and
    /// incongruent trials share flankerImage. It then mirrors each child on x. The target is
    /// mirrored for Left, so congruent flankers point the same way as the target and incongruent
    /// flankers point the opposite way; neutral and GoNoGo flankers are never mirrored.
    /// </summary>
    public void SetUpFlankers(NavigationLevelTrial.TrialTypes trialType, GameObject flankerSet, NavigationLevelTrial.Direction targetDirection) {
        Sprite image = flankerImage;
        if(trialType == NavigationLevelTrial.TrialTypes.Neutral) {
            image = neutralImage;
        }

        if(trialType == NavigationLevelTrial.TrialTypes.GoNoGo) {
            image = goNoGoImage;
        }

        foreach(Transform transform in flankerSet.transform) {
            transform.gameObject.GetComponent<Image>().sprite = image;
            // Scale is reset first because the same flanker objects are reused from trial to
            // trial.
            transform.localScale = new Vector3(1, 1, 1);

            if(trialType == NavigationLevelTrial.TrialTypes.Congruent && targetDirection == NavigationLevelTrial.Direction.Left) {
                transform.localScale = new Vector3(-1, 1, 1);
            }

            if(trialType == NavigationLevelTrial.TrialTypes.Incongruent && targetDirection == NavigationLevelTrial.Direction.Right) {
                transform.localScale = new Vector3(-1, 1, 1);
            }
        }

        flankerSet.SetActive(true);
    }

    private void DesktopSetup() {
        rightButton.gameObject.SetActive(false);
        leftButton.gameObject.SetActive(false);
        desktopElements.SetActive(true);

        // With the default values of 2 and 1 this gives 1.95 and 0.95 seconds. It runs once from
        // Start, before any window is computed.
        maxWarmupWaitTime -= .05f;
        trialWaitTime -= .05f;
    }

    /// <summary>
    /// Key demos run while the ready dialog is shown and stop once it is dismissed; a three-second
    /// countdown then leads into the main trials. On other platforms this does nothing.
    /// </summary>
    private IEnumerator DoKeyboardDemo() {
        if(!DeviceUtils.IsDesktopOS()) {
            yield break;
        }

        StartCoroutine(leftKeyboardUIKey.StartDemo(.4f));
        StartCoroutine(rightKeyboardUIKey.StartDemo(.4f));

        yield return StartCoroutine(desktopReadyDialog.DisplayMessage());

        leftKeyboardUIKey.StopDemo();
        rightKeyboardUIKey.StopDemo();

        yield return StartCoroutine(Countdown());
    }

    private IEnumerator GameSequence() {
        audioManager.PlayFancy(backgroundSound, backgroundVolume, true, 1, 0);

        yield return StartCoroutine(DoLevelStart());
        StartCoroutine(AudioUtils.FadeAudioIn());

        yield return StartCoroutine(screenFade.FadeIn());

        // api must be set before any trial runs, because DoLog and the practice loop both log
        // through it.
        api = SCAPI.personalityInstance;

        random = new Random();

        yield return StartCoroutine(levelAnimations.IntroAnimation());

        muteButton.SetActive(true);

        leftButton.interactable = false;

        DisableInput();

		var trialFactory = new NavigationTrialFactory(random);

        // Each pass shows the platform's instructions, runs practice if a start dialog is
        // assigned, and then asks whether to repeat.
        bool donePractising = false;
        do {

            InstructionController instructionController = null;
            if(DeviceUtils.IsDesktopOS()){
                instructionController= desktopInstructions.GetComponent<InstructionController>();
            } else {
                instructionController= instructions.GetComponent<InstructionController>();
            }

            // Without an InstructionController on the chosen object, the instructions step is
            // skipped.
            if(instructionController != null) {
                remainingText.gameObject.SetActive(true);
                yield return StartCoroutine(instructionController.ShowInstructions("navigation"));
            }

            if(startPracticeDialog) {
                remainingText.gameObject.SetActive(false);
                yield return StartCoroutine(startPracticeDialog.DisplayMessage());

                EnableInput();

				var practiceTrials = trialFactory.GeneratePracticeTrials(numEachTrialTypeForPractice);

                // Practice trials are requeued after any result other than Correct, so the round
                // ends only after every trial has been answered correctly once. Nothing is logged
                // and the counter stays hidden.
                yield return StartCoroutine(RunTrials(practiceTrials, repeatMissed: true, updateRemainingText: false, logEvents: false));
            }

            api.Log("show_repeat_instructions", levelId);

            yield return StartCoroutine(repeatPracticeDialog.DisplayChoice(c => { 
                donePractising = !c; // If they choose to repeat, then c will be true, but we want to run another iteration.
            }));
        } while(!donePractising);

        remainingText.gameObject.SetActive(true);

        yield return StartCoroutine(DoKeyboardDemo());

        EnableInput();

		// The main list is built only after practice, from the same factory, with the intro trials
		// first as Generate arranges them.
		List<NavigationLevelTrial> trials = trialFactory.Generate(
            numberOfTrials,
            numIntroSingleLine,
            numIntroGoTrials,
            trialPercentages
        );

        UpdateRemainingText(0);

        yield return new WaitForSeconds(1);

        // gameStarted is set only here, so early-press detection applies to the main run and not
        // to practice.
        correctAnswers = 0;
        gameStarted = true;
        yield return StartCoroutine(RunTrials(trials));

        StartCoroutine(AudioUtils.FadeAudioOut());

        yield return StartCoroutine(levelAnimations.OutroAnimation());

        yield return StartCoroutine(screenFade.FadeOut());

        // Completion is worth 500 points, and correct answers share another 500. With 80 trials
        // each correct answer is worth 6.25, so 70 correct gives 437 after truncation.
        var pointsPerCorrectAnswer = (float) 500 / numberOfTrials;

       List<SessionInfo.LevelScoreItem> scoreItems = new List<SessionInfo.LevelScoreItem>{
            new SessionInfo.LevelScoreItem{
                name = I18n._("lbl", "Task Complete"),
                quantityHundredths = null, 
                score = 500
            },
             new SessionInfo.LevelScoreItem{
                name = I18n._("lbl", "Correct Answers"),
                quantityHundredths = correctAnswers * 100,
                score = (int)(pointsPerCorrectAnswer * correctAnswers)
            }
       };

        yield return StartCoroutine(DoLevelEnd(pleaseWaitText, scoreItems));
    }

    /// <summary>
    /// Shows numberOfTrials minus trialNum. RunTrials passes the next index, so after the fifth of
    /// 80 trials the counter reads 75.
    /// </summary>
    private void UpdateRemainingText(int trialNum) {
        remainingText.text = I18n.FormatString(I18n._("lbl", "Remaining: {0}"), numberOfTrials - trialNum);
        remainingText.gameObject.SetActive(true);
    }

    private IEnumerator Countdown() {
        countdownText.gameObject.SetActive(true);

        for (int i = 3; i > 0; i--) {
            countdownText.text = i.ToString();
            audioManager.Play(desktopCountdownSound);
            yield return new WaitForSeconds(1);
        }

        countdownText.gameObject.SetActive(false);
    }

    /// <summary>
    /// Lets practice runs reuse RunTrials without writing any events.
    /// </summary>
    private void DoLog(bool logEvent, string eventType, string level = null, int? value = null, string timestamp = null) {
        if(!logEvent) {
            return;
        }

        api.Log(eventType, level, value, timestamp);
    }

    /// <summary>
    /// Runs the list in order, and for each trial shows the stimulus, waits for a response, scores
    /// it and shows feedback. When repeatMissed is set, the list is changed in place.
    /// </summary>
    private IEnumerator RunTrials(List<NavigationLevelTrial> trialList, bool repeatMissed = false, bool updateRemainingText = true, bool logEvents = true) {
        for (int trialNum = 0; trialNum < trialList.Count; trialNum++) {
            currentTrialNum = trialNum;
            NavigationLevelTrial currentTrial = trialList[trialNum];

            DoLog(logEvents, "new_trial", levelId, trialNum);

            var trialType = currentTrial.trial;
            DoLog(logEvents, "trial_type", levelId, (int)trialType);

            var targetDirection = currentTrial.direction;
            DoLog(logEvents, "target_direction", levelId, (int) targetDirection);

            bool doMultipleLines = currentTrial.hasMultipleLines;
            DoLog(logEvents, "has_multiple_lines", levelId, doMultipleLines ? 1 : 0);

            expectingPress = true;

            // A trial that follows an early press is never shown; it still waits out its window
            // and is scored Early.
            if(!pressedEarly) {
                if(doMultipleLines) {
                    SetUpFlankers(trialType, topFlankers, targetDirection);
                    SetUpFlankers(trialType, bottomFlankers, targetDirection);
                }

                SetUpFlankers(trialType, midFlankers, targetDirection);

                target.transform.localScale = (targetDirection == NavigationLevelTrial.Direction.Left) ? new Vector3(-1, 1, 1) : new Vector3(1, 1, 1);

                targetSquare.SetActive(true);
                target.SetActive(true);
            }  else if (updateRemainingText)
            {
                // The counter is advanced here for early trials, because the update after scoring
                // skips them.
                UpdateRemainingText(trialNum + 1);
            }

            float startTime = Time.time;
            selectedDirection = null;

            // Mathf.Lerp clamps its factor to the range 0..1, so the window shrinks linearly over
            // the warmup trials and then stays at trialWaitTime. With the defaults 2, 1 and 10,
            // trial 5 gets 1.5 seconds and trial 12 gets 1 second.
            var waitTime = Mathf.Lerp(maxWarmupWaitTime, trialWaitTime, (float) trialNum / numWarmupTrials);
            // Polled once per physics step; the first press ends the wait.
            while (selectedDirection == null && Time.time - startTime <= waitTime) {
                yield return new WaitForFixedUpdate();
            }

            midFlankers.SetActive(false);
            topFlankers.SetActive(false);
            bottomFlankers.SetActive(false);

            target.SetActive(false);
            targetSquare.SetActive(false);

            Result result;
            if(pressedEarly) {
                result = Result.Early;
            }
            else if(trialType == NavigationLevelTrial.TrialTypes.GoNoGo) {
                // GoNoGo trials are passed by not pressing, and a press in either direction is
                // Incorrect.
                result = (selectedDirection == null) ? Result.Correct : Result.Incorrect;
            }
            else {
                // Casting the target direction gives 0 for Left and 1 for Right, the same codes
                // the input handlers store.
                result = selectedDirection == null
                    ? Result.Missed
                    : (selectedDirection == (int)targetDirection ? Result.Correct : Result.Incorrect);
            }

            if(result == Result.Correct) {
                audioManager.Play(correctSound);
                correct.SetActive(true);
                DoLog(logEvents, "correct", levelId);
                correctAnswers++;
            } else {
                if(result == Result.Incorrect) {
                    audioManager.Play(errorSound);
                    incorrect.SetActive(true);
                    DoLog(logEvents, "incorrect", levelId);
                }
                else if(result == Result.Early) {
                    DoLog(logEvents, "early", levelId);
                }
                else {
                    // The remaining case is Missed, which logs both a missed and an incorrect
                    // event.
                    audioManager.Play(slowSound);
                    tooSlow.GetComponentInChildren<TextWrapper>(true).text = I18n._("msg", "Too Slow");
                    tooSlow.SetActive(true);
                    DoLog(logEvents, "missed", levelId);
                    DoLog(logEvents, "incorrect", levelId);
                }

                // Moving the failed trial to the end and stepping the index back makes the next
                // pass take the trial that slid into this slot, and the list length stays the
                // same. For example, if A fails in [A,B,C], the list becomes [B,C,A] and B runs
                // next.
                if (repeatMissed)
                {
                    trialList.RemoveAt(trialNum);
                    trialList.Add(currentTrial);
                    trialNum--;
                }
            }

            // Early trials were already counted above; practice passes false and leaves the
            // counter hidden.
            if(!pressedEarly && updateRemainingText) {
                UpdateRemainingText(trialNum + 1);
            }

            // random.Next(5, 10) returns a value from 5 to 9, so feedback stays up for 0.5 to 0.9
            // seconds.
            yield return new WaitForSeconds(.1f * random.Next(5, 10));

            correct.SetActive(false);
            incorrect.SetActive(false);
            tooSlow.SetActive(false);
            // Clearing these flags opens the early-press window for the closing pause only.
            pressedEarly = false;
            expectingPress = false;

            yield return new WaitForSeconds(.5f);
        }
    }

    /// <summary>
    /// Flags a press as early only when the main run has started, no response window is open, no
    /// early press is already pending, and no correct or incorrect feedback is visible. In that
    /// case it shows the "Too early" message, refreshes the counter and returns true.
    /// </summary>
    private bool ButtonMashCheck() {
        if(!prevenButtonMashing) {
            return false;
        }

        if(gameStarted && !expectingPress && !pressedEarly && !correct.activeSelf && !incorrect.activeSelf) {
            audioManager.Play(slowSound);
            tooSlow.GetComponentInChildren<TextWrapper>(true).text = I18n._("msg", "Too early");
            tooSlow.SetActive(true);
            pressedEarly = true;

            UpdateRemainingText(currentTrialNum + 1);

            return true;
        } else {
            return false;
        }
    }
}
