using CalterelAudio;
using CalterelTouch;
using Friends.Buttons;
using UnityEngine;
using B = Example.Build;
using D = Example.DishesScene;

namespace Example {
	/// <summary>
	/// Plant: the plant stash (one of two plants, each Small/Medium/Large with a sparkle), the
	/// watering can on the floor with its spout and sounds, the plant-drop pool and two watchers.
	/// </summary>
	public static class PlantScene {
		public static void Build() {
			B.Camera();
			B.Add<TouchDispatcher>(B.Obj("TouchDispatcher"));
			B.Add<AudioManager>(B.Obj("AudioManager"));
			B.Add<CurtainCallToScene>(B.Obj("Curtain"));
			B.Add<HomeButtonFriends>(B.Obj("HomeButton", null, -450, 320));

			var stash = B.Obj("PlantStash", null, -150, -250);
			Plant(stash.transform, "Daisy");
			Plant(stash.transform, "Fern");
			B.Add<PlantStash>(stash);

			var can = B.Obj("WaterCan", null, 150, -300);
			B.Art(can, 100, 80);
			// The spout is on the left: tilted 80 degrees it points down.
			B.Obj("Center", can.transform, -30, 20);
			B.Obj("Left", can.transform, -55, 28);
			B.Obj("Right", can.transform, -55, 18);
			var sounds = B.Add<SoundSet>(B.Obj("Sounds", can.transform)).transform;
			foreach (var name in new[] { "Grab", "Land", "Reappear" }) B.Sound(sounds, name);
			B.Add<AudioSource>(can, s => { s.clip = AudioClip.Create("Water", 44100 * 2, 1, 44100, false); s.loop = true; });
			B.Add<PlantWaterCan>(can);
			D.Drops<PlantWaterDrop>();

			foreach (var group in new[] { "Guests", "Hosts" }) {
				var watcher = D.Friend<PlantWatcher>(group, group == "Guests" ? -400 : 400, 0,
					"Idle", "LookIn", "Look", "LookOut", "SprayIn", "Spray", "SprayOut", "Ooh", "GoodbyeIn", "Goodbye");
				watcher.OohStartFrame = 2;
				D.Voice(watcher.transform, "Animations/Ooh", "Ooh", 2);
				D.Voice(watcher.transform, "Animations/Goodbye", "Bye", 1);
			}
		}

		// A plant: collider, "Animations" Small/Medium/Large (Large loops from frame 10 once grown),
		// each rustling at frame 1, a looping Sparkle and its sound.
		static void Plant(Transform stash, string name) {
			var plant = B.Obj(name, stash);
			B.Add<BoxCollider2D>(plant, c => c.size = new Vector2(200, 250));
			var set = B.Add<CalterelEngine.MeshSet>(B.Obj("Animations", plant.transform)).transform;
			foreach (var size in new[] { "Small", "Medium", "Large" }) {
				D.Anim(set, size, 20, false);
				D.Voice(set, size, "Rustle", 1);
			}
			var sparkle = B.Obj("Sparkle", plant.transform, 0, 0, -1);
			B.Art(sparkle, 220, 320);
			B.Add<CalterelEngine.MeshAnimator>(sparkle, a => { a.FrameCount = 10; a.Loop = true; });
			B.Sound(B.Add<SoundSet>(B.Obj("Sounds", plant.transform)).transform, "Sparkle");
			B.Add<Plant>(plant, p => p.LoopFrame = 10);
		}
	}
}
