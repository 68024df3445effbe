/*
 * Runs one timed verbal-reasoning comprehension level as a single coroutine, Sequence, launched
 * through SequenceErrorHandler so that an exception leads to a support message and a return to the
 * title screen. Sequence plays the intro, repeats the practice questions until the player
 * declines, then loops over items from an ItemBuffer until they run out or the timer elapses, and
 * finally plays the outro and reports a fixed score. UI callbacks only write selectedAnswer and
 * answerConfirmed, which the wait loops poll on each fixed update. Three flags gate input;
 * ShouldInputBeEnabled combines them and UpdateInputEnabledState applies the result.
 */
using System;
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

using GameCommon;
using GameCommon.Aptitude;
using GameCommon.Dialogs;
using GameMetricsApi;
using ItemBuffer = GameCommon.Aptitude.ItemBuffer<GameCommon.Aptitude.VerbalReasoningComprehension, int>;

public class ResearchLevelController : AptitudeGameLevel
{
	/// <summary>
	/// Used both as the dim level and, in LerpDimmables, as the dim duration in seconds.
	/// </summary>
	private const float DIM_AMOUNT = 0.5f;

	public ResearchExampleQuestion[] practiceQuestions;

	[Header("Object References")]
	public PaginatedPassage passage;
	public TextWrapper questionText;
	public TextWrapper timerText;
	public ProgressIndicator timerProgress;
	public UIAlphaThrob timerAnim;
	public TextWrapper itemNumberText;
	public ProgressIndicator itemNumberProgress;
	public Button confirmButton;
	public Modal answerModal;
	public MessageDialog messageDialog;
	public MessageDialog startPracticeDialog;
	public YesNoDialog repeatPracticeDialog;
	public Button helpButton;
	public InstructionController instructionController;
	public InstructionController desktopInstructionController;
	public UIDimmable[] instructionsBackground;
	public UIDimmable[] instructionsGui;
	public ScreenFade screenFade;
	public GameObject itemLoadingIndicator;
	public GameObject sceneLoadingIndicator;
	public Image introImage;
	public Image outroImage;

	[Header("Audio")]
	public SimpleAudioManager audioManager;
	public AudioClip backgroundSound;

	[Header("Settings")]
	public float introFadeTime = 1f;             // Time for intro image to fade out
	public float outroFadeTime = 1f;             // Time for outro image to fade in
	public float itemTransitionTime = 0.5f;
	public float passageTransitionTime = 0.5f;
	[Multiline]
	public string englishOnlyMessage = "Please note, this part of the assessment is only available in English.";
	public string practiceTimerLabel = "(No time limit)";
	public float audioFadeInSec = 1f;
	public float audioFadeOutSec = 1f;
	[Range(0, 1)]
	public float backgroundVolume = 1f;

	private IAPI api;
	private TimeLimit timer;
	/// <summary>
	/// Null means no option is chosen. Confirmation is refused until this holds a value.
	/// </summary>
	private int? selectedAnswer;
	private bool shouldResume;
	private bool showingHelp;
	private bool showingError;
	private bool answerConfirmed;
	private ItemBuffer itemBuffer;
	/// <summary>
	/// ItemIn fades and reloads the passage only when an item's passageId differs from this value.
	/// </summary>
	private int lastPassageId;
	/// <summary>
	/// Sequence's own input gate, combined with the help and error flags. It is off during
	/// transitions, dialogs and instructions.
	/// </summary>
	private bool inputAllowedByDefault = true;

	public override void Start()
	{
		base.Start();

		LevelStartInfo startInfo = GetLevelStartInfo();
		timer = startInfo.timeLimit;
		answerModal.onOptionSelectedEvent += OnOptionSelected;
		answerModal.onModalOpenEvent += OnOptionMenuOpened;
		answerModal.onModalCloseEvent += OnOptionMenuClosed;
		confirmButton.onClick.AddListener(OnConfirmPressed);

		api = SCAPI.aptitudeInstance;
		shouldResume = startInfo.resuming;
		// Item numbering resumes from the completed count: 20 total with 15 remaining starts at
		// index 5. Errors raised by the buffer go through ShowError, so they block input like
		// other error dialogs.
		itemBuffer = new ItemBuffer(
			api,
			levelId,
			new ErrorShower(ShowError),
			LevelUtils.ReturnToTitleScreen,
			StartCoroutine,
			new VerbalReasoningComprehensionFactory(),
			itemNumber: startInfo.totalItems - startInfo.itemsRemaining,
			totalItems: startInfo.totalItems,
			supportEmail: SessionInfo.instance.supportEmail,
			onConnectivityProblem: SCConnectivityChecker.instance.StartChecks
		);

		StartCoroutine(SequenceErrorHandler());
	}

