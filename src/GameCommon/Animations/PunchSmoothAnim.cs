/*
 * Scales the object uniformly from startScale to endScale with a CubicOut ease, one step per
 * physics frame. RestoreState puts back the scale captured when the run began.
 */
using System.Collections;
using UnityEngine;

namespace GameCommon.Animations
{
    public class PunchSmoothAnim : AnimBase
    {
        public bool reverse = false;
        public float startScale = 1.5f, endScale = 1.0f, durationSec = 0.5f;

        private Vector3 originalScale;

        protected override IEnumerator DoAnimation()
        {
            originalScale = transform.localScale;
            foreach (float v in LerpUtils.LerpOverTime(durationSec))
            {
                // Mathf.Lerp clamps the factor to 0..1, so the scale stays between the two ends.
                // For example, factor 0.5 gives 1.25.
                var scale = Mathf.Lerp(startScale, endScale, LerpUtils.CubicOut(reverse ? 1 - v : v));
                transform.localScale = new Vector3(scale, scale, scale);
                yield return new WaitForFixedUpdate();
            }
        }

        protected override void RestoreState()
        {
            transform.localScale = originalScale;
        }
    }
} // namespace GameCommon.Animations
