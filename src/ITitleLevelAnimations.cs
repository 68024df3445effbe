/*
 * The title scene's transitions, each a coroutine the caller waits on; SCTitleLevelAnimations
 * implements them.
 */
using System.Collections;

public interface ITitleLevelAnimations {
    IEnumerator TitleIntroAnimation();
    IEnumerator ShowCredits();
    IEnumerator TitleScreenOutroAnimation();
    IEnumerator TermsAndConditionsIntroAnimation();
    IEnumerator WelcomeScreenIntroAnimation();
    IEnumerator WelcomeScreenOutroAnimation();
    IEnumerator OutroOutroAnimation();
}
