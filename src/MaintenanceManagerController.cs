/*
 * Runs a timed symbol-response level: a symbol appears on one of the left-to-right displays, and
 * the player presses the button or key for that symbol. GameSequence builds shuffled trial lists
 * and then runs them in order: a practice loop that can be repeated, a slow warm-up, a
 * normal-speed section, and a fast section. The median reaction time from the normal section sets
 * how fast the fast section ends. Input reaches RunTrials only through the shared playerSelection
 * and playerSelectionTime fields. ButtonPressed writes them, and WaitPeriod clears them at the
 * start of each idle or between period and reads them back. Correct answers from the three scored
 * sections are summed into a score out of 500 that is passed to DoLevelEnd.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using GameCommon;
using GameCommon.Dialogs;
using LitJson;
using GameMetricsApi;

/// <summary>
/// Relies on levelId, GetApi, DoLevelStart and DoLevelEnd, which come from PersonalityGameLevel,
/// and calls base.Start before anything else.
/// </summary>
public class MaintenanceManagerController : PersonalityGameLevel {
	/// <summary>
	/// Neutral trials always use display 1, the middle one of the left-to-right displays.
	/// </summary>
	private const int NEUTRAL_DISPLAY_INDEX = 1;
	/// <summary>
	/// A congruent trial shows its symbol on the display listed here. An incongruent trial uses the
	/// entry of the other symbol, so an incongruent Electrician appears on display 2.
	/// </summary>
	private readonly IDictionary<MaintenanceManagerTrial.Symbol, int> CONGRUENT_DISPLAY_INDICES = new Dictionary<MaintenanceManagerTrial.Symbol, int>() {
		{ MaintenanceManagerTrial.Symbol.Electrician, 0 },
		{ MaintenanceManagerTrial.Symbol.Engineer, 2 }
	};
	/// <summary>
	/// Update maps Q to index 0 (Electrician) and P to index 1 (Engineer). ButtonPressed ignores
	/// any other index.
	/// </summary>
	private readonly IDictionary<int, MaintenanceManagerTrial.Symbol> BUTTON_SYMBOLS = new Dictionary<int, MaintenanceManagerTrial.Symbol>() {
		{ 0, MaintenanceManagerTrial.Symbol.Electrician },
		{ 1, MaintenanceManagerTrial.Symbol.Engineer }
	};
	/// <summary>
	/// Dim level set on the instruction dimmables while instructions and dialogs are up. It is set
	/// back to 0 while trials run.
	/// </summary>
	private float DIM_AMOUNT = 0.5f;

	[Header("Game variables")]
	[Tooltip("Amount of time symbols remain on the screen in seconds, in the normal-speed section")]
	public float normalIdleSec;
	[Tooltip("Amount of time between symbols in the normal-speed section")]
	public float normalBetweenSec;
	[Tooltip("Coefficient of the normal speed that produces the speed that the practice section begins at. e.g. 0.5 is half normal speed")]
	public float practiceStartSpeedModifier;
	[Tooltip("Coefficient of the normal speed that produces the speed that the practice section ends at. e.g. 0.9 is 90% normal speed")]
	public float practiceEndSpeedModifier;
	[Tooltip("Coefficient of the normal speed that produces the speed that the slow section begins at. e.g. 0.5 is half normal speed")]
	public float slowStartSpeedModifier;
	[Tooltip("The coefficient of the normal speed (the modifier) is established from player's average reaction time in the normal speed section (their 'baseline'). This modifier further multiplies *that* speed to get the speed that will be reached by the end of the fast section")]
	public float fastEndSpeedBaselineModifierModifier;
	[Tooltip("Number of practice trials that are congruent, equally distributed between the two symbols")]
	public int numPracticeCongruentTrials;
	[Tooltip("Number of practice trials that are incongruent, equally distributed between the two symbols")]
	public int numPracticeIncongruentTrials;
	[Tooltip("Number of practice trials that are neutral, equally distributed between the two symbols")]
	public int numPracticeNeutralTrials;
	[Tooltip("Number of slow trials (only congruent trials)")]
	public int numSlowCongruentTrials;
	[Tooltip("number of normal-speed trials that are congruent, equally distributed between the two symbols")]
	public int numNormalCongruentTrials;
	[Tooltip("number of normal-speed trials that are incongruent, equally distributed between the two symbols")]
	public int numNormalIncongruentTrials;
	[Tooltip("number of normal-speed trials that are neutral, equally distributed between the two symbols")]
	public int numNormalNeutralTrials;
	[Tooltip("Number of fast trials that are congruent, equally distributed between the two symbols")]
	public int numFastCongruentTrials;
	[Tooltip("Number of fast trials that are incongruent, equally distributed between the two symbols")]
	public int numFastIncongruentTrials;
	[Tooltip("Number of fast trials that are neutral, equally distributed between the two symbols")]
	public int numFastNeutralTrials;
	[Tooltip("Number of trials for which, if there have been no match or mismatch responses from the player, those trials are repeated")]
	public int numTrialsPerNoReactionCheck;
	[Tooltip("Number of no-reaction checks in the fast section before the level is ended early")]
	public int numFastNoReactionChecksBeforeFinish;
	[Tooltip("Proportion of the time between symbols to use to display the previous result")]
	[Range(0, 1)]
	public float betweenResultDisplayAmount;
	[Tooltip("Coefficient to apply to the normal-speed idle time in the desktop version only")]
	public float normalIdleDesktopModifier;

	[Header("Other config")]
	public float audioFadeInSeconds = 1.0f;
	public float audioFadeOutSeconds = 1.0f;

	[Header("Object references")]
	[Tooltip("Screens, ordered from left to right")]
	public AbstractMaintenanceManagerDisplay[] displays;
	public GameObject loadingIndicator;
	public ScreenFade screenFade;
	public InstructionController instructions;
	public InstructionController desktopInstructions;
	public MessageDialog startPracticeDialog;
	public YesNoDialog repeatPracticeDialog;
	public Image backgroundImage;
	public Image instructionBackground;
	public UIDimmable[] instructionsDimmables;
	public GameObject engineerButton;
	public GameObject electritionButton;
	[Header("Desktop Objects")]
	public KeyboardKey enginieerDesktopKey;
	public KeyboardKey electritionDesktopKey;
	public GameObject engineerIcon;
	public GameObject electrictianIcon;
	public GameObject leftArrow;
	public GameObject rightArrow;

	public Image intro;
	public Image outro;

	public PressKeysToContinueDialog desktopStartLevelDialog;

	[Header("Audio")]
	public SimpleAudioManager audioManager;
	public AudioClip correctSound;
	public AudioClip incorrectSound;
	public AudioClip missedSound;
	public AudioClip earlySound;
	public AudioClip lateSound;
	public AudioClip countdownSound;
	[Range(0, 1)]
	public float backgroundVolume = 0;
	public AudioClip backgroundSound;

	/// <summary>
	/// Null means no press yet in the current WaitPeriod. Only the first press in a period is kept.
	/// </summary>
	private MaintenanceManagerTrial.Symbol? playerSelection;
	/// <summary>
	/// Time.time of the kept press. WaitPeriod subtracts its own start time from it to get the
	/// reaction time.
	/// </summary>
	private float playerSelectionTime;
	private SimpleAudioManager.Handle backgroundSoundHandle;
	private IAPI api;

	/// <summary>
	/// On desktop, the on-screen buttons are swapped for keyboard keys, icons and arrows. The outro
	/// is hidden and its alpha dropped to zero at once, so a later fade can bring it in.
	/// </summary>
	public override void Start() {
		base.Start();

		api = GetApi();

		if (DeviceUtils.IsDesktopOS()) {
			enginieerDesktopKey.gameObject.SetActive(true);
			electritionDesktopKey.gameObject.SetActive(true);

			electritionButton.SetActive(false);
			engineerButton.SetActive(false);

			engineerIcon.SetActive(true);
			electrictianIcon.SetActive(true);

			leftArrow.SetActive(true);
			rightArrow.SetActive(true);
		}

		if (intro != null) intro.gameObject.SetActive(true);
		if (outro!=null) {
			outro.gameObject.SetActive(false);
			outro.CrossFadeAlpha(0.0f,0.0f,true);
		}

		StartCoroutine(GameSequence());
	}

	/// <summary>
	/// Not gated by platform, so Q and P work as shortcuts on every device.
	/// </summary>
	public void Update () {
		if (Input.GetKeyDown (KeyCode.P)) {
			ButtonPressed(1);
		}
		if (Input.GetKeyDown (KeyCode.Q)) {
			ButtonPressed(0);
		}
	}
	
	/// <summary>
	/// Every press is logged (1 for index 0, 2 otherwise), even when it is ignored because a
	/// selection is already held.
	/// </summary>
	public void ButtonPressed(int buttonIndex) {
		api.Log("symbolbuttonhit", levelId, buttonIndex == 0 ? 1 : 2);

		if (playerSelection == null && BUTTON_SYMBOLS.ContainsKey(buttonIndex)) {
			playerSelection = BUTTON_SYMBOLS[buttonIndex];
			playerSelectionTime = Time.time;
		}
	}

	/// <summary>
	/// The first numTrials / 2 trials are Engineer and the rest are Electrician, so an odd count
	/// gives Electrician the extra one. For example, 5 gives 2 Engineer and 3 Electrician. The
	/// order is fixed, so callers shuffle afterwards.
	/// </summary>
	private void AddTrials(IList<MaintenanceManagerTrial> trialList, int numTrials,
			MaintenanceManagerTrial.Difficulty difficulty) {
		for (int i = 0; i < numTrials; i++) {
			trialList.Add(new MaintenanceManagerTrial(i < numTrials / 2 ? MaintenanceManagerTrial.Symbol.Engineer : MaintenanceManagerTrial.Symbol.Electrician, difficulty));
		}
	}

	private void UpdateWipes(float progress) {
		foreach (AbstractMaintenanceManagerDisplay display in displays) {
			display.UpdateWipe(progress);
		}
	}
	private void ClearDisplays() {
		foreach (AbstractMaintenanceManagerDisplay display in displays) {
			display.Clear();
		}
	}
	/// <summary>
	/// Shows 3, 2, 1 on every display with a beep, one second each, then blanks the screens.
	/// </summary>
	private IEnumerator Countdown() {
		for (int i = 3; i > 0; i--)
		{
			foreach (AbstractMaintenanceManagerDisplay display in displays) {
				display.ShowCountdown(i);
			}
			audioManager.Play (countdownSound, 1);

			yield return new WaitForSeconds(1);
		} 
		ClearDisplays();
	}
	/// <summary>
	/// Timing results (Early, Late, Missed) fill every display. Match and Mismatch appear only on
	/// the display that held the symbol.
	/// </summary>
	private void ShowResult(MaintenanceManagerTrial.Result result, int displayIndex) {
		switch (result) {
			case MaintenanceManagerTrial.Result.Early:
			case MaintenanceManagerTrial.Result.Late:
			case MaintenanceManagerTrial.Result.Missed:
				foreach (AbstractMaintenanceManagerDisplay display in displays) {
					display.ShowResult(result);
				}
				break;
			case MaintenanceManagerTrial.Result.Match:
			case MaintenanceManagerTrial.Result.Mismatch:
				displays[displayIndex].ShowResult(result);
				break;
		}
	}
	private void DimInstructionsObjects(float amount) {
		foreach (UIDimmable ui in instructionsDimmables) {
			ui.dimAmount = amount;
		}
	}

	/// <summary>
	/// Clears playerSelection at the start, so a press from an earlier period never counts here. It
	/// polls every fixed update and calls onSelection at most once, with the press time measured
	/// from the start of the period. It also reports progress clamped to 0..1. The check after the
	/// loop catches a press that lands after the last poll. The selection is not cleared at the
	/// end, so RunTrials can still read it once this finishes.
	/// </summary>
	private IEnumerator WaitPeriod(float seconds, Action<float> onSelection, Action<float> onProgress) {
		playerSelection = null;

		bool notified = false;

		float startTime = Time.time;
		while (Time.time - startTime < seconds) {
			if (playerSelection != null && !notified) {
				notified = true;
				onSelection(playerSelectionTime - startTime);
			}

			onProgress(Mathf.Clamp((Time.time - startTime) / seconds, 0, 1));

			yield return new WaitForFixedUpdate();
		}

		if (playerSelection != null && !notified) {
			onSelection(playerSelectionTime - startTime);
		}
	}

	/// <summary>
	/// Builds a compact text form of a trial list. Brackets mark the difficulty: () congruent,
	/// &lt;&gt; incongruent, [] neutral. Inside, ! marks Engineer and * marks Electrician.
	/// </summary>
	private void PrintTrialList(IList<MaintenanceManagerTrial> trials) {
		string printString = string.Empty;

		foreach (MaintenanceManagerTrial trial in trials) {
			printString += trial.difficulty == MaintenanceManagerTrial.Difficulty.Congruent ? "(" : trial.difficulty == MaintenanceManagerTrial.Difficulty.Incongruent ? "<" : "[";
			printString += trial.symbol == MaintenanceManagerTrial.Symbol.Engineer ? "!" : "*";
			printString += trial.difficulty == MaintenanceManagerTrial.Difficulty.Congruent ? ")" : trial.difficulty == MaintenanceManagerTrial.Difficulty.Incongruent ? ">" : "]";
			printString += " ";
		}
	}

	/// <summary>
	/// Plays each trial as an idle period, when the symbol is shown, followed by a between period.
	/// It classes the outcome and moves runs of inadequate trials to the end of the list. When
	/// done, it reports the median reaction time and the number of Match results.
	/// </summary>
	private IEnumerator RunTrials(IList<MaintenanceManagerTrial> trials,
			float startSpeedModifier, float endSpeedModifier, float idleModifier, float betweenModifier,
			MaintenanceManagerTrial.Result[] adequateResultTypes, int consecInadequatesForRewind,
			int consecRewindsForEnd, Action<float, int> onComplete) {
		// Works on a copy, so rewinds never reorder the caller's list. Repeated practice therefore
		// replays the original order.
		trials = new List<MaintenanceManagerTrial>(trials);

		// Used only as a set of result types that count as adequate; the values are ignored.
		IDictionary<MaintenanceManagerTrial.Result, object> adequateResultTypeMap = new Dictionary<MaintenanceManagerTrial.Result, object>();
		foreach (MaintenanceManagerTrial.Result type in adequateResultTypes) {
			adequateResultTypeMap[type] = null;
		}

		IList<float> reactionTimes = new List<float>();
		int correctAnswerCount = 0;
		int consecutiveInadequates = 0;
		int consecutiveRewinds = 0;
		bool wasEarly = false;

		for (int i = 0; i < trials.Count; i++) {
			MaintenanceManagerTrial currentTrial = trials[i];

			MaintenanceManagerTrial.Result result = MaintenanceManagerTrial.Result.Missed;
			float? reactionTime = null;

			api.Log("newtrial", this.levelId, i+1);

			// Speed rises linearly across the list. For example, start 0.5, end 0.9 and 10 trials
			// give 0.7 at i = 5. A rewind appends trials and so grows Count, which slows the ramp.
			float speedModifier = Mathf.Lerp(startSpeedModifier, endSpeedModifier, (float)i / trials.Count);
			// Durations scale with the inverse of speed. For example, normalIdleSec 1.0 at speed
			// 0.5 gives 2 seconds of idle.
			float idleTime = normalIdleSec * idleModifier * (1 / speedModifier);
			float betweenTime = normalBetweenSec * betweenModifier * (1 / speedModifier);

			int displayIndex = -1;
			switch (currentTrial.difficulty) {
				case MaintenanceManagerTrial.Difficulty.Congruent:
					displayIndex = CONGRUENT_DISPLAY_INDICES[currentTrial.symbol];
					break;
				case MaintenanceManagerTrial.Difficulty.Incongruent:
					displayIndex = CONGRUENT_DISPLAY_INDICES[currentTrial.symbol == MaintenanceManagerTrial.Symbol.Engineer ? MaintenanceManagerTrial.Symbol.Electrician : MaintenanceManagerTrial.Symbol.Engineer];
					break;
				case MaintenanceManagerTrial.Difficulty.Neutral:
					displayIndex = NEUTRAL_DISPLAY_INDEX;
					break;
			}

			// Logs 1 for Electrician and 2 for Engineer, based on each symbol's congruent display.
			int symbolTypeLogParam = CONGRUENT_DISPLAY_INDICES[currentTrial.symbol] == 0 ? 1 : 2;
			api.Log("symboltype", this.levelId, symbolTypeLogParam);

			// Logs 1 for the left display, 3 for the middle one and 2 for the right one.
			int symbolLocationLogParam = displayIndex == 1 ? 3 : displayIndex == 0 ? 1 : 2;
			api.Log("symbollocation", this.levelId, symbolLocationLogParam);

			api.Log("idletime", this.levelId, (int)(idleTime*1000));
			api.Log("betweentime", this.levelId, (int)(betweenTime*1000));

			// If the player pressed during the previous between period, this trial shows no symbol
			// and counts as Early. Presses during its idle time are ignored, and no reaction time
			// is recorded.
			if (wasEarly) {
				result = MaintenanceManagerTrial.Result.Early;
				ShowResult(result, displayIndex);
				wasEarly = false;
				api.Log("wasearly", this.levelId);

				yield return StartCoroutine(WaitPeriod(idleTime, (rt) => {}, (v) => UpdateWipes(v)));
			} else {
				displays[displayIndex].ShowSymbol(currentTrial.symbol);
				// The first press during idle decides Match or Mismatch and records the reaction
				// time.
				yield return StartCoroutine(WaitPeriod(idleTime, (rt) => {
					bool match = playerSelection == currentTrial.symbol;

					result = match ? MaintenanceManagerTrial.Result.Match : MaintenanceManagerTrial.Result.Mismatch;

					audioManager.Play(match ? correctSound : incorrectSound, 1.0f);
					api.Log(match ? "correctbuttonhit" : "incorrectbuttonhit", this.levelId);

					reactionTime = rt;
					ShowResult(result, displayIndex);
				}, (v) => UpdateWipes(v)));

				// Still holds the value from the idle period, because it is reset only when the
				// next WaitPeriod starts.
				if (playerSelection == null) {
					// The player missed! Too bad.
					result = MaintenanceManagerTrial.Result.Missed;
					ShowResult(result, displayIndex);
					audioManager.Play(missedSound, 1.0f);
					api.Log("symbolmissed", this.levelId);
				}
			}

			// Forces the wipe to full, since the last progress reported may be below 1.
			UpdateWipes(1);

			bool resultHidden = false;
			// A press between symbols after a miss turns the result into Late. After any other
			// result it sets wasEarly, and the next trial is penalised while this trial keeps its
			// result.
			yield return StartCoroutine(WaitPeriod(betweenTime, (rt) => {
				if (result == MaintenanceManagerTrial.Result.Missed) {
					// The player was late
					result = MaintenanceManagerTrial.Result.Late;
					ShowResult(result, displayIndex);
					audioManager.Play(lateSound, 1.0f);
					api.Log("latereaction", this.levelId);
				} else {
					wasEarly = true;
					ShowResult(MaintenanceManagerTrial.Result.Early, displayIndex);
					audioManager.Play(earlySound, 1.0f);
					api.Log("earlyreaction", this.levelId);
				}
			}, (v) => {
				// Clears the shown result once this share of the gap has passed, but only if no
				// press has come yet. For example, 0.5 with a 1 second gap hides it after 0.5
				// seconds.
				if (!resultHidden && v >= betweenResultDisplayAmount && playerSelection == null) {
					ClearDisplays();
					resultHidden = true;

					api.Log("resultdisappeared", this.levelId);
				}
			}));

			ClearDisplays();

			if (result == MaintenanceManagerTrial.Result.Match) {
				correctAnswerCount++;
			}

			if (reactionTime != null) {
				reactionTimes.Add((float) reactionTime);
			}

			// An adequate result resets both counters, so rewinds must be consecutive to end a
			// section.
			if (adequateResultTypeMap.ContainsKey(result)) {
				consecutiveInadequates = 0;
				consecutiveRewinds = 0;
			} else {
				consecutiveInadequates++;

				// A value of 0 or less turns rewinding off.
				if (consecInadequatesForRewind > 0 && consecutiveInadequates >= consecInadequatesForRewind) {
					api.Log("rewindtrials", this.levelId, consecInadequatesForRewind);

					// Moves i back so that positions i+1 to i+N are the last N inadequate trials.
					// For example, with N = 3 at i = 7, i becomes 4 and indices 5, 6 and 7 are
					// moved. The loop then continues at i = 5, which now holds the old index 8.
					i -= consecInadequatesForRewind;

					List<MaintenanceManagerTrial> repeatedTrials = new List<MaintenanceManagerTrial>();
					for (int j = 0; j < consecInadequatesForRewind; j++) {
						repeatedTrials.Add(trials[i + 1]);
						trials.RemoveAt(i + 1);
					}
					RandomUtils.ShuffleList(repeatedTrials);
					foreach (MaintenanceManagerTrial trial in repeatedTrials) {
						trials.Add(trial);
					}

					consecutiveInadequates = 0;
					consecutiveRewinds++;

					// Ends when rewinds exceed the limit. With a limit of 2, the third consecutive
					// rewind stops the section. A value of 0 or less never ends it.
					if (consecRewindsForEnd > 0 && consecutiveRewinds > consecRewindsForEnd) {
						api.Log("rewindsexceeded", this.levelId, consecRewindsForEnd);
						break;
					}
				}
			}
		}

		// Only idle-period presses give reaction times, so late and early presses never enter the
		// median. With no reaction times it reports 0.
		double median = 0;
		if (reactionTimes.Count > 0) median = MathUtils.Median(reactionTimes);

		onComplete((float)median, correctAnswerCount);
	}

	/// <summary>
	/// Desktop toggles the keyboard keys; other platforms toggle the interactable flag of the
	/// on-screen buttons.
	/// </summary>
	private void EnableButtons() {
		if (DeviceUtils.IsDesktopOS()) {
			enginieerDesktopKey.Disabled = false;
			electritionDesktopKey.Disabled = false;
		} else {
			electritionButton.GetComponent<Button>().interactable = true;
			engineerButton.GetComponent<Button>().interactable = true;
		}
	}

	private void DisableButtons() {
		if (DeviceUtils.IsDesktopOS()) {
			enginieerDesktopKey.Disabled = true;
			electritionDesktopKey.Disabled = true;
		} else {
			electritionButton.GetComponent<Button>().interactable = false;
			engineerButton.GetComponent<Button>().interactable = false;
		}
	}

	/// <summary>
	/// Drives the whole level. Each step waits for the previous one through nested coroutines, so
	/// the order below is the order the player sees.
	/// </summary>
	private IEnumerator GameSequence() {
		DisableButtons();

		yield return StartCoroutine(DoLevelStart());

		// Create practice trial list
		List<MaintenanceManagerTrial> practiceTrials = new List<MaintenanceManagerTrial>();
		AddTrials(practiceTrials, numPracticeCongruentTrials, MaintenanceManagerTrial.Difficulty.Congruent);
		AddTrials(practiceTrials, numPracticeIncongruentTrials, MaintenanceManagerTrial.Difficulty.Incongruent);
		AddTrials(practiceTrials, numPracticeNeutralTrials, MaintenanceManagerTrial.Difficulty.Neutral);
		RandomUtils.ShuffleList(practiceTrials);

		// Create slow section trial list
		List<MaintenanceManagerTrial> slowTrials = new List<MaintenanceManagerTrial>();
		AddTrials(slowTrials, numSlowCongruentTrials, MaintenanceManagerTrial.Difficulty.Congruent);
		RandomUtils.ShuffleList(slowTrials);

		// Create normal section trial list
		List<MaintenanceManagerTrial> normalTrials = new List<MaintenanceManagerTrial>();
		AddTrials(normalTrials, numNormalCongruentTrials, MaintenanceManagerTrial.Difficulty.Congruent);
		AddTrials(normalTrials, numNormalIncongruentTrials, MaintenanceManagerTrial.Difficulty.Incongruent);
		AddTrials(normalTrials, numNormalNeutralTrials, MaintenanceManagerTrial.Difficulty.Neutral);
		RandomUtils.ShuffleList(normalTrials);

		// Create fast section trial list
		List<MaintenanceManagerTrial> fastTrials = new List<MaintenanceManagerTrial>();
		AddTrials(fastTrials, numFastCongruentTrials, MaintenanceManagerTrial.Difficulty.Congruent);
		AddTrials(fastTrials, numFastIncongruentTrials, MaintenanceManagerTrial.Difficulty.Incongruent);
		AddTrials(fastTrials, numFastNeutralTrials, MaintenanceManagerTrial.Difficulty.Neutral);
		RandomUtils.ShuffleList(fastTrials);

		foreach (AbstractMaintenanceManagerDisplay display in displays) {
			display.Clear();
		}

		// Background sound loops until the handle is stopped after the final screen fade.
		backgroundSoundHandle = audioManager.PlayFancy(backgroundSound, backgroundVolume, true);
		StartCoroutine(AudioUtils.FadeAudioIn(audioFadeInSeconds));
		DimInstructionsObjects(DIM_AMOUNT);
		yield return StartCoroutine(screenFade.FadeIn());

		// Alpha is set to 0 at once before the object is shown, so it fades in over 0.4 seconds
		// instead of popping up. The wait matches that fade.
		instructionBackground.CrossFadeAlpha(0.0f,0.0f,true);
		instructionBackground.gameObject.SetActive(true);
		instructionBackground.CrossFadeAlpha(1.0f, 0.4f, false);
		yield return new WaitForSeconds(0.4f);

		DisableButtons();

		// In practice only a Match counts. With a rewind size of 1, every other trial is moved to
		// the end and replayed until it is matched.
		MaintenanceManagerTrial.Result[] understoodResultTypes = { MaintenanceManagerTrial.Result.Match };
		bool donePractising = false;
		do {
			if (DeviceUtils.IsDesktopOS()) {
				yield return StartCoroutine(desktopInstructions.ShowInstructions(levelId));
			} else {
				yield return StartCoroutine(instructions.ShowInstructions(levelId));
			}

			yield return StartCoroutine(startPracticeDialog.DisplayMessage());
			api.Log("practicestart", this.levelId);

			DimInstructionsObjects(0);

			EnableButtons();

			// Practice uses its own speed ramp, never ends early, and drops its results, so it
			// adds nothing to the score.
			yield return StartCoroutine(RunTrials(practiceTrials, practiceStartSpeedModifier, practiceEndSpeedModifier, 1, 1,
					understoodResultTypes, 1, -1, (rt, m) => {}));

			DimInstructionsObjects(DIM_AMOUNT);

			api.Log("practicefinished", this.levelId);
			api.Log("show_repeat_instructions", this.levelId);
			// A yes answer (c true) means repeat, so the loop runs again with the instructions
			// shown first.
			yield return StartCoroutine(repeatPracticeDialog.DisplayChoice((c) => donePractising = !c));
			api.Log(donePractising ? "repeat_instructions_no" : "repeat_instructions_yes", this.levelId);
		} while (!donePractising);

		// Starts a 0.4 second fade, then waits 0.6 seconds before hiding the background so the
		// fade completes.
		instructionBackground.CrossFadeAlpha(0.0f, 0.4f, false);
		DimInstructionsObjects(0);

		yield return new WaitForSeconds(0.6f);

		instructionBackground.gameObject.SetActive(false);

		EnableButtons();

		// Any answer, right or wrong, counts as a reaction. Missed, Late and Early results add
		// toward a rewind.
		MaintenanceManagerTrial.Result[] reactionTimeResultTypes = { MaintenanceManagerTrial.Result.Match, MaintenanceManagerTrial.Result.Mismatch };

		int correctAnswers = 0;

		// On desktop the key demos animate while the start dialog is open and stop once it is
		// dismissed.
		if (DeviceUtils.IsDesktopOS()) {
			StartCoroutine(electritionDesktopKey.StartDemo(0.4f));
			StartCoroutine(enginieerDesktopKey.StartDemo(0.4f));
			yield return StartCoroutine(desktopStartLevelDialog.DisplayMessage());
			electritionDesktopKey.StopDemo();
			enginieerDesktopKey.StopDemo();
		}

		yield return StartCoroutine(Countdown());

		// The slow section ramps from slowStartSpeedModifier up to normal speed.
		yield return StartCoroutine(RunTrials(slowTrials, slowStartSpeedModifier, 1, 1, 1,
				reactionTimeResultTypes, numTrialsPerNoReactionCheck, -1, (rt, m) => {
			correctAnswers += m;
		}));

		api.Log("introfinished", this.levelId);

		float baselineReactionTime = 0;
		// Constant normal speed, with idle time scaled on desktop. Its median reaction time
		// becomes the baseline.
		yield return StartCoroutine(RunTrials(normalTrials, 1, 1,
				DeviceUtils.IsDesktopOS() ? normalIdleDesktopModifier : 1, 1,
				reactionTimeResultTypes, numTrialsPerNoReactionCheck, -1, (rt, m) => {
			baselineReactionTime = rt;
			correctAnswers += m;
		}));

		api.Log("baselinert", this.levelId, (int)(baselineReactionTime*1000));
		api.Log("speedystart", this.levelId);

		// Equals normalIdleSec divided by the baseline, floored at 1. For example, a 1.0 second
		// idle and a 0.5 second baseline give 2, while a 1.5 second baseline gives 0.67, which is
		// raised to 1.
		float baselineSpeedModifier = Mathf.Max(1f / (baselineReactionTime/normalIdleSec), 1);
		// Starts at normal speed and ends at the baseline-derived speed times the extra modifier.
		// This is the only section that can finish early on repeated rewinds.
		yield return StartCoroutine(RunTrials(fastTrials, 1, baselineSpeedModifier * fastEndSpeedBaselineModifierModifier, 1, 1,
				reactionTimeResultTypes, numTrialsPerNoReactionCheck, numFastNoReactionChecksBeforeFinish, (rt, m) => {
			correctAnswers += m;
		}));

		DisableButtons();

		yield return new WaitForSeconds(1.0f);

		StartCoroutine(AudioUtils.FadeAudioOut(audioFadeOutSeconds));

		yield return StartCoroutine(screenFade.FadeOut());

		backgroundSoundHandle.Stop();

		// Splits 500 points across all scored trials. For example, 100 trials give 5 points per
		// correct answer. A rewound trial had no Match before it was moved, so the count of
		// correct answers cannot exceed this total.
		float pointsPerCorrect = (float)500 / (numSlowCongruentTrials + numNormalCongruentTrials + numNormalIncongruentTrials
				+ numNormalNeutralTrials + numFastCongruentTrials + numFastIncongruentTrials + numFastNeutralTrials);

		// Reports a fixed 500 for finishing and a second item for correct answers, with the raw
		// count passed in hundredths.
		yield return StartCoroutine(DoLevelEnd(loadingIndicator,
				new List<SessionInfo.LevelScoreItem>(){
					new SessionInfo.LevelScoreItem() {
						name = I18n._("lbl", "Task Complete"),
						score = 500
					},
					new SessionInfo.LevelScoreItem(){
						name = I18n._("lbl", "Correct Answers"),
						score = (int) (correctAnswers * pointsPerCorrect),
						quantityHundredths = correctAnswers * 100
					}
				}));
	}
}
