/*
 * Moves a bird along a looping, linear iTween path in local space and gives its animator a random
 * speed between 0.7 and 1.2. When the bird is selected in the editor, the path and its points are
 * drawn as gizmos. Clicking plays an optional squawk, subject to a cooldown. Animation events
 * drive the flap count: a soar start picks 0 to 4 flaps, and each completed flap decrements it.
 */
using GameCommon;
using UnityEngine;

public class Bird : MonoBehaviour
{
    public Vector3[] path;
    public float flyTime;
    public Animator animator;

    [Header("Optional")]
    public SimpleAudioManager audioManager;
    [Tooltip("Optional, only give the bird a squawk if you want it to squawk when clicked")]
    public AudioClip squawk;
    [Tooltip("Number of secons between each squack")]
    public float squackCoodown;

    SimpleAudioManager.Handle handle;
    float lastSquack;

    void Start()
    {
        iTween.MoveTo(gameObject, iTween.Hash(
            "path", path,
            "time", flyTime,
            "islocal", true,
            "easetype", iTween.EaseType.linear,
            "looptype", iTween.LoopType.loop));

        animator.speed = UnityEngine.Random.Range(0.7f, 1.2f);
    }

    private void OnDrawGizmosSelected()
    {
        iTween.DrawPath(path);
        
        Gizmos.color = Color.red;
        foreach (Vector3 pathPoint in path)
        {
            Gizmos.DrawCube(pathPoint, new Vector3(10, 10, 10));
        }
    }
    void Update()
    {

    }

    public void OnClick()
    {
        // Some birds don't have squawks! Returns if no squawk assigned
        if(squawk == null)
        {
            return;
        }
        
        // The first click always plays; later clicks need the previous squawk to have finished and
        // more than squackCoodown seconds to have passed since it started.
        if (handle == null || (!handle.isPlaying && Time.time - lastSquack > squackCoodown))
        {
            handle = audioManager.PlayFancy(squawk);
            lastSquack = Time.time;
        }
    }

    public void OnFlapComplete()
    {
        animator.SetInteger("numFlaps", animator.GetInteger("numFlaps") - 1);
    }

    public void OnSoarStart()
    {
        animator.SetInteger("numFlaps", UnityEngine.Random.Range(0, 5));
    }
}
