/*
 * Shows one lock's status light by swapping sprites among normal, open and error versions. When
 * the object has a second child, a line image is swapped in step with it. Start must run before
 * UpdateState so the images are found.
 */
using UnityEngine;
using UnityEngine.UI;
using GameCommon;

public class CodeBreakerLight : MonoBehaviour {
  public enum State { NORMAL, OPEN, ERROR };

  public Sprite normalLight;
  public Sprite openLight;
  public Sprite errorLight;
  public Sprite normalLine;
  public Sprite openLine;
  public Sprite errorLine;

  private Image lightImg;
  private Image lineImg;
  private bool hasLines;

  public State state;

  public void Start() {
    // With two or more children, child 0 is the line and child 1 the light. Otherwise child 0 is
    // the light alone.
    if (transform.childCount > 1) {
      //There are 2 lights, one oscured so it looks like there's just a line
      //behind the light
      lineImg = transform.GetChild(0).GetComponent<Image>();
      lightImg = transform.GetChild(1).GetComponent<Image>();
      hasLines = true;
    } else {
      hasLines = false;
      lightImg = transform.GetChild(0).GetComponent<Image>();
    }
  }

  public void UpdateState(State state) {
    if (state == State.NORMAL) {
      lightImg.sprite = normalLight;
      if (hasLines) {
        lineImg.sprite = normalLine;
      }
    } else if (state == State.OPEN) {
      lightImg.sprite = openLight;
      if (hasLines) {
        lineImg.sprite = openLine;
      }
    } else {
      lightImg.sprite = errorLight;
      if (hasLines) {
        lineImg.sprite = errorLine;
      }
    }
  }
}
