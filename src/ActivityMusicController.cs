/*
 * Plays a music source in step with curtain transitions. When a transition in starts, the track
 * restarts from zero and fades up over three seconds. When a transition out starts, it fades to
 * silence over half a second and stops. The volume set in the scene is captured in Awake as the
 * fade-in target, and each new fade stops any running one first.
 */
using System.Collections;
using UnityEngine;

using CalterelAudio; // AudioManager

public class ActivityMusicController : MonoBehaviour, ICurtainCallNotificationDelegate, ICurtainCallExtrasNotificationDelegate {
	#region Private variables
	private AudioSource m_Source;
	private CurtainCallToScene m_Transition;
	#endregion

	#region Private properties
	private AudioSource Source {
		get {
			if (m_Source == null) {
				m_Source = GetComponent<AudioSource>();
			}
			return m_Source;
		}
	}
	private ActivityMusicState State {
		get;
		set;
	}
	private float Target {
		get;
		set;
	}
	private CurtainCallToScene Transition {
		get {
			if (m_Transition == null) {
				m_Transition = FindObjectOfType<CurtainCallToScene>();
			}
			return m_Transition;
		}
	}
	#endregion

	#region Implicit methods (messages)
	private void Awake() {
		// Captured before any fade changes the volume, so every fade in returns to the level set
		// in the scene.
		Target = Source.volume;
		if (AudioManager.Instance) {
			AudioManager.Instance.Volume = 1;
		}
	}
	private void OnEnable() {
		if (Transition != null) {
			Transition.AddDelegate(this);
		}
	}
	private void OnDisable() {
		if (Transition != null) {
			Transition.RemoveDelegate(this);
		}
	}
	#endregion

	#region ICurtainCallNotificationDelegate
	public void TransitionInStart() {
		StopAllCoroutines();
		StartCoroutine(PlayAndFadeIn(3));
	}
	public void TransitionInComplete() {}
	public void TransitionOutStart() {
		StopAllCoroutines();
		StartCoroutine(FadeOutAndStop(0.5f));
	}
	public void TransitionOutComplete() {}
	#endregion

	#region Private methods
	private IEnumerator PlayAndFadeIn(float duration) {
		// Without an AudioManager instance, the music is never started.
		if (!AudioManager.Instance) {
			yield break;
		}
		State = ActivityMusicState.FadeIn;
		Source.time = 0;
		Source.volume = 0;
		Source.Play();
		// prepare
		var initial = 0f;
		var target  = Target;
		var elapsed = 0f;
		var time    = 0f;
		// update
		while (elapsed < duration) {
			elapsed += Time.deltaTime;
			// The clamp stops the last frame from overshooting when deltaTime passes the duration;
			// the target is then set exactly after the loop.
			time = Mathf.Clamp(elapsed / duration, 0, 1);
			Source.volume = BrivaLix.Sine.EaseInOut(initial, target, time);
			yield return null;
		}
		Source.volume = target;
		State = ActivityMusicState.Playing;
	}
	private IEnumerator FadeOutAndStop(float duration) {
		if (!AudioManager.Instance) {
			yield break;
		}
		State = ActivityMusicState.FadeOut;
		// prepare
		var initial = Source.volume;
		var target  = 0f;
		var elapsed = 0f;
		var time    = 0f;
		// update
		while (elapsed < duration) {
			elapsed += Time.deltaTime;
			time = Mathf.Clamp(elapsed / duration, 0, 1);
			Source.volume = BrivaLix.Sine.EaseInOut(initial, target, time);
			yield return null;
		}
		Source.volume = target;
		Source.Stop();
		State = ActivityMusicState.Stopped;
	}
	#endregion
}
