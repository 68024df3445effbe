/*
 * Plays the intro and outro animations of a scene. It uses iTween to pan the gameObjects container
 * between the local origin and its authored height, moves the clouds, and fades the UI elements'
 * canvas group in or out. Start records the container's authored y, snaps the container to the
 * origin and hides the UI, so Intro must run after Start. Intro waits on the animating flag, which
 * AnimationComplete clears through iTween's completion callback. Outro returns after 60% of the
 * pan time instead of waiting for the pan to finish.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using GameCommon;

public class TeamTabletIntro : MonoBehaviour
{
    public GameObject clouds;
    public GameObject uiElements;
    public GameObject gameObjects;
    public float fadeInTime;
    public float fadeOutTime;
    public float introPanTime;
    public float outroPanTime;

    private bool animating;
    private float backgroundOriginalPos;

    private void AnimationComplete()
    {
        animating = false;
    }

    private void Start()
    {
        // Saves the authored height before snapping the container to zero; Intro pans back to this
        // value.
        backgroundOriginalPos = gameObjects.transform.localPosition.y;
        gameObjects.transform.localPosition = Vector3.zero;
        uiElements.SetActive(false);
        // uiElements has just been deactivated, so the include-inactive flag is needed to find the
        // throb components.
        foreach (UIAlphaThrob t in uiElements.GetComponentsInChildren<GameCommon.UIAlphaThrob>(true))
        {
            t.minAlpha = 0.0f;
        }

        uiElements.SetActive(false);
    }

    public IEnumerator Intro()
    {
        // Only y is animated, so x and z stay at zero. iTween calls AnimationComplete on this
        // object when the pan ends, and the wait loop below depends on that call.
        iTween.MoveTo(gameObjects, iTween.Hash("y", backgroundOriginalPos, "islocal", true, "time", introPanTime, "easetype", iTween.EaseType.easeOutQuad,
                        "oncomplete", "AnimationComplete", "oncompletetarget", this.gameObject));
        animating = true;
        while (animating)
        {
            yield return new WaitForFixedUpdate();
        }

        // Scrolling is switched off before the clouds move 200 local units down over 5 seconds.
        // That move is not awaited.
        clouds.GetComponent<AutoScrolling>().enabled = false;

        iTween.MoveBy(clouds, iTween.Hash("y", -200, "time", 5.0f, "islocal", true, "oncompletetarget", this.gameObject,
            "oncompleteparams", clouds, "easetype", iTween.EaseType.linear));

        uiElements.SetActive(true);
        // This runs after SetActive(true), so the components are found without the
        // include-inactive flag.
        foreach (UIAlphaThrob t in uiElements.GetComponentsInChildren<GameCommon.UIAlphaThrob>())
        {
            t.minAlpha = 1.0f;
        }
        foreach (float v in GameCommon.LerpUtils.LerpOverTime(fadeInTime))
        {
            float newAlpha = Mathf.Lerp(0f, 1f, v);
            uiElements.GetComponent<CanvasGroup>().alpha = newAlpha;
            yield return new WaitForFixedUpdate();
        }
    }

    public IEnumerator Outro()
    {
        clouds.GetComponent<AutoScrolling>().ResetPosition();

        iTween.MoveBy(clouds, iTween.Hash("y", 100, "time", 1.0f, "islocal", true, "oncompletetarget", this.gameObject,
                       "oncompleteparams", clouds, "easetype", iTween.EaseType.linear));

        clouds.GetComponent<AutoScrolling>().enabled = true;

        foreach (UIAlphaThrob t in uiElements.GetComponentsInChildren<GameCommon.UIAlphaThrob>())
        {
            t.minAlpha = 0.0f;
        }
        foreach (float v in GameCommon.LerpUtils.LerpOverTime(fadeOutTime))
        {
            float newAlpha = Mathf.Lerp(1f, 0f, v);
            uiElements.GetComponent<CanvasGroup>().alpha = newAlpha;
            yield return new WaitForFixedUpdate();
        }

        uiElements.SetActive(false);

        // Sets animating but never polls it. For a 2 second pan, Outro returns after 1.2 seconds,
        // so the caller continues while the pan finishes.
        iTween.MoveTo(gameObjects, iTween.Hash("position", Vector3.zero, "islocal", true, "time", outroPanTime, "easetype", iTween.EaseType.easeInQuad,
            "oncomplete", "AnimationComplete", "oncompletetarget", this.gameObject));
        animating = true;
        yield return new WaitForSeconds(outroPanTime * 0.6f);
    }
}
