// Stand-in for UnityEngine.EventSystems' EventSystem (headless: no pointer events are sent; see README).
namespace UnityEngine.EventSystems
{
	public class EventSystem : UIBehaviour
	{
		public static EventSystem current;

		void OnEnable() => current = this;
	}
}
