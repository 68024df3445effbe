/*
 * Fades a HUD canvas group in before play and out after it, each over hudFadeTime, stepping the
 * alpha once per physics tick with the values LerpUtils.LerpOverTime yields. PlayIntro and
 * PlayOutro are coroutines that a caller such as the level controller awaits. Start zeroes the HUD
 * alpha so the intro fade begins from invisible.
 */
using GameCommon;
using System.Collections;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public class BalloonBurstIntroController : AbstractIntroController
{
    public Transform background;
    public Image introImage;
    public Image outroImage;
    public CanvasGroup hudElements;
    public float hudFadeTime = 0.5f;

    private void Start()
    {
        introImage.gameObject.SetActive(true);
        // A zero duration makes the outro image transparent at once, so it is already hidden
        // whenever it is later activated.
        outroImage.CrossFadeAlpha(0f, 0f, true);
        outroImage.gameObject.SetActive(false);

        hudElements.alpha = 0f;
    }

    public override IEnumerator PlayIntro ()
    {
        foreach (var val in LerpUtils.LerpOverTime(hudFadeTime))
        {
            hudElements.alpha = val;
            yield return new WaitForFixedUpdate();
        }

        yield return new WaitForSeconds(0.5f);
    }

    public override IEnumerator PlayOutro()
    {
        yield return new WaitForSeconds(0.5f);

        foreach (var val in LerpUtils.LerpOverTime(hudFadeTime))
        {
            hudElements.alpha = 1f - val;
            yield return new WaitForFixedUpdate();
        }

        yield return new WaitForSeconds(0.5f);
    }
}
