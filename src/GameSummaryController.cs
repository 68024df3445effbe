/*
 * Drives the end-of-game scene as one coroutine. It uploads the personality and aptitude sessions
 * that the session has, retrying behind an error dialog until each succeeds, and deletes the saved
 * login and the aptitude image folder. It then plays the thank-you dialog, shows the total game
 * score and waits for Continue. If a survey URL exists it fades in a survey dialog and waits for
 * its button, which also opens the URL. Button handlers set flags that the coroutine polls,
 * animations come from the required IGameSummaryAnimations component, and RotateMessages cycles
 * two texts in the background.
 */
using UnityEngine;
using System.Collections;
using GameMetricsApi;
using System.IO;
using GameCommon;
using System.Collections.Generic;
using UnityEngine.SceneManagement;
using GameCommon.Dialogs;


[RequireComponent(typeof(IGameSummaryAnimations))]
public class GameSummaryController : MonoBehaviour
{
	[Header("Object References")]
	public ScreenFade screenFade;
	public MessageDialog messageDialog;
	public GameObject sceneElements;
	public TextWrapper scoreText;
	public GameObject savingIndicator;
	public GameObject scoreObjects;
	public GameObject continueButton;
	public GameObject SurveyDialog;
	public MessageDialog thankYouDialog;
	public GameObject loadingIndicator;
	public GameObject resultsSavedText;
	public GameObject thankYouForPlayingText;
	public GameObject thankYouScreen;
	/// <summary>
	/// Passed as the duration argument when the background loop cross-fades to the rooftop sound.
	/// </summary>
	public float receptionWaitTime;

	[Header("Sounds")]
	[Range(0, 1)]
	public float backgroundVolume;
	public AudioClip officeSound;
	public AudioClip rooftopSound;
	public SimpleAudioManager audioManager;
	public AudioClip bgmSound;

	private IAPI apiPrs;
	private IAPI apiApt;
	/// <summary>
	/// Only set after the results screen; SurveyContinueButton opens the URL only when it is true.
	/// </summary>
	private bool doSurvey;
	private bool continueButtonPressed;
	private bool surveyContinueButtonPressed;
	/// <summary>
	/// Swapped for the new handle by the CrossFadeLoops callback.
	/// </summary>
	private SimpleAudioManager.Handle bgSoundHandle;
	private IGameSummaryAnimations levelAnimator;

	[Header("Settings")]

	public float surveyDialogFadeTime = 1f;
	public float endMessageReadTime = 2.5f;
	public float endMessageFadeTime = 2f;

	public void Start()
	{
		levelAnimator = GetComponent<IGameSummaryAnimations>();

		apiPrs = SCAPI.personalityInstance;
		apiApt = SCAPI.aptitudeInstance;

		//just in case, make sure there IS a session (if the player only played the opposite game and never played this)
		if (!apiPrs.gameStarted && !apiApt.gameStarted)
		{
			// Runs only when neither API has a game started, and creates both sessions with empty
			// strings.
			apiPrs.CreateSession(string.Empty, string.Empty);
			apiApt.CreateSession(string.Empty, string.Empty);
		}

		StartCoroutine(Sequence());
	}

	public void ContinueButton()
	{
		SCAPI.LogBoth("continue_pressed");
		// Sequence polls this flag after the results animation.
		continueButtonPressed = true;
	}

	public void SurveyContinueButton()
	{
		if (doSurvey)
		{
			Application.OpenURL(SessionInfo.instance.surveyUrl);
		}

		surveyContinueButtonPressed = true;
	}

