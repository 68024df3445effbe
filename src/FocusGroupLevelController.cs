/*
 * Runs an emotion-labelling task: a coroutine picks one random sequence of image ids from a JSON
 * asset, loads a face sprite for each, then shows the faces one at a time and waits for the player
 * to press an emotion button. Between faces the buttons shrink, move to shuffled slots with a
 * random offset, and grow back. EmotionSelected sets the selectedEmotion and emotionConfirmed
 * fields that the GameSequence loop polls, and ResetSelection clears them before each wait. The
 * help callbacks toggle button interactivity, and the level ends by passing one fixed score item
 * to DoLevelEnd.
 */
using GameCommon;
using GameCommon.Dialogs;
using GameMetricsApi;
using LitJson;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Random = UnityEngine.Random;


public class FocusGroupLevelController : PersonalityGameLevel
{
	public enum Emotion
	{
		/// <summary>
		/// These integer values are what get logged for answers, since EmotionSelected and the
		/// image_response log cast the emotion to int, so Neutral logs as -1.
		/// </summary>
		Neutral = -1, Angry = 0, Disgusted = 1, Fearful = 2, Happy = 3, Sad = 4, Surprised = 5
	}


	[Serializable]
	public class EmotionButtonDict : InspectorDict<Emotion, UIButton> {}


	[Header("Object References")]
	[Dict]
	public EmotionButtonDict emotionButtons;
	public GameObject pleaseWaitText;
	public Image faceDisplay;
	public InstructionController instructionController;
	public InstructionController desktopInstructionController;
	public ScreenFade screenFade;
	public GameObject helpButton;
	public MessageDialog errorDialog;
	public TextWrapper remainingText;

	[Header("List of sequences")]
	public TextAsset sequencesJson;

	[Header("Configuration")]
	public RectTransform buttonShiftBounds;
	public float buttonScaleSpeed = 0.1f;
	public float betweenTrialsWait = 0.05f;
	public float fadeInSeconds = 2f;
	public float fadeOutSeconds = 2f;

	[Header("Sounds")]
	[Range(0, 1)]
	public float backgroundVolume;
	public AudioClip backgroundSound;
	public AudioClip confirmSound;
	public SimpleAudioManager audioManager;

	public string faceImageDirectory = "Common/FocusGroupLevel/Faces";


	private GameMetricsApi.IAPI api;
	/// <summary>
	/// Stays null until EmotionSelected runs for the current trial, and is set together with
	/// emotionConfirmed.
	/// </summary>
	private Emotion? selectedEmotion;
	private bool emotionConfirmed;
	private List<Trial> trials;
	/// <summary>
	/// Slot positions taken from each button's starting local position, in the dictionary's
	/// enumeration order; ShuffleButtonPositions addresses slots by index into this list.
	/// </summary>
	private List<Vector3> emotionButtonBasePositions;
	/// <summary>
	/// Maps each emotion to the slot it started in, so ShuffleButtonPositions(true) can restore the
	/// layout set in the inspector.
	/// </summary>
	private Dictionary<Emotion, int> emotionButtonOrigPositions;


	/// <summary>
	/// Pairs the logged image id with its loaded sprite; the sprite is null when Resources.Load
	/// found nothing.
	/// </summary>
	private struct Trial
	{
		public int imageId;
		public Sprite sprite;
	}


	public override void Start()
	{
		base.Start();

		// Help stays disabled until GameSequence has finished the instructions.
		helpButton.GetComponent<UnityEngine.UI.Button>().interactable = false;

		emotionButtonBasePositions = new List<Vector3>();
		emotionButtonOrigPositions = new Dictionary<Emotion, int>();

		foreach (var kvp in emotionButtons)
		{
			emotionButtonBasePositions.Add(kvp.Value.transform.localPosition);
			// Count - 1 is the index just added, so the third button enumerated gets slot 2.
			emotionButtonOrigPositions[kvp.Key] = emotionButtonBasePositions.Count - 1;
		}

		StartCoroutine(GameSequence());
	}


	public void EmotionSelected(string emotionName)
	{
		// Only the first press in a trial counts; later presses are ignored until GameSequence
		// logs the answer and calls ResetSelection.
		if (emotionConfirmed)
		{
			return;
		}

		audioManager.Play(confirmSound);
		// The button's string must match an Emotion member name exactly, or Enum.Parse throws.
		var emotion = (Emotion) Enum.Parse(typeof (Emotion), emotionName);
		// api is assigned in GameSequence after the fade in, before the emotion buttons become
		// interactable.
		api.Log("answer_pressed", levelId, (int)emotion);
		selectedEmotion = emotion;
		emotionConfirmed = true;
	}


