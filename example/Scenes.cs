using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine;

namespace Example {
	/// <summary>
	/// Every public static class NAMEScene with a static Build() is a scene, named in lower case.
	/// </summary>
	public static class Scenes {
		static readonly Dictionary<string, MethodInfo> Builders = typeof(Scenes).Assembly.GetTypes()
			.Where(t => t.IsAbstract && t.IsSealed && t.Name.EndsWith("Scene") && t.GetMethod("Build") != null)
			.ToDictionary(t => t.Name.Substring(0, t.Name.Length - 5).ToLowerInvariant(), t => t.GetMethod("Build"));

		public static IEnumerable<string> Names { get { return Builders.Keys.OrderBy(n => n); } }

		/// <summary>
		/// Starts the engine afresh and builds the scene; the first frame has not run yet.
		/// </summary>
		public static void Load(string name) {
			EngineHost.Reset();
			Builders[name].Invoke(null, null);
			Build.Activate();
		}
	}
}
