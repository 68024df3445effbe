/*
 * Fades a CanvasGroup's alpha from startAlpha to endAlpha, one step per physics frame.
 * RestoreState puts back the alpha read when the run began.
 */
using System.Collections;
using UnityEngine;

namespace GameCommon.Animations
{
	[RequireComponent(typeof(CanvasGroup))]
	public class UIFadeAnim : AnimBase
	{
		public float startAlpha = 1, endAlpha = 0;
		public float durationSec = 0.5f;
		public bool reverse = false;

		private CanvasGroup canvasGroup;
		private float originalAlpha;

		protected override IEnumerator DoAnimation()
		{
			canvasGroup = canvasGroup ?? GetComponent<CanvasGroup>();

			originalAlpha = canvasGroup.alpha;
			foreach (float v in LerpUtils.LerpOverTime(durationSec))
			{
				// For example, v = 0.25 fading from 1 to 0 gives 0.75. With reverse set, the fade
				// runs from endAlpha back toward startAlpha.
				canvasGroup.alpha = Mathf.Lerp(startAlpha, endAlpha, reverse ? 1 - v : v);
				yield return new WaitForFixedUpdate();
			}
		}

		protected override void RestoreState()
		{
			canvasGroup.alpha = originalAlpha;
		}
	}
}
