/*
 * Tweens a UI Graphic's colour from one entry of startColours to one entry of endColours with
 * CubicOut easing, restoring the original colour afterwards. The overload chooses the two indices
 * before running the base Animate. CleanupAnimation sets them back to 0, so a later plain Animate
 * uses the first entries.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

namespace GameCommon.Animations
{
	[RequireComponent(typeof(Graphic))]
	public class UIPunchColourAnim : AnimBase
	{
		public Color[] startColours = new Color[] { new Color(1.0f, 1.0f, 1.0f, 1.0f) };
		public Color[] endColours = new Color[] { new Color(1.0f, 1.0f, 1.0f, 0.0f) };
		public float durationSec = 0.5f;
		public bool reverse = false;

		/// <summary>
		/// These indices are read at every step, so each must stay a valid index into its array.
		/// </summary>
		private int startColourNum, endColourNum;

		private Graphic graphic;
		private Color originalColour;

		public IEnumerator Animate(int startColourNum, int endColourNum = 0, bool restoreStateAfterwards = true)
		{
			this.startColourNum = startColourNum;
			this.endColourNum = endColourNum;
			return Animate(restoreStateAfterwards);
		}

		protected override IEnumerator DoAnimation()
		{
			graphic = graphic ?? GetComponent<Graphic>();

			originalColour = graphic.color;

			foreach (float v in LerpUtils.LerpOverTime(durationSec))
			{
				graphic.color = Color.Lerp(startColours[startColourNum], endColours[endColourNum], LerpUtils.CubicOut(reverse ? 1 - v : v));
				yield return new WaitForFixedUpdate();
			}
		}

		protected override void CleanupAnimation()
		{
			startColourNum = 0;
			endColourNum = 0;
		}

		protected override void RestoreState()
		{
			graphic.color = originalColour;
		}
	}
}
