/**
 * See
 * https://docs.unity3d.com/Manual/HOWTO-UIMultiResolution.html
 */

using UnityEngine;

namespace GameCommon {
	/// <summary>
	/// Immutable snapshot of a RectTransform's local position, rotation and scale plus its anchors,
	/// offsets and pivot, used to copy or interpolate UI layouts.
	/// </summary>
	public class RectTransformState : TransformState {
		public readonly Vector2 anchorMin;
		public readonly Vector2 anchorMax;
		public readonly Vector2 offsetMin;
		public readonly Vector2 offsetMax;
		public readonly Vector2 pivot;

		/// <summary>
		/// Protected, so instances come only from the factory methods or subclasses.
		/// </summary>
		protected RectTransformState(Vector3 position, Quaternion rotation, Vector3 scale, Vector2 anchorMin, Vector2 anchorMax, Vector2 offsetMin, Vector2 offsetMax, Vector2 pivot) :
			base(position, rotation, scale, true) {
			this.anchorMin = anchorMin;
			this.anchorMax = anchorMax;
			this.offsetMin = offsetMin;
			this.offsetMax = offsetMax;
			this.pivot = pivot;
		}

		public static RectTransformState FromValues(Vector3 position, Quaternion rotation, Vector3 scale, Vector2 anchorMin, Vector2 anchorMax, Vector2 offsetMin, Vector2 offsetMax, Vector2 pivot) {
			return new RectTransformState(position, rotation, scale, anchorMin, anchorMax, offsetMin, offsetMax, pivot);
		}

		public static RectTransformState FromLocal(RectTransform transform) {
			return new RectTransformState(transform.localPosition, transform.localRotation, transform.localScale, transform.anchorMin, transform.anchorMax, transform.offsetMin, transform.offsetMax, transform.pivot);
		}

		/// <summary>
		/// Every component is interpolated unclamped, so amounts outside 0..1 extrapolate. For
		/// example, anchorMin going from (0,0) to (1,1) at amount 1.5 gives (1.5,1.5).
		/// </summary>
		public static RectTransformState Lerp(RectTransformState start, RectTransformState end, float amount) {
			return new RectTransformState(Vector3.LerpUnclamped(start.position, end.position, amount), Quaternion.SlerpUnclamped(start.rotation, end.rotation, amount), Vector3.LerpUnclamped(start.scale, end.scale, amount), Vector2.LerpUnclamped(start.anchorMin, end.anchorMin, amount), Vector2.LerpUnclamped(start.anchorMax, end.anchorMax, amount), Vector2.LerpUnclamped(start.offsetMin, end.offsetMin, amount), Vector2.LerpUnclamped(start.offsetMax, end.offsetMax, amount), Vector2.LerpUnclamped(start.pivot, end.pivot, amount));
		}

		public static RectTransformState LerpLocal(RectTransform start, RectTransform end, float amount) {
			return Lerp(FromLocal(start), FromLocal(end), amount);
		}

		/// <summary>
		/// Copies fromTransform's local state onto onTransform through a snapshot.
		/// </summary>
		public static void SetLocal(RectTransform onTransform, RectTransform fromTransform) {
			FromLocal(fromTransform).SetOn(onTransform);
		}

		/// <summary>
		/// Writes the base transform values first, then the anchors before the offsets, since Unity
		/// reads offsetMin and offsetMax relative to the current anchors.
		/// </summary>
		public void SetOn(RectTransform transform) {
			base.SetOn(transform);
			transform.anchorMin = this.anchorMin;
			transform.anchorMax = this.anchorMax;
			transform.offsetMin = this.offsetMin;
			transform.offsetMax = this.offsetMax;
			transform.pivot = this.pivot;
		}
	}
}
