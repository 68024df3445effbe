/*
 * Bounces the object up and back down along local Y in a parabola, one step per physics frame.
 * RestoreState returns it to the Y it had at the start.
 */
using System.Collections;
using UnityEngine;

namespace GameCommon.Animations
{
	public class JumpAnim : AnimBase
	{
		public float howHigh = 300;
		public float durationSec = 0.5f;

		private float startY;

		protected override IEnumerator DoAnimation()
		{
			startY = transform.localPosition.y;
			foreach (float v in LerpUtils.LerpOverTime(durationSec))
			{
				// The offset peaks at v = 0.5, where 1 - (2*0.5 - 1)^2 = 1 gives the full howHigh
				// (300). At v = 0 or v = 1 it is 0.
				var h = (1 - Mathf.Pow((2 * v) - 1, 2)) * howHigh;
				SetY(startY + h);
				yield return new WaitForFixedUpdate();
			}
		}

		protected override void RestoreState()
		{
			SetY(startY);
		}

		private void SetY(float y)
		{
			var pos = transform.localPosition;
			transform.localPosition = new Vector3(pos.x, y, pos.z);
		}
	}
}
