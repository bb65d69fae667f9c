/*
 * Plays the balloon scene through scripted touches, releases and frame waits, then checks balloon
 * states, printed sound lines, hero states and transforms. Each test starts the scene afresh with
 * Play.Scene and goes on with Play.Run, and the text these return is searched for sound lines.
 * Show and the GameObject.Find checks look objects up under BalloonSceneController/. The tests
 * cover inflating, floating away, popping, stacking by last touch, the goodbye once no balloon is
 * left, and the heroes' puppet and high-five moves.
 */
using System;
using CalterelEngine;
using Friends.Balloon;
using UnityEngine;
using Xunit;
using static Friends.Tests.Play;

namespace Friends.Tests {
	public class BalloonTests {
		/// <summary>
		/// Path prefix joined to names such as BalloonGreen, so lookups by full path reach the
		/// scene's balloons.
		/// </summary>
		const string Scene = "BalloonSceneController/";

		static HeroController Guest { get { return Get<HeroController>("Guests/Guest"); } }
		static HeroController Host { get { return Get<HeroController>("Hosts/Host"); } }
		/// <summary>
		/// Runs the show command on a scene object and returns its printed text, which the tests
		/// search for lines such as State=Floating.
		/// </summary>
		static string Show(string path) { return Play.Run("show " + Scene + path); }

		// The deflated balloons lie at x -1.5, 0 and 1.5, y -2.8: screen x 362, 512, 662, y 104.
		[Fact]
		public void Job27_HeldBalloonInflatesFloatsAwayAndTheWatchersHighFive() {
			// Screen x 512 is world x 0, the green balloon; after two settling frames the touch
			// starts inflation and prints the Inflate sound.
			Assert.Contains("sound: Inflate (Inflate)", Play.Scene("balloon", "wait 2", "touch 512 104", "wait 1"));
			Assert.Contains("State=Inflating", Show("BalloonGreen"));
			// Held for 100 frames, the balloon fills: the Drop sound appears in that span, its top
			// art reaches scale 1 within 0.2, the guest watches as a puppet and the host faces the
			// balloon.
			Assert.Contains("sound: Drop (Drop)", Play.Run("wait 100"));
			Near(1, Get<Transform>("BalloonGreen/Animators/Top").localScale.x, 0.2f);
			Assert.Equal(HeroState.Puppet, Guest.State);
			Assert.True(Guest.Face.Enabled);
			Assert.Same(Get<Transform>("BalloonGreen"), Host.Face.Target);
			// Releasing the full balloon sets it floating with its tail still attached.
			Assert.Contains("sound: Flight (Flight)", Play.Run("release", "wait 2"));
			Assert.Contains("State=Floating", Show("BalloonGreen"));
			Assert.Contains("State=Attached", Show("BalloonGreenTail"));
			// Split gives one more piece than there are matches, so the value 2 means the 200
			// frames printed exactly two Clap lines, by which time the balloon and its tail are
			// gone.
			var text = Play.Run("wait 200");
			Assert.Null(GameObject.Find(Scene + "BalloonGreen"));
			Assert.Null(GameObject.Find(Scene + "BalloonGreenTail"));
			Assert.Equal(2, text.Split("sound: Clap").Length - 1);
			Assert.Equal(HeroState.Idle, Guest.State);
			// A balloon without a string floats away all the same.
			Play.Run("destroy " + Scene + "BalloonBlue/Tail", "wait 1");
			// The blue balloon's tail was destroyed first, so this copy has no tail. It joins the
			// same parent, and the original is then destroyed, leaving the copy alone at screen x
			// 662.
			var blue = Get<BalloonController>("BalloonBlue");
			var tailless = UnityEngine.Object.Instantiate(blue);
			tailless.transform.parent = blue.transform.parent;
			Play.Run("destroy " + Scene + "BalloonBlue", "wait 1", "touch 662 104", "wait 100", "release", "wait 200");
			// Uses the engine's == null, which also holds for destroyed objects, where Assert.Null
			// would test only the reference.
			Assert.True(tailless == null);
		}

