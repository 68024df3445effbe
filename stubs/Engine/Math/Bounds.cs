// Stand-in for UnityEngine's Bounds (only its size; see README).
namespace UnityEngine
{
	public struct Bounds
	{
		public Vector3 size;
	}
}
