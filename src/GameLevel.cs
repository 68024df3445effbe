/*
 * Shared base for game levels, plus an extension that flips a LevelType. Subclasses supply the
 * metrics API, the session uploader and start/end logging. Start records the level id and sets the
 * TextMesh Pro default line height for the locale. Levels run DoLevelStart before play to make
 * sure a session exists and log the start, then DoLevelEnd after play to log and total the score,
 * upload the session and load the LevelSummary scene; an upload failure goes through
 * DisplayErrorAndReturnToTitleScreen.
 */
using GameCommon;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using GameMetricsApi;
using GameCommon.Dialogs;
using UnityEngine.SceneManagement;

public static class LevelTypeExtension
{
	public static LevelType Opposite(this LevelType levelType)
	{
		// Any value other than APTITUDE maps to APTITUDE.
		return levelType == LevelType.APTITUDE ? LevelType.PERSONALITY : LevelType.APTITUDE;
	}
}


public abstract class GameLevel : MonoBehaviour {

	public MessageDialog LevelErrorDialog;
	protected string levelId;

	protected abstract IAPI GetApi();
	protected abstract SessionUploader GetSessionUploader();
	protected abstract void LogLevelStart();
	protected abstract void LogLevelEnd();

	public virtual void Start() {
		// levelId has to be set before SetLineheight, which checks it for exempt levels.
		levelId = LevelUtils.GetCurrentLevelId();

		SetLineheight();
	}

	protected IEnumerator DoLevelStart() {
		//make sure a session has been created
		//even if this level is interacting with a session created in another level (personality <-> aptitude), we need to make sure there is one here too
		var api = GetApi();

		if (!api.gameStarted) {
			// Polls the validation response every 0.1 seconds until it finishes.
			var response = api.ValidateSession("hello");

			while (!response.isFinished) {
				yield return new WaitForSeconds(0.1f);
			}

			// If validation fails no session is created here, but LogLevelStart still runs.
			if (response.ok) {
				api.CreateSession("hello", (string)response.serverResponse["session_key"]);
			}
		}

		LogLevelStart();

		yield return null;
	}

	protected IEnumerator DoLevelEnd(GameObject loadingIndicator, List<SessionInfo.LevelScoreItem> levelScoreItems) {
		var api = GetApi();

		loadingIndicator.SetActive(true);

		LogLevelEnd();

		SessionInfo.instance.RecordLevelCompleted(levelId);
		SessionInfo.instance.currentLevelScoreItems = levelScoreItems;

		//record score
		var levelScore = 0;

		// A single item worth 1000 gives a levelScore of 1000, which is added to the running game
		// score.
		foreach (var item in levelScoreItems)
		{
			levelScore += item.score;
		}

		SessionInfo.instance.gameScore += levelScore;

		api.Log("level_score", levelId, levelScore);
		api.Log("game_score", levelId, SessionInfo.instance.gameScore);

		//send results
		var sessionUploader = GetSessionUploader();

		Exception exceptionThrown = null;

		// An exception from the upload is handed to the callback rather than thrown, so it is
		// checked just below.
		yield return CoroutineUtils.StartCoroutine(this, sessionUploader.UploadSession(), exception => exceptionThrown = exception);

		if (exceptionThrown != null)
		{
			Debug.LogException(exceptionThrown);

			var errorMessage = string.IsNullOrEmpty(SessionInfo.instance.supportEmail)
				? string.Format(I18n._("msg", "An error has occurred (code {0}). Please contact the support email address provided in your invitation."), "U001")
				: string.Format(I18n._("msg", "An error has occurred (code {0}). Please contact support on {1}."), "U001", SessionInfo.instance.supportEmail);

			yield return StartCoroutine(DisplayErrorAndReturnToTitleScreen(errorMessage));
		}

		// Records the uploader's own success flag for the summary scene to read.
		SessionInfo.instance.lastSessionUploadSuccessful = sessionUploader.uploadSuccessful;

		yield return SceneManager.LoadSceneAsync("LevelSummary");
	}

	protected void SetLineheight()
	{
		string locale = I18n.currentLocale;

		//Default
		TMPro.TMP_Settings.defaultFontAsset.fontInfo.LineHeight = GlobalConsts.DEFAULT_LINEHEIGHT;

		//The analysis/research level uses lists with different spacing, and it messed up the analysis level text when setting line height here.
		//So we'll exempt those two levels.
		if(levelId == "analysis" || levelId == "research")
		{
			return;
		}


		//Search for match
		foreach (var pair in GlobalConsts.LINEHEIGHT)
		{
			// There is no break, so if a locale is listed twice the last match wins; with no match
			// the default remains.
			if (pair.key == locale)
			{
				TMPro.TMP_Settings.defaultFontAsset.fontInfo.LineHeight = pair.value;
			}
		}
	}

	protected IEnumerator DisplayErrorAndReturnToTitleScreen(string errorMessage) {
		// The dialog is optional; without one the player goes straight back to the title screen.
		if (LevelErrorDialog != null) {
			yield return StartCoroutine(LevelErrorDialog.DisplayMessage(errorMessage));
		}

		yield return StartCoroutine(LevelUtils.ReturnToTitleScreen());
	}

}
