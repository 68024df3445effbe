/*
 * Drives a single BrochureIndicator for the Promotional level. Each Show coroutine places it over
 * the given brochure's transform with an include, exclude, correct or wrong mark, and the fade and
 * hide coroutines take it away.
 */
using UnityEngine;
using System.Collections;

// The stamps of the Promotional level: one BrochureIndicator, moved over the brochure it marks.
public class SCPromotionalLevelAnimations : MonoBehaviour
{
    public BrochureIndicator indicator;

    public IEnumerator FadeActiveIndicator()
    {
        indicator.FadeOut();
        // Waits the indicator's own fadeTime, so Hide runs only after the fade has played.
        yield return new WaitForSeconds(indicator.fadeTime);
        indicator.Hide();
    }

    public IEnumerator ShowIncludeIndicator(int brochureNum, Transform brochureTransform)
    {
        indicator.ShowInclude(brochureTransform);
        // Yields one frame, so a caller's yield return resumes on the next frame.
        yield return null;
    }

    public IEnumerator ShowExcludeIndicator(int brochureNum, Transform brochureTransform)
    {
        indicator.ShowExclude(brochureTransform);
        yield return null;
    }

    public IEnumerator HideActiveIndicator()
    {
        indicator.Hide();
        yield return null;
    }

    public IEnumerator ShowSequenceCorrect(int brochureNum, Transform brochureTransform)
    {
        indicator.ShowCorrect(brochureTransform);
        yield return null;
    }

    public IEnumerator ShowSequenceIncorrect(int brochureNum, Transform brochureTransform)
    {
        indicator.ShowWrong(brochureTransform);
        yield return null;
    }
}
