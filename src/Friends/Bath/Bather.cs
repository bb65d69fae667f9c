using System;
using CalterelEngine;
using UnityEngine;

namespace Friends.Bath {
	/// <summary>
	/// A friend in the bath. StartGoodbye plays the MeshSet's "Goodbye" element and, when it
	/// completes, calls GoodbyeCompleteAction once; CancelGoodbye plays "Idle" instead.
	/// </summary>
	public class Bather : MonoBehaviour {
		public Action GoodbyeCompleteAction { get; set; }

		protected bool IsSayingGoodbye { get; set; }

		public virtual MeshSet MeshSet {
			get {
				m_MeshSet = m_MeshSet ?? GetComponentInChildren<MeshSet>();
				return m_MeshSet;
			}
		}

		public void StartGoodbye () {
			IsSayingGoodbye = true;
			MeshSet.Play("Goodbye");
		}

		public void CancelGoodbye () {
			IsSayingGoodbye = false;
			MeshSet.Play("Idle");
		}

		protected virtual void Update () {
			if (IsSayingGoodbye && MeshSet.FindAnimator("Goodbye").IsComplete) {
				IsSayingGoodbye = false;
				if (GoodbyeCompleteAction != null) {
					GoodbyeCompleteAction();
				}
			}
		}

		[NonSerialized]
		protected MeshSet m_MeshSet;
	}
}
