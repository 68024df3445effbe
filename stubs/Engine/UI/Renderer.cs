// Stand-in for UnityEngine's Renderer (see README).
namespace UnityEngine
{
	public class Renderer : Component
	{
		// Each renderer has its own material, as Unity's material property gives.
		public Material material = new Material();
	}
}
