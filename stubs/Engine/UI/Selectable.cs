// Stand-in for UnityEngine.UI's Selectable (headless: no focus or pressed look; see README).
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
	public class Selectable : UIBehaviour
	{
		public bool interactable = true;

		public Image image => GetComponent<Image>();

		public void Select() { }

		public void OnPointerUp(PointerEventData eventData) { }
	}
}
