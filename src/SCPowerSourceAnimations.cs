/*
 * Slides levelElements along x between 1920 and 0 with SmoothStep easing, updating once per fixed
 * update over introSlideTime or outroSlideTime seconds.
 */
using UnityEngine;
using System.Collections;
using GameCommon;

public class SCPowerSourceAnimations : AbstractPowerSourceAnimations {

  public RectTransform levelElements;

  public float introSlideTime = 3f;
  public float outroSlideTime = 3f;

  public override IEnumerator LevelIntroAnimation() {

    foreach (float t in LerpUtils.LerpOverTime(introSlideTime)) {

      // SmoothStep eases both ends of the slide; at t = 0.5 the position is 960, and y and z stay
      // 0.
      var pos = Mathf.SmoothStep(1920f, 0f, t);

      levelElements.localPosition = new Vector3(pos, 0f, 0f);

      yield return new WaitForFixedUpdate();

    }


  }

  public override IEnumerator LevelOutroAnimation() {

    foreach (float t in LerpUtils.LerpOverTime(outroSlideTime)) {

      var pos = Mathf.SmoothStep(0f, 1920f, t);

      levelElements.localPosition = new Vector3(pos, 0f, 0f);

      yield return new WaitForFixedUpdate();

    }
  }

}