	public void Update()
	{
		if (timer.started && !timer.stopped)
		{
			// Whole seconds only: 125.7 seconds left shows 02:05.
			timerText.text = I18n.FormatString("{0:d2}:{1:d2}", true, (int)timer.timeLeft / 60, (int)timer.timeLeft % 60);
			timerProgress.progress = timer.progress;
		}
	}

	public void OnOptionSelected(int? optionIndex)
	{
		// A selection made while help, an error or a transition is active is ignored, not stored.
		if (!ShouldInputBeEnabled())
		{
			return;
		}
		selectedAnswer = optionIndex;
		if (selectedAnswer != null)
		{
			api.Log("answer_pressed", levelId, (int) selectedAnswer);
		}
	}

	public void OnOptionMenuOpened()
	{
		// The state is refreshed before the check because passage paging depends on whether the
		// modal is displaying.
		UpdateInputEnabledState();
		if (!ShouldInputBeEnabled())
		{
			return;
		}
		api.Log("answer_menu_open", levelId);
	}

	public void OnOptionMenuClosed()
	{
		UpdateInputEnabledState();
		if (!ShouldInputBeEnabled())
		{
			return;
		}
		api.Log("answer_menu_closed", levelId);
	}

	public void OnConfirmPressed()
	{
		// Confirming without a selection does nothing. The answerConfirmed flag set below is what
		// the wait loops in Sequence poll.
		if (!ShouldInputBeEnabled() || selectedAnswer == null)
		{
			return;
		}
		api.Log("ok_pressed", levelId);
		answerConfirmed = true;
		answerModal.HideModalWindow();
	}

	public void OnHelpStarted()
	{
		showingHelp = true;
		// Help closes the answer modal and keeps input off until OnHelpFinished.
		answerModal.HideModalWindow();
		UpdateInputEnabledState();
	}

	public void OnHelpFinished()
	{
		showingHelp = false;
		UpdateInputEnabledState();
	}

	private IEnumerator LerpDimmables(UIDimmable[] dims, float fr, float to)
	{
		// Runs for DIM_AMOUNT seconds (0.5) whatever the start and end levels are.
		foreach (float v in LerpUtils.LerpOverTime(DIM_AMOUNT))
		{
			foreach (UIDimmable uiDimmable in dims)
			{
				uiDimmable.dimAmount = Mathf.Lerp(fr, to, v);
			}
			yield return new WaitForFixedUpdate();
		}
	}

	private IEnumerator Dim(UIDimmable[] dimmables)
	{
		// Iterating by hand keeps the yields inside the caller's coroutine instead of starting a
		// separate one.
		IEnumerator itr = LerpDimmables(dimmables, 0, DIM_AMOUNT);
		while (itr.MoveNext())
		{
			yield return itr.Current;
		}
	}

	private IEnumerator UnDim(UIDimmable[] dimmables)
	{
		IEnumerator itr = LerpDimmables(dimmables, DIM_AMOUNT, 0);
		while (itr.MoveNext())
		{
			yield return itr.Current;
		}
	}

	private IEnumerator ItemIn(VerbalReasoningComprehension verbalComprehension)
	{
		// reset
		selectedAnswer = null;
		// Clearing both flags before display stops a confirmation left over from the previous item
		// from ending the next wait loop at once.
		answerConfirmed = false;
		// display item
		questionText.text = verbalComprehension.questionText;
		ResetAnswerModal();
		// The passage fades out over half the transition time and is replaced while invisible,
		// which also recomputes its pages and returns it to the top. It then fades back in over
		// the other half.
		if (verbalComprehension.passageId != lastPassageId)
		{
			foreach (float v in LerpUtils.LerpOverTime(passageTransitionTime / 2))
			{
				passage.passageFade = Mathf.Lerp(1, 0, v);
				yield return new WaitForFixedUpdate();
			}
			passage.passageContent = verbalComprehension.passageText;
			foreach (float v in LerpUtils.LerpOverTime(passageTransitionTime / 2))
			{
				passage.passageFade = Mathf.Lerp(0, 1, v);
				yield return new WaitForFixedUpdate();
			}
			lastPassageId = verbalComprehension.passageId;
		}
		// display question
		foreach (float v in LerpUtils.LerpOverTime(itemTransitionTime / 2))
		{
			// The question fades in for every item, even when the passage is unchanged.
			FadeUtils.SetFade(questionText, Mathf.Lerp(0f, 1f, v));
			yield return new WaitForFixedUpdate();
		}
	}

