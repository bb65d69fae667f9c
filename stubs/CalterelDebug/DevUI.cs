// Stand-in for the maker's debug library: a DevUI object in a scene draws the registered pages and overlays in its OnGUI.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace CalterelDebug {
	public class DevUI : MonoBehaviour {
		public class DevUIPage {
			public string Name { get; internal set; }
			internal object Owner;
			internal Action<DevUIPage> Draw;
		}

		private static readonly List<DevUIPage> s_Pages = new List<DevUIPage>();
		private static readonly List<KeyValuePair<object, Action>> s_Overlays = new List<KeyValuePair<object, Action>>();

		// The last argument (an action on closing the page) is never called here: pages are not closed.
		public static void AddPage(string name, object owner, Action<DevUIPage> draw, Action<DevUIPage> close) {
			s_Pages.Add(new DevUIPage { Name = name, Owner = owner, Draw = draw });
		}

		public static void AddDebugOnGUI(string name, object owner, Action draw) {
			s_Overlays.Add(new KeyValuePair<object, Action>(owner, draw));
		}

		void OnGUI() {
			s_Pages.RemoveAll(page => IsGone(page.Owner));
			s_Overlays.RemoveAll(overlay => IsGone(overlay.Key));
			foreach (var page in s_Pages.ToArray()) {
				GUILayout.Label(page.Name);
				page.Draw(page);
			}
			foreach (var overlay in s_Overlays.ToArray()) overlay.Value();
		}

		// An owner that is a destroyed engine object is gone.
		private static bool IsGone(object owner) {
			var o = owner as UnityEngine.Object;
			return !ReferenceEquals(o, null) && !o;
		}
	}
}
