/*
 * Implements the title transitions by switching objects on and off. The menu shows first, the
 * credits show for creditsSeconds, and then the menu gives way to the login box, which hides again
 * for the terms and conditions. The welcome and outro steps finish at once.
 */
using System.Collections;
using UnityEngine;

// The title screen's transitions: the title menu, the credits, then the login box.
public class SCTitleLevelAnimations : MonoBehaviour, ITitleLevelAnimations {
    public GameObject titleMenu;
    public GameObject credits;
    public GameObject loginBox;
    public float creditsSeconds = 3f;

    public IEnumerator TitleIntroAnimation() {
        loginBox.SetActive(false);
        titleMenu.SetActive(true);
        yield break;
    }

    public IEnumerator ShowCredits() {
        credits.SetActive(true);
        // The credits stay up for this many seconds of scaled game time, 3 by default.
        yield return new WaitForSeconds(creditsSeconds);
        credits.SetActive(false);
    }

    public IEnumerator TitleScreenOutroAnimation() {
        titleMenu.SetActive(false);
        loginBox.SetActive(true);
        yield break;
    }

    public IEnumerator TermsAndConditionsIntroAnimation() {
        loginBox.SetActive(false);
        yield break;
    }

    public IEnumerator WelcomeScreenIntroAnimation() {
        yield break;
    }

    public IEnumerator WelcomeScreenOutroAnimation() {
        yield break;
    }

    public IEnumerator OutroOutroAnimation() {
        yield break;
    }
}
