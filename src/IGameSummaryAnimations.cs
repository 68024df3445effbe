/*
 * Coroutines for the intro and outro of the thank-you and results screens.
 */
using System.Collections;

public interface IGameSummaryAnimations
{
    IEnumerator ThankYouIntroAnimation();

    IEnumerator ThankYouOutroAnimation();

    IEnumerator ResultsIntroAnimation();

    IEnumerator ResultsOutroAnimation();
}
