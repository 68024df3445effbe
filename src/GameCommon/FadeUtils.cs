/*
 * Sets or animates the alpha of UI elements. The SetFade overloads choose a target alpha:
 * FADED_ALPHA when faded, otherwise full opacity or the given value. They pass the components to a
 * shared loop that rewrites each Graphic colour through ColourUtils.ChangeAlpha. The FadeOverTime
 * coroutines instead step a Graphic or CanvasGroup alpha toward a target using the fractions from
 * LerpUtils.LerpOverTime.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

namespace GameCommon {
	public static class FadeUtils {
		private const float FADED_ALPHA = 0.5f;

		public static void SetFade(bool faded, params Component[] graphicObjects) {
            LoopThroughObjectsAndFade(faded ? FADED_ALPHA : 1f, graphicObjects);
		}
		public static void SetFade(bool faded, float alphaValue, params Component[] graphicObjects) {
			LoopThroughObjectsAndFade(faded ? FADED_ALPHA : alphaValue, graphicObjects);
		}
		public static void SetFade(this Component graphicObject, float alphaValue) {
			LoopThroughObjectsAndFade(alphaValue, graphicObject);
		}

		private static void LoopThroughObjectsAndFade(float alphaValue, params Component[] graphicObjects) {
			foreach (var graphicObject in graphicObjects) {
				// The Graphic is looked up on the passed component's GameObject, so any component
				// on that object works as a handle. An object without one is logged and skipped,
				// and the rest are still faded.
				var fadeGraphic = graphicObject.GetComponent<Graphic>();
                
				if (fadeGraphic != null) {
					fadeGraphic.color = ColourUtils.ChangeAlpha(fadeGraphic.color, alphaValue);
				}
				else {
                    Debug.LogError("GameObject " + graphicObject.gameObject + " contains no graphic component.\nOnly pass objects with graphic components into this function.");
				}
			}
		}

		// Fades from the current alpha to alphaValue
		public static IEnumerator FadeOverTime(float alphaValue, float fadeTime, Component graphicObject) {
			

			// We can fade a Graphic (Image, RawImage, or Text), or a CanvasGroup.
			// As far as I know they can't be inherited from a similar base.
			// So we'll handle them semi-separately here.
            Graphic fadeGraphic = graphicObject.GetComponent<Graphic>();


			if (fadeGraphic != null) {

				// The start alpha is captured once, so each step interpolates from it rather than
				// from the previous step; going from 1 to 0.5 at fraction 0.4 gives 0.8.
				float originalAlpha = fadeGraphic.color.a;

				bool fadeIn = (alphaValue > fadeGraphic.color.a);

				foreach (float timer in LerpUtils.LerpOverTime(fadeTime)) {
					fadeGraphic.color = fadeIn ? ColourUtils.ChangeAlpha(fadeGraphic.color, originalAlpha + ((alphaValue - originalAlpha) * timer)) : ColourUtils.ChangeAlpha(fadeGraphic.color, originalAlpha - ((originalAlpha - alphaValue) * timer));
					// Steps are spaced by fixed updates, not rendered frames.
					yield return new WaitForFixedUpdate();
				}
			}
		
			else {
				Debug.LogError("GameObject " + graphicObject.gameObject + " contains no graphic component.\nOnly pass objects with graphic components into this function.");
			}


		}
		public static IEnumerator FadeOverTime(float alphaValue, float fadeTime, CanvasGroup canvasGroup) {

			// A null group ends the coroutine at once, without the error log the Graphic overload
			// writes.
			if (canvasGroup != null) {

				float originalAlpha = canvasGroup.alpha;

				bool fadeIn = alphaValue > canvasGroup.alpha;

				foreach (float timer in LerpUtils.LerpOverTime (fadeTime)) {
					canvasGroup.alpha = fadeIn ? (originalAlpha + ((alphaValue - originalAlpha) * timer)) : (originalAlpha - ((originalAlpha - alphaValue) * timer));
					yield return new WaitForFixedUpdate();
				}
			}
		}
	}
}
