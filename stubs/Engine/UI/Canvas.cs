// Stand-in for UnityEngine's Canvas (headless: there is no layout to bring up to date; see README).
namespace UnityEngine
{
	public class Canvas : Behaviour
	{
		public static void ForceUpdateCanvases() { }
	}
}
