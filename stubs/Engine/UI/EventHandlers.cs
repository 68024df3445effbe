// Stand-in for UnityEngine.EventSystems' pointer handler interfaces (see README).
namespace UnityEngine.EventSystems
{
	/// <summary>
	/// Unlike Unity's, these do not extend IEventSystemHandler.
	/// </summary>
	public interface IPointerDownHandler
	{
		void OnPointerDown(PointerEventData eventData);
	}

	public interface IPointerUpHandler
	{
		void OnPointerUp(PointerEventData eventData);
	}

	public interface IScrollHandler
	{
		void OnScroll(PointerEventData eventData);
	}

	public interface IDragHandler
	{
		void OnDrag(PointerEventData eventData);
	}
}
