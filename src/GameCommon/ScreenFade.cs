/*
 * Fades a full-screen CanvasGroup's alpha to 0 (FadeIn) or 1 (FadeOut) over durationSec, stepping
 * once per fixed update. Each fade starts from the current alpha, so a fade begun halfway still
 * ends at its target. fadedIn records which fade finished last and only changes after the fade's
 * loop is done.
 */
using System.Collections;
using UnityEngine;

namespace GameCommon
{
    // A full-screen overlay: FadeIn goes from black to clear, FadeOut from clear to black.
    [RequireComponent(typeof(CanvasGroup))]
    public class ScreenFade : MonoBehaviour
    {
        public float durationSec = 0.5f;

        public bool fadedIn { get; private set; }

        public IEnumerator FadeIn()
        {
            yield return StartCoroutine(Fade(0f));
            fadedIn = true;
        }

        public IEnumerator FadeOut()
        {
            yield return StartCoroutine(Fade(1f));
            fadedIn = false;
        }

        private IEnumerator Fade(float endAlpha)
        {
            CanvasGroup canvasGroup = GetComponent<CanvasGroup>();
            float startAlpha = canvasGroup.alpha;
            foreach (float v in LerpUtils.LerpOverTime(durationSec))
            {
                canvasGroup.alpha = Mathf.Lerp(startAlpha, endAlpha, v);
                // Waiting for a fixed update makes the steps follow the physics clock rather than
                // the frame rate.
                yield return new WaitForFixedUpdate();
            }
        }
    }
}
