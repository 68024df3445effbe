/*
 * Runs the timed number-sequence test, where the player fills in one missing value per sequence
 * through an on-screen keypad or the keyboard and confirms it. Start builds an ItemBuffer from the
 * level start info; the buffer sends each answer to the aptitude API and fetches the next item.
 * Start then launches Sequence under SequenceErrorHandler, which turns any thrown exception into
 * an error message and a return to the title screen. Sequence fades in, plays the intro and
 * instructions unless resuming, loops over items until the buffer is done or the timer elapses,
 * then plays the outro and scores. Input handlers only edit enteredValue and enteredValueSign
 * behind the allowInput gate, and the item loop polls userResponded, which ShowConfirmation sets.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using GameCommon;
using GameCommon.Aptitude;
using GameCommon.Dialogs;
using GameMetricsApi;
using UnityEngine;
using UnityEngine.UI;

using Random = UnityEngine.Random;

public class CoreDataLevelController : AptitudeGameLevel
{
	[Header("Object References")]
	public NumberSequenceDisplay[] sequenceDisplays;
	public CanvasGroup sequenceDisplaysContainer;
	public GameObject sceneLoadingIndicator;
	public GameObject itemLoadingIndicator;
	public ScreenFade screenFade;
	public GameObject keypadButtons;
	public TextWrapper timerText;
	public TextWrapper itemNumberText;
	public InstructionController instructionController;
	public GameObject sceneContainer;
	public CoreDataLight timeoutLight;
	public UIAnimateGraphicColor timeoutText;
	public Button helpButton;
	public MessageDialog messageDialog;
	public Sprite enabledKeySprite;
	public Sprite disabledKeySprite;
	public InstructionController desktopInstructions;
	public CanvasGroup keypad;
	public CanvasGroup confirmation;
	public Button[] confirmButtons;

	[Header("Audio")]
	public SimpleAudioManager audioManager;
	public AudioClip backgroundSound;

	[Header("Config")]
	public float sequenceFadeTime = 0.25F;
	public float keypadConfirmationFadeTime = 0.5F;
	public float audioFadeInSec = 1.0F;
	public float audioFadeOutSec = 1.0F;
	[Range(0, 1)]
	public float backgroundVolume = 1.0F;

	// aptitude api
	private IAPI api;
	private TimeLimit timer;
	private bool shouldResume;

	/// <summary>
	/// Set by ShowConfirmation only after a successful parse; the item loop in Sequence polls it
	/// and then reads userResponse.Value.
	/// </summary>
	private bool userResponded;
	private int? userResponse;

	/// <summary>
	/// Holds the digits typed so far, at most three and unsigned. enteredValueSign is either empty
	/// or "-" and is kept apart so minus can be toggled at any time.
	/// </summary>
	private string enteredValue = string.Empty;
	private string enteredValueSign;
	/// <summary>
	/// Display slot that UpdateInputDisplay writes to; ItemIn sets it per item to the sequence's
	/// missing index.
	/// </summary>
	private int inputIndex;
	/// <summary>
	/// Every input handler checks this gate; it is cleared during fades, between items and while
	/// help or errors are showing.
	/// </summary>
	private bool allowInput;
	private bool showingHelp;
	private bool showingError;

	private ItemBuffer<NumeracySequence, int> itemBuffer;
	/// <summary>
	/// Stays -1 while ShowConfirmation waits; 0 means cancel and 1 means confirm.
	/// </summary>
	private int confirmationResult = -1;

	public override void Start()
	{
		base.Start();

		api = SCAPI.aptitudeInstance;

		LevelStartInfo startInfo = GetLevelStartInfo();

		timer = startInfo.timeLimit;
		shouldResume = startInfo.resuming;

		// itemNumber starts at the count of items already answered, so 20 total with 15 remaining
		// gives 5 and the display resumes at Question 6/20.
		itemBuffer = new ItemBuffer<NumeracySequence, int>(
			api: api,
			levelId: levelId,
			errorShower: ShowError,
			titleScreenReturner: LevelUtils.ReturnToTitleScreen,
			coroutineStarter: StartCoroutine,
			itemFactory: new NumeracySequenceFactory(),
			itemNumber: startInfo.totalItems - startInfo.itemsRemaining,
			totalItems: startInfo.totalItems,
			supportEmail: SessionInfo.instance.supportEmail,
			onConnectivityProblem: SCConnectivityChecker.instance.StartChecks
		);

		// The wrapper catches any exception Sequence throws and reports it.
		StartCoroutine(SequenceErrorHandler());
	}

	public void Update()
	{
		// Shows whole minutes and seconds, so 125.7 seconds left becomes 02:05.
		timerText.text = I18n.FormatString("{0:d2}:{1:d2}", (int)timer.timeLeft / 60, (int)timer.timeLeft % 60);

		// Only the first character typed this frame counts, so several digits entered in one frame
		// register as one.
		string key = Input.inputString;
		if (key.Length > 1)
		{
			key = key.Substring(0, 1);
		}
		if (Regex.IsMatch(key, "[0-9]"))
		{
			if (enteredValue.Length < 3)
			{
				OnKeypadNumberPressed(key);
			}
		}

		// Key-up events make one press give one action. Backspace behaves like the delete key,
		// which also cancels an open confirmation.
		if (Input.GetKeyUp(KeyCode.Backspace) || Input.GetKeyUp(KeyCode.Delete))
		{
			OnDeletePressed();
		}

		if (Input.GetKeyUp(KeyCode.Minus) || Input.GetKeyUp(KeyCode.KeypadMinus))
		{
			OnMinusPressed();
		}

		if (Input.GetKeyUp(KeyCode.Return) || Input.GetKeyUp(KeyCode.KeypadEnter))
		{
			OnEnterPresed();
		}
	}

	public void OnKeypadNumberPressed(string digit)
	{
		// Logged before the gates, so rejected presses are still recorded.
		api.Log("digit_pressed", levelId, Int32.Parse(digit));

		// Rejects a digit when input is off, while confirming, after a lone 0 (no leading zeros),
		// past three digits, or as a first 0 after minus, so "-0" can never be built.
		if (!allowInput ||
			confirmation.gameObject.activeSelf ||
			(enteredValue == "0") ||
			(enteredValue.Length > 2) ||
			(enteredValue.Length == 0 && enteredValueSign == "-" && digit == "0"))
			return;
		enteredValue += digit;
		UpdateInputDisplay();
	}

	public void OnEnterPresed()
	{
		api.Log("enter_pressed", levelId);

		if (!allowInput)
			return;

		// Enter doubles as the confirm button while the confirmation panel is open.
		if (confirmation.gameObject.activeSelf)
		{
			PressConfirmationConfirm();
		}
		else if (enteredValue.Length > 0)
		{
			confirmationResult = -1;
			StartCoroutine(ShowConfirmation());
		}
	}

	/// <summary>
	/// Fades the keypad out behind the confirmation panel and waits until confirmationResult leaves
	/// -1. It then fades back on cancel, or parses the signed entry into userResponse on confirm.
	/// Input is blocked during each fade.
	/// </summary>
	public IEnumerator ShowConfirmation()
	{
		allowInput = false;
		yield return StartCoroutine(FadeKeypadConfirmation());

		allowInput = true;

		// PressConfirmationConfirm or PressConfirmationCancel, reached from the buttons or from
		// Enter and Delete, ends this wait.
		while (confirmationResult == -1)
		{
			yield return new WaitForFixedUpdate();
		}

		allowInput = false;

		// After a cancel, input reopens on the keypad with the typed digits kept for editing.
		if (confirmationResult == 0) // if the user presses cancel
		{
			yield return StartCoroutine(FadeKeypadConfirmation(false));
			allowInput = true;
			yield return null;
		}

		if (confirmationResult == 1) // if the user presses okay
		{
			// Sign and digits are joined, so "-" and "42" parse to -42. After a confirm,
			// allowInput stays false until Sequence enables input for the next item.
			try
			{
				userResponse = Int32.Parse(enteredValueSign + enteredValue);
				userResponded = true;
			}
			catch (ArgumentNullException)
			{
			}
			catch (FormatException)
			{
			}
			catch (OverflowException)
			{
			}

			yield return StartCoroutine(FadeKeypadConfirmation(false));
		}
	}

	public void PressConfirmationConfirm()
	{
		if (!allowInput) return;
		confirmationResult = 1;
	}

	public void PressConfirmationCancel()
	{
		if (!allowInput) return;
		confirmationResult = 0;
	}

	/// <summary>
	/// Cross-fades the two CanvasGroups over keypadConfirmationFadeTime. True fades the keypad 1 to
	/// 0 and the confirmation 0 to 1; false does the reverse. The incoming panel is activated
	/// before the fade and the outgoing one deactivated after it, so confirmation.activeSelf tells
	/// the handlers which panel is up.
	/// </summary>
	public IEnumerator FadeKeypadConfirmation(bool keypadOut = true)
	{
		if (keypadOut)
		{
			confirmation.gameObject.SetActive(true);
		}
		else
		{
			keypad.gameObject.SetActive(true);
		}

		foreach (float f in LerpUtils.LerpOverTime(keypadConfirmationFadeTime))
		{
			float from = keypadOut ? 1.0F : 0.0F;
			float to = keypadOut ? 0.0F : 1.0F;

			keypad.alpha = Mathf.Lerp(from, to, f);
			confirmation.alpha = Mathf.Lerp(to, from, f);
			yield return new WaitForFixedUpdate();
		}

		if (keypadOut)
		{
			keypad.gameObject.SetActive(false);
		}
		else
		{
			confirmation.gameObject.SetActive(false);
		}
	}

	public void OnDeletePressed()
	{
		api.Log("delete_pressed", levelId);

		if (!allowInput)
			return;

		// With the confirmation open, delete acts as cancel. Otherwise it drops the last digit,
		// and once no digits remain a further press clears the minus sign.
		if (confirmation.gameObject.activeSelf)
		{
			PressConfirmationCancel();
		}
		else if (enteredValue.Length > 1)
		{
			enteredValue = enteredValue.Substring(0, enteredValue.Length - 1);
		}
		else if (enteredValue.Length == 1)
		{
			enteredValue = string.Empty;
		}
		else
		{
			enteredValueSign = string.Empty;
		}

		UpdateInputDisplay();
	}

	public void OnMinusPressed()
	{
		if (!allowInput || confirmation.gameObject.activeSelf)
			return;
		// A lone 0 cannot be negated, which matches the rule in OnKeypadNumberPressed that blocks
		// "-0".
		if (enteredValue == "0")
			return;

		// Flips the sign, so empty becomes "-" and "-" becomes empty; the logged value is the new
		// sign, 1 or -1.
		int sign = (enteredValueSign == "-" ? -1 : 1);
		sign *= -1;
		enteredValueSign = (sign == 1 ? string.Empty : "-");

		UpdateInputDisplay();
		api.Log("plus_minus_pressed", levelId, sign);
	}

	/// <summary>
	/// An open confirmation is faded back to the keypad before input is disabled for help.
	/// </summary>
	public void OnHelpStarted()
	{
		if (confirmation.gameObject.activeSelf)
		{
			StartCoroutine(FadeKeypadConfirmation(false));
		}

		showingHelp = true;
		DisableInput();
	}

	public void OnHelpFinished()
	{
		showingHelp = false;
		EnableInput();
	}

	/// <summary>
	/// Clears the previous answer, shows the item's values with the missing slot highlighted,
	/// points input at that slot, and fades the row in over sequenceFadeTime.
	/// </summary>
	private IEnumerator ItemIn(NumeracySequence numberSequence)
	{
		userResponded = false;
		userResponse = null;

		enteredValue = string.Empty;
		enteredValueSign = string.Empty;
		inputIndex = numberSequence.missingIndex;

		// put the correct sequence in the display
		for (int i = 0; i < sequenceDisplays.Length; i++)
		{
			if (i == numberSequence.missingIndex)
			{
				sequenceDisplays[i].text.text = (enteredValueSign == "-" ? enteredValueSign : "?");
				sequenceDisplays[i].highlighted = true;
			}
			else
			{
				sequenceDisplays[i].text.text = numberSequence.values[i].ToString();
				sequenceDisplays[i].highlighted = false;
			}
		}

		UpdateInputDisplay();

		// fade it in
		foreach (float f in LerpUtils.LerpOverTime(sequenceFadeTime))
		{
			sequenceDisplaysContainer.alpha = f;
			yield return new WaitForFixedUpdate();
		}
	}

	private IEnumerator ItemOut()
	{
		// fade it out
		foreach (float f in LerpUtils.LerpOverTime(sequenceFadeTime))
		{
			sequenceDisplaysContainer.alpha = 1 - f;
			yield return new WaitForFixedUpdate();
		}

		// reset the display
		for (int i = 0; i < sequenceDisplays.Length; i++)
		{
			sequenceDisplays[i].text.text = string.Empty;
			sequenceDisplays[i].highlighted = false;
		}
	}

	/// <summary>
	/// Writes the signed entry into the missing slot, so "-" and "7" show as "-7". With no digits
	/// it shows "-" if a minus is pending, else "?".
	/// </summary>
	private void UpdateInputDisplay()
	{
		if (enteredValue.Length > 0)
		{
			sequenceDisplays[inputIndex].text.text = enteredValueSign + enteredValue;
		}
		else
		{
			sequenceDisplays[inputIndex].text.text = (enteredValueSign == "-" ? enteredValueSign : "?");
		}
	}

	/// <summary>
	/// Shows the item spinner for exactly as long as the wrapped coroutine runs.
	/// </summary>
	private IEnumerator WithLoadingIndicator(IEnumerator coroutine)
	{
		itemLoadingIndicator.SetActive(true);
		yield return StartCoroutine(coroutine);
		itemLoadingIndicator.SetActive(false);
	}

	/// <summary>
	/// Passed to ItemBuffer as errorShower. While showingError is true, the item loop turns input
	/// off and waits.
	/// </summary>
	private IEnumerator ShowError(string message)
	{
		showingError = true;
		yield return StartCoroutine(messageDialog.DisplayMessage(message));
		showingError = false;
	}

	private void DisableInput()
	{
		foreach (var b in keypadButtons.GetComponentsInChildren<Button>())
		{
			b.interactable = false;
		}
		foreach (var b in confirmButtons)
		{
			b.interactable = false;
		}

		allowInput = false;
		helpButton.interactable = false;
	}

	private void EnableInput()
	{
		foreach (var b in keypadButtons.GetComponentsInChildren<Button>())
		{
			b.interactable = true;
		}
		foreach (var b in confirmButtons)
		{
			b.interactable = true;
		}

		allowInput = true;
		helpButton.interactable = true;
	}

	private void UpdateItemNumberText()
	{
		// Shows the next item's 1-based number, clamped to 1 to totalItems, so itemNumber 19 or 20
		// of 20 both show Question 20/20.
		itemNumberText.text = I18n.FormatString(I18n._("lbl", "Question {0}/{1}", false),
			Mathf.Clamp(itemBuffer.itemNumber + 1, 1, itemBuffer.totalItems),
			itemBuffer.totalItems);
	}

	/// <summary>
	/// Runs Sequence and collects any exception through the callback. On failure it logs the
	/// exception and builds a U001 message, naming the support address when one is set, then
	/// returns to the title screen.
	/// </summary>
	private IEnumerator SequenceErrorHandler()
	{
		Exception exceptionThrown = null;

		yield return CoroutineUtils.StartCoroutine(this, Sequence(), delegate (Exception exception)
		{
			exceptionThrown = exception;
		});

		if (exceptionThrown != null)
		{
			string errorMessage = String.IsNullOrEmpty(SessionInfo.instance.supportEmail) ?
				string.Format(I18n._("msg", "An error has occurred (code {0}). Please contact the support email address provided in your invitation.", false), "U001") :
				string.Format(I18n._("msg", "An error has occurred (code {0}). Please contact support on {1}.", false), "U001", SessionInfo.instance.supportEmail);

			Debug.LogException(exceptionThrown);
			yield return StartCoroutine(DisplayErrorAndReturnToTitleScreen(errorMessage));
		}
	}

	private IEnumerator Sequence()
	{
		// set up

		// disable input
		DisableInput();

		// set item number
		UpdateItemNumberText();

		// clear the numbers
		foreach (NumberSequenceDisplay seq in sequenceDisplays)
		{
			seq.text.text = string.Empty;
			seq.highlighted = false;
		}

		sequenceDisplaysContainer.alpha = 0;
		audioManager.PlayFancy(backgroundSound, backgroundVolume, true, 1f, 0f);
		// fade out
		yield return StartCoroutine(DoLevelStart());
		StartCoroutine(AudioUtils.FadeAudioIn(audioFadeInSec));
		// don't play the intro
		if (shouldResume)
		{
			sceneContainer.transform.localPosition = Vector3.zero;
		}

		// fade in
		yield return StartCoroutine(screenFade.FadeIn());

		// do the intro
		if (!shouldResume)
		{
			// log the start of the game, play the intro
			LogStartOfAptitudeLevel();
			yield return StartCoroutine(GetComponent<CoreDataIntroController>().DoIntro());
		}

		// do instructions
		if (!shouldResume)
		{
			if (DeviceUtils.IsDesktopOS())
			{
				yield return StartCoroutine(desktopInstructions.ShowInstructions(levelId, 0, null, true));
			}
			else
			{
				yield return StartCoroutine(instructionController.ShowInstructions(levelId, 0, null, true));
			}

			// Turns keypad and confirm buttons back on after the instructions, whose demo sets
			// Button.enabled to false.
			foreach (var b in keypadButtons.GetComponentsInChildren<Button>())
			{
				b.enabled = true;
			}

			foreach (var b in confirmButtons)
			{
				b.enabled = true;
			}

			// get items
			yield return StartCoroutine(WithLoadingIndicator(itemBuffer.Begin()));

			// start the timer
			timer.StartTimer();
			api.Log("timer_started", levelId);

			userResponded = false;
			userResponse = null;
		}
		else
		{
			// resume the test
			yield return StartCoroutine(WithLoadingIndicator(itemBuffer.Resume()));
		}


		// loop through each item
		bool timedOut = false;
		// Each pass shows an item, waits for a confirmed answer or a timeout, submits the answer
		// and advances the buffer.
		while (!itemBuffer.itemsCompleted)
		{
			yield return StartCoroutine(ItemIn(itemBuffer.currentItem));
			UpdateItemNumberText();
			api.Log("item", levelId, itemBuffer.currentItem.id);

			EnableInput();

			// wait for the player to make a guess, the app to quit, or their time to run out
			while (!userResponded)
			{
				// test will pause if showing_error is true
				if (showingError)
				{
					DisableInput();
					yield return new WaitUntil(delegate () { return !showingError; });
					EnableInput();
				}

				// On timeout the unanswered item is not submitted and both loops exit.
				if (timer.elapsed)
				{
					LogEndOfAptitudeLevel();
					timedOut = true;
					break;
				}

				yield return new WaitForFixedUpdate();
			}

			if (timedOut)
			{
				break;
			}

			DisableInput();

			// userResponse has a value here because userResponded is set only after a successful
			// parse.
			api.Log("item_response", levelId, userResponse.Value);

			// send the user's answer to the server, get a new item
			itemBuffer.Answer(userResponse.Value);

			yield return StartCoroutine(ItemOut());

			// The level end is logged before Advance when this answer was for the last item.
			if (itemBuffer.isLastItem)
			{
				LogEndOfAptitudeLevel();
			}

			yield return StartCoroutine(WithLoadingIndicator(itemBuffer.Advance()));

			// break out to stop last minute confusion over victory animations when no more items are left.
			if (itemBuffer.itemsCompleted)
			{
				// If the buffer finishes with itemNumber still below totalItems, the level end is
				// logged here as well.
				if (itemBuffer.itemNumber < itemBuffer.totalItems) LogEndOfAptitudeLevel();
				break;
			}
		}

		// cleanup
		if (timer.elapsed)
		{
			api.Log("time_elapsed", levelId);
			timeoutText.enabled = true;
			timeoutLight.state = CoreDataLight.State.RED_FLASH;
		}
		else
		{
			api.Log("items_complete", levelId);
			timeoutLight.state = CoreDataLight.State.CYAN_FLASH;
		}

		timer.StopTimer();
		api.Log("timer_stopped", levelId);

		// close the api
		yield return StartCoroutine(WithLoadingIndicator(itemBuffer.End()));


		// Wait for the player to close help, if they're in it
		while (showingHelp)
		{
			yield return new WaitForFixedUpdate();
		}

		DisableInput();

		// play the outro
		yield return StartCoroutine(GetComponent<CoreDataOutroController>().DoOutro());

		StartCoroutine(AudioUtils.FadeAudioOut(audioFadeOutSec));

		// fade out
		yield return StartCoroutine(screenFade.FadeOut());

		// do score
		List<SessionInfo.LevelScoreItem> scoreItems = new List<SessionInfo.LevelScoreItem>{
					new SessionInfo.LevelScoreItem{
						name = I18n._("lbl", "Task Complete", false),
						quantityHundredths = null,
						score = 1000
					}
				};

		yield return StartCoroutine(DoLevelEnd(sceneLoadingIndicator, scoreItems));
	}
}