	private IEnumerator Sequence()
	{
		//fade in game summary
		//show score
		//[optional] show survey link

		yield return new WaitForSeconds(0.2f);

		savingIndicator.SetActive(true);

		apiPrs.Log("gameend");

		var sessionUploaders = new List<SessionUploader>();

		if (SessionInfo.instance.hasPersonalityLevels)
		{
			sessionUploaders.Add(LevelUtils.PersonalitySessionUploader());
		}

		if (SessionInfo.instance.hasAptitudeLevels)
		{
			sessionUploaders.Add(LevelUtils.AptitudeSessionUploader());
		}

		foreach (var sessionUploader in sessionUploaders)
		{
			//trying again until we get a real response from the server
			yield return StartCoroutine(sessionUploader.UploadSession());

			// Retries go through UploadSavedSessions, not UploadSession, and the loop repeats
			// after each error dialog until the upload succeeds.
			while (sessionUploader.uploadSuccessful != true)
			{
				string message = null;

				switch (sessionUploader.uploadResult)
				{
					// Connectivity failures get a plain retry message; every other result shows an
					// error code built from the last failure response.
					case SessionUploader.Result.ConnectivityError:
						message = I18n._("msg", "There was a problem sending your results. Please check your internet connection.");
						break;
					default:
						if (!string.IsNullOrEmpty(SessionInfo.instance.supportEmail))
						{
							message = I18n.FormatString(I18n._("msg", "An error has occurred (code {0}). Please contact support on {1}."), MetricsApiUtils.FormatErrorCode(sessionUploader.lastFailureResponse), SessionInfo.instance.supportEmail);
						}
						else
						{
							message = I18n.FormatString(I18n._("msg", "An error has occurred (code {0}). Please contact the support email address provided in your invitation."), MetricsApiUtils.FormatErrorCode(sessionUploader.lastFailureResponse));
						}
						break;
				}

				yield return StartCoroutine(messageDialog.DisplayMessage(message));

				yield return StartCoroutine(sessionUploader.UploadSavedSessions());
			}

			// Reached only once the retry loop above has exited on a successful upload.
			SessionInfo.instance.lastSessionUploadSuccessful = true;
		}

		SavedLogin.Delete(DeviceUtils.GetDataDirectory());

		//delete the images that don't need to persist in order to help reduce memory
		Directory.Delete(DeviceUtils.GetDataDirectory("aptitude_images"), true);

		savingIndicator.SetActive(false);

		// Moves the scene elements to a vertical position of 0, keeping x and z.
		sceneElements.transform.localPosition = new Vector3(sceneElements.transform.localPosition.x, 0, sceneElements.transform.localPosition.z);

		bgSoundHandle = audioManager.PlayFancy(officeSound, backgroundVolume, loop: true);

		if (bgmSound != null)
		{
			audioManager.Play(bgmSound);
		}

		StartCoroutine(AudioUtils.FadeAudioIn(1f));

		thankYouScreen.SetActive(true);
		yield return StartCoroutine(screenFade.FadeIn());
		
		//animate boss character
		yield return StartCoroutine(levelAnimator.ThankYouIntroAnimation());
		yield return StartCoroutine(thankYouDialog.DisplayMessage(I18n.FormatString(I18n._("msg", GlobalConsts.ENDING_GAME_TEXT), "Galvofen")));

		// Not yielded, so the cross-fade runs while the outro animation plays.
		StartCoroutine(AudioUtils.CrossFadeLoops(bgSoundHandle, rooftopSound, audioManager, receptionWaitTime, backgroundVolume, newBgHandle => bgSoundHandle = newBgHandle));

		yield return StartCoroutine(levelAnimator.ThankYouOutroAnimation());

		scoreText.text = I18n.FormatString("{0}", SessionInfo.instance.gameScore);
		scoreObjects.SetActive(true);
		yield return StartCoroutine(levelAnimator.ResultsIntroAnimation());

		// Not yielded; it keeps running alongside the rest of the sequence.
		StartCoroutine(RotateMessages());

		// Reset before the button appears, so only a press made from here on ends the wait.
		continueButtonPressed = false;
		continueButton.SetActive(true);

		while (!continueButtonPressed)
		{
			yield return new WaitForFixedUpdate();
		}

		yield return StartCoroutine(levelAnimator.ResultsOutroAnimation());

		doSurvey = !string.IsNullOrEmpty(SessionInfo.instance.surveyUrl);

		if (doSurvey)
		{
			SurveyDialog.SetActive(true);
			// Alpha starts at 0 so the dialog fades in instead of appearing at full opacity first.
			SurveyDialog.GetComponent<CanvasGroup>().alpha = 0;

			foreach (var val in LerpUtils.LerpOverTime(surveyDialogFadeTime))
			{
				SurveyDialog.GetComponent<CanvasGroup>().alpha = Mathf.Lerp(0, 1, val);
				yield return new WaitForFixedUpdate();
			}

			// Reset so the survey waits for a press made on this dialog.
			surveyContinueButtonPressed = false;

			while (!surveyContinueButtonPressed)
			{
				yield return new WaitForFixedUpdate();
			}

			foreach (var val in LerpUtils.LerpOverTime(surveyDialogFadeTime))
			{
				SurveyDialog.GetComponent<CanvasGroup>().alpha = Mathf.Lerp(1, 0, val);
				yield return new WaitForFixedUpdate();
			}
		}

		StartCoroutine(AudioUtils.FadeAudioOut(1f));
		yield return StartCoroutine(screenFade.FadeOut());

		loadingIndicator.SetActive(true);

		yield return SceneManager.LoadSceneAsync("TitleScreen");
	}

	public IEnumerator RotateMessages()
	{
		TextWrapper resultsSavedComp = resultsSavedText.GetComponent<TextWrapper>();
		TextWrapper thankYouComp = thankYouForPlayingText.GetComponent<TextWrapper>();

		resultsSavedText.SetActive(true);
		thankYouForPlayingText.SetActive(true);

		// The results text starts fully visible and the thank-you text fully transparent.
		resultsSavedComp.color = new Vector4(1, 1, 1, 1);
		thankYouComp.color = new Vector4(1, 1, 1, 0);

		// Each pass shows one text, cross-fades, shows the other and cross-fades back; with the
		// defaults of 2.5 and 2 seconds one pass lasts about 9 seconds.
		while (true)
		{
			yield return new WaitForSeconds(endMessageReadTime);

			foreach (var val in LerpUtils.LerpOverTime(endMessageFadeTime))
			{
				resultsSavedComp.color = new Vector4(1, 1, 1, Mathf.Lerp(1, 0, val));
				thankYouComp.color = new Vector4(1, 1, 1, Mathf.Lerp(0, 1, val));

				yield return new WaitForFixedUpdate();
			}

			yield return new WaitForSeconds(endMessageReadTime);

			foreach (var val in LerpUtils.LerpOverTime(endMessageFadeTime))
			{
				resultsSavedComp.color = new Vector4(1, 1, 1, Mathf.Lerp(0, 1, val));
				thankYouComp.color = new Vector4(1, 1, 1, Mathf.Lerp(1, 0, val));

				yield return new WaitForFixedUpdate();
			}
		}
	}

}
