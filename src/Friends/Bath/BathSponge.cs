using UnityEngine;

namespace Friends.Bath {
	/// <summary>
	/// The bath sponge; the enabled one is Current.
	/// </summary>
	public class BathSponge : MonoBehaviour {
		public static BathSponge Current { get; protected set; }

		protected virtual void OnEnable () {
			Current = this;
		}

		protected virtual void OnDisable () {
			// Only clears Current when it is this sponge.
			if (Current == this) {
				Current = null;
			}
		}
	}
}
