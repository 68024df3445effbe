// Stand-in for UnityEngine.Transform (headless: world = parents' positions and scales; rotations are not composed; see README).
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
	/// <summary>
	/// Here rotation reads and writes localRotation even under a rotated parent, and
	/// InverseTransformPoint and lossyScale skip rotation, where Unity composes parents' rotations
	/// into all three.
	/// </summary>
	public class Transform : Component, IEnumerable
	{
		Transform parentTransform;
		readonly List<Transform> children = new List<Transform>();

		public Vector3 localPosition { get; set; }
		public Quaternion localRotation { get; set; } = Quaternion.identity;
		public Vector3 localScale { get; set; } = new Vector3(1f, 1f, 1f);

		public Transform parent
		{
			get => parentTransform;
			set => SetParent(value);
		}

		public int childCount => children.Count;
		public Transform GetChild(int index) => children[index];
		public IEnumerator GetEnumerator() => children.ToArray().GetEnumerator();

		public void SetParent(Transform parent) => SetParent(parent, true);

		public void SetParent(Transform parent, bool worldPositionStays)
		{
			Vector3 world = position, scale = lossyScale;
			Detach();
			parentTransform = parent;
			parent?.children.Add(this);
			if (worldPositionStays)
			{
				position = world;
				localScale = parent == null ? scale : Divide(scale, parent.lossyScale);
			}
			gameObject.Refresh();
		}

		internal void Detach() => parentTransform?.children.Remove(this);

		public Vector3 position
		{
			get => parent == null ? localPosition : parent.ToWorld(localPosition);
			set => localPosition = parent == null ? value : parent.ToLocal(value);
		}

		public Quaternion rotation
		{
			get => localRotation;
			set => localRotation = value;
		}

		public Vector3 lossyScale => parent == null ? localScale : Multiply(parent.lossyScale, localScale);

		public Vector3 InverseTransformPoint(float x, float y, float z) => ToLocal(new Vector3(x, y, z));

		// A point of this transform's space in world space, and back.
		internal Vector3 ToWorld(Vector3 point) => position + Multiply(lossyScale, point);
		internal Vector3 ToLocal(Vector3 point) => Divide(point - position, lossyScale);

		static Vector3 Multiply(Vector3 a, Vector3 b) => new Vector3(a.x * b.x, a.y * b.y, a.z * b.z);
		static Vector3 Divide(Vector3 a, Vector3 b) => new Vector3(a.x / b.x, a.y / b.y, a.z / b.z);
	}
}