	private IEnumerator ItemOut()
	{
		// reset
		selectedAnswer = null;
		answerConfirmed = false;
		foreach (float v in LerpUtils.LerpOverTime(itemTransitionTime / 2))
		{
			FadeUtils.SetFade(questionText, Mathf.Lerp(1f, 0f, v));
			yield return new WaitForFixedUpdate();
		}
	}

	private void AllowInputByDefault()
	{
		inputAllowedByDefault = true;
		UpdateInputEnabledState();
	}

	private void DisallowInputByDefault()
	{
		inputAllowedByDefault = false;
		UpdateInputEnabledState();
	}

	private bool ShouldInputBeEnabled()
	{
		// Input is on only when Sequence allows it and neither help nor an error dialog is
		// showing.
		return inputAllowedByDefault && !showingHelp && !showingError;
	}

	private void UpdateInputEnabledState()
	{
		bool enableInput = ShouldInputBeEnabled();
		answerModal.interactable = enableInput;
		// Paging is also blocked while the answer modal is displaying.
		passage.enabled = enableInput && !answerModal.isDisplaying;
		helpButton.interactable = enableInput;
	}

	private void UpdateItemNumberText(int index, int total)
	{
		// index is zero-based and clamped so the label stays within 1..total. For example, index 4
		// of 20 shows Statement 5/20 with progress 0.25.
		itemNumberText.text = I18n.FormatString("Statement {0}/{1}", true, Mathf.Clamp(index + 1, 1, total), total);
		itemNumberProgress.progress = Mathf.Clamp01(((float) (index + 1)) / ((float) total));
	}

	private IEnumerator WithLoadingIndicator(IEnumerator coroutine)
	{
		itemLoadingIndicator.SetActive(true);
		yield return StartCoroutine(coroutine);
		itemLoadingIndicator.SetActive(false);
	}

	private IEnumerator ShowError(string message)
	{
		// The wait loops in Sequence watch this flag and hold input off until the dialog is
		// dismissed.
		showingError = true;
		yield return StartCoroutine(messageDialog.DisplayMessage(message));
		showingError = false;
		UpdateInputEnabledState();
	}

	private void ResetAnswerModal()
	{
		answerModal.ResetTriggerAndModal();
	}

	private IEnumerator SequenceErrorHandler()
	{
		Exception exceptionThrown = null;
		// The callback captures an exception from Sequence so that it can be reported below.
		yield return CoroutineUtils.StartCoroutine(this, Sequence(), exception => exceptionThrown = exception);

		if (exceptionThrown != null)
		{
			// The message names the support address when one is configured and otherwise points to
			// the invitation.
			string errorMessage = String.IsNullOrEmpty(SessionInfo.instance.supportEmail)
				? String.Format(I18n._("msg", "An error has occurred (code {0}). Please contact the support email address provided in your invitation."), "U001")
				: String.Format(I18n._("msg", "An error has occurred (code {0}). Please contact support on {1}."), "U001", SessionInfo.instance.supportEmail);
			Debug.LogException(exceptionThrown);
			yield return StartCoroutine(DisplayErrorAndReturnToTitleScreen(errorMessage));
		}
	}

