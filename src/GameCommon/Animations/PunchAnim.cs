/*
 * Scales the object uniformly from startScale toward endScale along the Wobble curve, one step per
 * physics frame. RestoreState puts back the scale captured at the start.
 */
using System.Collections;
using UnityEngine;

namespace GameCommon.Animations
{
    public class PunchAnim : AnimBase
    {
        public bool reverse = false;
        public float startScale = 1.5f, endScale = 1.0f, durationSec = 0.5f, dampening = 1.0f;

        private Vector3 originalScale;

        protected override IEnumerator DoAnimation()
        {
            originalScale = transform.localScale;
            foreach (float v in LerpUtils.LerpOverTime(durationSec))
            {
                // LerpUnclamped lets a factor past 1 overshoot: factor 1.2 with 1.5 to 1.0 gives
                // 0.9. With reverse set, the curve is fed 1 - v.
                var scale = Mathf.LerpUnclamped(startScale, endScale, LerpUtils.Wobble(reverse ? 1 - v : v, dampening));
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
