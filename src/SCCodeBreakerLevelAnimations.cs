/*
 * Supplies the coroutine animations that a code-breaker level yields on: a door struggle for each
 * opened lock, a sound-and-pause for a correct digit, a reset with a screen fade, and the final
 * door opening. The iTween moves name AnimationComplete as their completion callback on this
 * object. That callback clears the animating flag, which the coroutines set and then wait on.
 * Start copies NUM_CODES from the level controller, so the struggle distance can scale with the
 * lock index.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

using GameCommon;

/// <summary>
/// Guarantees that the GetComponent call in Start finds the controller.
/// </summary>
[RequireComponent(typeof(CodeBreakerLevelController))]
public class SCCodeBreakerLevelAnimations : MonoBehaviour
{
    public int NUM_CODES;

    // Sounds
    public AudioClip doorStruggleSound;

    public SimpleAudioManager audioManager;

    public GameObject intro;

    // Stuff that was timing related.    
    [Tooltip("The total amount of time the door spend trying to open")]
    public float doorStruggleTime;
    public float doorStruggleDistMin;
    public float doorStruggleDistMax;


    // GameObjects
    public GameObject doorLeft;
    public GameObject doorRight;
    public Image doorBackground;
    public ScreenFade screenFade;
    public GameObject lockedIndicator;
    public GameObject unlockedIndicator;
    
	[Header("Timings")]
	public float missPauseSec;
    public float hitPauseSec;
    public float trophyDisplaySec;
    public float introFadeSeconds;
    public float unlockPauseSec;
    
	// Sounds
	[Header("Sounds")]
	public AudioClip correctSound;
    public AudioClip incorrectSound;
    public AudioClip unlockSound;

    
    // Flags
    bool animating;

    public void Start()
    {
        NUM_CODES = GetComponent<CodeBreakerLevelController>().NUM_CODES;
    }

    public IEnumerator OpenSingleLockAnimation(int lockNum)
    {
        lockedIndicator.SetActive(false);
        unlockedIndicator.SetActive(true);
        audioManager.Play(unlockSound);

        // Lock 0 uses doorStruggleDistMin and lock NUM_CODES - 1 uses doorStruggleDistMax. With
        // NUM_CODES 5, lock 2 gives t = 0.5, which lands halfway between them.
        var dist = Mathf.Lerp(doorStruggleDistMin, doorStruggleDistMax, lockNum / (float)(NUM_CODES - 1));
        // The door moves left by dist and then back by the same amount, so each half takes
        // doorStruggleTime / 2 and it ends where it started.
        iTween.MoveBy(doorLeft, iTween.Hash("x", -dist, "easetype", iTween.EaseType.easeOutBounce, "time", doorStruggleTime / 2,
                "oncomplete", "AnimationComplete", "oncompletetarget", gameObject));

        // Set true here; the wait ends when iTween's oncomplete calls AnimationComplete on this
        // gameObject.
        animating = true;
        yield return new WaitWhile(() => animating);

        audioManager.Play(doorStruggleSound);

        iTween.MoveBy(doorLeft, iTween.Hash("x", dist, "easetype", iTween.EaseType.easeOutBounce, "time", doorStruggleTime / 2,
                "oncomplete", "AnimationComplete", "oncompletetarget", gameObject));

        animating = true;
        yield return new WaitWhile(() => animating);

        // After the struggle the indicators go back to showing locked.
        lockedIndicator.SetActive(true);
        unlockedIndicator.SetActive(false);

        yield return new WaitForSeconds(unlockPauseSec);
    }

    public IEnumerator CorrectDigitAnimation(int lockNum, int digitPosition)
    {
        audioManager.Play(correctSound);
        yield return new WaitForSeconds(hitPauseSec);
    }

    public IEnumerator ResetLockAnimation()
    {
        audioManager.Play(incorrectSound, 0.3f);
        yield return new WaitForSeconds(missPauseSec);

        // Waits until the screen fade has finished before returning to the caller.
        yield return StartCoroutine(screenFade.FadeOut());
    }

    public IEnumerator OpenAllLocksAnimation()
    {
        // Slides the left door to local x -1758 over 2 s, while the right door fades out over 1 s
        // alongside it.
        iTween.MoveTo(doorLeft, iTween.Hash("x", -1758, "easetype", iTween.EaseType.easeOutQuad, "time", 2,
                "oncomplete", "AnimationComplete", "islocal", true, "oncompletetarget", gameObject));
        animating = true;

        doorRight.GetComponent<Image>().CrossFadeAlpha(0, 1f, false);

        yield return new WaitWhile(() => animating);

        // The background fades over 1.5 s, and the wait below matches that before the trophy
        // display time starts.
        doorBackground.CrossFadeAlpha(0, 1.5f, false);

        yield return new WaitForSeconds(1.5f);

        yield return new WaitForSeconds(trophyDisplaySec);
    }

    /// <summary>
    /// Called by name from the iTween oncomplete strings, so renaming it would leave the waits
    /// above hanging.
    /// </summary>
    void AnimationComplete()
    {
        animating = false;
    }
}
