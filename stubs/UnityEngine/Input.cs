// Stand-in for Unity's engine: Input, one finger fed by the host (EngineHost.TouchDown/Release); the mouse mirrors it.
namespace UnityEngine
{
	public enum TouchPhase { Began, Moved, Stationary, Ended, Canceled }

	public struct Touch
	{
		public int fingerId { get; set; }
		public Vector2 position { get; set; }
		public TouchPhase phase { get; set; }
	}

	public static class Input
	{
		static bool s_Down, s_Pressed, s_Released, s_On;
		static Vector2 s_Host, s_Position;
		static TouchPhase s_Phase;

		public static int touchCount { get { return s_On ? 1 : 0; } }
		public static Touch[] touches { get { return s_On ? new[] { new Touch { position = s_Position, phase = s_Phase } } : new Touch[0]; } }
		public static bool GetMouseButton(int button) { return button == 0 && s_On && s_Phase != TouchPhase.Ended; }
		public static bool GetMouseButtonDown(int button) { return button == 0 && s_On && s_Phase == TouchPhase.Began; }

		internal static void Reset() { s_Down = s_Pressed = s_Released = s_On = false; s_Host = s_Position = Vector2.zero; }
		internal static void Down(Vector2 position) { s_Host = position; if (!s_Down) s_Down = s_Pressed = true; }
		internal static void Up() { if (s_Down) { s_Down = false; s_Released = true; } }
		// Began the frame after a press, then Moved or Stationary, Ended the frame after the release, then gone.
		internal static void NextFrame()
		{
			if (s_On && s_Phase != TouchPhase.Ended)
			{
				s_Phase = s_Released ? TouchPhase.Ended : s_Host != s_Position ? TouchPhase.Moved : TouchPhase.Stationary;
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
