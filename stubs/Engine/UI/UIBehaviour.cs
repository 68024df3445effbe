// Stand-in for UnityEngine.EventSystems' UIBehaviour (see README).
namespace UnityEngine.EventSystems
{
	public class UIBehaviour : MonoBehaviour
	{
		public bool IsActive() => enabled && gameObject.activeInHierarchy;
	}
}
