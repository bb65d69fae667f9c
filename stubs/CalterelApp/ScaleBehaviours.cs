// Stand-in for the maker's app library: scale wobbles an item runs when it is grabbed or lands.
using UnityEngine;

namespace CalterelApp {
	// Trigger() starts a damped spring from AmplitudeInPercent back to InitialScale; after DurationInFrames
	// the scale is restored and the behaviour disables itself (enabled means it is running).
	public abstract class ScaleWobbleBehaviour : MonoBehaviour {
		public float AmplitudeInPercent;
		public int DurationInFrames;
		public float Damping;
		public float Strength;

		private float m_Offset;
		private float m_Velocity;
		private int m_Frame;

		public Vector3 InitialScale { get; private set; }

		public void Trigger() {
			if (!enabled) InitialScale = transform.localScale;
			m_Offset = AmplitudeInPercent / 100f;
			m_Velocity = 0;
			m_Frame = 0;
			enabled = true;
			Apply(m_Offset);
		}

		protected abstract void Apply(float offset);

		void Awake() {
			InitialScale = transform.localScale;
			enabled = false;
		}

		void Update() {
			m_Velocity = (m_Velocity - Strength * m_Offset) * (1 - Damping);
			m_Offset += m_Velocity;
			if (++m_Frame < DurationInFrames) {
				Apply(m_Offset);
			} else {
				Apply(0);
				enabled = false;
			}
		}
	}

	public class BounceScaleBehaviour : ScaleWobbleBehaviour {
		protected override void Apply(float offset) {
			transform.localScale = InitialScale * (1 + offset);
		}
	}

	// Flattens and widens about LocalBottom (a point in the object's own space), keeping that point in place.
	public class SquishOnLandBehaviour : ScaleWobbleBehaviour {
		public Vector3 LocalBottom;

		protected override void Apply(float offset) {
			var bottom = transform.TransformPoint(LocalBottom);
			transform.localScale = Vector3.Scale(InitialScale, new Vector3(1 + offset, 1 - offset, 1));
			transform.position += bottom - transform.TransformPoint(LocalBottom);
		}
	}
}
