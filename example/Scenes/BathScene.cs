using CalterelEngine;
using Friends.Bath;
using Friends.Buttons;
using UnityEngine;
using B = Example.Build;

namespace Example {
	/// <summary>
	/// The bath: the scene controller (camera beneath it) that hands out toys one at a time from the
	/// templates under Toys, the guest and host bathers who wave goodbye after a quiet spell, the
	/// sponge, the tub, the home button and the curtain.
	/// </summary>
	public static class BathScene {
		public static void Build() {
			var scene = B.Obj("BathSceneController");
			B.Camera("Main Camera", scene.transform);
			var toys = B.Obj("Toys", null, 0, -150);
			foreach (var name in new[] { "Duck", "Boat", "Fish" }) B.Art(B.Obj(name, toys.transform), 80, 80);
			B.Add<BathSceneController>(scene, c => {
				B.Set(c, "m_InactivityTimeout", 5f);
				B.Set(c, "m_MinimumActionCount", 1);
				B.Set(c, "m_ToysRoot", toys);
				B.Set(c, "m_ToySafeBounds", new Bounds(new Vector3(0, -100, 0), new Vector3(700, 300, 20)));
			});

			B.Art(B.Obj("Tub", null, 0, -250, 5), 900, 250);
			Bather(B.Obj("Guests").transform, "Guest", -250);
			Bather(B.Obj("Hosts").transform, "Host", 250);
			B.Art(B.Add<BathSponge>(B.Obj("Sponge", null, 380, -300)).gameObject, 90, 60);

			B.Art(B.Add<HomeButtonFriends>(B.Obj("HomeButton", null, -462, 334)).gameObject, 80, 80);
			B.Add<CurtainCallToScene>(B.Obj("Curtain"));
		}

		// A friend in the tub: a MeshSet of its clips, Idle (looping, playing) and Goodbye (hidden).
		static void Bather(Transform parent, string name, float x) {
			var bather = B.Add<Bather>(B.Obj(name, parent, x, 0, 2));
			var set = B.Add<MeshSet>(B.Obj("MeshSet", bather.transform)).transform;
			Clip(set, "Idle", 30, true);
			Clip(set, "Goodbye", 60, false).enabled = false;
		}

		static Renderer Clip(Transform set, string name, int frames, bool loop) {
			var go = B.Obj(name, set);
			B.Add<MeshAnimator>(go, a => { a.FrameCount = frames; a.Loop = loop; a.AutoPlay = loop; });
			return B.Art(go, 200, 300);
		}
	}
}
