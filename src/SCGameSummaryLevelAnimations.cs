/*
 * Implements the summary screen's animation hooks. The intro hooks only wait one frame. The
 * thank-you outro waits, fades the thank-you image and then hides the screen. The results outro
 * hides the continue button, fades the score objects through their CanvasGroup, and then slides
 * the scene elements.
 */
using System.Collections;
using UnityEngine;

using LerpUtils = GameCommon.LerpUtils;

[RequireComponent(typeof(GameSummaryController))]
public class SCGameSummaryLevelAnimations : MonoBehaviour, IGameSummaryAnimations {

	public float receptionWaitTime;
	public float receptionfadeTime;
	public GameObject thankYouScreen;

	public GameObject continueButton;
	public GameObject scoreObjects;
	public float scoreObjectsFadeTime;
	public GameObject sceneElements;
	public float screenSlideTime;
	
	public IEnumerator ThankYouIntroAnimation() {
		yield return null;
	}

	public IEnumerator ThankYouOutroAnimation() {
        yield return new WaitForSeconds(receptionWaitTime);
        // Fade thank you screen
        thankYouScreen.GetComponentInChildren<UnityEngine.UI.Image>().CrossFadeAlpha(0, receptionfadeTime, false);
        // Waits out the fade before deactivating the screen, so the fade is seen to the end.
        yield return new WaitForSeconds(receptionfadeTime);
        thankYouScreen.SetActive(false);
    }

	public IEnumerator ResultsIntroAnimation() {
		yield return null;
	}

	public IEnumerator ResultsOutroAnimation() {
		continueButton.SetActive(false);

		// Fade trophies and score bar
		scoreObjects.GetComponent<CanvasGroup>().alpha = 1;
		// Steps the alpha from 1 to 0 as t advances, updating once per fixed update.
		foreach (float t in LerpUtils.LerpOverTime(scoreObjectsFadeTime)) {
			scoreObjects.GetComponent<CanvasGroup>().alpha = Mathf.Lerp(1.0f, 0.0f, t);
			yield return new WaitForFixedUpdate();
		}

		// Slide screen up
		Vector3 start = sceneElements.transform.localPosition;
		// Moves the scene elements 1080 local units down, with smooth-step easing over
		// screenSlideTime.
		Vector3 end = start + new Vector3(0, -1080, 0);
		foreach (float t in LerpUtils.LerpOverTime(screenSlideTime))
		{
            sceneElements.transform.localPosition = Vector3.Lerp(start, end, LerpUtils.SmoothStep(t));
			yield return new WaitForFixedUpdate();
		}
	}
}
