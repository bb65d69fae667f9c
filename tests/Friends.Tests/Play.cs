using System;
using System.IO;
using Example;

namespace Friends.Tests {
	/// <summary>
	/// Loads a scene as the start does and runs the start's commands, returning what they printed.
	/// </summary>
	public static class Play {
		public static string Scene(string name, params string[] commands) {
			return Capture(() => Scenes.Load(name)) + Run(commands);
		}

		public static string Run(params string[] commands) {
			return Capture(() => { foreach (var line in commands) Commands.Run(line); });
		}

		static string Capture(Action action) {
			var old = Console.Out;
			var text = new StringWriter();
			Console.SetOut(text);
			try { action(); } finally { Console.SetOut(old); }
			return text.ToString();
		}
	}
}
