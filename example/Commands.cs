using System;
using System.Globalization;
using System.Linq;
using System.Reflection;
using UnityEngine;
using Object = UnityEngine.Object;

namespace Example {
	/// <summary>
	/// The commands the start reads: wait, touch, release, send, destroy, show, gui.
	/// </summary>
	public static class Commands {
		public static void Run(string line) {
			var w = line.Split((char[])null, StringSplitOptions.RemoveEmptyEntries);
			if (w.Length == 0 || w[0].StartsWith("#")) return;
			try {
				switch (w[0]) {
					case "wait": EngineHost.Step(w.Length > 1 ? int.Parse(w[1]) : 1); break;
					case "touch": EngineHost.TouchDown(new Vector2(Number(w[1]), Number(w[2]))); break;
					case "release": EngineHost.Release(); break;
					case "send": Send(Find(w[1]), w[2], w.Length > 3 ? w[3] : null); break;
					case "destroy": Object.Destroy(Find(w[1])); break;
					case "show": Console.WriteLine(Show(w[1])); break;
					case "gui": EngineHost.RunGUI(); break;
					default: Console.WriteLine("unknown command: " + w[0]); break;
				}
			} catch (Exception e) when (e is ArgumentException || e is FormatException || e is IndexOutOfRangeException) {
				Console.WriteLine("error: " + e.Message);
			}
		}

		static float Number(string word) {
			return float.Parse(word, CultureInfo.InvariantCulture);
		}

		static GameObject Find(string path) {
			var go = GameObject.Find(path);
			// Transform.Find reaches inactive children too, as the editor's hierarchy does.
			for (int i = path.LastIndexOf('/'); go == null && i > 0; i = path.LastIndexOf('/', i - 1)) {
				var parent = GameObject.Find(path.Substring(0, i));
				var child = parent ? parent.transform.Find(path.Substring(i + 1)) : null;
				if (child) go = child.gameObject;
			}
			if (go == null) throw new ArgumentException("no object " + path);
			return go;
		}

		/// <summary>
		/// SendMessage with the argument turned into what the method takes: a number, a word
		/// (enum or string), or @PATH for that object's component of the parameter's type.
		/// </summary>
		static void Send(GameObject go, string method, string arg) {
			if (arg == null) { go.SendMessage(method); return; }
			var parameter = go.GetComponents<MonoBehaviour>()
				.SelectMany(b => b.GetType().GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic))
				.Where(m => m.Name == method && m.GetParameters().Length == 1)
				.Select(m => m.GetParameters()[0].ParameterType).FirstOrDefault();
			if (parameter == null) throw new ArgumentException("no method " + method + " with one argument on " + go.name);
			object value;
			if (arg.StartsWith("@")) value = Find(arg.Substring(1)).GetComponent(parameter);
			else if (parameter.IsEnum) value = Enum.Parse(parameter, arg);
			else if (parameter == typeof(string)) value = arg;
			else value = Convert.ChangeType(Number(arg), parameter, CultureInfo.InvariantCulture);
			go.SendMessage(method, value);
		}

		/// <summary>
		/// Position, scale, z rotation, active flag, layer, each component's State, the
		/// AudioSource's volume and the renderer's material with its _Offset.
		/// </summary>
		public static string Show(string path) {
			var go = Find(path);
			var t = go.transform;
			var text = string.Format(CultureInfo.InvariantCulture, "{0} pos=({1:0.##}, {2:0.##}, {3:0.##}) scale=({4:0.##}, {5:0.##}) rot={6:0.#} active={7} layer={8}",
				path, t.position.x, t.position.y, t.position.z, t.localScale.x, t.localScale.y, t.eulerAngles.z, go.activeInHierarchy, go.layer);
			foreach (var c in go.GetComponents<Component>()) {
				var state = c.GetType().GetProperty("State", BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
				if (state != null) text += " " + c.GetType().Name + ".State=" + state.GetValue(c, null);
			}
			var audio = go.GetComponent<AudioSource>();
			if (audio) text += string.Format(CultureInfo.InvariantCulture, " volume={0:0.##}", audio.volume);
			var renderer = go.GetComponent<Renderer>();
			var material = renderer ? renderer.sharedMaterial : null;
			if (material && material.HasProperty("_Offset"))
				text += string.Format(CultureInfo.InvariantCulture, " material={0} _Offset={1:0.##}", material.name, material.GetFloat("_Offset"));
			return text;
		}
	}
}
