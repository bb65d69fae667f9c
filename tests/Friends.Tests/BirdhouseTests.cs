/*
 * Plays the birdhouse scene, where a hammer dragged by touch drives two nails, and checks the
 * nails, birdhouse, sparkles, bird, heroes and scene controller. Build drives both nails through
 * the sent Drive command to reach the finished birdhouse quickly, and Strokes repeats the
 * lift-and-strike touch pattern. The tests cover a nail going in step by step, the birdhouse
 * completing, and the quiet time ending in goodbyes and the world scene. Presses can restart that
 * quiet time.
 */
using System;
using System.Linq;
using CalterelEngine;
using Friends.Birdhouse;
using UnityEngine;
using Xunit;
using static Friends.Tests.Play;

namespace Friends.Tests {
	public class BirdhouseTests {
		const string Scene = "SceneController/";

		static HeroController Guest { get { return Get<HeroController>("Guests/Guest"); } }
		static HeroController Host { get { return Get<HeroController>("Hosts/Host"); } }
		static NailController Left { get { return Get<NailController>("Birdhouse/NailLeft"); } }
		static SceneController Controller { get { return GameObject.Find("SceneController").GetComponent<SceneController>(); } }

		// The left nail's top is at (-0.7, 1.45), screen x 442; the hammer's head is 0.5 above the
		// finger. A stroke lifts the head a unit over the nail, then brings it down onto the top.
		static string[] Strokes(int x, int count) {
			// Each stroke takes 50 frames: y 584 for 20, then 479 for 30. Screen y 479 is world
			// 0.95, so the head, 0.5 above it, lands at 1.45, the nail's top. Repeat and
			// SelectMany flatten the strokes into one command list.
			return Enumerable.Repeat(new[] { "touch " + x + " 584", "wait 20", "touch " + x + " 479", "wait 30" }, count).SelectMany(c => c).ToArray();
		}

		// Both nails in by the public call; the bird's 30 frames follow.
		static void Build() {
			// Drive with amount 1 takes each nail all the way in with one hit.
			Play.Scene("birdhouse", "wait 2", "send " + Scene + "Birdhouse/NailLeft Drive 1", "send " + Scene + "Birdhouse/NailRight Drive 1", "wait 50");
		}

		[Fact]
		public void Job30_TheHammerDrivesTheNailInAndTheFriendsFollowIt() {
			Play.Scene("birdhouse", "wait 2", "touch 442 584", "wait 20");
			Assert.Equal(HeroState.Puppet, Guest.State);
			Assert.Same(Get<Transform>("Hammer"), Host.Face.Target);
			// Bringing the hammer down onto the left nail drives it, and the nail's scale is off 1
			// while it moves.
			Play.Run("touch 442 479", "wait 6");
			Assert.Equal(NailState.Drive, Left.State);
			Assert.NotEqual(1, Left.transform.localScale.y);
			Play.Run("wait 24");
			// A 0.4 hit over the nail's 0.3 travel lowers it from 1.3 by 0.12.
			Near(1.3f - 0.4f * 0.3f, Left.transform.position.y, 0.001f);
			// Two more strokes finish it: it ends at y 1 with its renderer off.
			Play.Run(Strokes(442, 2));
			Assert.Equal(NailState.Complete, Left.State);
			Near(1, Left.transform.position.y, 0.001f);
			Assert.False(Left.GetComponent<Renderer>().enabled);
		}

