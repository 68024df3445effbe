/*
 * Animates a fill bar toward each value passed to SetValue. Every call restarts three coroutines:
 * the main fill lerps from the previous value to the new one, while a gain or loss overlay appears
 * at the new fill edge and shrinks to nothing to show the size of the change. The sign of the
 * change decides which overlay shows, and an optional light-and-fade animation plays on top.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using GameCommon.Animations;
using GameCommon;

public class PowerBar : AbstractPowerBar {
    public Image bar;
    public Image gainDisplayBar;
    public Image lossDisplayBar;
    public AnimBase lightAndFade;

    public float animateTime = .3f;
    public float animateGainTime = .2f;
    public float animateLossTime = .2f;

    private float previousValue;
    private float currentValue;
    private Coroutine anim;
    private Coroutine gainAnim;
    private Coroutine lossAnim;

    public override float value {
        get {
            return currentValue;
        }
    }

    public override void SetValue(float value, bool lightUp = true) {
        // previousValue is the last target rather than the displayed fill, so a call made
        // mid-animation starts its lerp from the earlier target.
        previousValue = currentValue;
        currentValue = value;

        DoAnim(ref anim, AnimateMainBar);
        DoAnim(ref gainAnim, AnimateBarGain);
        DoAnim(ref lossAnim, AnimateBarLoss);

        if(lightUp && lightAndFade != null) {
            StartCoroutine(lightAndFade.Animate());
        }
    }

    /// <summary>
    /// Stops any coroutine still running in this slot before starting the new one, so a single bar
    /// is never driven by two animations from the same slot.
    /// </summary>
    private void DoAnim(ref Coroutine coroutine, System.Func<IEnumerator> animMethod) {
        if(coroutine != null) {
            StopCoroutine(coroutine);
        }

        coroutine = StartCoroutine(animMethod());
    }

    private IEnumerator AnimateMainBar() {
        foreach (float i in LerpUtils.LerpOverTime(animateTime)) {
            bar.fillAmount = Mathf.Lerp(previousValue, currentValue, i);
            yield return new WaitForFixedUpdate();
        }
    }

    private IEnumerator AnimateBarGain() {
        if(previousValue > currentValue) {
            gainDisplayBar.gameObject.SetActive(false);
            yield break;
        }

        yield return DoBarAnimation(gainDisplayBar, currentValue - previousValue, animateGainTime);
    }

    private IEnumerator AnimateBarLoss() {
        if(previousValue < currentValue) {
            lossDisplayBar.gameObject.SetActive(false);
            yield break;
        }

        yield return DoBarAnimation(lossDisplayBar, previousValue - currentValue, animateLossTime);
    }

    /// <summary>
    /// Example: with a bar width of 200 and a change from 0.5 to 0.7, the gain bar is placed at x
    /// 140 with width 40 and shrinks to 0 over animateGainTime.
    /// </summary>
    private IEnumerator DoBarAnimation(Image barType, float valueWidth, float animateTime) {
        barType.gameObject.SetActive(true);
        barType.rectTransform.anchoredPosition = new Vector2(
            bar.rectTransform.sizeDelta.x * currentValue,
            barType.rectTransform.anchoredPosition.y
        );

        float barWidth = bar.rectTransform.sizeDelta.x * valueWidth;

        foreach(float i in LerpUtils.LerpOverTime(animateTime)) {
            barType.rectTransform.sizeDelta = new Vector2(
                Mathf.Lerp(barWidth, 0, i),
                barType.rectTransform.sizeDelta.y
            );

            yield return new WaitForFixedUpdate();
        }

        barType.gameObject.SetActive(false);
    }
}
