// Stand-in for Unity's engine: immediate-mode GUI; a label prints its text, controls return their value.
using System;

namespace UnityEngine
{
	public class GUIStyle { }
	public class GUISkin { public GUIStyle box = new GUIStyle(); }
	public sealed class GUILayoutOption { }

	public static class GUI
	{
		public static GUISkin skin = new GUISkin();
	}

	public static class GUILayout
	{
		public static void Label(string text, params GUILayoutOption[] options) { Console.WriteLine(text); }
		/// <summary>
		/// Never reports a click here, unlike Unity, where it returns true in the frame the button
		/// is clicked.
		/// </summary>
		public static bool Button(string text, params GUILayoutOption[] options) { return false; }
		public static float HorizontalSlider(float value, float leftValue, float rightValue, params GUILayoutOption[] options) { return value; }
		public static void BeginArea(Rect screenRect, GUIStyle style) { }
		public static void EndArea() { }
		public static void BeginHorizontal(params GUILayoutOption[] options) { }
		public static void EndHorizontal() { }
		public static GUILayoutOption Width(float width) { return new GUILayoutOption(); }
	}
}
