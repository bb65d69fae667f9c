// Stand-in for Unity's engine: the orthographic camera (view, screen/world mapping, Render into a target).
namespace UnityEngine
{
	public class Camera : Behaviour
	{
		public float orthographicSize = 5f;
		public Color backgroundColor = new Color(0.19215687f, 0.3019608f, 0.4745098f, 0f);
		public RenderTexture targetTexture;

		// Unity's main camera is the one tagged MainCamera; here the one named "Main Camera".
		public static Camera main
		{
			get
			{
				foreach (var c in FindObjectsOfType<Camera>()) if (c.enabled && c.name == "Main Camera") return c;
				return null;
			}
		}
		public int pixelWidth { get { return targetTexture ? targetTexture.width : Screen.width; } }
		public int pixelHeight { get { return targetTexture ? targetTexture.height : Screen.height; } }
		public float aspect { get { return (float)pixelWidth / pixelHeight; } }

		// z of the screen point is the distance in front of the camera.
		public Vector3 ScreenToWorldPoint(Vector3 p)
		{
			float h = orthographicSize, w = h * aspect;
			var local = new Vector3((p.x / pixelWidth * 2f - 1f) * w, (p.y / pixelHeight * 2f - 1f) * h, p.z);
			return transform.position + transform.rotation * local;
		}
		public Vector3 WorldToScreenPoint(Vector3 p)
		{
			float h = orthographicSize, w = h * aspect;
			var local = Quaternion.Inverse(transform.rotation) * (p - transform.position);
			return new Vector3((local.x / w + 1f) * 0.5f * pixelWidth, (local.y / h + 1f) * 0.5f * pixelHeight, local.z);
		}
		// Whether world bounds overlap the view in x and y.
		internal bool Sees(Bounds b)
		{
			Vector3 c = transform.position;
			float h = orthographicSize, w = h * aspect;
			return b.min.x <= c.x + w && b.max.x >= c.x - w && b.min.y <= c.y + h && b.max.y >= c.y - h;
		}
		public void Render()
		{
			gameObject.SendMessage("OnPreRender", SendMessageOptions.DontRequireReceiver);
			if (targetTexture) for (int i = 0; i < targetTexture.pixels.Length; i++) targetTexture.pixels[i] = backgroundColor;
			gameObject.SendMessage("OnPostRender", SendMessageOptions.DontRequireReceiver);
		}
	}
}
