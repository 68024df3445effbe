/*
 * Plays one balloon's life in a BalloonBurst round, each step a coroutine the caller yields on.
 * Initalise must run first, since NewBalloon looks the balloon type's colour up in the map stored
 * there. NewBalloon then restores the size saved in Awake, full opacity and the colour's idle
 * state. Inflate adds scaleIncrease to x and y over scaleTime, Pop plays the pop state and hides
 * the image after popTime, and Bank shrinks back to the starting size over bankTime.
 */
using System.Collections;
using System.Collections.Generic;
using GameCommon;
using UnityEngine;
using UnityEngine.UI;

// The BalloonBurst balloon: its colour's Animator states ("IdleBalloon<colour>", "PopBalloon<colour>"), a pump grows it,
// a pop hides it, a bank lets it down.
public class BalloonBurstBalloon : MonoBehaviour, IBalloonBurstBalloon
{
    public SimpleAudioManager audioManager;
    public AudioClip inflateSound;
    public AudioClip popSound;
    public float scaleIncrease = .1f;
    public float scaleTime = .05f;
    public float popTime = .25f;
    public float bankTime = .3f;

    private Dictionary<int, int> colours;
    private int colour;
    private Vector3 initialScale;

    private void Awake()
    {
        initialScale = transform.localScale;
    }

    public void Initalise(Dictionary<int, int> balloonSprites, int[] balloonChances)
    {
        colours = balloonSprites;
    }

    public IEnumerator NewBalloon(int balloonType)
    {
        // A type missing from the map throws here; the colour is kept for Pop's state name.
        colour = colours[balloonType];
        transform.localScale = initialScale;
        // A zero duration makes the alpha change at once, undoing the hide from an earlier Pop.
        GetComponent<Image>().CrossFadeAlpha(1f, 0f, false);
        GetComponent<Animator>().Play("IdleBalloon" + colour);
        yield break;
    }

    public IEnumerator Inflate()
    {
        audioManager.Play(inflateSound);
        iTween.ScaleAdd(gameObject, iTween.Hash("x", scaleIncrease, "y", scaleIncrease, "time", scaleTime));
        yield return new WaitForSeconds(scaleTime);
    }

    public IEnumerator Pop()
    {
        audioManager.Play(popSound);
        GetComponent<Animator>().Play("PopBalloon" + colour);
        yield return new WaitForSeconds(popTime);
        GetComponent<Image>().CrossFadeAlpha(0f, 0f, false);
    }

    public IEnumerator Bank()
    {
        iTween.ScaleTo(gameObject, iTween.Hash("x", initialScale.x, "y", initialScale.y, "time", bankTime));
        yield return new WaitForSeconds(bankTime);
    }
}
