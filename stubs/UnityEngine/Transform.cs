// Stand-in for Unity's engine: Transform (hierarchy; local position, rotation and scale composed through the parents).
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
	/// <summary>
	/// Imitates Unity's Transform. Each transform stores only its local position, rotation and
	/// scale. World values come from walking up the parent chain through TransformPoint,
	/// InverseTransformPoint and the parents' rotation and scale.
	/// </summary>
	public class Transform : Component, IEnumerable
	{
		internal Transform m_Parent;
		internal readonly List<Transform> m_Children = new List<Transform>();
		Vector3 m_Position;
		Quaternion m_Rotation = Quaternion.identity;
		Vector3 m_Scale = Vector3.one;

		internal Transform() { }

		public Vector3 localPosition { get { return m_Position; } set { m_Position = value; } }
		public Quaternion localRotation { get { return m_Rotation; } set { m_Rotation = value; } }
		public Vector3 localScale { get { return m_Scale; } set { m_Scale = value; } }
		public Vector3 localEulerAngles { get { return m_Rotation.eulerAngles; } set { m_Rotation = Quaternion.Euler(value); } }

		public Vector3 position
		{
			get { return (object)m_Parent == null ? m_Position : m_Parent.TransformPoint(m_Position); }
			set { m_Position = (object)m_Parent == null ? value : m_Parent.InverseTransformPoint(value); }
		}
		public Quaternion rotation
		{
			get { return (object)m_Parent == null ? m_Rotation : m_Parent.rotation * m_Rotation; }
			set { m_Rotation = (object)m_Parent == null ? value : Quaternion.Inverse(m_Parent.rotation) * value; }
		}
		public Vector3 eulerAngles { get { return rotation.eulerAngles; } set { rotation = Quaternion.Euler(value); } }
		/// <summary>
		/// Multiplies scales axis by axis and leaves rotation out, while Unity's lossyScale also
		/// reflects skew from rotated children of unevenly scaled parents.
		/// </summary>
		public Vector3 lossyScale { get { return (object)m_Parent == null ? m_Scale : Vector3.Scale(m_Parent.lossyScale, m_Scale); } }

		public Vector3 TransformPoint(Vector3 position)
		{
			position = m_Position + m_Rotation * Vector3.Scale(m_Scale, position);
			return (object)m_Parent == null ? position : m_Parent.TransformPoint(position);
		}
		public Vector3 InverseTransformPoint(Vector3 position)
		{
			if ((object)m_Parent != null) position = m_Parent.InverseTransformPoint(position);
			return Divide(Quaternion.Inverse(m_Rotation) * (position - m_Position), m_Scale);
		}
		static Vector3 Divide(Vector3 v, Vector3 s)
		{
			return new Vector3(s.x == 0 ? 0 : v.x / s.x, s.y == 0 ? 0 : v.y / s.y, s.z == 0 ? 0 : v.z / s.z);
		}
		public Vector3 TransformDirection(Vector3 direction) { return rotation * direction; }
		public void Translate(Vector3 translation) { position += TransformDirection(translation); }
		public void Translate(float x, float y, float z) { Translate(new Vector3(x, y, z)); }

		public Transform parent { get { return m_Parent; } set { SetParent(value, true); } }
		public void SetParent(Transform parent, bool worldPositionStays)
		{
			Vector3 p = position, s = lossyScale;
			Quaternion r = rotation;
			if ((object)m_Parent != null) m_Parent.m_Children.Remove(this);
			m_Parent = parent;
			if ((object)parent != null) parent.m_Children.Add(this);
			if (worldPositionStays)
			{
				position = p;
				rotation = r;
				m_Scale = (object)parent == null ? s : Divide(s, parent.lossyScale);
			}
			EngineHost.Sync(gameObject);
		}

		public int childCount { get { return m_Children.Count; } }
		public Transform GetChild(int index) { return m_Children[index]; }
		public IEnumerator GetEnumerator() { return m_Children.ToArray().GetEnumerator(); }
		// Direct children by name; "a/b" walks down.
		public Transform Find(string name)
		{
			var t = this;
			foreach (var part in name.Split('/'))
			{
				var found = t.m_Children.Find(c => c.name == part);
				if ((object)found == null) return null;
				t = found;
			}
			return t;
		}
	}
}
