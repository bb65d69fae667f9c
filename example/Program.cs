// The start: does the engine's part for the game's scripts. Builds the scene named on the command
// line, then reads commands from standard input, one a line, and runs frames.
using System;
using System.Linq;

namespace Example {
	public static class Program {
		public static int Main(string[] args) {
			if (args.Length != 1 || !Scenes.Names.Contains(args[0])) {
				Console.WriteLine("usage: Example SCENE  (scenes: " + string.Join(", ", Scenes.Names) + ")");
				return 1;
			}
			Scenes.Load(args[0]);
			Console.WriteLine("scene " + args[0] + " ready");
			string line;
			while ((line = Console.ReadLine()) != null) {
				Commands.Run(line);
			}
			return 0;
		}
	}
}
