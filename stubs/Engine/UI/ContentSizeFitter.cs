// Stand-in for UnityEngine.UI's ContentSizeFitter (headless: makes its object as high as the preferred height of its text,
// when the canvases are updated; see README).
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
	public class ContentSizeFitter : UIBehaviour
	{
		internal void Fit()
		{
			var rectTransform = (RectTransform)transform;
			rectTransform.sizeDelta = new Vector2(rectTransform.sizeDelta.x, GetComponent<TMPro.TMP_Text>().preferredHeight);
		}
	}
}