		[Fact]
		public void Job31_WithEveryNailInTheBirdhouseSparklesAndTheBirdMovesIn() {
			Play.Scene("birdhouse", "wait 2", "send " + Scene + "Birdhouse/NailLeft Drive 1", "wait 50");
			Assert.Equal(BirdhouseState.Incomplete, Get<BirdhouseController>("Birdhouse").State);
			// One nail leaves the birdhouse incomplete. The second completes it 48 frames later,
			// which starts the sparkles and the bird's clip, and 31 frames after that the bird is
			// Complete.
			Play.Run("send " + Scene + "Birdhouse/NailRight Drive 1", "wait 48");
			Assert.Equal(BirdhouseState.Complete, Get<BirdhouseController>("Birdhouse").State);
			Assert.Equal(SparkleState.Running, Get<SparkleController>("Birdhouse/SparkleLeft").State);
			Assert.True(Get<Renderer>("Birdhouse/SparkleRight").enabled);
			Assert.True(Get<MeshAnimator>("Birdhouse/Bird").IsPlaying);
			Assert.Equal(BirdState.Incomplete, Get<BirdController>("Birdhouse/Bird").State);
			Play.Run("wait 31");
			Assert.Equal(BirdState.Complete, Get<BirdController>("Birdhouse/Bird").State);
		}

		[Fact]
		public void Job32_TwoQuietSecondsAfterwardsTheFriendsWaveAndAPressCancelsIt() {
			Build();
			// 150 quiet frames after the build bring the goodbye for the guest only; a press then
			// puts off both waves.
			Play.Run("wait 150");
			Assert.Equal(SceneState.Goodbye, Controller.State);
			Assert.Equal(HeroState.Goodbye, Guest.State);
			Assert.NotEqual(HeroState.Goodbye, Host.State);
			Play.Run("touch 100 100", "wait 2", "release", "wait 60");
			Assert.NotEqual(HeroState.Goodbye, Guest.State);
			Assert.NotEqual(HeroState.Goodbye, Host.State);
			// The press restarted the quiet time: goodbye again 2 s after the release.
			Play.Run("wait 65");
			Assert.Equal(SceneState.Goodbye, Controller.State);
			// 75 frames later the host waves in its looping clip and the controller is Complete;
			// 60 more load the world scene.
			Play.Run("wait 75");
			Assert.Equal(HeroState.Goodbye, Host.State);
			Assert.Same(Host.GoodbyeLoopAnimator, Host.CurrentAnimator);
			Assert.Equal(SceneState.Complete, Controller.State);
			Assert.Contains("Loading scene: WorldScene", Play.Run("wait 60"));
		}

		[Fact]
		public void Job33_HeroVerbsPlayTheirClipAndReturnToIdle() {
			Play.Scene("birdhouse", "wait 2", "send " + Scene + "Guests/Guest Celebrate", "send " + Scene + "Hosts/Host Ooh", "wait 1");
			Assert.Same(Guest.CelebrateAnimator, Guest.CurrentAnimator);
			Assert.Same(Host.OohAnimator, Host.CurrentAnimator);
			Play.Run("wait 30", "send " + Scene + "Guests/Guest Laugh", "send " + Scene + "Hosts/Host HighFive", "wait 12");
			Assert.Same(Guest.LaughAnimator, Guest.CurrentAnimator);
			// The high five slides the host to x 1.28, 0.35 up, and back.
			Near(1.28f, Host.transform.position.x, 0.001f);
			Near(-1.4f + 0.35f, Host.transform.position.y, 0.001f);
			Play.Run("wait 20");
			Assert.Equal(HeroState.Idle, Guest.State);
			Assert.Equal(HeroState.Idle, Host.State);
			Near(3.4f, Host.transform.position.x, 0.001f);
			// Puppet through HeroHelper: the hammer reaches both heroes and both look at it.
			Play.Run("touch 100 100", "wait 10");
			var looking = 0;
			Get<HeroHelper>("Hammer").EachHeroLookingAtThis(hero => looking++);
			Assert.Equal(2, looking);
		}

