// Stand-in for UnityEngine's Gizmos (editor drawing: nothing is drawn headless; see README).
namespace UnityEngine
{
	public static class Gizmos
	{
		public static Color color;

		public static void DrawCube(Vector3 center, Vector3 size) { }
	}
}
