using CalterelAudio;
using CalterelEngine;
using CalterelTouch;
using Friends.Buttons;
using UnityEngine;
using B = Example.Build;

namespace Example {
	/// <summary>
	/// Dishes: the faucet hose (Joint and Segment templates) ending in the nozzle, the water-drop
	/// pool, two dish washers (guest and host) with colliders, markers, faces, giggles and their
	/// animations, the host's high-five burst and a dish. The nozzle waits for Reveal.
	/// </summary>
	public static class DishesScene {
		public static void Build() {
			B.Camera();
			B.Add<TouchDispatcher>(B.Obj("TouchDispatcher"));
			B.Add<AudioManager>(B.Obj("AudioManager"));
			B.Add<CurtainCallToScene>(B.Obj("Curtain"));
			B.Add<HomeButtonFriends>(B.Obj("HomeButton", null, -450, 320));

			var faucet = B.Add<FaucetHose>(B.Obj("Faucet", null, 0, 330), h => { h.HoseMass = 4; h.NozzleMass = 2; h.NumSegments = 6; }).transform;
			B.Art(B.Add<FaucetHoseJoint>(B.Obj("Joint", faucet)).gameObject, 12, 12);
			B.Art(B.Add<FaucetHoseSegment>(B.Obj("Segment", faucet)).gameObject, 1, 10);
			var nozzle = B.Add<FaucetNozzle>(B.Obj("Nozzle", faucet, 0, -100)).transform;
			B.Art(nozzle.gameObject, 30, 40);
			B.Obj("Left", nozzle, -6, -22);
			B.Obj("Center", nozzle, 0, -18);
			B.Obj("Right", nozzle, 6, -22);
			B.Add<AudioSource>(nozzle.gameObject, s => { s.clip = AudioClip.Create("Faucet", 44100 * 2, 1, 44100, false); s.loop = true; });
			Drops<WaterDrop>();

			Friend<DishWasher>("Guests", -300, 120, "Idle", "ShowDish", "LookIn", "Look", "LookOut", "SprayIn", "Spray", "SprayOut", "DryDish", "HighFive");
			var host = Friend<DishWasher>("Hosts", 300, -120, "Idle", "ShowDish", "LookIn", "Look", "LookOut", "SprayIn", "Spray", "SprayOut", "DryDish", "HighFive").transform;
			Voice(host, "Animations/HighFive", "Clap", 11);
			var burst = B.Obj("HighFiveBurst", null, 0, 0, -1);
			B.Art(burst, 150, 150);
			B.Add<MeshAnimator>(burst, a => a.FrameCount = 12);
			B.Art(B.Add<Dish>(B.Obj("Dish", null, 0, -250)).gameObject, 120, 40);
		}

		/// <summary>
		/// The water-drop manager with its pool of eight child drops.
		/// </summary>
		internal static void Drops<T>() where T : WaterDrop {
			var pool = B.Add<WaterDropManager>(B.Obj("WaterDrops")).transform;
			for (int i = 0; i < 8; i++) B.Art(B.Add<T>(B.Obj("Drop", pool)).gameObject, 6, 6);
		}

		/// <summary>
		/// A friend under GROUP ("Guests" makes a guest) with Colliders/Default and Colliders/Spray,
		/// a HighFiveMarker (unless MARKER is 0), a tracking Face, giggles and an "Animations" MeshSet of the states.
		/// Looping: Idle, Look, Spray; the rest play once (DryDish 30 frames with a Slave, HighFive 20).
		/// </summary>
		internal static T Friend<T>(string group, float x, float marker, params string[] states) where T : Component {
			var friend = B.Obj(group == "Guests" ? "Guest" : "Host", B.Obj(group).transform, x, -150);
			var t = friend.transform;
			var colliders = B.Obj("Colliders", t).transform;
			B.Add<CircleCollider2D>(B.Obj("Default", colliders, 0, 50), c => c.radius = 100);
			B.Add<CircleCollider2D>(B.Obj("Spray", colliders, 0, 50), c => c.radius = 130);
			if (marker != 0) B.Obj("HighFiveMarker", t, marker, 100);
			B.Add<TargetTrackingFace>(B.Obj("Face", t, 0, 100), f => f.Distance = 10);
			var sounds = B.Add<SoundSet>(B.Obj("Sounds", t)).transform;
			for (int i = 1; i <= 5; i++) B.Sound(sounds, "Giggle" + i);
			var set = B.Add<MeshSet>(B.Obj("Animations", t)).transform;
			foreach (var state in states) {
				var loop = state == "Idle" || state == "Look" || state == "Spray";
				var frames = state == "DryDish" ? 30 : state == "HighFive" ? 20 : loop ? 20 : 6;
				var a = Anim(set, state, frames, loop);
				if (state == "DryDish") Anim(a.transform, "Slave", frames, false);
			}
			return B.Add<T>(friend);
		}

		/// <summary>
		/// A MeshSet element: an animator of FRAMES frames with 200x300 art.
		/// </summary>
		internal static MeshAnimator Anim(Transform set, string name, int frames, bool loop) {
			var go = B.Obj(name, set);
			B.Art(go, 200, 300);
			return B.Add<MeshAnimator>(go, a => { a.FrameCount = frames; a.Loop = loop; });
		}

		/// <summary>
		/// Gives the element at PATH under PARENT an animation whose CLIP sounds at frame AT.
		/// </summary>
		internal static void Voice(Transform parent, string path, string clip, int at) {
			var a = parent.Find(path).GetComponent<MeshAnimator>().Animation = ScriptableObject.CreateInstance<MeshAnimation>();
			a.Audio = new MeshAnimationAudio { Frames = new[] { at }, Clips = new[] { AudioClip.Create(clip, 44100, 1, 44100, false) } };
		}
	}
}
