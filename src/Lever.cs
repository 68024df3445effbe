/*
 * Toggles a UI image between up and down sprites, and switches optional generator lights on when
 * down and off when up.
 */
using UnityEngine;
using UnityEngine.UI;

public class Lever : MonoBehaviour {
    public Sprite leverDownSprite;
    public Sprite leverUpSprite;
    public GameObject generatorLights;

    private bool down;

    /// <summary>
    /// Does nothing unless currently down; since down starts false, a first Up call leaves the
    /// sprite as set in the scene.
    /// </summary>
    public void Up() {
        if(down) {
            GetComponent<Image>().sprite = leverUpSprite;
            if(generatorLights) {
                generatorLights.SetActive(false);
            }
            down = false;
        }
    }

    public void Down() {
        if(!down) {
            GetComponent<Image>().sprite = leverDownSprite;
            if(generatorLights) {
                generatorLights.SetActive(true);
            }
            down = true;
        }
    }
}
