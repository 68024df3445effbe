/*
 * Supplies the navigation level's intro and outro as coroutines that trigger "StartCameraMove" on
 * the animator and wait through AnimUtils.WaitForAnim for the named end state; the intro then
 * stops the cloud scroller.
 */
using UnityEngine;
using GameCommon;
using System.Collections;

[RequireComponent(typeof(NavigationLevelController))]
public class SCNavigationLevelAnimations : MonoBehaviour, INavigationLevelAnimations {

    public Animator animator;
    public AutoScrolling cloudScroller;

    public IEnumerator IntroAnimation() {

        yield return StartCoroutine(AnimUtils.WaitForAnim(animator, "StartCameraMove", 0, "EndIdle"));

        cloudScroller.Stop();
    }

    public IEnumerator OutroAnimation() {
        yield return StartCoroutine(AnimUtils.WaitForAnim(animator, "StartCameraMove", 0, "EndLevelIdle"));
    }

}
