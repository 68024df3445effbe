/*
 * Cycles the attached Graphic's color through the colors array at framesPerSecond, indexed by the
 * time since Start and looping back to the first color.
 */
using UnityEngine;
using UnityEngine.UI;

namespace GameCommon {
  public class UIAnimateGraphicColor : MonoBehaviour {
    public Color[] colors;
    public float framesPerSecond;

    private float startTime;
    private Graphic graphic;

    // Use this for initialization
    public void Start() {
      startTime = Time.time;
      graphic = GetComponent<Graphic>(); 
    }

    // Update is called once per frame
    public void Update() {
      // At 5 fps, 2.6 s after Start with 4 colors: (int)13 % 4 = 1, so colors[1] is shown.
      int index = (int)((Time.time - startTime) * framesPerSecond) % colors.Length;
      graphic.color = colors[index];
    }
  }
}
