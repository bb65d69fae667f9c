// Stand-in for Unity's engine: the frame loop, the registry of live objects, messages and the host's entry.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
	public static class EngineHost
	{
		internal class Invocation { public MonoBehaviour Owner; public string Method; public float Due; }

		internal static readonly List<GameObject> s_Objects = new List<GameObject>();
		internal static readonly List<Object> s_Doomed = new List<Object>();
		internal static readonly List<Coroutine> s_Coroutines = new List<Coroutine>();
		internal static readonly List<Invocation> s_Invokes = new List<Invocation>();
		internal static readonly Dictionary<string, Object> s_Resources = new Dictionary<string, Object>();
		internal static readonly Dictionary<string, int> s_Layers = new Dictionary<string, int>();
		static readonly Dictionary<(Type, string), MethodInfo> s_Methods = new Dictionary<(Type, string), MethodInfo>();
		const BindingFlags All = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
		const float Epsilon = 1e-4f;

		public static int FrameCount { get; private set; }
		static bool s_InFrame;

		public static void Step(int frames = 1)
		{
			for (int f = 0; f < frames; f++)
			{
				s_InFrame = true;
				Input.NextFrame();
				for (bool again = true; again; )
				{
					again = false;
					foreach (var b in Behaviours()) if (b.m_Live && !b.m_Started) { b.m_Started = again = true; Call(b, "Start"); }
				}
				// Each active body is advanced once per frame by Time.deltaTime here, whereas
				// Unity steps 2D physics in fixed-timestep increments, zero or more times per
				// frame.
				foreach (var go in s_Objects.ToArray())
					if (go.activeInHierarchy) foreach (var c in go.m_Components.ToArray()) if (c is Rigidbody2D) ((Rigidbody2D)c).Simulate(Time.deltaTime);
				foreach (var b in Behaviours()) if (b.m_Live && b.m_Started) Call(b, "Update");
				foreach (var c in s_Coroutines.ToArray())
					if (!c.m_Done && FrameCount > c.m_Frame && Time.time >= c.m_Until - Epsilon) Resume(c);
				foreach (var i in s_Invokes.ToArray())
					if (Time.time >= i.Due - Epsilon && s_Invokes.Remove(i) && i.Owner && i.Owner.gameObject.activeInHierarchy)
					{
						var m = Method(i.Owner.GetType(), i.Method);
						if (m == null) Debug.LogError("Trying to Invoke method: " + i.Owner.GetType().Name + "." + i.Method + " couldn't be called.");
						else Run(i.Owner, m, null);
					}
				AudioSource.Tick();
				foreach (var b in Behaviours()) if (b.m_Live && b.m_Started) Call(b, "LateUpdate");
				while (s_Doomed.Count > 0)
				{
					var o = s_Doomed[0];
					s_Doomed.RemoveAt(0);
					Kill(o);
				}
				FrameCount++;
				s_InFrame = false;
			}
		}

		public static void Reset()
		{
			foreach (var go in s_Objects) MarkDead(go);
			foreach (var o in s_Resources.Values) MarkDead((GameObject)o);
			foreach (var c in s_Coroutines) c.m_Done = true;
			s_Objects.Clear();
			s_Doomed.Clear();
			s_Coroutines.Clear();
			s_Invokes.Clear();
			s_Resources.Clear();
			s_Layers.Clear();
			FrameCount = 0;
			Input.Reset();
			Screen.SetResolution(1024, 768, false);
		}
		static void MarkDead(GameObject go)
		{
			go.m_Destroyed = true;
			foreach (var c in go.m_Components) c.m_Destroyed = true;
			foreach (var t in go.transform.m_Children) MarkDead(t.gameObject);
		}

		public static void TouchDown(Vector2 screen) { Input.Down(screen); }
		public static void Release() { Input.Up(); }

		// A registered GameObject becomes an asset, a prefab: out of the scene, no more messages;
		// Resources.Load hands it out for Instantiate.
		public static void RegisterResource(string path, GameObject go)
		{
			s_Resources[path] = go;
			if ((object)go.transform.m_Parent != null) go.transform.m_Parent.m_Children.Remove(go.transform);
			go.transform.m_Parent = null;
			go.m_Asset = true;
			foreach (var g in Subtree(go, new List<GameObject>()))
			{
				s_Objects.Remove(g);
				foreach (var c in g.m_Components) if (c is MonoBehaviour) Forget((MonoBehaviour)c);
			}
		}
		public static void RegisterLayer(string name, int layer) { s_Layers[name] = layer; }
		/// <summary>
		/// OnGUI runs only when the host calls this, once per call, and never from Step; Unity
		/// calls it every frame, once or more per GUI event.
		/// </summary>
		public static void RunGUI() { foreach (var b in Behaviours()) if (b.m_Live) Call(b, "OnGUI"); }

		internal static List<MonoBehaviour> Behaviours()
		{
			var l = new List<MonoBehaviour>();
			foreach (var go in s_Objects) foreach (var c in go.m_Components) if (c is MonoBehaviour) l.Add((MonoBehaviour)c);
			return l;
		}
		static List<GameObject> Subtree(GameObject go, List<GameObject> l)
		{
			l.Add(go);
			foreach (var t in go.transform.m_Children) Subtree(t.gameObject, l);
			return l;
		}

		// Brings a script's messages in line with its object's activity: Awake when first active,
		// OnEnable/OnDisable on change; an inactive object's coroutines stop.
		internal static void Sync(GameObject go)
		{
			if (go.m_Destroyed) return;
			foreach (var c in go.m_Components.ToArray()) if (c is MonoBehaviour) Sync((MonoBehaviour)c);
			foreach (var t in go.transform.m_Children.ToArray()) Sync(t.gameObject);
		}
		internal static void Sync(MonoBehaviour b)
		{
			if (b.m_Destroyed) return;
			if (!b.m_Awoken && b.gameObject.activeInHierarchy) { b.m_Awoken = true; Call(b, "Awake"); }
			bool on = !b.m_Destroyed && b.m_Awoken && b.m_Enabled && b.gameObject.activeInHierarchy;
			if (on != b.m_Live) { b.m_Live = on; Call(b, on ? "OnEnable" : "OnDisable"); }
			if (!b.gameObject.activeInHierarchy) StopCoroutines(b, null);
		}
		static void Forget(MonoBehaviour b)
		{
			b.m_Live = false;
			StopCoroutines(b, null);
			s_Invokes.RemoveAll(i => (object)i.Owner == b);
		}

		// Destroys now: OnDisable, then OnDestroy, for the object and everything beneath it.
		internal static void Kill(Object o)
		{
			// Destroying a Transform is ignored silently here; Unity logs an error that the
			// Transform component can't be destroyed.
			if (!o || o is Transform) return;
			var go = o as GameObject;
			var comp = o as Component;
			if (go != null)
			{
				var all = Subtree(go, new List<GameObject>());
				foreach (var g in all) foreach (var c in g.m_Components.ToArray()) { var b = c as MonoBehaviour; if (b != null && b.m_Live) { b.m_Live = false; Call(b, "OnDisable"); } }
				foreach (var g in all) foreach (var c in g.m_Components.ToArray()) { var b = c as MonoBehaviour; if (b != null && b.m_Awoken) Call(b, "OnDestroy"); }
				var parent = go.transform.m_Parent;
				if ((object)parent != null) parent.m_Children.Remove(go.transform);
				go.transform.m_Parent = null;
				foreach (var g in all)
				{
					s_Objects.Remove(g);
					foreach (var c in g.m_Components) { if (c is MonoBehaviour) Forget((MonoBehaviour)c); c.m_Destroyed = true; }
					g.m_Destroyed = true;
				}
			}
			else if (comp != null)
			{
				var b = comp as MonoBehaviour;
				if (b != null && b.m_Live) { b.m_Live = false; Call(b, "OnDisable"); }
				if (b != null && b.m_Awoken) Call(b, "OnDestroy");
				comp.gameObject.m_Components.Remove(comp);
				if (b != null) Forget(b);
				comp.m_Destroyed = true;
			}
			else o.m_Destroyed = true;
		}

		// Messages: methods without parameters, found through the base classes, private ones too.
		internal static MethodInfo Method(Type type, string name)
		{
			MethodInfo m;
			if (s_Methods.TryGetValue((type, name), out m)) return m;
			for (var t = type; m == null && t != null && t != typeof(MonoBehaviour) && t != typeof(ScriptableObject); t = t.BaseType)
				m = t.GetMethod(name, All, null, Type.EmptyTypes, null);
			return s_Methods[(type, name)] = m;
		}
		// A method by name (SendMessage, StartCoroutine by name): one taking the value when there is
		// one, else one taking nothing.
		internal static MethodInfo Find(Type type, string name, object value)
		{
			MethodInfo none = null;
			for (var t = type; t != null && t != typeof(MonoBehaviour); t = t.BaseType)
				foreach (var m in t.GetMethods(All))
				{
					var ps = m.GetParameters();
					if (m.Name != name) continue;
					if (ps.Length == 1 && value != null && ps[0].ParameterType.IsInstanceOfType(value)) return m;
					if (ps.Length == 0 && none == null) none = m;
				}
			return none;
		}
		// A script's exception is logged and the frame goes on, as in Unity.
		internal static object Run(object target, MethodInfo m, object[] args)
		{
			try { return m.Invoke(target, args); }
			catch (TargetInvocationException e) { Debug.LogException(e.InnerException); return null; }
		}
		internal static void Call(object target, string name)
		{
			var m = Method(target.GetType(), name);
			if (m != null) Start(target as MonoBehaviour, Run(target, m, null));
		}
		internal static void Start(MonoBehaviour b, object result)
		{
			if (b != null && result is IEnumerator) StartCoroutine(b, (IEnumerator)result);
		}

		internal static Coroutine StartCoroutine(MonoBehaviour b, IEnumerator routine)
		{
			if (!b.gameObject.activeInHierarchy)
			{
				Debug.LogError("Coroutine couldn't be started because the the game object '" + b.name + "' is inactive!");
				return null;
			}
			var c = new Coroutine { m_Owner = b, m_Routine = routine };
			s_Coroutines.Add(c);
			Resume(c);
			return c;
		}
		// Runs to the next yield: null waits a frame, WaitForSeconds its time.
		static void Resume(Coroutine c)
		{
			bool more;
			try { more = c.m_Routine.MoveNext(); }
			catch (Exception e) { Debug.LogException(e); more = false; }
			if (c.m_Done) return;
			if (!more)
			{
				c.m_Done = true;
				s_Coroutines.Remove(c);
				return;
			}
			var y = c.m_Routine.Current;
			// Between frames (a host's call) the next frame is the one after this.
			c.m_Frame = s_InFrame ? FrameCount : FrameCount - 1;
			// Any yielded value other than WaitForSeconds, a yielded Coroutine or
			// WaitForEndOfFrame included, waits only for the next frame here; Unity waits for a
			// yielded coroutine to finish and resumes WaitForEndOfFrame at the end of the same
			// frame.
			c.m_Until = y is WaitForSeconds ? Time.time + ((WaitForSeconds)y).m_Seconds : 0;
		}
		internal static void StopCoroutines(MonoBehaviour b, Predicate<Coroutine> match)
		{
			for (int i = s_Coroutines.Count - 1; i >= 0; i--)
			{
				var c = s_Coroutines[i];
				if ((object)c.m_Owner == b && (match == null || match(c))) { c.m_Done = true; s_Coroutines.RemoveAt(i); }
			}
		}
	}
}
