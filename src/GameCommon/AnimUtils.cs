/*
 * Coroutine that fires an animator trigger, then waits for one layer to return to a named state,
 * checking once per fixed update.
 */
using System.Collections;
using UnityEngine;

namespace GameCommon {
  public static class AnimUtils {
    public static IEnumerator WaitForAnim(Animator animator, string triggerName,
        int layer, string endStateName) {
      animator.SetTrigger(triggerName);
      // If the layer is already in the end state, first wait until it leaves, so the trigger's
      // transition is seen before the final wait.
      while (animator.GetCurrentAnimatorStateInfo(layer)
          .IsName(endStateName)) {
        yield return new WaitForFixedUpdate();
      }
      while (!animator.GetCurrentAnimatorStateInfo(layer)
          .IsName(endStateName)) {
        yield return new WaitForFixedUpdate();
      }
    }
  }
}
