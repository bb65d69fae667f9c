/*
 * Plays the bath scene with taps, destroys and waits, checking the scene controller's state, the
 * clip each bather plays and the toy clones under the controller. The tests cover toys arriving
 * one at a time in template order and the timeout. That timeout needs a minimum number of actions
 * and ends in goodbyes and the world scene, and input can cancel it.
 */
using System.Linq;
using CalterelEngine;
using Friends.Bath;
using UnityEngine;
using Xunit;
using State = Friends.Bath.BathSceneController.BathSceneControllerState;

namespace Friends.Tests {
	public class BathTests {
		static BathSceneController Scene { get { return BathSceneController.Current; } }

		// The clip playing in a bather's MeshSet.
		static string Clip(string path) { return GameObject.Find(path).GetComponentsInChildren<MeshAnimator>().Single(a => a.IsPlaying).name; }

		/// <summary>
		/// Names of the controller's children that end in (Clone), the spawned toys; callers use
		/// Single to assert there is exactly one.
		/// </summary>
		static string[] Toys() {
			return Scene.transform.Cast<Transform>().Select(t => t.name).Where(n => n.EndsWith("(Clone)")).ToArray();
		}

		// A tap, then the given frames.
		static string Tap(int frames) { return Play.Run("touch 300 300", "wait 1", "release", "wait " + frames); }

		[Fact]
		public void Job34_ToysComeOneAtATimeFromTheTemplates() {
			Play.Scene("bath", "wait 1");
			string[] templates = { "Duck", "Boat", "Fish" };
			// The first toy may come from any template, and its index sets where the Duck, Boat,
			// Fish cycle starts: with Boat first, the next ones are Fish, Duck, Boat.
			var first = System.Array.IndexOf(templates, Toys().Single().Replace("(Clone)", ""));
			for (int i = 0; i < 4; i++) {
				var toy = Toys().Single();
				Assert.Equal(templates[(first + i) % 3] + "(Clone)", toy);
				Assert.Equal(new Vector3(0, -150, 0), GameObject.Find("BathSceneController/" + toy).transform.position);
				Play.Run("wait 100");
				Assert.Equal(new[] { toy }, Toys());
				// Waiting 100 frames brings no second toy; a new one comes only after this one is
				// destroyed.
				Play.Run("destroy BathSceneController/" + toy, "wait 2");
			}
			// The templates under Toys stay inactive throughout.
			Assert.All(GameObject.Find("Toys").transform.Cast<Transform>(), t => Assert.False(t.gameObject.activeSelf));
		}

		[Fact]
		public void Job35_QuietSpellEndsWithGoodbyesAndTheHomeButton() {
			Play.Scene("bath", "wait 1");
			// Tap spends one frame touching plus the frames given, so at 296 frames after the
			// touch the scene still plays, and 10 more make it exit.
			Tap(295);
			Assert.Equal(State.Playing, Scene.State);
			Play.Run("wait 10");
			Assert.Equal(State.Exiting, Scene.State);
			Assert.Equal("Goodbye", Clip("Guests/Guest/MeshSet"));
			Assert.Equal("Idle", Clip("Hosts/Host/MeshSet"));
			Play.Run("wait 60");
			Assert.Equal("Goodbye", Clip("Hosts/Host/MeshSet"));
			Play.Run("wait 65");
			Assert.Equal(State.Exit, Scene.State);
			// Tapping while the curtain closes changes nothing.
			var text = Tap(70);
			Assert.Contains("Loading scene: WorldScene", text);
		}

		[Fact]
		public void InputDuringTheGuestsGoodbyeCancelsBoth() {
			Play.Scene("bath", "wait 1");
			Tap(330);
			Assert.Equal(State.Exiting, Scene.State);
			Tap(1);
			Assert.Equal(State.Playing, Scene.State);
			Assert.Equal("Idle", Clip("Guests/Guest/MeshSet"));
			// The host's goodbye, due a second after the guest's, never comes; the quiet spell starts over.
			Play.Run("wait 200");
			Assert.Equal("Idle", Clip("Hosts/Host/MeshSet"));
			Assert.Equal(State.Playing, Scene.State);
			Play.Run("wait 110");
			Assert.Equal(State.Exiting, Scene.State);
		}

		[Fact]
		public void TimeoutNeedsAnActionAndToysResetTheClock() {
			Play.Scene("bath", "wait 400");
			Assert.Equal(State.Playing, Scene.State);
			// Four hundred frames with no action did not time out. After a tap, destroying the toy
			// restarts the clock, so 200 frames later it still plays and 120 more reach Exiting.
			Tap(240);
			Play.Run("destroy BathSceneController/" + Toys().Single(), "wait 200");
			Assert.Equal(State.Playing, Scene.State);
			Play.Run("wait 120");
			Assert.Equal(State.Exiting, Scene.State);

			// A minimum of 0 turns the timeout off.
			Play.Scene("bath", "wait 1");
			Example.Build.Set(Scene, "m_MinimumActionCount", 0);
			Tap(400);
			Assert.Equal(State.Playing, Scene.State);
		}
	}
}
