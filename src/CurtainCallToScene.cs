using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;

/// <summary>
/// The curtain of an activity: it opens when the scene starts, and DrawCurtain closes it and then
/// loads the next scene. Opening or closing takes m_Duration seconds.
/// </summary>
public class CurtainCallToScene : MonoBehaviour {
	#region Serialized
	[SerializeField]
	protected float m_Duration = 1;
	#endregion

	#region Private variables
	private List<ICurtainCallNotificationDelegate> m_Delegates = new List<ICurtainCallNotificationDelegate>();
	#endregion

	#region Public
	public void AddDelegate(ICurtainCallNotificationDelegate value) {
		m_Delegates.Add(value);
	}
	public void RemoveDelegate(ICurtainCallNotificationDelegate value) {
		m_Delegates.Remove(value);
	}
	public void DrawCurtain(string scene) {
		StartCoroutine(Close(scene));
	}
	#endregion

	#region Private methods
	private IEnumerator Start() {
		foreach (var d in m_Delegates) d.TransitionInStart();
		yield return new WaitForSeconds(m_Duration);
		foreach (var d in m_Delegates) d.TransitionInComplete();
	}
	private IEnumerator Close(string scene) {
		foreach (var d in m_Delegates) d.TransitionOutStart();
		yield return new WaitForSeconds(m_Duration);
		foreach (var d in m_Delegates) d.TransitionOutComplete();
		SceneManager.LoadScene(scene);
	}
	#endregion
}
