// Stand-in for UnityEngine's CanvasGroup (see README).
namespace UnityEngine
{
	public class CanvasGroup : Behaviour
	{
		public float alpha = 1f;
	}
}