	private IEnumerator Sequence()
	{
		// default state
		DisallowInputByDefault();
		// Everything starts blank and faded with input off, so nothing is visible or clickable
		// before the screen fades in.
		itemNumberText.text = String.Empty;
		itemNumberProgress.progress = 0f;
		passage.passageContent = String.Empty;
		passage.passageFade = 0f;
		questionText.text = String.Empty;
		FadeUtils.SetFade(questionText, 0f);
		timerText.text = String.Empty;
		timerProgress.progress = 0f;
		selectedAnswer = null;
		answerConfirmed = false;
		passage.enabled = false;

		if (introImage != null)
		{
			// The intro image appears only on a fresh start; a resume skips it.
			introImage.gameObject.SetActive(!shouldResume);
		}

		// play audio
		if (backgroundSound != null)
		{
			audioManager.PlayFancy(backgroundSound, backgroundVolume, true, 1, 0);
		}

		// ready to go
		yield return StartCoroutine(DoLevelStart());

		yield return StartCoroutine(CoroutineUtils.WhileAny(this,
			AudioUtils.FadeAudioIn(audioFadeInSec),
			screenFade.FadeIn()
		));

		// The intro, language notice, instructions and practice run only on a fresh start. A
		// resume goes straight to the buffered items.
		if (!shouldResume)
		{
			LogStartOfAptitudeLevel();
			if (introImage != null)
			{
				yield return new WaitForSeconds(1.5f);
				introImage.CrossFadeAlpha(0, introFadeTime, false);
				yield return new WaitForSeconds(introFadeTime);
				introImage.gameObject.SetActive(false);
			}
			// Locales that do not start with en_ get the English-only notice.
			if (!I18n.currentLocale.StartsWith("en_"))
			{
				yield return StartCoroutine(messageDialog.DisplayMessage(englishOnlyMessage));
			}

			// launch background dim then
			StartCoroutine(Dim(instructionsBackground));

			// also show GUI instructions
			yield return StartCoroutine(Dim(instructionsGui));

			// and then loop though practising until the user is happy
			bool donePractising = false;
			do
			{
				// The device type picks the instruction set, and a missing controller just skips
				// the instructions.
				InstructionController instructions = DeviceUtils.IsDesktopOS() ? desktopInstructionController : instructionController;
				if (instructions != null)
				{
					yield return StartCoroutine(instructions.ShowInstructions(levelId));
				}

				yield return StartCoroutine(startPracticeDialog.DisplayMessage(null));
				api.Log("practicestart", levelId);

				// undim GUI but not background
				yield return StartCoroutine(UnDim(instructionsGui));

				timerText.text = practiceTimerLabel;
				timerProgress.progress = 1f;

				// Practice answers are only logged, never passed to the item buffer, and the timer
				// is not running yet.
				for (int practiceNum = 0; practiceNum < practiceQuestions.Length; practiceNum++)
				{
					ResearchExampleQuestion practiceQuestion = practiceQuestions[practiceNum];

					UpdateItemNumberText(practiceNum, practiceQuestions.Length);

					yield return StartCoroutine(ItemIn(practiceQuestion.item));
					api.Log("practice_item", levelId);

					// register answer
					AllowInputByDefault();
					helpButton.interactable = true;
					// While an error dialog is up, input is held off and then restored. Polling
					// happens once per fixed update.
					while (!answerConfirmed)
					{
						if (showingError)
						{
							DisallowInputByDefault();
							yield return new WaitUntil(() => !showingError);
							AllowInputByDefault();
						}
						yield return new WaitForFixedUpdate();
					}
					DisallowInputByDefault();
					helpButton.interactable = false;
					// OnConfirmPressed sets answerConfirmed only while an answer is selected.
					api.Log("practice_response", levelId, (int) selectedAnswer);

					// answer
					InstructionController answerInstructions =
							(DeviceUtils.IsDesktopOS() ? practiceQuestion.answerDesktopInstructions : practiceQuestion.answerMobileInstructions);
					yield return StartCoroutine(answerInstructions.ShowInstructions(levelId));

					// out
					yield return StartCoroutine(ItemOut());

					ResetAnswerModal();
				}

				api.Log("practicefinished", levelId);
				timerText.text = String.Empty;
				timerProgress.progress = 0f;
				yield return StartCoroutine(Dim(instructionsGui));
				// A yes (c true) means repeat, so donePractising is its negation.
				yield return StartCoroutine(repeatPracticeDialog.DisplayChoice(c => donePractising = !c));
				api.Log(donePractising ? "repeat_instructions_no" : "repeat_instructions_yes", levelId);
			} while (!donePractising);

			// undim background too
			StartCoroutine(UnDim(instructionsBackground));

			// actual game begins
			yield return StartCoroutine(UnDim(instructionsGui));
			// The timer starts only after the first item has loaded, so loading time is not
			// counted against the player.
			yield return StartCoroutine(WithLoadingIndicator(itemBuffer.Begin()));
			timer.StartTimer();
			api.Log("timer_started", levelId);
			answerConfirmed = false;
			selectedAnswer = null;
		}
		else
		{
			yield return StartCoroutine(WithLoadingIndicator(itemBuffer.Resume()));
		}

		// reset to ensure first passage always shows on resuming
		lastPassageId = -999;

		// answer loop
		while (!itemBuffer.itemsCompleted)
		{
			// itemNumber is zero-based; UpdateItemNumberText adds one.
			UpdateItemNumberText(itemBuffer.itemNumber, itemBuffer.totalItems);

			yield return StartCoroutine(ItemIn(itemBuffer.currentItem));
			api.Log("item", levelId, itemBuffer.currentItem.id);

			// register answer
			helpButton.interactable = true;
			AllowInputByDefault();
			bool timedOut = false;
			while (!answerConfirmed)
			{
				if (showingError)
				{
					DisallowInputByDefault();
					yield return new WaitUntil(() => !showingError);
					AllowInputByDefault();
				}
				// only break out early if we are not confirming an answer
				if (timer.elapsed)
				{
					// When time runs out the end-of-level log is written here. The completion
					// paths below write it otherwise.
					LogEndOfAptitudeLevel();
					timedOut = true;
					break;
				}
				yield return new WaitForFixedUpdate();
			}
			// A timed-out item is left unanswered, and the outer loop ends.
			if (timedOut)
			{
				break;
			}
			DisallowInputByDefault();
			api.Log("item_response", levelId, (int) selectedAnswer);

			// The answer is recorded before the fade-out, and the next item is fetched only after
			// it.
			itemBuffer.Answer((int) selectedAnswer);
			yield return StartCoroutine(ItemOut());

			if (itemBuffer.isLastItem)
			{
				// there are no more questions to load, mark end of level log
				LogEndOfAptitudeLevel();
			}

			// The next item is fetched behind the loading indicator, and itemsCompleted is checked
			// right after.
			yield return StartCoroutine(WithLoadingIndicator(itemBuffer.Advance()));
			if (itemBuffer.itemsCompleted)
			{
				// otherwise wait until load has finished before marking end of level log
				if (itemBuffer.itemNumber < itemBuffer.totalItems) LogEndOfAptitudeLevel();
				break;
			}
		}

		// Both exits, timeout and completion, arrive here with input turned off.
		DisallowInputByDefault();
		if (timer.elapsed)
		{
			api.Log("time_elapsed", levelId);
			// Enabling the throb animation marks the timeout on the timer display.
			timerAnim.enabled = true;
		}
		else
		{
			api.Log("items_complete", levelId);
		}

		// end of timed section
		timer.StopTimer();
		api.Log("timer_stopped", levelId);
		
		// cleanup loader (loads score data at end)
		yield return StartCoroutine(WithLoadingIndicator(itemBuffer.End()));

		while(showingHelp) // Let go of the modal
		{
			yield return new WaitForFixedUpdate();
		}

		yield return new WaitForSeconds(1);
		if (outroImage != null)
		{
			// display outro image
			outroImage.gameObject.SetActive(true);
			// The outro stays on screen for one second after its fade-in before the final fades.
			outroImage.CrossFadeAlpha(1, outroFadeTime, false);
			yield return new WaitForSeconds(outroFadeTime + 1);
		}

		yield return StartCoroutine(CoroutineUtils.WhileAny(this,
			AudioUtils.FadeAudioOut(audioFadeOutSec),
			screenFade.FadeOut()
		));

		// send metrics
		var scoreItems = new System.Collections.Generic.List<SessionInfo.LevelScoreItem>
		{
			new SessionInfo.LevelScoreItem
			{
				// The score is fixed at one Task Complete entry worth 1000 with no quantity,
				// whatever was answered.
				name = I18n._("lbl", "Task Complete"),
				quantityHundredths = null,
				score = 1000
			}
		};
		// DoLevelEnd receives the score list together with the scene loading indicator.
		yield return StartCoroutine(DoLevelEnd(sceneLoadingIndicator, scoreItems));
	}
}
