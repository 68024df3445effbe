/*
 * Fills the image by a TimeLimit's progress each physics tick for time seconds, then destroys its
 * own GameObject; callers can await Run as a coroutine.
 */
using GameCommon;
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

public class BlinkTimer : MonoBehaviour
{
    public float time;
    public Image fill;

    public IEnumerator Run()
    {

        var timer = new TimeLimit(time);
        timer.StartTimer();
        
        while(!timer.elapsed)
        {
            fill.fillAmount = timer.progress;
            yield return new WaitForFixedUpdate();
        }

        Destroy(this.gameObject);
    }
}
