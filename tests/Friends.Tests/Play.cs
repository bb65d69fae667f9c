using System;
using System.IO;
using Example;
using UnityEngine;
using Xunit;

namespace Friends.Tests {
	/// <summary>
	/// Loads a scene as the start does and runs the start's commands, returning what they printed;
	/// the helpers every test class shares.
	/// </summary>
	public static class Play {
		public static string Scene(string name, params string[] commands) {
			return Capture(() => Scenes.Load(name)) + Run(commands);
		}

		public static string Run(params string[] commands) {
			return Capture(() => { foreach (var line in commands) Commands.Run(line); });
		}

		public static T Get<T>(string path) { return GameObject.Find(path).GetComponent<T>(); }

		public static void Near(float expected, float actual, float within = 0.01f) {
			Assert.True(Math.Abs(expected - actual) <= within, "expected " + expected + ", got " + actual);
		}

		// How many frames the last Until ran.
		public static int Frames { get; private set; }

		// Runs frames until the condition holds (failing after max); returns what they printed.
		public static string Until(Func<bool> done, int max = 300) {
			var text = "";
			for (Frames = 0; !done(); Frames++) {
				Assert.True(Frames < max, "still waiting after " + max + " frames");
				text += Run("wait 1");
			}
			return text;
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
