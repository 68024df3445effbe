using System.Collections;

// The Navigation level's camera move in and out (SCNavigationLevelAnimations).
public interface INavigationLevelAnimations {
    IEnumerator IntroAnimation();
    IEnumerator OutroAnimation();
}
