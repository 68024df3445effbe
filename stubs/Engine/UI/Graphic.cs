// Stand-in for UnityEngine.UI's Graphic (headless: colours are kept, nothing is drawn; see README).
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
	[RequireComponent(typeof(CanvasRenderer))]
	public abstract class Graphic : UIBehaviour
	{
		public Color color = Color.white;
		public bool raycastTarget = true;

		public RectTransform rectTransform => transform as RectTransform;

		// As in Unity, found or added on first use.
		CanvasRenderer canvasRenderer => GetComponent<CanvasRenderer>() ?? gameObject.AddComponent<CanvasRenderer>();

		// The cross-fades take effect at once.
		public void CrossFadeAlpha(float alpha, float duration, bool ignoreTimeScale) => canvasRenderer.SetAlpha(alpha);

		public void CrossFadeColor(Color targetColor, float duration, bool ignoreTimeScale, bool useAlpha)
		{
			if (!useAlpha)
				targetColor.a = canvasRenderer.GetAlpha();
			canvasRenderer.SetColor(targetColor);
		}
	}
}
