// Stand-in for Unity's engine: editor gizmos, which draw nothing outside the editor.
namespace UnityEngine
{
	public static class Gizmos
	{
		public static Color color { get; set; }
		public static void DrawLine(Vector3 from, Vector3 to) { }
	}
}
