/*
 * Runs a timed game with two rules. Each trial shows a ticket at the top or bottom, and the player
 * answers yes or no. Top tickets are judged by their number group and bottom tickets by their
 * image group. Start prepares the screen and launches GameSequence, which builds the trial list
 * through trialListFactory, shows instructions, then loops over the trials while Update and
 * AnswerSelected write the player's choice into selectedAnswer. ButtonMashCheck shares the
 * wasEarly, wasLate and expectingInput flags with that loop to turn presses outside the answer
 * window into early results, and the loop ends by scoring correct answers for DoLevelEnd.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using GameCommon;

[RequireComponent(typeof(SCTicketMasterLevelAnimations))]
public class TicketMasterLevelController : PersonalityGameLevel
{
	/// <summary>
	/// Describes `quantity` runs of `runLength` trials each, with the position alternating inside a
	/// run. GameSequence turns the list into a dictionary keyed by runLength, so two entries with
	/// the same runLength throw when the game starts.
	/// </summary>
	[Serializable]
	public class SwitchTrialSpec
	{
		public int runLength;
		public int quantity;
	}

	private enum Result
	{
		CORRECT,
		INCORRECT,
		MISSED,
		EARLY
	}

	/// <summary>
	/// The returned list is played in order, and its Count drives the remaining counter.
	/// </summary>
	public delegate List<TicketMasterTrial> TrialListFactory(int numTopIntroTrials, int numBottomIntroTrials, int numMainRepeatTrials, IDictionary<int, int> mainSwitchTrialRuns);

	public List<SwitchTrialSpec> switchTrials;

	/// <summary>
	/// When true, a key or button press outside an answer window marks the upcoming trial as EARLY
	/// instead of being ignored.
	/// </summary>
	public bool preventButtonMashing = false;

	[Header("Psych Variables")]
	public int numIntroTrialsPerPos = 15;
	/// <summary>
	/// Counts all trials after the intro blocks, switch-run trials included; whatever the switch
	/// runs leave over becomes repeat trials.
	/// </summary>
	public int numMixedTrials = 50;
	/// <summary>
	/// Position hints stay visible until this many position changes have happened.
	/// </summary>
	public int hideInstructionsAfterSwitches = 3;

	[Header("Other Config")]
	public float trialWaitTime = 0.5f;
	public float betweenTrialsWaitTime = 0.9f;
	public float maxIntroWaitTime = 3f;
	/// <summary>
	/// Indexed by a trial's imageType (0 to 3), so each group needs at least four sprites.
	/// </summary>
	public Sprite[] imageGroupA = new Sprite[4];
	public Sprite[] imageGroupB = new Sprite[4];
	/// <summary>
	/// Indexed by numberType (0 to 3). Each string must be non-empty, because its first character
	/// is logged as the trial number.
	/// </summary>
	public string[] numberGroupA = new string[4];
	public string[] numberGroupB = new string[4];


	[Header("Object References")]
	public GameObject pleaseWaitText;
	// ticket image and text
	public GameObject topItem;
	public GameObject bottomItem;
	// to show feedback
	public GameObject correct;
    public GameObject incorrect;
	public GameObject error;
	// to show the instructions before the game starts
	public GameObject topInstruction;
	public GameObject bottomInstruction;
	public TextWrapper topItemText;
	public TextWrapper bottomItemText;
	public TextWrapper remainingText;
	public Button yesButton;
	public Button noButton;
	public InstructionController instructions;
	public ScreenFade screenFade;

	[Header("Desktop")]
	public InstructionController desktopInstructions;
	public GameObject desktopObjects;
	public KeyboardKey leftKeyboardUIKey;
	public KeyboardKey rightKeyboardUIKey;
	public GameCommon.Dialogs.PressKeysToContinueDialog desktopStartGameDialog;
	public TextWrapper[] countdownTexts;
	public KeyCode desktopYesKey;
	public KeyCode desktopNoKey;

	[Header("Audio")]
	[Range(0f, 1f)]
	public float backgroundVolume;
	public AudioClip backgroundSound;
	public AudioClip successSound;
	public AudioClip errorSound;
	public AudioClip slowSound;
	public AudioClip desktopCountdownSound;
	public SimpleAudioManager audioManager;

	/// <summary>
	/// Replaceable so another generator can supply the trial list; the default builds its factory
	/// with an unseeded Random.
	/// </summary>
	public TrialListFactory trialListFactory = new TicketMasterTrialsFactory().Generate;


	GameMetricsApi.IAPI api;
	/// <summary>
	/// Holds the current answer as an int Answer value, or null for no answer yet; the trial loop
	/// resets it before each answer window.
	/// </summary>
	private int? selectedAnswer;
	private bool gameStarted = false;
	/// <summary>
	/// wasEarly marks the coming trial as answered too soon. wasLate marks the current trial as
	/// missed, so presses during its feedback are not flagged as early.
	/// </summary>
	private bool wasEarly = false;
	private bool wasLate = false;
	/// <summary>
	/// True only while the loop waits for an answer; ButtonMashCheck treats presses outside that
	/// window as early.
	/// </summary>
	private bool expectingInput = false;
	/// <summary>
	/// Trials left including the current one; ButtonMashCheck uses it to lower the remaining
	/// counter.
	/// </summary>
	private int currentTrialNum;
	private TicketMasterTrial.Position current_position;
	private SCTicketMasterLevelAnimations levelAnimations;

	// Use this for initialization
	public override void Start()
	{
		base.Start();

		this.levelAnimations = GetComponent<SCTicketMasterLevelAnimations>();

		topItem.SetActive (false);
		bottomItem.SetActive (false);
		topInstruction.SetActive(false);
		bottomInstruction.SetActive(false);
		// On desktop, keyboard key graphics replace the on-screen buttons, and the keys stay
		// disabled until the countdown ends.
		if (DeviceUtils.IsDesktopOS()) {
			yesButton.gameObject.SetActive (false);
			noButton.gameObject.SetActive (false);
			desktopObjects.gameObject.SetActive (true);
			foreach(KeyboardKey key in desktopObjects.GetComponentsInChildren<KeyboardKey>()) {
				key.Disabled = true;
			}
		}
		StartCoroutine (this.GameSequence());
	}

	/// <summary>
	/// Each key press runs the mash check and then records the answer whatever the check returned.
	/// The loop clears selectedAnswer at the start of each window, so presses before it never count
	/// as answers.
	/// </summary>
	public void Update()
	{
		if (DeviceUtils.IsDesktopOS ()) {

			if (Input.GetKeyDown (desktopYesKey)) {
				ButtonMashCheck();
				selectedAnswer = (int)TicketMasterTrial.Answer.YES;
			}
			if (Input.GetKeyDown (desktopNoKey)) {
				ButtonMashCheck();
				selectedAnswer = (int)TicketMasterTrial.Answer.NO;
			}

		}
	}

	/// <summary>
	/// Button callback. `answer` must be an Answer value as an int (NO = 0, YES = 1), because the
	/// result check compares against those values.
	/// </summary>
	public void AnswerSelected(int answer)
	{
		ButtonMashCheck();
		this.selectedAnswer = answer;
	}
	private void UpdateRemainingText(int remaining)
	{
		remainingText.text = I18n.FormatString (I18n._("lbl", "Remaining: {0}"), remaining);
	}

	private IEnumerator GameSequence()
	{
		audioManager.PlayFancy(backgroundSound, backgroundVolume, true);

		yield return StartCoroutine (this.DoLevelStart());

		api = SCAPI.personalityInstance;

		IDictionary<int, int> switchTrialSpecs = new Dictionary<int, int>();

		// numSwitchTrials counts trials, not runs. For example, specs (runLength 1, quantity 2)
		// and (runLength 3, quantity 4) give 2 + 12 = 14, so with numMixedTrials 50 the factory
		// gets 36 repeat trials. The factory throws unless that count is at least the number of
		// runs, here 6.
		int numSwitchTrials = 0;
		foreach (var spec in switchTrials) {
			numSwitchTrials += spec.quantity * spec.runLength;
			switchTrialSpecs.Add(spec.runLength, spec.quantity);
		}
		List<TicketMasterTrial> trials = trialListFactory(
			numIntroTrialsPerPos, numIntroTrialsPerPos, numMixedTrials - numSwitchTrials, switchTrialSpecs);
		UpdateRemainingText(trials.Count);

		// fade audio and screen in at the beginning of the game, after pressing start
		StartCoroutine(AudioUtils.FadeAudioIn(1f));
		yield return screenFade.FadeIn();

		InstructionController instructionController = DeviceUtils.IsDesktopOS() ? desktopInstructions : instructions;
		// show instructions if a controller has been provided
		if (instructionController != null) {
			yield return StartCoroutine (instructionController.ShowInstructions("ticketmaster"));
		}

		if (DeviceUtils.IsDesktopOS()) {
			topItem.SetActive(false);
			leftKeyboardUIKey.gameObject.SetActive(true);
			rightKeyboardUIKey.gameObject.SetActive(true);
			StartCoroutine(leftKeyboardUIKey.StartDemo(0.4f));
			StartCoroutine(rightKeyboardUIKey.StartDemo(0.4f));

			// Waits on the start dialog while both key graphics demo, then counts down 3, 2, 1 at
			// one-second steps before enabling the keys.
			yield return StartCoroutine(desktopStartGameDialog.DisplayMessage());

			leftKeyboardUIKey.StopDemo();
			rightKeyboardUIKey.StopDemo();
			// visual countdown
			foreach (var countdownText in countdownTexts) {
				countdownText.gameObject.SetActive(true);
			}
			for (int timer = 0; timer < 3; ++timer) {
				foreach (var countdownText in countdownTexts) {
					countdownText.text = (3 - timer).ToString();
				}
				audioManager.Play(desktopCountdownSound);
				yield return new WaitForSeconds(1f);
			}
			foreach (var countdownText in countdownTexts) {
				countdownText.gameObject.SetActive(false);
			}
			yield return new WaitForSeconds(0.5f);
			foreach(KeyboardKey key in desktopObjects.GetComponentsInChildren<KeyboardKey>()) {
				key.Disabled = false;
			}
		} else {
			yesButton.interactable = true;
			noButton.interactable = true;
		}

		// Starting at TOP means the first top intro trial is not counted as a switch.
		TicketMasterTrial.Position previousPosition = TicketMasterTrial.Position.TOP;
		int switchCount = 0;
		int correctCount = 0;
		UpdateRemainingText(trials.Count);
		gameStarted = true;
		foreach (int trialNum in Enumerable.Range(0, trials.Count)) {
			TicketMasterTrial currentTrial = trials [trialNum];
			currentTrialNum = trials.Count - trialNum;
			// Hints use the switch count from before this trial is counted. With
			// hideInstructionsAfterSwitches 3, the hint still shows on the trial that makes the
			// third switch and is hidden from the next trial on.
			topInstruction.SetActive(
				currentTrial.position == TicketMasterTrial.Position.TOP
				&& switchCount < hideInstructionsAfterSwitches);
			bottomInstruction.SetActive(
				currentTrial.position == TicketMasterTrial.Position.BOTTOM
				&& switchCount < hideInstructionsAfterSwitches);
			if (currentTrial.position != previousPosition) {
				switchCount++;
				previousPosition = currentTrial.position;
			}
			current_position = currentTrial.position;
			// This pause lies outside the answer window, so a press here can flag this trial as
			// early.
			yield return new WaitForSeconds(betweenTrialsWaitTime);

			api.Log("new_trial", levelId, trialNum);
			GameObject item = currentTrial.position == TicketMasterTrial.Position.TOP ? topItem : bottomItem;
			var itemText = currentTrial.position == TicketMasterTrial.Position.TOP ? topItemText : bottomItemText;
			var numGroup = currentTrial.numberGroup == TicketMasterTrial.Group.A ? numberGroupA : numberGroupB;
			var imgGroup = currentTrial.imageGroup == TicketMasterTrial.Group.A ? imageGroupA : imageGroupB;
			api.Log("trial_pos", levelId, (int)currentTrial.position);
			api.Log("trial_image_group", levelId, (int)currentTrial.imageGroup);
			api.Log("trial_number_group", levelId, (int)currentTrial.numberGroup);
			api.Log("trial_image_num", levelId, (int)currentTrial.imageType);
			// Logs the numeric value of the number string's first character; Char.GetNumericValue
			// gives -1 when that character is not a digit.
			api.Log("trial_number", levelId, (int)Char.GetNumericValue(numGroup[currentTrial.numberType][0]));
			// Assign image and text
			item.GetComponent<Image>().sprite = imgGroup[currentTrial.imageType];
			item.GetComponent<Image>().SetNativeSize();
			itemText.text = numGroup[currentTrial.numberType];
			wasLate = false;
			this.selectedAnswer = null;
			expectingInput = true;
			// An early trial skips showing its ticket but still waits out its answer window.
			if (!wasEarly)
				yield return StartCoroutine(levelAnimations.ShowSymbol(currentTrial.position));

			// The window length ramps with Mathf.Lerp, whose t is clamped to [0,1]. With 15 intro
			// trials per position, maxIntroWaitTime 3 and trialWaitTime 0.5: trial 0 gets 3 s and
			// trial 14 gets 3 − 2.5·14/15 ≈ 0.67 s. Trial 15, the first bottom intro trial,
			// restarts at 3 s, and from trial 30 on every trial gets 0.5 s.
			float startTime = Time.time;
			float waitTime = 0f;
			if (trialNum >= numIntroTrialsPerPos) {
				waitTime = Mathf.Lerp(maxIntroWaitTime, trialWaitTime, ((float)trialNum - numIntroTrialsPerPos) / numIntroTrialsPerPos);
			} else {
				waitTime = Mathf.Lerp(maxIntroWaitTime, trialWaitTime, (float)trialNum / numIntroTrialsPerPos);
			}
			// Polls once per fixed update; if time runs out, selectedAnswer is still null and the
			// trial becomes MISSED.
			while (selectedAnswer == null) { // waiting for an answer
				if (Time.time - startTime > waitTime) {
					break;
				}
				yield return new WaitForFixedUpdate();
			}
			expectingInput = false;
			// Early trials already lowered the counter in ButtonMashCheck, so it is not lowered
			// twice.
			if (!wasEarly)
				UpdateRemainingText(trials.Count - trialNum - 1);

			Result result;
			// EARLY takes precedence over any answer given in the window. Otherwise group A
			// expects YES and group B expects NO; for example, a bottom ticket with imageGroup B
			// is correct only for NO, whatever its numberGroup.
			if (wasEarly) {
				result = Result.EARLY;
			} else if (selectedAnswer == null) {
				wasLate = true;
				result = Result.MISSED;
			} else if (currentTrial.position == TicketMasterTrial.Position.TOP
					&& ((currentTrial.numberGroup == TicketMasterTrial.Group.A && selectedAnswer == (int)TicketMasterTrial.Answer.YES)
					|| (currentTrial.numberGroup == TicketMasterTrial.Group.B && selectedAnswer == (int)TicketMasterTrial.Answer.NO))
					|| (currentTrial.position == TicketMasterTrial.Position.BOTTOM
					&& ((currentTrial.imageGroup == TicketMasterTrial.Group.A && selectedAnswer == (int)TicketMasterTrial.Answer.YES)
					|| (currentTrial.imageGroup == TicketMasterTrial.Group.B && selectedAnswer == (int)TicketMasterTrial.Answer.NO)))) {
				result = Result.CORRECT;
			} else {
				result = Result.INCORRECT;
			}

			// Only CORRECT adds to correctCount. EARLY plays nothing here, because ButtonMashCheck
			// already showed "Too Early".
			if (result == Result.CORRECT) {
				yield return StartCoroutine(levelAnimations.ShowCorrect(currentTrial.position));
				audioManager.Play(successSound);
				api.Log("correct", levelId);
				correctCount++;
			} else if (result == Result.INCORRECT) {
				yield return StartCoroutine(levelAnimations.ShowIncorrect(currentTrial.position));
				audioManager.Play(errorSound);
				api.Log("incorrect", levelId);
			} else if (result == Result.EARLY) {
				api.Log("early", levelId);
			} else {
				audioManager.Play(slowSound);
				yield return StartCoroutine(levelAnimations.ShowError(I18n._("msg", "Too\nSlow"), currentTrial.position));
				api.Log("missed", levelId);
			}
			yield return new WaitForSeconds(betweenTrialsWaitTime);
			yield return StartCoroutine(levelAnimations.HideSymbol(currentTrial.position));
			// Clearing here drops any flag raised during this trial's feedback. Only a press
			// flagged between this point and the next answer window makes the next trial EARLY.
			wasEarly = false;
			expectingInput = false;
		}
		UpdateRemainingText(0);
		// for seeing the feedback at the end
		yield return new WaitForSeconds (1f);

		// fade out game audio and screen at the end of game
		StartCoroutine(AudioUtils.FadeAudioOut(1f));
		yield return screenFade.FadeOut();

		// With the default factory the list holds 2·numIntroTrialsPerPos + numMixedTrials trials,
		// so a perfect run adds 500 to the fixed 500. With 15 and 50, each correct answer is worth
		// 500/80 = 6.25, and 60 correct answers give 375.
		float pointsPerCorrect = 500f / ((numIntroTrialsPerPos * 2) + numMixedTrials);
		List<SessionInfo.LevelScoreItem> scoreItems = new List<SessionInfo.LevelScoreItem>() {
			new SessionInfo.LevelScoreItem() {
				name = I18n._("lbl", "Task Completed"),
				quantityHundredths = null,
				score = 500
			},
			new SessionInfo.LevelScoreItem() {
				name = I18n._("lbl", "Correct Answers"),
				quantityHundredths = correctCount * 100,
				score = (int)(pointsPerCorrect * correctCount)
			}
		};
		// go to the next level when the game is done
		yield return StartCoroutine(DoLevelEnd(pleaseWaitText, scoreItems));
	}

	/// <summary>
	/// Flags the upcoming trial as early and returns true only when all of these hold: mashing
	/// prevention is on, the game has started, no answer window is open, the trial is not already
	/// early or missed, and neither the correct nor the incorrect object is active. It lowers the
	/// counter to currentTrialNum − 1 at once, because the early trial skips its own counter step.
	/// </summary>
	private bool ButtonMashCheck()
	{
		if (!preventButtonMashing) {
			return false;
		}
		if (gameStarted && !wasEarly && !wasLate && !expectingInput && !correct.activeSelf && !incorrect.activeSelf) {
			StartCoroutine(levelAnimations.ShowError(I18n._("msg", "Too\nEarly"), current_position));
			wasEarly = true;
			audioManager.Play(slowSound);
			UpdateRemainingText(currentTrialNum - 1);
			return true;
		}
		return false;
	}


}
