// Stand-in for UnityEngine's GUILayout (immediate-mode GUI: nothing is shown headless, so no button is ever pressed; see README).
namespace UnityEngine
{
	public static class GUILayout
	{
		public static void Label(string text) { }
		public static void BeginHorizontal() { }
		public static void EndHorizontal() { }
		public static bool Button(string text) => false;
	}
}
