/*
 * Shows a feedback marker over a target transform. It uses stamp sprites for included or excluded
 * items, a correct sprite, or a separate cross object for wrong answers, and plays a sound with
 * each. Show does the shared work of activating the marker, swapping the sprite and moving it to
 * the target. FadeOut dims the marker without deactivating it, and Hide switches it and the cross
 * off.
 */
using UnityEngine;
using UnityEngine.UI;
using GameCommon.Animations;
using GameCommon;

public class BrochureIndicator : MonoBehaviour
{
    public Sprite wrongSprite;
    public Sprite correctSprite;
    public Sprite includeSprite;
    public Sprite excludeSprite;
    public AudioClip[] stampSounds;
    public AudioClip correctSound;
    public AudioClip wrongSound;
    public SimpleAudioManager audioManager;
    [Range(0.5f, 1.5f)]
    public float imageScale;
    public AnimBase enterAnim;
    public GameObject cross;

    public float fadeTime = 0.3f;

    private Image image;

    public void Awake()
    {
        // Found once in Awake; Show and FadeOut work on this child Image, so it must be set before
        // either runs.
        image = GetComponentInChildren<Image>();
    }

    public void ShowWrong(Transform posTform)
    {
        cross.SetActive(true);
        // A zero duration resets the cross's renderer alpha at once, undoing an earlier FadeOut.
        cross.GetComponent<Image>().CrossFadeAlpha(1, 0, false);
        cross.transform.position = posTform.position;
        audioManager.Play(wrongSound);
    }

    public void ShowCorrect(Transform posTform)
    {
        Show(correctSprite, posTform, animate: false);
        audioManager.Play(correctSound);
    }

    public void ShowInclude(Transform posTform)
    {
        Show(includeSprite, posTform, nativeSize: true);
        // Random.Range with int arguments excludes the upper bound, so any clip can be picked;
        // stampSounds must hold at least one clip.
        audioManager.Play(stampSounds[Random.Range(0, stampSounds.Length)]);
    }

    public void ShowExclude(Transform posTform)
    {
        Show(excludeSprite, posTform, nativeSize: true);
        audioManager.Play(stampSounds[Random.Range(0, stampSounds.Length)]);
    }

    public void Hide()
    {
        gameObject.SetActive(false);
        cross.SetActive(false);
    }

    public void FadeOut()
    {
        // Only renderer alpha is dimmed and nothing is deactivated, so the Show methods and
        // ShowWrong make the marker visible again by resetting alpha.
        if (image != null)
            image.CrossFadeAlpha(0, fadeTime, false);
        
        cross.GetComponent<Image>().CrossFadeAlpha(0, fadeTime, false);
    }

    private void Show(Sprite sprite, Transform posTform, bool nativeSize = false, bool animate = true)
    {
        gameObject.SetActive(true);
        image.sprite = sprite;
        if (nativeSize)
        {
            image.SetNativeSize();
        }
        if (animate)
        {
            StartCoroutine(enterAnim.Animate(true));
        }
        // Reset instantly to full alpha so a marker that was faded out reappears.
        image.CrossFadeAlpha(1, 0, false);
        image.transform.localScale = new Vector3(imageScale, imageScale, 0);
        // Only x and y of the target are copied, so the marker's z position becomes 0.
        transform.position = new Vector2(posTform.position.x, posTform.position.y);
    }
}