		[Fact]
		public void ANailGoesInAFifthOfTheWayAtATimeUntilPastHalfAndTakesNoHitWhileMoving() {
			Play.Scene("birdhouse", "wait 2");
			// A nail still moving takes no hit, so the second call returns false.
			Assert.True(Left.Drive(0.4f));
			Assert.False(Left.Drive(0.4f));
			Play.Run("wait 25");
			Assert.Equal(NailState.Idle, Left.State);
			Near(1.3f - 0.12f, Left.transform.position.y, 0.001f);
			Left.Drive(0.4f);
			Play.Run("wait 25");
			Near(1.3f - 0.24f, Left.transform.position.y, 0.001f);
			Assert.Equal(NailState.Idle, Left.State);
			// From 0.8, past half: the next hit finishes it, whatever its amount.
			Left.Drive(0.1f);
			Play.Run("wait 20");
			Assert.Equal(NailState.Complete, Left.State);
			Near(1, Left.transform.position.y, 0.001f);
			// A finished nail refuses any further hit.
			Assert.False(Left.Drive(0.4f));
		}

		[Fact]
		public void OnlyADownwardStrikeOnArrivalDrivesTheNail() {
			// Up from the floor onto the nail, then down while still on it: no hit.
			Play.Scene("birdhouse", "wait 2", "touch 442 434", "wait 30", "touch 442 479", "wait 30");
			Assert.Equal(NailState.Idle, Left.State);
			Near(1.3f, Left.transform.position.y, 0.001f);
			// Off and back down: one hit, and none more while the head rests on it.
			Play.Run("touch 442 584", "wait 20", "touch 442 479", "wait 90");
			// Only the strike on arrival counted, moving the nail a single 0.12 step.
			Near(1.3f - 0.12f, Left.transform.position.y, 0.001f);
		}

		[Fact]
		public void FriendsIdleTwoSecondsAfterTheHammerUnlessTheBirdhouseIsDone() {
			// After 200 frames of holding and the release, the guest is still a puppet 110 frames
			// later and idle 20 frames after that. Once the birdhouse is built, the host stays a
			// puppet after the same kind of wait.
			Play.Scene("birdhouse", "wait 2", "touch 100 100", "wait 200", "release", "wait 110");
			Assert.Equal(HeroState.Puppet, Guest.State);
			Play.Run("wait 20");
			Assert.Equal(HeroState.Idle, Guest.State);
			Build();
			Play.Run("touch 100 100", "wait 20", "release", "wait 100");
			Assert.Equal(HeroState.Puppet, Host.State);
		}

		[Fact]
		public void SparklesStopAfterTwoSecondsOnlyWhenTheLoopWraps() {
			Build();
			var sparkle = Get<SparkleController>("Birdhouse/SparkleLeft");
			var animator = sparkle.GetComponent<MeshAnimator>();
			// Steps frame by frame, up to 200, until the sparkle leaves Running at about 2 s. The
			// animator is then mid-loop, so the renderer stays on until the index wraps to 0.
			for (int i = 0; i < 200 && sparkle.State == SparkleState.Running; i++) Play.Run("wait 1");
			Near(2, sparkle.Elapsed, 0.02f);
			Assert.NotEqual(0, animator.CurrentIndex);
			Assert.True(sparkle.GetComponent<Renderer>().enabled);
			for (int i = 0; i < 20 && animator.CurrentIndex != 0; i++) Play.Run("wait 1");
			Assert.Equal(SparkleState.Stopped, sparkle.State);
			Assert.False(sparkle.GetComponent<Renderer>().enabled);
		}

		[Fact]
		public void APressDuringTheQuietTimeReturnsToRunningAndRestartsIt() {
			Build();
			// Sixty frames after the build the controller is in Timeout. A press returns it to
			// Running, after which it takes 110 frames to reach Timeout again and 15 more to reach
			// Goodbye.
			Play.Run("wait 60");
			Assert.Equal(SceneState.Timeout, Controller.State);
			Play.Run("touch 100 100", "wait 1");
			Assert.Equal(SceneState.Running, Controller.State);
			Play.Run("release", "wait 110");
			Assert.Equal(SceneState.Timeout, Controller.State);
			Play.Run("wait 15");
			Assert.Equal(SceneState.Goodbye, Controller.State);
		}
	}
}
