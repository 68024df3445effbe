/*
 * Holds a position, rotation and scale captured together, and writes them back onto a transform in
 * local or world space, as its flag chose.
 */
using UnityEngine;

namespace GameCommon {
	// A snapshot of a transform, in local or world values.
	public class TransformState {
		public readonly Vector3 position;
		public readonly Quaternion rotation;
		public readonly Vector3 scale;
		public readonly bool isLocal;

		/// <summary>
		/// It is protected, so only subclasses build a snapshot, and they decide whether the values
		/// are local.
		/// </summary>
		protected TransformState(Vector3 position, Quaternion rotation, Vector3 scale, bool isLocal) {
			this.position = position;
			this.rotation = rotation;
			this.scale = scale;
			this.isLocal = isLocal;
		}

		public void SetOn(Transform transform) {
			if (isLocal) {
				transform.localPosition = position;
				transform.localRotation = rotation;
			} else {
				transform.position = position;
				transform.rotation = rotation;
			}
			// Scale goes to localScale in both cases, because a transform has no writable world
			// scale.
			transform.localScale = scale;
		}
	}
}
