/*
 * Drives one light whose brightness is the alpha of the Image on its first child. That child is
 * switched off when brightness reaches zero and back on above zero.
 */
using UnityEngine;
using UnityEngine.UI;
using GameCommon;

public class PowerLight : MonoBehaviour
{
    private Image glow;

    public float litAmount
    {
        get { return glow.color.a; }
        set
        {
            glow.color = ColourUtils.ChangeAlpha(glow.color, value);
            if (glow.gameObject.activeSelf && value <= 0)
            {
                glow.gameObject.SetActive(false);
            }
            else if (!glow.gameObject.activeSelf && value > 0)
            {
                glow.gameObject.SetActive(true);
            }
        }
    }

    public void Start()
    {
        // glow is assigned here, so litAmount must not be read or written before Start runs.
        glow = transform.GetChild(0).GetComponent<Image>();
    }

    public void On()
    {
        litAmount = 1;
    }

    public void Off()
    {
        litAmount = 0;
    }
}
