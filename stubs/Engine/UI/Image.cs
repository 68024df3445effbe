// Stand-in for UnityEngine.UI's Image (see README).
namespace UnityEngine.UI
{
	public class Image : Graphic
	{
		public Sprite sprite;
		public float fillAmount = 1f;

		// The sprite's size in pixels, at Unity's default 100 pixels a unit.
		public void SetNativeSize()
		{
			if (!sprite)
				return;
			rectTransform.anchorMax = rectTransform.anchorMin;
			rectTransform.sizeDelta = sprite.bounds.size * 100f;
		}
	}
}
