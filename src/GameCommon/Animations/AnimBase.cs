/*
 * Base for restartable coroutine animations. Animate runs the subclass's DoAnimation as a child
 * coroutine, then CleanupAnimation, then RestoreState if asked. Calling Animate while a run is
 * active stops the old child and restores state first. runningAnimation is shared across calls and
 * tells a superseded call to exit without cleanup.
 */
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

            // The new enumerator is recorded before it starts so the identity check below can spot
            // a later call.
            IEnumerator animation = runningAnimation = DoAnimation();
            yield return StartCoroutine(animation);
            if (runningAnimation != animation)
            {
                yield break;    // a later Animate stopped this one and restored the state
            }

            CleanupAnimation();
            if (restoreStateAfterwards)
            {
                RestoreState();
            }

            // Cleared so the next Animate skips the stop-and-restore step.
            runningAnimation = null;
        }

        protected virtual void CleanupAnimation()
        { }

        protected abstract IEnumerator DoAnimation();

        protected abstract void RestoreState();
    }
} // namespace GameCommon.Animations
