// Stand-in for Unity's engine: Object, the base of engine objects (null once destroyed, Instantiate, Destroy, Find).
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.Serialization;

namespace UnityEngine
{
	public class Object
	{
		string m_Name = "";
		internal bool m_Destroyed;

		public virtual string name { get { return m_Name; } set { m_Name = value; } }

		static bool Dead(Object o) { return (object)o == null || o.m_Destroyed; }
		public static implicit operator bool(Object o) { return !Dead(o); }
		public static bool operator ==(Object a, Object b) { return Dead(a) || Dead(b) ? Dead(a) && Dead(b) : ReferenceEquals(a, b); }
		public static bool operator !=(Object a, Object b) { return !(a == b); }
		public override bool Equals(object o) { return (o == null || o is Object) && this == (Object)o; }
		public override int GetHashCode() { return base.GetHashCode(); }
		public override string ToString() { return m_Destroyed ? "null" : name + " (" + GetType().FullName + ")"; }

		public static T Instantiate<T>(T original) where T : Object { return (T)Clone(original, null, null); }
		public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object { return (T)Clone(original, position, rotation); }

		public static void Destroy(Object obj) { if (obj) EngineHost.s_Doomed.Add(obj); }
		/// <summary>
		/// Any object is marked here, unlike Unity, where this works only for root objects or
		/// components on them and logs a warning otherwise.
		/// </summary>
		public static void DontDestroyOnLoad(Object target)
		{
			var go = target is Component ? ((Component)target).gameObject : target as GameObject;
			if (go) go.m_Keep = true;
		}

		// Active objects only; the array's element type is the asked type.
		public static Object[] FindObjectsOfType(Type type)
		{
			var found = new List<Object>();
			foreach (var go in EngineHost.s_Objects)
				if (go.activeInHierarchy)
				{
					if (type.IsInstanceOfType(go)) found.Add(go);
					foreach (var c in go.m_Components) if (type.IsInstanceOfType(c)) found.Add(c);
				}
			var r = (Object[])Array.CreateInstance(type, found.Count);
			found.CopyTo(r);
			return r;
		}
		public static T[] FindObjectsOfType<T>() where T : Object { return (T[])FindObjectsOfType(typeof(T)); }
		public static Object FindObjectOfType(Type type) { var a = FindObjectsOfType(type); return a.Length > 0 ? a[0] : null; }
		public static T FindObjectOfType<T>() where T : Object { return (T)FindObjectOfType(typeof(T)); }

		// Deep copy of the hierarchy; serialized fields only, references into the copy remapped.
		static Object Clone(Object original, Vector3? position, Quaternion? rotation)
		{
			var map = new Dictionary<Object, Object>();
			var src = original is Component ? ((Component)original).gameObject : (GameObject)original;
			var pairs = new List<Component[]>();
			var root = CloneTree(src, null, map, pairs);
			foreach (var p in pairs) CopyFields(p[0], p[1], map);
			root.name = src.name + "(Clone)";
			root.transform.localPosition = position ?? src.transform.position;
			root.transform.localRotation = rotation ?? src.transform.rotation;
			EngineHost.Sync(root);
			return map[original];
		}

		static GameObject CloneTree(GameObject src, Transform parent, Dictionary<Object, Object> map, List<Component[]> pairs)
		{
			var go = new GameObject(src.name) { layer = src.layer };
			go.m_Active = src.m_Active;
			Transform st = src.transform, t = go.transform;
			map[src] = go;
			map[st] = t;
			t.m_Parent = parent;
			if ((object)parent != null) parent.m_Children.Add(t);
			t.localPosition = st.localPosition;
			t.localRotation = st.localRotation;
			t.localScale = st.localScale;
			foreach (var c in src.m_Components)
				if (!(c is Transform))
				{
					var n = (Component)New(c.GetType());
					n.m_GameObject = go;
					go.m_Components.Add(n);
					map[c] = n;
					pairs.Add(new[] { c, n });
				}
			foreach (var ch in st.m_Children) CloneTree(ch.gameObject, t, map, pairs);
			return go;
		}

		static object New(Type t)
		{
			return t.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) != null
				? Activator.CreateInstance(t, true) : FormatterServices.GetUninitializedObject(t);
		}

		// Engine types (namespace UnityEngine) copy every field but [NonSerialized] ones; scripts
		// copy what Unity serializes: public or [SerializeField] fields of serializable types.
		static void CopyFields(object src, object dst, Dictionary<Object, Object> map)
		{
			for (var t = src.GetType(); t != null && t != typeof(object) && t != typeof(Object) && t != typeof(Component)
				&& t != typeof(Behaviour) && t != typeof(MonoBehaviour) && t != typeof(ScriptableObject); t = t.BaseType)
			{
				bool engine = t.Namespace == "UnityEngine";
				foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
					if (!f.IsNotSerialized && (engine || !f.IsInitOnly && (f.IsPublic || f.IsDefined(typeof(SerializeField), true)) && Serializable(f.FieldType)))
						f.SetValue(dst, Copy(f.GetValue(src), map));
			}
			if (src is Behaviour) ((Behaviour)dst).m_Enabled = ((Behaviour)src).m_Enabled;
		}

		static bool Serializable(Type t)
		{
			// A list of lists or an array of arrays passes this check, unlike Unity, which does
			// not serialize nested collections.
			if (t.IsArray) return t.GetArrayRank() == 1 && Serializable(t.GetElementType());
			if (t.IsGenericType) return t.GetGenericTypeDefinition() == typeof(List<>) && Serializable(t.GetGenericArguments()[0]);
			return t.IsPrimitive || t.IsEnum || t == typeof(string) || typeof(Object).IsAssignableFrom(t) || t.Namespace == "UnityEngine"
				|| t.IsSerializable && !t.IsAbstract && t != typeof(object) && !typeof(Delegate).IsAssignableFrom(t);
		}

		static object Copy(object v, Dictionary<Object, Object> map)
		{
			Object o = v as Object, c;
			if ((object)o != null) return map.TryGetValue(o, out c) ? c : o;
			// Arrays, lists and instances of serializable classes are passed on by reference, so
			// the clone shares them with the original, unlike Unity, which copies serialized
			// values; only a direct Object reference is remapped, not Objects held inside such a
			// collection.
			return v;
		}
	}
}
