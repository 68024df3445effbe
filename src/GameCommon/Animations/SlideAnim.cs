/*
 * Slides the object from its starting point toward a target transform with SmoothStep easing, one
 * step per physics frame. RestoreState returns it to the start.
 */
using System.Collections;
using UnityEngine;

namespace GameCommon.Animations
{
    public class SlideAnim : AnimBase
	{
		public Transform localDestination;
		public float durationSec = 1.0f;
		public bool reverse = false;

		private Vector3 startPos;

		protected override IEnumerator DoAnimation()
		{
			startPos = transform.localPosition;
			foreach (float v in LerpUtils.LerpOverTime(durationSec))
			{
				// The target's localPosition is read again at every step and used as-is in this
				// object's local space.
				transform.localPosition = Vector3.Lerp(startPos, localDestination.localPosition, LerpUtils.SmoothStep(reverse ? 1 - v : v));
				yield return new WaitForFixedUpdate();
			}
		}

		protected override void RestoreState()
		{
			transform.localPosition = startPos;
		}
	}
}
