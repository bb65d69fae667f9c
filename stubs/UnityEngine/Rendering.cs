// Stand-in for Unity's engine: renderers (bounds, visibility), materials and textures.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	/// <summary>
	/// Imitates Unity's renderers, materials and textures: visibility is worked out from bounds and
	/// cameras when it is read, and texture pixels live in plain arrays.
	/// </summary>
	public class Renderer : Component
	{
		bool m_Enabled = true;
		Bounds m_LocalBounds;
		Material m_Material;
		[NonSerialized] Material m_Instance;

		public bool enabled { get { return m_Enabled; } set { m_Enabled = value; } }
		// Set by the scene: the mesh's bounds in the object's space.
		public Bounds localBounds { get { return m_LocalBounds; } set { m_LocalBounds = value; } }
		public virtual Bounds bounds
		{
			get
			{
				Vector3 s = transform.lossyScale;
				return new Bounds(transform.TransformPoint(m_LocalBounds.center),
					2f * Vector3.Scale(m_LocalBounds.extents, new Vector3(Math.Abs(s.x), Math.Abs(s.y), Math.Abs(s.z))));
			}
		}
		/// <summary>
		/// Unity takes this from the last render; this stub tests the bounds against each enabled
		/// camera at the moment it is read.
		/// </summary>
		public bool isVisible
		{
			get
			{
				if (!m_Enabled || !gameObject.activeInHierarchy) return false;
				var b = bounds;
				foreach (var c in FindObjectsOfType<Camera>()) if (c.enabled && c.Sees(b)) return true;
				return false;
			}
		}
		public Material sharedMaterial { get { return m_Material; } set { m_Material = value; } }
		// The first access makes this renderer its own copy, as in Unity.
		public Material material
		{
			get
			{
				if (m_Material && m_Material != m_Instance)
					m_Material = m_Instance = new Material(m_Material) { name = m_Material.name + " (Instance)" };
				return m_Material;
			}
		}
	}

	public class MeshRenderer : Renderer { }

	public class LineRenderer : Renderer
	{
		Vector3[] m_Positions = new Vector3[0];

		public void SetVertexCount(int count) { Array.Resize(ref m_Positions, count); }
		public void SetPosition(int index, Vector3 position) { m_Positions[index] = position; }
		public override Bounds bounds
		{
			get
			{
				if (m_Positions.Length == 0) return new Bounds(transform.position, Vector3.zero);
				var b = new Bounds(m_Positions[0], Vector3.zero);
				foreach (var p in m_Positions) b.Encapsulate(p);
				return b;
			}
		}
	}

	public class Material : Object
	{
		Dictionary<string, float> m_Floats = new Dictionary<string, float>();

		// For the host: a material whose shader has these float properties (all 0).
		public Material(string name, params string[] floatProperties)
		{
			this.name = name;
			foreach (var p in floatProperties) m_Floats[p] = 0f;
		}
		public Material(Material source)
		{
			name = source.name;
			color = source.color;
			m_Floats = new Dictionary<string, float>(source.m_Floats);
		}
		public Color color { get; set; } = Color.white;
		public bool HasProperty(string name) { return m_Floats.ContainsKey(name); }
		public void SetFloat(string name, float value) { m_Floats[name] = value; }
		public float GetFloat(string name) { float v; m_Floats.TryGetValue(name, out v); return v; }
	}

	public enum FilterMode { Point, Bilinear }
	public enum TextureFormat { ARGB32 = 5 }
	public enum RenderTextureFormat { ARGB32 = 0, Default = 7 }

	public class Texture : Object
	{
		public int width, height, anisoLevel = 1;
		public FilterMode filterMode = FilterMode.Bilinear;
		internal Color[] pixels;
		internal Texture(int w, int h) { width = w; height = h; pixels = new Color[w * h]; }
	}

	public class RenderTexture : Texture
	{
		public static RenderTexture active;
		public RenderTexture(int width, int height, int depth, RenderTextureFormat format = RenderTextureFormat.Default) : base(width, height) { }
		public bool Create() { return true; }
		public static RenderTexture GetTemporary(int width, int height, int depth = 0, RenderTextureFormat format = RenderTextureFormat.Default)
		{
			return new RenderTexture(width, height, depth, format);
		}
		/// <summary>
		/// Does nothing here, and GetTemporary always builds a new texture, whereas Unity pools
		/// temporary textures and reuses them.
		/// </summary>
		public static void ReleaseTemporary(RenderTexture temp) { }
	}

	public class Texture2D : Texture
	{
		public Texture2D(int width, int height, TextureFormat format, bool mipChain) : base(width, height) { }
		// Copies a block of the active render target (origin bottom left) to destX, destY.
		public void ReadPixels(Rect source, int destX, int destY)
		{
			// With no active render texture this stub throws, where Unity reads from the screen.
			var s = RenderTexture.active;
			for (int y = 0; y < (int)source.height; y++)
				for (int x = 0; x < (int)source.width; x++)
					pixels[(destY + y) * width + destX + x] = s.pixels[((int)source.y + y) * s.width + (int)source.x + x];
		}
		public void Apply() { }
		public Color GetPixel(int x, int y) { return pixels[Mathf.Clamp(y, 0, height - 1) * width + Mathf.Clamp(x, 0, width - 1)]; }
	}
}