	private void ResetSelection()
	{
		emotionConfirmed = false;
		selectedEmotion = null;
	}


	public void ShuffleButtonPositions(bool originalLocation = false)
	{
		//Create a shuffled list of emotion->positionIndex tuples
		Dictionary<Emotion, int> newPositions = new Dictionary<Emotion, int>();

		if (originalLocation)
		{
			newPositions = new Dictionary<Emotion, int>(emotionButtonOrigPositions);
		}
		else
		{
			// Enum.GetValues gives all seven members; after shuffling, only the first
			// emotionButtons.Count of them are given slots 0 to Count - 1.
			var emotionsList = new List<Emotion>((Emotion[]) Enum.GetValues(typeof (Emotion)));
			emotionsList.ShuffleList();

			newPositions = new Dictionary<Emotion, int>();

			for (int i = 0; i < emotionButtons.Count; i++)
			{
				newPositions[emotionsList[i]] = i;
			}
		}

		Vector2 buttonSize = emotionButtons.values[0].gameObject.GetComponent<RectTransform>().rect.size;
		// The shift range is the bounds size minus the first button's size; bounds of 400x300 with
		// a 100x50 button give 300x250.
		Vector2 shiftBounds = buttonShiftBounds.rect.size - buttonSize;

		foreach (Emotion emotion in newPositions.Keys)
		{
			int positionIndex = newPositions[emotion];

			Vector3 basePos = emotionButtonBasePositions[positionIndex];
			// Random.Range with ints excludes the maximum, so the angle is a whole degree from 0
			// to 359, turning the x axis about z into a unit direction in the XY plane.
			Vector3 shiftDir = Quaternion.AngleAxis(Random.Range(0, 360), Vector3.forward) * Vector3.right;
			// Scaling by half the shift range puts the offset on the edge of an ellipse; with a
			// 300x250 range and angle 90 the offset is (0, 125).
			Vector3 scaledShift = Matrix4x4.Scale(shiftBounds / 2f) * shiftDir;

			emotionButtons[emotion].gameObject.transform.localPosition = basePos + scaledShift;
		}
	}

	void UpdateRemainingText(int remaining)
	{
		remainingText.text = I18n.FormatString(I18n._("lbl", "Remaining: {0}"), remaining);
	}