		[Fact]
		public void Job28_TouchingAFloatingBalloonPopsItAndTheWatchersLaugh() {
			// Red sits at screen x 362; it is filled for 100 frames and released, and the touch at
			// 362 200 sixty frames later is expected to land on it as it floats.
			Play.Scene("balloon", "wait 2", "touch 362 104", "wait 100", "release", "wait 60");
			Play.Run("touch 362 200", "wait 1");
			Assert.Contains("State=Pop", Show("BalloonRed"));
			Assert.Contains("State=Detatched", Show("BalloonRedTail"));
			Assert.Equal(HeroState.Laugh, Guest.State);
			Assert.Equal(HeroState.Laugh, Host.State);
			// After the release and 80 frames, the giggle has sounded, the balloon and its
			// detached tail are gone and the guest is idle again.
			var text = Play.Run("release", "wait 80");
			Assert.Contains("sound: Giggle", text);
			Assert.Null(GameObject.Find(Scene + "BalloonRed"));
			Assert.Null(GameObject.Find(Scene + "BalloonRedTail"));
			Assert.Equal(HeroState.Idle, Guest.State);
		}

		[Fact]
		public void Job29_BalloonsStackByLastTouchAndWithNoneLeftTheFriendsWaveAndLeave() {
			// Blue is touched first, then green. The z checks show the last-touched balloon at 0,
			// the earlier one at 0.1, and untouched red furthest back at 0.2.
			Play.Scene("balloon", "wait 2", "touch 662 104", "wait 5", "release", "wait 5", "touch 512 104", "wait 5", "release", "wait 5");
			Near(0, Get<Transform>("BalloonGreen").position.z);
			Near(0.1f, Get<Transform>("BalloonBlue").position.z);
			Near(0.2f, Get<Transform>("BalloonRed").position.z);
			// With one balloon left the guest stays idle. Removing the last one sends the guest to
			// Goodbye at once and the host 60 frames later, and 80 more frames load the world
			// scene.
			Play.Run("destroy " + Scene + "BalloonRed", "destroy " + Scene + "BalloonGreen", "wait 2");
			Assert.Equal(HeroState.Idle, Guest.State);
			Play.Run("destroy " + Scene + "BalloonBlue", "wait 2");
			Assert.Equal(HeroState.Goodbye, Guest.State);
			Assert.Equal(HeroState.Idle, Host.State);
			Play.Run("wait 60");
			Assert.Equal(HeroState.Goodbye, Host.State);
			Assert.Same(Guest.GoodbyeLoopAnimator, Guest.CurrentAnimator);
			Assert.Contains("Loading scene: WorldScene", Play.Run("wait 80"));
		}

		[Fact]
		public void AnEmptyTouchIsIgnoredAnEarlyReleaseShrinksBackALaterOneDeflatesAndDrops() {
			// A touch at 800 600 hits no balloon, so no sound is printed and the guest stays idle.
			var text = Play.Scene("balloon", "wait 2", "touch 800 600", "wait 5", "release", "wait 2");
			Assert.DoesNotContain("sound:", text);
			Assert.Equal(HeroState.Idle, Guest.State);
			// Under 0.05 of the 4 s inflation (12 frames): it shrinks back to Idle, only the deflated art shows.
			Play.Run("touch 662 104", "wait 10", "release", "wait 1");
			Assert.Contains("State=DeflatingToIdle", Show("BalloonBlue"));
			Play.Run("wait 20");
			Assert.Contains("State=Idle", Show("BalloonBlue"));
			Assert.True(GameObject.Find(Scene + "BalloonBlue/Animators/Deflated").activeSelf);
			Assert.Null(GameObject.Find(Scene + "BalloonBlue/Animators/Top"));
			// Past it but not full, a release deflates it; deflated it drops away and the watchers laugh.
			text = Play.Run("touch 662 104", "wait 20", "release", "wait 1");
			Assert.Contains("sound: Deflate (Deflate)", text);
			Assert.Contains("State=Deflating", Show("BalloonBlue"));
			// Two hundred frames are enough for the deflated balloon to drop, make the watchers
			// giggle and be destroyed.
			text = Play.Run("wait 200");
			Assert.Contains("sound: Drop (Drop)", text);
			Assert.Contains("sound: Giggle", text);
			Assert.Null(GameObject.Find(Scene + "BalloonBlue"));
		}

