/*
 * A level summary's setup, plus coroutines to run after its fade-in and before its fade-out.
 */
using System.Collections;

public interface ILevelSummaryAnimations
{
    void LevelSummarySetup();

    IEnumerator AfterFadeInAnimation();

    IEnumerator BeforeFadeOutAnimation();
}
