using System.Collections;
using UnityEngine;
using UnityEngine.UI;

// The on-screen picture of a keyboard key (desktop): it looks pressed while its key is held, unless Disabled
// (then it is dimmed); a demo presses it over and over for the player to copy.
public class KeyboardKey : MonoBehaviour
{
    public KeyCode key;
    public Sprite upSprite;
    public Sprite downSprite;

    private const float DEMO_PRESS_SECONDS = 0.2f;

    private bool disabled;
    private bool demoRunning;

    public bool Disabled
    {
        get { return disabled; }
        set
        {
            disabled = value;
            GetComponent<Image>().CrossFadeAlpha(value ? 0.5f : 1f, 0f, true);
        }
    }

    private void Update()
    {
        if (!demoRunning)
        {
            ShowPressed(!disabled && Input.GetKey(key));
        }
    }

    // Presses the key every `delay` seconds until StopDemo; with no delay, once.
    public IEnumerator StartDemo(float delay)
    {
        demoRunning = true;
        do
        {
            ShowPressed(true);
            yield return new WaitForSeconds(DEMO_PRESS_SECONDS);
            ShowPressed(false);
            yield return new WaitForSeconds(delay);
        } while (demoRunning && delay > 0f);
        demoRunning = false;
    }

    public void StopDemo()
    {
        demoRunning = false;
        ShowPressed(false);
    }

    private void ShowPressed(bool pressed)
    {
        GetComponent<Image>().sprite = pressed ? downSprite : upSprite;
    }
}
