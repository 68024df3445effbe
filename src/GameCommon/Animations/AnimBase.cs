using System.Collections;
using UnityEngine;

namespace GameCommon.Animations
{
    public abstract class AnimBase : MonoBehaviour
    {
        private IEnumerator runningAnimation;

        public IEnumerator Animate(bool restoreStateAfterwards = true)
        {
            if (runningAnimation != null)
            {
                StopCoroutine(runningAnimation);
                RestoreState();
            }

            runningAnimation = DoAnimation();
            yield return StartCoroutine(runningAnimation);

            CleanupAnimation();
            if (restoreStateAfterwards)
            {
                RestoreState();
            }

            runningAnimation = null;
        }

        protected virtual void CleanupAnimation()
        { }

        protected abstract IEnumerator DoAnimation();

        protected abstract void RestoreState();
    }
} // namespace GameCommon.Animations
