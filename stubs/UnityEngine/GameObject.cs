// Stand-in for Unity's engine: GameObject (activation, components, Find, SendMessage).
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	public enum SendMessageOptions { RequireReceiver, DontRequireReceiver }

	public sealed class GameObject : Object
	{
		internal readonly List<Component> m_Components = new List<Component>();
		internal bool m_Active = true, m_Keep, m_Asset;
		readonly Transform m_Transform;

		public GameObject(string name)
		{
			this.name = name;
			m_Transform = new Transform { m_GameObject = this };
			m_Components.Add(m_Transform);
			EngineHost.s_Objects.Add(this);
		}

		public Transform transform { get { return m_Transform; } }
		/// <summary>
		/// Any int is stored here, unlike Unity, which accepts only layers 0 to 31 and logs an
		/// error for other values.
		/// </summary>
		public int layer { get; set; }
		public bool activeSelf { get { return m_Active; } }
		public bool activeInHierarchy
		{
			get { var p = m_Transform.m_Parent; return m_Active && ((object)p == null ? !m_Asset : p.gameObject.activeInHierarchy); }
		}
		public void SetActive(bool value)
		{
			if (m_Active == value) return;
			m_Active = value;
			EngineHost.Sync(this);
		}

		public T AddComponent<T>() where T : Component { return (T)AddComponent(typeof(T)); }
		public Component AddComponent(Type componentType)
		{
			var c = (Component)Activator.CreateInstance(componentType, true);
			c.m_GameObject = this;
			m_Components.Add(c);
			if (c is MonoBehaviour) EngineHost.Sync((MonoBehaviour)c);
			return c;
		}

		public T GetComponent<T>() { foreach (var c in m_Components) if (c is T) return (T)(object)c; return default(T); }
		public Component GetComponent(Type type) { foreach (var c in m_Components) if (type.IsInstanceOfType(c)) return c; return null; }
		public T[] GetComponents<T>() { var l = new List<T>(); foreach (var c in m_Components) if (c is T) l.Add((T)(object)c); return l.ToArray(); }
		public T GetComponentInChildren<T>(bool includeInactive = false) { var a = GetComponentsInChildren<T>(includeInactive); return a.Length > 0 ? a[0] : default(T); }
		public T[] GetComponentsInChildren<T>(bool includeInactive = false) { var l = new List<T>(); Collect(this, includeInactive, l); return l.ToArray(); }
		static void Collect<T>(GameObject go, bool includeInactive, List<T> l)
		{
			if (!includeInactive && !go.activeInHierarchy) return;
			foreach (var c in go.m_Components) if (c is T) l.Add((T)(object)c);
			foreach (var ch in go.m_Transform.m_Children) Collect(ch.gameObject, includeInactive, l);
		}
		// Active objects only, as in Unity.
		public T GetComponentInParent<T>()
		{
			for (var t = m_Transform; (object)t != null; t = t.m_Parent)
				if (t.gameObject.activeInHierarchy) foreach (var c in t.gameObject.m_Components) if (c is T) return (T)(object)c;
			return default(T);
		}

		public void SendMessage(string methodName) { SendMessage(methodName, null, SendMessageOptions.RequireReceiver); }
		public void SendMessage(string methodName, object value) { SendMessage(methodName, value, SendMessageOptions.RequireReceiver); }
		public void SendMessage(string methodName, SendMessageOptions options) { SendMessage(methodName, null, options); }
		// Every script of the object with a method of that name (private too) gets the call.
		public void SendMessage(string methodName, object value, SendMessageOptions options)
		{
			bool got = false;
			if (activeInHierarchy)
				foreach (var c in m_Components.ToArray())
				{
					var b = c as MonoBehaviour;
					var m = b ? EngineHost.Find(b.GetType(), methodName, value) : null;
					if (m == null) continue;
					got = true;
					EngineHost.Start(b, EngineHost.Run(b, m, m.GetParameters().Length == 0 ? null : new[] { value }));
				}
			if (!got && options == SendMessageOptions.RequireReceiver) Debug.LogError("SendMessage " + methodName + " has no receiver!");
		}

		// By name, or by path "a/b"; active objects only.
		public static GameObject Find(string name)
		{
			var parts = name.Split('/');
			foreach (var go in EngineHost.s_Objects)
			{
				if (!go.activeInHierarchy) continue;
				int i = parts.Length;
				var t = go.m_Transform;
				while (i > 0 && (object)t != null && t.name == parts[i - 1]) { i--; t = t.m_Parent; }
				if (i == 0) return go;
			}
			return null;
		}
	}
}
