// Stand-in for UnityEngine.RectTransform (headless: plain arithmetic, no layout; see README).
namespace UnityEngine
{
	/// <summary>
	/// No layout pass ever runs: anchors, pivot and sizeDelta change only when set, and
	/// GetWorldCorners goes through positions and scales alone, so unlike Unity a rotated rectangle
	/// yields unrotated corners.
	/// </summary>
	public sealed class RectTransform : Transform
	{
		public Vector2 anchorMin { get; set; } = new Vector2(0.5f, 0.5f);
		public Vector2 anchorMax { get; set; } = new Vector2(0.5f, 0.5f);
		public Vector2 pivot { get; set; } = new Vector2(0.5f, 0.5f);
		public Vector2 sizeDelta { get; set; } = new Vector2(100f, 100f);

		// Measured from the parent's pivot, as if the anchors met there.
		public Vector2 anchoredPosition
		{
			get => localPosition;
			set => localPosition = new Vector3(value.x, value.y, localPosition.z);
		}

		public Vector2 offsetMin
		{
			get => new Vector2(anchoredPosition.x - sizeDelta.x * pivot.x, anchoredPosition.y - sizeDelta.y * pivot.y);
			set
			{
				Vector2 d = value - offsetMin;
				sizeDelta -= d;
				anchoredPosition += new Vector2(d.x * (1f - pivot.x), d.y * (1f - pivot.y));
			}
		}

		public Vector2 offsetMax
		{
			get => new Vector2(anchoredPosition.x + sizeDelta.x * (1f - pivot.x), anchoredPosition.y + sizeDelta.y * (1f - pivot.y));
			set
			{
				Vector2 d = value - offsetMax;
				sizeDelta += d;
				anchoredPosition += new Vector2(d.x * pivot.x, d.y * pivot.y);
			}
		}

		// sizeDelta plus the parent's size between the anchors.
		public Rect rect
		{
			get
			{
				Vector2 outer = parent is RectTransform p ? p.rect.size : Vector2.zero;
				float w = sizeDelta.x + (anchorMax.x - anchorMin.x) * outer.x, h = sizeDelta.y + (anchorMax.y - anchorMin.y) * outer.y;
				return new Rect(-pivot.x * w, -pivot.y * h, w, h);
			}
		}

		// Bottom left, top left, top right, bottom right.
		public void GetWorldCorners(Vector3[] fourCornersArray)
		{
			Rect r = rect;
			fourCornersArray[0] = ToWorld(new Vector3(r.x, r.y, 0f));
			fourCornersArray[1] = ToWorld(new Vector3(r.x, r.y + r.height, 0f));
			fourCornersArray[2] = ToWorld(new Vector3(r.x + r.width, r.y + r.height, 0f));
			fourCornersArray[3] = ToWorld(new Vector3(r.x + r.width, r.y, 0f));
		}

		internal void CopyFrom(RectTransform t)
		{
			localPosition = t.localPosition;
			localRotation = t.localRotation;
			localScale = t.localScale;
			anchorMin = t.anchorMin;
			anchorMax = t.anchorMax;
			pivot = t.pivot;
			sizeDelta = t.sizeDelta;
		}
	}
}