		[Fact]
		public void TheBalloonFollowsTheFingerOnlyPastTheThresholdAndItsStringKeepsItsLength() {
			// At 100 points a unit, with 104 as world y -2.8, the point 612 204 is world (1,
			// -1.8). Five frames into inflation the balloon has not left its rest point (0, -2.8).
			Play.Scene("balloon", "wait 2", "touch 512 104", "wait 5", "touch 612 204", "wait 5");
			Assert.Equal(new Vector3(0, -2.8f, 0), Get<Transform>("BalloonGreen").position);
			// Inflated, the point 0.1 above its knot goes to the finger at (1, -1.8).
			Play.Run("wait 150");
			var p = Get<Transform>("BalloonGreen").position;
			Near(1, p.x, 0.02f);
			// The finger's y -1.8 less the 0.1 offset gives -1.9.
			Near(-1.9f, p.y, 0.02f);
			// Moving to 312 504, world (-2, -1.6), pulls the string. Its first joint hangs 0.01
			// below the balloon, and the checks below keep each pair of Joint0 to Joint5 0.3
			// apart.
			Play.Run("touch 312 504", "wait 30");
			var tail = Get<Transform>("BalloonGreenTail");
			Near(Get<Transform>("BalloonGreen").position.y - 0.01f, tail.Find("Joint0").position.y, 0.001f);
			for (int i = 0; i < 5; i++) {
				Near(0.3f, (tail.Find("Joint" + i).position - tail.Find("Joint" + (i + 1)).position).magnitude, 0.001f);
			}
		}

		[Fact]
		public void APuppetWithoutTargetIdlesAfterTwoSecondsOneWithATargetStays() {
			// The guest is made a puppet by a sent command and so has no target, while the host is
			// given BalloonRed directly.
			Play.Scene("balloon", "wait 2", "send " + Scene + "Guests/Guest Puppet");
			Host.Puppet(Get<Transform>("BalloonRed"));
			Play.Run("wait 7");
			Assert.Same(Guest.PuppetAnimator, Guest.CurrentAnimator);
			Assert.True(Guest.Face.Enabled);
			// At 132 frames in, the targetless guest has turned to Idle through its PuppetToIdle
			// clip, while the host, which has a target, is still a puppet.
			Play.Run("wait 125");
			Assert.Equal(HeroState.Idle, Guest.State);
			Assert.Same(Guest.PuppetToIdleAnimator, Guest.CurrentAnimator);
			Assert.Equal(HeroState.Puppet, Host.State);
			Play.Run("wait 7");
			Assert.Same(Guest.IdleAnimator, Guest.CurrentAnimator);
			// A second puppet without target counts its two seconds afresh.
			Play.Run("send " + Scene + "Guests/Guest Puppet", "wait 2");
			Assert.Equal(HeroState.Puppet, Guest.State);
			// One-shot clips return to Idle when they end.
			Play.Run("send " + Scene + "Guests/Guest Laugh", "wait 31");
			Assert.Equal(HeroState.Idle, Guest.State);
		}

		[Fact]
		public void TheHighFiveLiftsTheHeroAndOnlyTheHostBursts() {
			// Five frames after both are sent HighFive, the host is partway up; ten more bring it
			// to 0.35 with its burst shown, and the guest's FX renderer stays off.
			Play.Scene("balloon", "wait 2", "send " + Scene + "Hosts/Host HighFive", "send " + Scene + "Guests/Guest HighFive", "wait 5");
			var y = Host.transform.localPosition.y;
			Assert.True(y > 0 && y < 0.35f, "rising: " + y);
			Play.Run("wait 10");
			Near(0.35f, Host.transform.localPosition.y, 0.001f);
			Assert.True(Host.HighFiveFxAnimator.GetComponent<Renderer>().enabled);
			Assert.False(Guest.HighFiveFxAnimator.GetComponent<Renderer>().enabled);
			Play.Run("wait 7");
			// Seven frames on it is back at 0 but still in HighFive, and it turns idle five frames
			// after.
			Near(0, Host.transform.localPosition.y, 0.001f);
			Assert.Equal(HeroState.HighFive, Host.State);
			Play.Run("wait 5");
			Assert.Equal(HeroState.Idle, Host.State);
			// A hero off its parent's origin rises from where it stands.
			var moved = UnityEngine.Object.Instantiate(Guest, new Vector3(1, 2, 0), Quaternion.identity);
			moved.HighFive();
			Play.Run("wait 15");
			// The copy starts at local y 2, so the 0.35 lift gives 2.35.
			Near(2.35f, moved.transform.localPosition.y, 0.001f);
			// A host without the burst's clip high-fives all the same.
			Get<Transform>("Hosts/Host/MeshSet/HighFiveFx").name = "Spare";
			Assert.DoesNotContain("Exception", Play.Run("send " + Scene + "Hosts/Host HighFive", "wait 30"));
			Assert.Equal(HeroState.Idle, Host.State);
		}
	}
}
