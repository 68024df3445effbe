// Stand-in for UnityEngine's Material (see README).
namespace UnityEngine
{
	public class Material : Object
	{
		public Vector2 mainTextureScale = new Vector2(1f, 1f);
		public Vector2 mainTextureOffset;
	}
}
