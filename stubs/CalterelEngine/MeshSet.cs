// Stand-in for the maker's mesh animation library: a set of animated child elements, one shown at a time.
using System.Collections.Generic;
using UnityEngine;

namespace CalterelEngine {
	public class MeshSetElement {
		public MeshAnimator Animator { get; private set; }
		public Renderer Renderer { get; private set; }

		public MeshSetElement(MeshAnimator animator) {
			Animator = animator;
			Renderer = animator.GetComponent<Renderer>();
		}
	}

	// The elements are the direct children that carry a MeshAnimator (and a Renderer); an element's name is its object's name.
	public class MeshSet : MonoBehaviour {
		public delegate void Block(MeshSetElement element);

		private List<MeshSetElement> m_Elements;

		public MeshSetElement ActiveElement { get; private set; }

		private List<MeshSetElement> Elements {
			get {
				if (m_Elements == null) {
					m_Elements = new List<MeshSetElement>();
					for (int i = 0; i < transform.childCount; i++) {
						var animator = transform.GetChild(i).GetComponent<MeshAnimator>();
						if (animator) m_Elements.Add(new MeshSetElement(animator));
					}
				}
				return m_Elements;
			}
		}

		public MeshAnimator FindAnimator(string name) {
			var element = Find(name);
			return element != null ? element.Animator : null;
		}

		// Runs off for every other element, then on for the named one, which becomes the ActiveElement.
		public void Activate(string name, Block on, Block off) {
			ActiveElement = Find(name);
			foreach (var element in Elements) {
				if (element != ActiveElement) off(element);
			}
			if (ActiveElement != null) on(ActiveElement);
		}

		public void Play(string name) {
			Play(name, 0);
		}

		public void Play(string name, int frame) {
			Show(name, true, frame);
		}

		public void Stop(string name) {
			Show(name, false, 0);
		}

		private void Show(string name, bool play, int frame) {
			ActiveElement = Find(name);
			foreach (var element in Elements) {
				if (element == ActiveElement) continue;
				element.Renderer.enabled = false;
				element.Animator.Stop();
			}
			if (ActiveElement == null) return;
			ActiveElement.Animator.gameObject.SetActive(true);
			ActiveElement.Renderer.enabled = true;
			if (play) ActiveElement.Animator.Play(frame);
			else ActiveElement.Animator.Stop(frame);
		}

		private MeshSetElement Find(string name) {
			return Elements.Find(element => element.Animator.name == name);
		}
	}

	// Turns a face toward a target: a small local offset in the target's direction, eased back to rest without one.
	public class TargetTrackingFace : MonoBehaviour {
		public float Distance = 0.05f;  // largest offset, in the parent's units
		public float Response = 0.2f;   // part of the remaining way covered each frame

		private Vector3 m_Rest;

		public bool Enabled { get; set; }
		public Transform Target { get; set; }
		public bool IsTargeting { get { return Target != null; } }

		void Awake() {
			m_Rest = transform.localPosition;
		}

		void LateUpdate() {
			var goal = m_Rest;
			if (Enabled && IsTargeting) {
				var parent = transform.parent;
				var here = transform.position;
				var direction = Target.position - here;
				direction.z = 0;
				if (parent) direction = parent.InverseTransformPoint(here + direction) - parent.InverseTransformPoint(here);
				direction.z = 0;
				goal += direction.normalized * Distance;
			}
			transform.localPosition += (goal - transform.localPosition) * Response;
		}
	}
}
