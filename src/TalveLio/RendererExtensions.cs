using UnityEngine;

namespace TalveLio {
	public static class RendererExtensions {
		/// <summary>
		/// Returns the renderer bounds, recentred on the object's position when their size is zero.
		/// </summary>
		public static Bounds GetBounds(this Renderer renderer) {
			var bounds = renderer.bounds;
			if (bounds.size == Vector3.zero) {
				bounds.center = renderer.GetComponent<Transform>().position; // HACK try to determine renderer position from object's position when bounds are empty
			}
			return bounds;
		}
	}
}
