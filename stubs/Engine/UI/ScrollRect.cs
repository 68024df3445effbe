// Stand-in for UnityEngine.UI's ScrollRect (headless: keeps the scroll position; see README).
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
	public class ScrollRect : UIBehaviour
	{
		public RectTransform content;
		public RectTransform viewport;
		public float verticalNormalizedPosition;
	}
}
