// Stand-in for the maker's audio library: plays one-shot clips through AudioSources on its object.
using System.Collections.Generic;
using UnityEngine;

namespace CalterelAudio {
	public class AudioManager : MonoBehaviour {
		public float Volume = 1;

		private readonly List<AudioSource> m_Sources = new List<AudioSource>();

		public static AudioManager Instance { get; private set; }

		void Awake() {
			Instance = this;
		}

		// Uses an idle source it added before, or adds one. The sound is not placed at the transform.
		public void Play(AudioClip clip, Transform transform) {
			var source = m_Sources.Find(s => !s.isPlaying);
			if (!source) m_Sources.Add(source = gameObject.AddComponent<AudioSource>());
			source.clip = clip;
			source.volume = Volume;
			source.Play();
		}
	}
}