	private IEnumerator GameSequence()
	{
		var sequenceList = JsonMapper.ToObject(sequencesJson.text);
		// The integer Random.Range excludes the maximum, so any index of the top-level array can
		// be chosen.
		var seqNum = Random.Range(0, ((ICollection)sequenceList).Count);
		var sequence = sequenceList[seqNum];
		var imageIds = new int[((ICollection)sequence).Count];

		for (var j = 0; j < ((ICollection)sequence).Count; j++)
		{
			// The JSON must be an array of arrays of integers; each inner array is one ordered
			// list of image ids.
			imageIds[j] = (int)sequence[j];
		}

		trials = new List<Trial>();
		var failedImages = new List<string>();

		for (var j = 0; j < imageIds.Length; j++)
		{
			trials.Add(new Trial
			{
				imageId = imageIds[j],
				sprite = Resources.Load<Sprite>($"{faceImageDirectory}/{imageIds[j]}")
			});

			if (trials[j].sprite == null)
			{
				failedImages.Add(imageIds[j].ToString());
			}
		}

		UpdateRemainingText(trials.Count);

		// Any missing face shows an error with code L100 and then waits on ReturnToTitleScreen.
		if (failedImages.Count > 0)
		{
			Debug.LogErrorFormat("Failed to load one or more face images: {0}", string.Join(", ", failedImages.ToArray()));

			var errorMessage = string.IsNullOrEmpty(SessionInfo.instance.supportEmail)
				? string.Format(I18n._("msg", "An error has occurred (code L{0}). Please contact the support email address provided in your invitation."), "100")
				: string.Format(I18n._("msg", "An error has occurred (code L{0}). Please contact support on {1}."), "100", SessionInfo.instance.supportEmail);

			yield return StartCoroutine(errorDialog.DisplayMessage(errorMessage));
			yield return StartCoroutine(LevelUtils.ReturnToTitleScreen());
		}

		// Puts buttons back in their inspector slots, with a random offset, for the instructions
		// screen.
		ShuffleButtonPositions(true);

		//Disable the emotion buttons.
		foreach (var button in emotionButtons.values)
		{
			button.gameObject.GetComponent<UnityEngine.UI.Button>().interactable = false;
		}

		audioManager.PlayFancy(backgroundSound, backgroundVolume, loop: true);

		yield return StartCoroutine(DoLevelStart());

		//start the fade coroutine after doing the level start because we need to make sure the background sound has loaded
		StartCoroutine(AudioUtils.FadeAudioIn(1f));
		yield return StartCoroutine(screenFade.FadeIn());

		// Every api.Log call in the trial loop and in EmotionSelected relies on this assignment.
		api = SCAPI.personalityInstance;

		if (DeviceUtils.IsDesktopOS())
		{
			//Do Instructions
			yield return StartCoroutine(desktopInstructionController.ShowInstructions(levelId, 0));
		}
		else
		{
			//Do Instructions
			yield return StartCoroutine(instructionController.ShowInstructions(levelId, 0));
		}
		
		//Enable interaction with the objects now that instructions are done.
		helpButton.GetComponent<UnityEngine.UI.Button>().interactable = true;
		// Clears any answer left over from before the instructions so the first trial waits for a
		// real press.
		ResetSelection();

		//Enable the emotion buttons.
		foreach (var button in emotionButtons.values)
		{
			button.gameObject.GetComponent<UnityEngine.UI.Button>().interactable = true;
		}

		helpButton.SetActive(true);

		var roundNumber = 1;

		// Trials are consumed from the front, so faces appear in the order of the chosen sequence.
		while (trials.Count > 0)
		{
			var trial = trials[0];
			trials.RemoveAt(0);

			api.Log("new_round", levelId, roundNumber);
			api.Log("image", levelId, trial.imageId);

			faceDisplay.sprite = trial.sprite;

			foreach (var f in LerpUtils.LerpOverTime(buttonScaleSpeed))
			{
				// The scale goes as 1 - f, so the buttons shrink while f rises.
				var scale = 1f * (1f - f);

				foreach (var button in emotionButtons.values)
				{
					button.gameObject.transform.localScale = new Vector2(scale, scale);
				}

				yield return new WaitForFixedUpdate();
			}

			// Buttons are moved while shrunk, so the player doesn't see them jump.
			ShuffleButtonPositions();

			//3. wait
			yield return new WaitForSeconds(betweenTrialsWait);

			foreach (var f in LerpUtils.LerpOverTime(buttonScaleSpeed))
			{
				var scale = 1f * f;

				foreach (var button in emotionButtons.values)
				{
					button.gameObject.transform.localScale = new Vector2(scale, scale);
				}

				yield return new WaitForFixedUpdate();
			}

			//6. wait for response

			while (!emotionConfirmed)
			{
				// Polls each fixed update until EmotionSelected sets emotionConfirmed.
				yield return new WaitForFixedUpdate();
			}

			//12. clean up
			UpdateRemainingText(trials.Count);

			// Value is present here because emotionConfirmed only becomes true in EmotionSelected,
			// which sets selectedEmotion first.
			api.Log("image_response", levelId, (int)selectedEmotion.Value);
			// Clears the answer so the next trial waits for a new press.
			ResetSelection();
			roundNumber++;
		}

		helpButton.GetComponent<UnityEngine.UI.Button>().interactable = false;

		//Disable the emotion buttons.
		foreach (var button in emotionButtons.values)
		{
			button.gameObject.GetComponent<UnityEngine.UI.Button>().interactable = false;
		}

		yield return new WaitForSeconds(1f);
		// Lets Unity release loaded assets that nothing references any more.
		Resources.UnloadUnusedAssets();
		//start the fade so it overlaps with the coroutine fade. but don't yield so the coroutines can fade concurrently
		StartCoroutine(AudioUtils.FadeAudioOut(1f));
		yield return StartCoroutine(screenFade.FadeOut());

		// One fixed item worth 1000, whatever the answers were.
		var scoreItems = new List<SessionInfo.LevelScoreItem>
		{
			new SessionInfo.LevelScoreItem
			{
				name = I18n._("lbl", "Task Complete"),
				score = 1000,
			}
		};

		yield return StartCoroutine(DoLevelEnd(pleaseWaitText, scoreItems));
	}

	public void HelpButtonPressed()
	{
		// Keeps answers from being given while help is open; HelpDismissed turns them back on.
		foreach (var button in emotionButtons.values)
		{
			button.gameObject.GetComponent<UnityEngine.UI.Button>().interactable = false;
		}
	}

	public void HelpDismissed()
	{
		foreach (var button in emotionButtons.values)
		{
			button.gameObject.GetComponent<UnityEngine.UI.Button>().interactable = true;
		}
	}
}
