// Stand-in for UnityEngine.EventSystems' PointerEventData (see README).
namespace UnityEngine.EventSystems
{
	public class PointerEventData
	{
		public int pointerId;
		public Vector2 pressPosition;
		public Vector2 delta;
		public Vector2 scrollDelta;

		public PointerEventData(EventSystem eventSystem) { }
	}
}
