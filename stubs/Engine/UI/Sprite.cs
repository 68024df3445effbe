// Stand-in for UnityEngine's Sprite (headless: an image's size only; see README).
namespace UnityEngine
{
	public class Sprite : Object
	{
		public Bounds bounds;

		// Unity's default of 100 pixels a world unit.
		public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot)
		{
			return new Sprite { bounds = new Bounds { size = new Vector3(rect.width / 100f, rect.height / 100f, 0f) } };
		}
	}
}
