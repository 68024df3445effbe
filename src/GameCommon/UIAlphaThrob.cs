/*
 * Pulses the alpha of the attached CanvasRenderer on a sine wave between minAlpha and the alpha it
 * had at Start, at frequency cycles per second. It can also give every child renderer the same
 * alpha.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

namespace GameCommon {
  public class UIAlphaThrob : MonoBehaviour {
    public float frequency;
    public float minAlpha;
    public bool includeChildren = false;
    [Range(0f, 1f)]
    public float phaseOffset = 0f;
    private float fullAlpha;

    private float unitCyclePosition = 0f;

    public void Start() {
      fullAlpha = GetComponent<CanvasRenderer>().GetAlpha();
    }

    public void Update() {
      // Position in the cycle, kept in [0, 1); with frequency 2 at 60 fps it advances about 0.033
      // per frame.
      unitCyclePosition = (unitCyclePosition + Time.deltaTime * frequency) % 1;
      // phaseOffset shifts the wave by a fraction of a cycle; with 0.25, position 0 maps to π/2,
      // which gives full alpha.
      float phase = ((unitCyclePosition + phaseOffset) * Mathf.PI * 2) %
          (Mathf.PI * 2);
      // Maps the sine's range of -1 to 1 onto 0 to 1 for the lerp.
      float unitAlpha = 0.5f + (Mathf.Sin(phase) * 0.5f);
      float alpha = Mathf.Lerp(minAlpha, fullAlpha, unitAlpha);
      GetComponent<CanvasRenderer>().SetAlpha(alpha);
      if (includeChildren) {
        foreach (CanvasRenderer canvasRenderer in
            GetComponentsInChildren<CanvasRenderer>()) {
          canvasRenderer.SetAlpha(alpha);
        }
      }
    }

    /// <summary>
    /// With phaseOffset 0, the restarted cycle begins halfway between minAlpha and full alpha and
    /// rises from there.
    /// </summary>
    public void ResetPosition() {
      unitCyclePosition = 0f;
    }
  }
}
