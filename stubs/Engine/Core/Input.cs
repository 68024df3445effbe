// Stand-in for UnityEngine.Input (headless: keys pressed through Headless.PressKey; no mouse or touch; see README).
using System.Collections.Generic;

namespace UnityEngine
{
	public static class Input
	{
		static HashSet<KeyCode> next = new HashSet<KeyCode>(), down = new HashSet<KeyCode>(), up = new HashSet<KeyCode>();
		static string nextString = "";

		public static string inputString { get; private set; } = "";
		public static Vector3 mousePosition => Vector3.zero;
		public static Touch[] touches => new Touch[0];

		// A press is a tap: down (and held) for one frame, up the frame after.
		public static bool GetKeyDown(KeyCode key) => down.Contains(key);
		public static bool GetKey(KeyCode key) => down.Contains(key);
		public static bool GetKeyUp(KeyCode key) => up.Contains(key);
		public static bool GetMouseButtonDown(int button) => false;

		internal static void Press(KeyCode key)
		{
			next.Add(key);
			if (key >= KeyCode.Space && key < KeyCode.Delete)
				nextString += (char)key;
		}

		internal static void NextFrame()
		{
			(up, down, next) = (down, next, new HashSet<KeyCode>());
			(inputString, nextString) = (nextString, "");
		}

		internal static void Reset()
		{
			next.Clear();
			down.Clear();
			up.Clear();
			inputString = nextString = "";
		}
	}

	public struct Touch
	{
		public int fingerId { get; set; }
		public Vector2 position { get; set; }
		public Vector2 deltaPosition { get; set; }
		public float deltaTime { get; set; }
	}

	// Unity's values; the letters and digits are their characters.
	public enum KeyCode
	{
		None = 0,
		Backspace = 8,
		Return = 13,
		Escape = 27,
		Space = 32,
		Minus = 45,
		Alpha0 = 48, Alpha1, Alpha2, Alpha3, Alpha4, Alpha5, Alpha6, Alpha7, Alpha8, Alpha9,
		P = 112,
		Q = 113,
		Delete = 127,
		KeypadMinus = 269,
		KeypadEnter = 271,
		UpArrow = 273,
		DownArrow = 274,
		RightArrow = 275,
		LeftArrow = 276,
	}
}
