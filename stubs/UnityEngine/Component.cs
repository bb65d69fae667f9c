// Stand-in for Unity's engine: Component, Behaviour, MonoBehaviour (coroutines, Invoke) and the yield instructions.
using System.Collections;

namespace UnityEngine
{
	public class Component : Object
	{
		internal GameObject m_GameObject;

		public GameObject gameObject { get { return m_GameObject; } }
		public Transform transform { get { return m_GameObject.transform; } }
		public override string name { get { return m_GameObject.name; } set { m_GameObject.name = value; } }

		public T GetComponent<T>() { return m_GameObject.GetComponent<T>(); }
		public T[] GetComponents<T>() { return m_GameObject.GetComponents<T>(); }
		public T GetComponentInChildren<T>(bool includeInactive = false) { return m_GameObject.GetComponentInChildren<T>(includeInactive); }
		public T[] GetComponentsInChildren<T>(bool includeInactive = false) { return m_GameObject.GetComponentsInChildren<T>(includeInactive); }
		public T GetComponentInParent<T>() { return m_GameObject.GetComponentInParent<T>(); }
	}

	public class Behaviour : Component
	{
		internal bool m_Enabled = true;

		// Toggling a script sends OnEnable/OnDisable.
		public bool enabled
		{
			get { return m_Enabled; }
			set { if (m_Enabled == value) return; m_Enabled = value; if (this is MonoBehaviour) EngineHost.Sync((MonoBehaviour)this); }
		}
	}

	public class MonoBehaviour : Behaviour
	{
		internal bool m_Awoken, m_Live, m_Started;

		public Coroutine StartCoroutine(IEnumerator routine) { return EngineHost.StartCoroutine(this, routine); }
		public Coroutine StartCoroutine(string methodName, object value = null)
		{
			var m = EngineHost.Find(GetType(), methodName, value);
			// A name that matches no method, or a method that returns no IEnumerator, gives null
			// here with nothing logged; Unity logs an error that the coroutine couldn't be
			// started.
			var e = m == null ? null : EngineHost.Run(this, m, m.GetParameters().Length == 0 ? null : new[] { value }) as IEnumerator;
			return e == null ? null : EngineHost.StartCoroutine(this, e);
		}
		public void StopCoroutine(IEnumerator routine) { EngineHost.StopCoroutines(this, c => c.m_Routine == routine); }
		public void StopAllCoroutines() { EngineHost.StopCoroutines(this, null); }

		public void Invoke(string methodName, float time)
		{
			EngineHost.s_Invokes.Add(new EngineHost.Invocation { Owner = this, Method = methodName, Due = Time.time + time });
		}
		public void CancelInvoke(string methodName) { EngineHost.s_Invokes.RemoveAll(i => i.Owner == this && i.Method == methodName); }
	}

	public class YieldInstruction { }

	public sealed class WaitForSeconds : YieldInstruction
	{
		internal readonly float m_Seconds;
		public WaitForSeconds(float seconds) { m_Seconds = seconds; }
	}

	// A running routine: resumes once its frame has passed and m_Until is reached.
	public sealed class Coroutine : YieldInstruction
	{
		internal MonoBehaviour m_Owner;
		internal IEnumerator m_Routine;
		internal int m_Frame;
		internal float m_Until;
		internal bool m_Done;
	}
}
