// Stand-in for the maker's mesh animation library: a frame animator that shows one frame each engine frame.
using System.Collections.Generic;
using UnityEngine;

namespace CalterelEngine {
	public interface IMeshAnimatorDelegate {
		void OnMeshAnimatorPlay(MeshAnimator animator);
		void OnMeshAnimatorFrame(MeshAnimator animator);
		void OnMeshAnimatorStop(MeshAnimator animator);
	}

	// Animation data asset; only its sound track is used here.
	public class MeshAnimation : ScriptableObject {
		public MeshAnimationAudio Audio;
	}

	[System.Serializable]
	public class MeshAnimationAudio {
		public int[] Frames = new int[0];            // Frames[i] is the frame at which Clips[i] starts
		public AudioClip[] Clips = new AudioClip[0];

		public AudioClip[] GetAudioClips(int frame) {
			var clips = new List<AudioClip>();
			for (int i = 0; i < Frames.Length && i < Clips.Length; i++) {
				if (Frames[i] == frame) clips.Add(Clips[i]);
			}
			return clips.ToArray();
		}
	}

	public class MeshAnimator : MonoBehaviour {
		public int FrameCount = 1;
		public bool Loop;
		public bool AutoPlay;
		public MeshAnimation Animation;

		private bool m_FreshFrame; // the frame set by Play or Jump is shown before the next one

		public IMeshAnimatorDelegate Delegate { get; set; }
		public int CurrentIndex { get; private set; }
		public int CurrentFrame { get { return CurrentIndex; } }
		public int LastIndex { get { return Mathf.Max(FrameCount - 1, 0); } }
		public int LastFrame { get { return LastIndex; } }
		public float Progress { get { return LastIndex > 0 ? (float)CurrentIndex / LastIndex : 1f; } }
		public bool IsPlaying { get; private set; }
		public bool IsComplete { get; private set; }

		public void Play() {
			Play(IsComplete ? 0 : CurrentIndex);
		}

		public void Play(int frame) {
			Jump(frame);
			IsComplete = false;
			IsPlaying = true;
			if (Delegate != null) Delegate.OnMeshAnimatorPlay(this);
		}

		public void Stop() {
			IsComplete = false;
			if (IsPlaying) {
				IsPlaying = false;
				if (Delegate != null) Delegate.OnMeshAnimatorStop(this);
			}
		}

		public void Stop(int frame) {
			Jump(frame);
			Stop();
		}

		public void Jump(int frame) {
			CurrentIndex = Mathf.Clamp(frame, 0, LastIndex);
			m_FreshFrame = true;
		}

		void OnEnable() {
			if (AutoPlay) Play(0);
		}

		void Update() {
			if (!IsPlaying) return;
			if (m_FreshFrame) m_FreshFrame = false;
			else if (CurrentIndex < LastIndex) CurrentIndex++;
			else if (Loop) CurrentIndex = 0;
			if (Delegate != null) Delegate.OnMeshAnimatorFrame(this);
			if (IsPlaying && !Loop && CurrentIndex == LastIndex && !m_FreshFrame) {
				IsPlaying = false;
				IsComplete = true;
				if (Delegate != null) Delegate.OnMeshAnimatorStop(this);
			}
		}
	}

	// Plays the sound clips of each frame shown through the AudioManager.
	public class MeshAnimatorDelegate : MonoBehaviour, IMeshAnimatorDelegate {
		public void OnMeshAnimatorPlay(MeshAnimator animator) {}

		public void OnMeshAnimatorFrame(MeshAnimator animator) {
			if (animator.Animation == null || animator.Animation.Audio == null || !CalterelAudio.AudioManager.Instance) return;
			foreach (var clip in animator.Animation.Audio.GetAudioClips(animator.CurrentIndex)) {
				CalterelAudio.AudioManager.Instance.Play(clip, transform);
			}
		}

		public void OnMeshAnimatorStop(MeshAnimator animator) {}
	}
}
