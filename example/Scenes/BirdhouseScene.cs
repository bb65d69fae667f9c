using CalterelAudio;
using CalterelEngine;
using CalterelTouch;
using Friends.Birdhouse;
using UnityEngine;
using B = Example.Build;
using S = Example.BalloonScene;

namespace Example {
	/// <summary>
	/// The birdhouse: the scene controller with the guest, the host, the birdhouse (two nails, two
	/// sparkles, the bird) and the hammer on the floor; the touch dispatcher, the home button and
	/// the curtain. Units of 100 points, as in the balloon scene.
	/// </summary>
	public static class BirdhouseScene {
		public static void Build() {
			B.Add<TouchDispatcher>(B.Obj("TouchDispatcher"));
			B.Add<AudioManager>(B.Obj("AudioManager"));
			S.Camera(null);
			var scene = B.Obj("SceneController").transform;
			S.Hero<HeroController>(scene, "Guests", "Guest", -3.4f, -1.4f);
			S.Hero<HeroController>(scene, "Hosts", "Host", 3.4f, -1.4f);

			var house = B.Obj("Birdhouse", scene, 0, 0.5f).transform;
			B.Art(house.gameObject, 2.4f, 2.4f);
			Nail(house, "NailLeft", -0.7f);
			Nail(house, "NailRight", 0.7f);
			Sparkle(house, "SparkleLeft", -1);
			Sparkle(house, "SparkleRight", 1);
			var bird = B.Obj("Bird", house, 0, -0.2f, -0.1f);
			B.Art(bird, 0.6f, 0.5f);
			B.Add<MeshAnimator>(bird, a => a.FrameCount = 30);
			B.Add<BirdController>(bird);
			B.Add<BirdhouseController>(house.gameObject);

			// Held by the handle: the head is half a unit above the finger.
			var hammer = B.Obj("Hammer", scene, 3, -2.6f, -0.5f);
			B.Art(hammer, 0.15f, 1);
			B.Art(B.Obj("Head", hammer.transform, 0, 0.5f), 0.5f, 0.25f);
			B.Add<HammerItem>(hammer);
			B.Add<SceneController>(scene.gameObject);
			S.Home();
		}

		// A nail sticking out of the roof: it goes 0.3 in, from its Top to its Bottom.
		static void Nail(Transform house, string name, float x) {
			var nail = B.Obj(name, house, x, 0.8f, -0.2f);
			B.Art(nail, 0.08f, 0.3f);
			B.Obj("Top", nail.transform, 0, 0.15f);
			B.Obj("Bottom", nail.transform, 0, -0.15f);
			B.Add<NailController>(nail);
		}

		static void Sparkle(Transform house, string name, float x) {
			var sparkle = B.Obj(name, house, x, 0.6f, -0.3f);
			B.Art(sparkle, 0.6f, 0.6f);
			B.Add<MeshAnimator>(sparkle, a => { a.FrameCount = 12; a.Loop = true; });
			B.Add<SparkleController>(sparkle);
		}
	}
}
