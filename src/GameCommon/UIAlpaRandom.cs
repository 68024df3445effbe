/*
 * Flickers the attached Image by giving it a random alpha between minAlpha and maxAlpha frequency
 * times per second, keeping its RGB.
 */
using System;
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

namespace GameCommon {
  public class UIAlpaRandom : MonoBehaviour {
    public float minAlpha = 0.2f;
    public float maxAlpha = 0.8f;
    public float frequency = 10.0f;
    private Image image;

    // Use this for initialization
    public void Start() {
      image = GetComponent<Image>();
      StartCoroutine(Sequence());
    }

    IEnumerator Sequence() {
      while (true) {
        Color oldColor = image.color;
        image.color = new Color(oldColor.r,
            oldColor.g,
            oldColor.b,
            UnityEngine.Random.Range(minAlpha, maxAlpha));
        // With a frequency of 10, a new alpha is set every 0.1 s; a frequency of 0 gives an
        // infinite wait, so the alpha never changes again.
        yield return new WaitForSeconds(1.0f / frequency);
      }
    }
  }
}
