/*
 * Dims this object and all its children, inactive ones included, by setting each CanvasRenderer's
 * RGB to 1 minus dimAmount.
 */
using UnityEngine;

public class UIDimmable : MonoBehaviour {
  private float _dimAmount;

  public float dimAmount {
    get { return _dimAmount; }
    set {
      _dimAmount = value;

      UpdateIntensity(1f - _dimAmount);
    }
  }

  void UpdateIntensity(float intensity) {
    foreach (var canvasRenderer in gameObject
        .GetComponentsInChildren<CanvasRenderer>(true)) {
      // The alpha is kept; only the RGB changes, so a dimAmount of 0.25 gives a grey of 0.75.
      var oldAlpha = canvasRenderer.GetColor().a;
      canvasRenderer.SetColor(new Color(
            intensity, intensity, intensity, oldAlpha));
    }
  }
}
