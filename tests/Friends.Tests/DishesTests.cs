/*
 * Drives the dishes scene through Play's command strings and checks the hanging hose, its nozzle's
 * water drops and sound, and how the two DishWasher friends react with states, face targets and
 * animations. Each test loads the scene fresh, then advances frames with "wait n" and fakes
 * touches, releases and sent messages. Track samples a friend's state once per frame so a whole
 * sequence can be compared as one string. Revealed is the shared preamble for tests that need the
 * nozzle touchable, since its touch area stays disabled until the Reveal message. The static
 * properties look objects up by path on every access, so they follow each newly loaded scene.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;
using static Friends.Tests.Play;
using S = DishWasher.States;

namespace Friends.Tests {
	public class DishesTests {

		/// <summary>
		/// Found by path on each read rather than cached, so a test that reloads the scene still
		/// gets the new scene's component.
		/// </summary>
		static DishWasher Guest { get { return Get<DishWasher>("Guests/Guest"); } }
		static DishWasher Host { get { return Get<DishWasher>("Hosts/Host"); } }
		static FaucetHose Hose { get { return Get<FaucetHose>("Faucet"); } }

		/// <summary>
		/// FindObjectsOfType without the inactive flag returns only active objects, so this counts
		/// the drops currently live in the scene.
		/// </summary>
		static int Drops() { return UnityEngine.Object.FindObjectsOfType<WaterDrop>().Length; }

		// The states a friend goes through over some frames, each once in a row.
		static string Track(DishWasher friend, int frames) {
			// Seeded with the starting state so the string begins where the friend was before any
			// frame ran: Idle, then LookIn for a few frames, then Look gives "Idle LookIn Look".
			var seen = new List<S> { friend.State };
			for (int i = 0; i < frames; i++) {
				Play.Run("wait 1");
				// Only a change is appended, so a state held for many frames shows once, while a
				// state entered again after another shows again.
				if (seen.Last() != friend.State) seen.Add(friend.State);
			}
			return string.Join(" ", seen);
		}

		static void Revealed(params string[] commands) {
			// One frame lets the scene start before Reveal; the 60 frames after it let the hose
			// come down before the extra commands run.
			Play.Scene("dishes", "wait 1", "send Faucet Reveal", "wait 60");
			Play.Run(commands);
		}

		[Fact]
		public void Job18_RevealAndRetractTheHangingHose() {
			Play.Scene("dishes", "wait 1");
			var hose = Hose;
			// Before Reveal the nozzle's touch area is off, which is why the touch below takes
			// nothing.
			Assert.False(hose.Nozzle.TouchArea.enabled);
			// Touched before Reveal, the nozzle is not taken.
			Play.Run("touch 512 300", "wait 5", "release", "wait 1");
			Assert.False(hose.Nozzle.IsGrabbed);
			Assert.Null(GameObject.Find("Faucet/Joint"));
			// The hose already has its six segments before Reveal; Reveal only moves them.
			Assert.Equal(6, hose.Segments.Count);
			Play.Run("send Faucet Reveal", "wait 120");
			Assert.True(hose.Nozzle.TouchArea.enabled);
			// Revealed, the anchor sits at y 250, 80 below the 330 it returns to after Retract.
			Near(250, hose.StartSegment.StartJoint.Position.y, 0.5f);
			foreach (var s in hose.Segments) {
				// Each segment sits on its start joint, is scaled to its joint distance, and ends
				// more than 10 below where it starts, so the whole hose hangs downward.
				Assert.Equal(s.StartJoint.Position, s.Position);
				Near((s.EndJoint.Position - s.StartJoint.Position).magnitude, s.Scale, 0.01f);
				Assert.True(s.EndJoint.Position.y < s.StartJoint.Position.y - 10);
			}
			Near(0, (hose.Nozzle.Position - hose.NozzleSegment.EndJoint.Position).magnitude, 0.01f);
			Play.Run("send Faucet Retract", "wait 120");
			Assert.False(hose.Nozzle.TouchArea.enabled);
			Near(330, hose.StartSegment.StartJoint.Position.y, 0.5f);
		}

		[Fact]
		public void Job19_GrabbedNozzleFollowsSpraysAndSounds() {
			Revealed();
			var nozzle = Hose.Nozzle;
			var source = nozzle.GetComponent<AudioSource>();
			// One frame after the touch is enough for the grab, the first burst of three drops and
			// the nozzle sound.
			var text = Play.Run("touch 512 300", "wait 1");
			Assert.True(nozzle.IsGrabbed);
			Assert.Equal(3, Drops());
			Assert.Contains("sound: Faucet (Nozzle)", text);
			Play.Run("wait 60");
			// 1.5 nozzle heights (40) above the finger at world (0, -84).
			Near(0, nozzle.Position.x, 0.5f);
			// The touch at screen (512, 300) is world (0, -84); 40 above that gives -24.
			Near(-24, nozzle.Position.y, 0.5f);
			Assert.Equal(0.5f, source.volume, 3);
			Play.Run("release", "wait 1");
			Assert.False(nozzle.IsGrabbed);
			// The sound outlives the release: still playing 9 frames after it, stopped by the
			// 10th.
			Play.Run("wait 8");
			Assert.True(source.isPlaying);
			Play.Run("wait 1");
			Assert.False(source.isPlaying);
		}

		[Fact]
		public void NozzleSpraysThreeEverySixFramesAndStaysHeldPastTwentyDrops() {
			// The grab happens on the frame after the touch; the release sent here does not end
			// the hold, as the checks below show.
			Revealed("touch 512 600", "wait 1", "release");
			var nozzle = Hose.Nozzle;
			Play.Run("wait 5");
			Assert.Equal(3, Drops());
			Play.Run("wait 1");
			Assert.Equal(6, Drops());
			// The seventh burst (drops 19-21) comes 36 frames after the grab.
			Play.Run("wait 30");
			Assert.True(nozzle.IsGrabbed);
			Play.Run("wait 1");
			Assert.False(nozzle.IsGrabbed);
		}

		[Fact]
		public void HoseDropsOnlyOnceTheHeldNozzleWentBelowMinus80() {
			// At screen 300 the finger is world y -84 and the nozzle 40 above it at -44, not below
			// -80, so the anchor stays up.
			Revealed("touch 512 300", "wait 60");
			var anchor = Hose.StartSegment.StartJoint;
			Near(250, anchor.Position.y, 0.5f);
			// At screen 200 the finger is at -184 and the nozzle at -144, below -80, so the anchor
			// drops to 100.
			Play.Run("touch 512 200", "wait 60");
			Near(100, anchor.Position.y, 0.5f);
			// Lifting the nozzle back up does not raise the hose again; only the release does,
			// within 80 frames.
			Play.Run("touch 512 500", "wait 60");
			Near(100, anchor.Position.y, 0.5f);
			Play.Run("release", "wait 80");
			Near(250, anchor.Position.y, 0.5f);
		}

		[Fact]
		public void Job20_SprayedFriendGigglesThenLooksOrLooksOut() {
			Revealed();
			// The touch holds the nozzle at world (-300, 16); within 40 frames the guest is in
			// Spray with a giggle while the host only looks.
			var text = Play.Run("touch 212 400", "wait 40");
			Assert.Equal(S.Spray, Guest.State);
			Assert.Contains("sound: Giggle", text);
			Assert.True(Guest.SprayCollider.gameObject.activeSelf);
			Assert.Equal(S.Look, Host.State);
			// Away from the friend, nozzle still held: SprayOut, then Look.
			Play.Run("touch 812 700");
			// Moving to world (300, 316) stops the spray with the nozzle still held, so the guest
			// returns to Look and its spray collider goes off.
			Assert.EndsWith("SprayOut Look", Track(Guest, 60));
			Assert.False(Guest.SprayCollider.gameObject.activeSelf);
			// Let go while spraying: SprayOut, then LookOut.
			Play.Run("touch 212 400", "wait 60", "release");
			// Releasing while spraying ends in Idle by way of LookOut, since there is no held
			// nozzle left to look at.
			Assert.EndsWith("Spray SprayOut LookOut Idle", Track(Guest, 60));
		}

		[Fact]
		public void SprayLastsUntilTenFramesWithoutDropsAndGigglesEveryThreeSeconds() {
			Play.Scene("dishes", "wait 1");
			var guest = Guest;
			// Sends the reaction message straight to the guest with a drop object, so the spray
			// rules are tested without a hose.
			var text = Play.Run("send Guests/Guest ReactToWaterDrop @WaterDrops/Drop");
			Assert.Equal(S.SprayIn, guest.State);
			Assert.Contains("sound: Giggle", text);
			Play.Run("wait 6");
			Assert.Equal(S.Spray, guest.State);
			// Eighteen drops 10 frames apart cover 180 frames.
			for (int i = 0; i < 18; i++) text += Play.Run("wait 10", "send Guests/Guest ReactToWaterDrop @WaterDrops/Drop");
			// 3 s of drops: one giggle on SprayIn and one 3 s later.
			Assert.Equal(2, text.Split("sound: Giggle").Length - 1);
			Assert.Equal(S.Spray, guest.State);
			// The 10th frame after the last drop is still Spray; the 11th leaves it.
			Play.Run("wait 10");
			Assert.Equal(S.Spray, guest.State);
			Play.Run("wait 1");
			Assert.Equal(S.SprayOut, guest.State);
			// Drying a dish is never interrupted by a drop.
			Play.Run("send Guests/Guest DryDish @Dish", "send Guests/Guest ReactToWaterDrop @WaterDrops/Drop", "wait 5");
			Assert.Equal(S.DryDish, guest.State);
		}

		[Fact]
		public void Job21_FriendsLookAtTheHeldNozzleAndAway() {
			Revealed("touch 512 600");
			// Ten frames after the grab the host has gone from Idle through LookIn to Look, and
			// its face follows the nozzle's transform.
			Assert.Equal("Idle LookIn Look", Track(Host, 10));
			Assert.Equal(S.Look, Guest.State);
			Assert.True(Host.Face.Enabled);
			Assert.Same(Hose.Nozzle.Transform, Host.Face.Target);
			Play.Run("release");
			// After the release the host returns to Idle within 50 frames and its face target is
			// cleared.
			Assert.Equal("Look LookOut Idle", Track(Host, 50));
			Assert.Null(Host.Face.Target);
			Assert.Equal(S.Idle, Guest.State);
		}

		[Fact]
		public void Job22_LookAtDishDryDishAndHighFive() {
			Play.Scene("dishes", "wait 1", "send Guests/Guest LookAtDish @Dish", "wait 10");
			var dish = Get<Dish>("Dish");
			Assert.Equal(S.Look, Guest.State);
			Assert.Same(dish.Transform, Guest.Face.Target);
			// The dish stays Wet through the 19th frame of DryDish and turns Dry on the 20th.
			Play.Run("send Hosts/Host DryDish @Dish", "wait 19");
			Assert.Equal(Dish.States.Wet, dish.State);
			Play.Run("wait 1");
			Assert.Equal(Dish.States.Dry, dish.State);
			var dry = Host.transform.Find("Animations/DryDish");
			// At that frame the DryDish animator and its Slave child both stand on frame 19, so
			// the two run in step.
			Assert.Equal(19, dry.GetComponent<CalterelEngine.MeshAnimator>().CurrentFrame);
			Assert.Equal(19, dry.Find("Slave").GetComponent<CalterelEngine.MeshAnimator>().CurrentFrame);
			// Eleven more frames, 31 after DryDish was sent, and the host is back in Idle.
			Play.Run("wait 11");
			Assert.Equal(S.Idle, Host.State);
			var text = Play.Run("send Guests/Guest HighFive", "send Hosts/Host HighFive", "wait 14");
			// After 14 frames both friends' markers meet at world (0, -50); the burst sits one
			// unit nearer the camera, at z -1.
			var meet = new Vector3(0, -50, 0);
			Assert.Equal(meet, Guest.HighFiveMarker.position);
			Assert.Equal(meet, Host.HighFiveMarker.position);
			Assert.Equal(meet - Vector3.forward, GameObject.Find("HighFiveBurst").transform.position);
			Assert.True(GameObject.Find("HighFiveBurst").GetComponent<CalterelEngine.MeshAnimator>().IsPlaying);
			Assert.Contains("sound: Clap", text);
		}

		[Fact]
		public void DishLosesInterestAfter300Frames() {
			// Three hundred frames of looking still leave the guest in Look; within 10 more it
			// goes LookOut then Idle.
			Play.Scene("dishes", "wait 1", "send Guests/Guest LookAtDish @Dish", "wait 300");
			Assert.Equal(S.Look, Guest.State);
			Assert.Equal("Look LookOut Idle", Track(Guest, 10));
			Assert.Null(Guest.Face.Target);
			// The same dish again keeps its count: only a glance.
			Play.Run("send Guests/Guest LookAtDish @Dish");
			// A second LookAtDish at the same dish passes from LookIn straight to LookOut without
			// reaching Look.
			Assert.Equal("LookIn LookOut Idle", Track(Guest, 10));
		}
	}
}
