// Stand-in for Unity's engine: Input, one finger fed by the host (EngineHost.TouchDown/Release); the mouse mirrors it.
namespace UnityEngine
{
	public enum TouchPhase { Began, Moved, Stationary, Ended, Canceled }

	public struct Touch
	{
		public int fingerId { get; set; }
		public Vector2 position { get; set; }
		public Vector2 deltaPosition { get; set; }
		public TouchPhase phase { get; set; }
	}

	public static class Input
	{
		static bool s_Down, s_Pressed, s_Released, s_On;
		static Vector2 s_Host, s_Position, s_Delta;
		static TouchPhase s_Phase;

		public static int touchCount { get { return s_On ? 1 : 0; } }
		public static Touch[] touches { get { return s_On ? new[] { GetTouch(0) } : new Touch[0]; } }
		public static Touch GetTouch(int index) { return new Touch { position = s_Position, deltaPosition = s_Delta, phase = s_Phase }; }
		public static Vector3 mousePosition { get { return s_Position; } }
		public static bool GetMouseButton(int button) { return button == 0 && s_On && s_Phase != TouchPhase.Ended; }
		public static bool GetMouseButtonDown(int button) { return button == 0 && s_On && s_Phase == TouchPhase.Began; }
		public static bool GetMouseButtonUp(int button) { return button == 0 && s_On && s_Phase == TouchPhase.Ended; }

		internal static void Reset() { s_Down = s_Pressed = s_Released = s_On = false; s_Host = s_Position = s_Delta = Vector2.zero; }
		internal static void Down(Vector2 position) { s_Host = position; if (!s_Down) s_Down = s_Pressed = true; }
		internal static void Up() { if (s_Down) { s_Down = false; s_Released = true; } }
		// Began the frame after a press, then Moved or Stationary, Ended the frame after the release, then gone.
		internal static void NextFrame()
		{
			s_Delta = Vector2.zero;
			if (s_On && s_Phase != TouchPhase.Ended)
			{
				s_Delta = s_Host - s_Position;
				s_Phase = s_Released ? TouchPhase.Ended : s_Delta != Vector2.zero ? TouchPhase.Moved : TouchPhase.Stationary;
				s_Released = false;
				s_Position = s_Host;
			}
			else if (s_On = s_Pressed)
			{
				s_Pressed = false;
				s_Phase = TouchPhase.Began;
				s_Position = s_Host;
				if (s_Down) s_Released = false;
			}
		}
	}
}
