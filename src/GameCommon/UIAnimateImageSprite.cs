/*
 * Flips the attached Image through the frames array at framesPerSecond, indexed by the time since
 * Start and looping back to the first frame.
 */
using UnityEngine;
using UnityEngine.UI;

namespace GameCommon {
  public class UIAnimateImageSprite : MonoBehaviour {
    public Sprite[] frames;
    public float framesPerSecond;

    private float startTime;
    private Image image;

    // Use this for initialization
    public void Start() {
      startTime = Time.time;
      image = GetComponent<Image>(); 
    }

    // Update is called once per frame
    public void Update() {
      // At 12 fps, 1.5 s after Start with 8 frames: (int)18 % 8 = 2, so frames[2] is shown.
      int index = (int)((Time.time - startTime) * framesPerSecond) % frames.Length;
      image.sprite = frames[index];
    }
  }
}
