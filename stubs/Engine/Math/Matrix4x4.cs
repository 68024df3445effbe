// Stand-in for UnityEngine's Matrix4x4 (see README).
namespace UnityEngine
{
	public struct Matrix4x4
	{
		// The four columns.
		Vector4 c0, c1, c2, c3;

		public static Matrix4x4 Scale(Vector3 v) => new Matrix4x4
		{
			c0 = new Vector4(v.x, 0f, 0f, 0f),
			c1 = new Vector4(0f, v.y, 0f, 0f),
			c2 = new Vector4(0f, 0f, v.z, 0f),
			c3 = new Vector4(0f, 0f, 0f, 1f),
		};

		public static Vector4 operator *(Matrix4x4 m, Vector4 v) => new Vector4(
			m.c0.x * v.x + m.c1.x * v.y + m.c2.x * v.z + m.c3.x * v.w,
			m.c0.y * v.x + m.c1.y * v.y + m.c2.y * v.z + m.c3.y * v.w,
			m.c0.z * v.x + m.c1.z * v.y + m.c2.z * v.z + m.c3.z * v.w,
			m.c0.w * v.x + m.c1.w * v.y + m.c2.w * v.z + m.c3.w * v.w);
	}
}
