using CalterelAudio;
using CalterelEngine;
using CalterelTouch;
using Friends.Balloon;
using Friends.Buttons;
using UnityEngine;
using B = Example.Build;

namespace Example {
	/// <summary>
	/// Balloons: the scene controller with the camera beneath it (the balloons find the camera under
	/// their root), the guest and the host, three deflated balloons on the floor, each with its
	/// animators, sounds and string; the touch dispatcher, the home button and the curtain.
	/// These scripts count in units of 100 points (high five at x 1.28, nail radius 0.5), so the
	/// camera shows 10.24 x 7.68 units; world (0, 0) is still the screen centre.
	/// </summary>
	public static class BalloonScene {
		public static void Build() {
			// First, so the balloons find it when they are enabled.
			B.Add<TouchDispatcher>(B.Obj("TouchDispatcher"));
			B.Add<AudioManager>(B.Obj("AudioManager"));
			var scene = B.Obj("BalloonSceneController").transform;
			Camera(scene);
			Hero<HeroController>(scene, "Guests", "Guest", -3.2f, -1.6f);
			Hero<HeroController>(scene, "Hosts", "Host", 3.2f, -1.6f);
			Balloon(scene, "Red", -1.5f);
			Balloon(scene, "Green", 0);
			Balloon(scene, "Blue", 1.5f);
			B.Add<BalloonSceneController>(scene.gameObject);
			Home();
		}

		// A balloon lying deflated on the floor: Animators (only Deflated shows until it is touched),
		// the sounds it plays by name, and a string of 5 segments that hangs from it once inflated.
		static void Balloon(Transform scene, string name, float x) {
			var balloon = B.Obj("Balloon" + name, scene, x, -2.8f);
			var animators = B.Obj("Animators", balloon.transform).transform;
			// The pivot is the knot: the string hangs from it, the body rises above it as it fills.
			Anim(animators, "Base", 6, true, 0.3f, 0.2f);
			Anim(animators, "BaseDeflating", 6, true, 0.3f, 0.2f);
			Anim(animators, "Deflated", 1, false, 0.8f, 0.4f);
			Body(Anim(animators, "Pop", 8, false), 1.4f, 1.6f);
			Body(Anim(animators, "Top", 1, false), 1, 1.2f).transform.localScale = Vector3.one * 0.3f;
			var sounds = B.Add<SoundSet>(B.Obj("Sounds", balloon.transform)).transform;
			B.Sound(sounds, "Inflate", 4);
			B.Sound(sounds, "Deflate", 2);
			B.Sound(sounds, "Drop", 0.5f);
			B.Sound(sounds, "Flight", 1);
			var tail = B.Obj("Tail", balloon.transform);
			B.Add<LineRenderer>(tail);
			B.Add<BalloonTailJoint>(B.Obj("Joint", tail.transform));
			B.Add<BalloonTailSegment>(B.Obj("Segment", tail.transform));
			B.Add<BalloonTail>(tail, t => { t.Length = 1.5f; t.NumSegments = 5; });
			B.Add<BalloonController>(balloon);
		}

		static MeshAnimator Body(MeshAnimator animator, float w, float h) {
			animator.GetComponent<Renderer>().localBounds = new Bounds(new Vector3(0, 0.1f + h / 2, 0), new Vector3(w, h, 0));
			return animator;
		}

		// --- shared with the birdhouse ---

		internal static void Camera(Transform parent) {
			B.Camera("Main Camera", parent).orthographicSize = Screen.height / 200f;
		}

		internal static void Home() {
			B.Art(B.Add<HomeButtonFriends>(B.Obj("HomeButton", null, -4.6f, 3.3f)).gameObject, 0.8f, 0.8f);
			B.Add<CurtainCallToScene>(B.Obj("Curtain"));
		}

		// A friend at local (0, 0) under its group: a face, a
		// MeshAnimatorDelegate for the clips' sounds and a MeshSet of its clips.
		internal static T Hero<T>(Transform scene, string group, string name, float x, float y) where T : Component {
			var hero = B.Obj(name, B.Obj(group, scene, x, y).transform);
			B.Add<TargetTrackingFace>(B.Obj("Face", hero.transform, 0, 1));
			B.Add<MeshAnimatorDelegate>(hero);
			var set = B.Add<MeshSet>(B.Obj("MeshSet", hero.transform)).transform;
			Anim(set, "Idle", 30, true);
			Anim(set, "IdleToPuppet", 6, false);
			Anim(set, "Puppet", 30, true);
			Anim(set, "PuppetToIdle", 6, false);
			Voice(Anim(set, "Celebrate", 30, false), "Yay", 2);
			Voice(Anim(set, "GoodbyeIn", 12, false), "Bye", 2);
			Anim(set, "GoodbyeLoop", 20, true);
			// LastIndex 24: up by frame 8, held to 16, down by 19.
			Voice(Anim(set, "HighFive", 25, false), "Clap", 11);
			Anim(set, "HighFiveFx", 10, false, 1, 1);
			Voice(Anim(set, "Laugh", 30, false), "Giggle", 2);
			Voice(Anim(set, "Ooh", 20, false), "Ooh", 2);
			return B.Add<T>(hero);
		}

		internal static MeshAnimator Anim(Transform parent, string name, int frames, bool loop, float w = 2, float h = 3) {
			var go = B.Obj(name, parent);
			B.Art(go, w, h);
			return B.Add<MeshAnimator>(go, a => { a.FrameCount = frames; a.Loop = loop; });
		}

		static void Voice(MeshAnimator animator, string clip, int frame) {
			animator.Animation = ScriptableObject.CreateInstance<MeshAnimation>();
			animator.Animation.Audio = new MeshAnimationAudio { Frames = new[] { frame }, Clips = new[] { AudioClip.Create(clip, 44100 / 2, 1, 44100, false) } };
		}
	}
}
