/*
 * Plays the plant scene: a water can lifted by touch tilts with its height, sprays drops that grow
 * a plant through stages by hit count, and the two PlantWatcher friends look, giggle when sprayed,
 * say ooh, and finally wave before the scene changes. Water skips the can and calls the plant's
 * Water directly, capturing what it prints, so a test can reach exact drop counts. Frames, read
 * after an Until, measures how long a state took to arrive. Guest, Host, Can and Plant are looked
 * up on every read so each follows the freshly loaded scene.
 */
using System;
using System.IO;
using UnityEngine;
using Xunit;
using static Friends.Tests.Play;
using S = PlantWatcher.States;

namespace Friends.Tests {
	public class PlantTests {
		/// <summary>
		/// Checks both can coordinates to within 0.05.
		/// </summary>
		static void At(float x, float y, PlantWaterCan can) {
			Near(x, can.Position.x, 0.05f);
			Near(y, can.Position.y, 0.05f);
		}

		static PlantWatcher Guest { get { return Get<PlantWatcher>("Guests/Guest"); } }
		static PlantWatcher Host { get { return Get<PlantWatcher>("Hosts/Host"); } }
		static PlantWaterCan Can { get { return Get<PlantWaterCan>("WaterCan"); } }
		// The plant the stash chose.
		static Plant Plant { get { return UnityEngine.Object.FindObjectOfType<Plant>(); } }

		// Drops straight onto the plant; returns what that printed.
		static string Water(Plant plant, int drops) {
			var old = Console.Out;
			var text = new StringWriter();
			Console.SetOut(text);
			// Each call passes null as the drop; the console is restored in finally so a throwing
			// call does not leave output redirected.
			try { for (int i = 0; i < drops; i++) plant.Water(null); } finally { Console.SetOut(old); }
			return text.ToString();
		}

		[Fact]
		public void Job23_CanTiltsAsItRisesSpraysAndFallsBackWithASquish() {
			Play.Scene("plant", "wait 1");
			var can = Can;
			var plant = Plant;
			// Halfway from its start (-300) to the watering height (-150): half tilted, no spray.
			var text = Play.Run("touch 402 159", "wait 60");
			Assert.Contains("sound: Grab (Grab)", text);
			Near(40, can.Rotation, 0.5f);
			Assert.Equal(0, plant.HitCount);
			// At world y -60, above the watering height, the can is fully tilted at 80 and hits
			// the plant.
			Play.Run("touch 402 324", "wait 30");
			Near(80, can.Rotation, 0.5f);
			int hits = plant.HitCount;
			Assert.True(hits > 0);
			Play.Run("wait 70");
			// Seventy frames more add exactly 20 hits.
			Assert.Equal(hits + 20, plant.HitCount);
			text = Play.Run("release", "wait 40");
			Assert.Contains("sound: Land (Land)", text);
			// On landing the can is squished wider than 1; 40 frames later it is back at (-110,
			// -300), unscaled and upright.
			Assert.True(can.transform.localScale.x > 1);
			Play.Run("wait 40");
			At(-110, -300, can);
			Assert.Equal(Vector3.one, can.transform.localScale);
			Assert.Equal(0, can.Rotation);
		}

		[Fact]
		public void CanBelowTheFloorIsTossedUpAndOffScreenComesBack() {
			Play.Scene("plant", "wait 1");
			var can = Can;
			// Held low it never tilts, yet it lets go once 20 drops' time has passed.
			Play.Run("touch 402 10", "wait 1", "release", "wait 19");
			// Still held 20 frames after the touch, let go within the next 3, with the Reappear
			// sound.
			Assert.True(can.IsGrabbed);
			var text = Play.Run("wait 3");
			Assert.False(can.IsGrabbed);
			Assert.Contains("sound: Reappear", text);
			var top = can.Position.y;
			// Tracks the highest point of the toss until the can is falling and just above -301;
			// the peak lands between 25 and 45 above the floor.
			Until(() => { top = Math.Max(top, can.Position.y); return !can.IsAboveFloor && can.Velocity.y <= 0 && can.Position.y > -301; });
			Assert.InRange(top, -275, -255);
			Play.Run("wait 60");
			Near(-300, can.Position.y, 0.05f);
			// Let go off the right edge: it falls out of sight and comes back to its start.
			text = Play.Run("touch 1150 100", "wait 40", "release", "wait 120");
			Assert.Contains("sound: Reappear", text);
			Assert.Contains("sound: Land", text);
			At(150, -300, can);
		}

		[Fact]
		public void Job24_WateredPlantGrowsAndTheWatchersSayOoh() {
			Play.Scene("plant", "wait 1");
			var plant = Plant;
			// Held at spray height for 400 frames, the plant grows to Large with one rustle per
			// growth, one sparkle and two oohs, and the sparkle keeps playing.
			var text = Play.Run("touch 402 324", "wait 400");
			Assert.Equal(Plant.States.Large, plant.State);
			Assert.Equal(3, text.Split("sound: Rustle").Length - 1);
			Assert.Contains("sound: Sparkle (Sparkle)", text);
			Assert.Equal(2, text.Split("sound: Ooh").Length - 1);
			Assert.True(plant.Sparkle.gameObject.activeInHierarchy);
			Assert.True(plant.Sparkle.IsPlaying);
		}

		[Fact]
		public void PlantGrowsAt20And60And100DropsAndTheWatchersLook() {
			Play.Scene("plant", "wait 1");
			var plant = Plant;
			var guest = Guest;
			// Nineteen drops leave the plant still; the 20th starts its animation and rustle,
			// though the guest stays Idle 10 frames later.
			Water(plant, 19);
			Play.Run("wait 5");
			Assert.False(plant.Animator.IsPlaying);
			var text = Water(plant, 1) + Play.Run("wait 10");
			Assert.True(plant.Animator.IsPlaying);
			Assert.Contains("sound: Rustle", text);
			Assert.Equal(S.Idle, guest.State);
			// 0.3 s later the watchers look at the plant, for 90 frames.
			Play.Run("wait 10");
			Assert.Equal(S.LookIn, guest.State);
			Assert.Same(plant.Transform, guest.Face.Target);
			Until(() => guest.State == S.LookOut);
			// Frames counts from the LookIn check to LookOut.
			Assert.Equal(96, Frames);
			// 20 + 39 = 59 drops stay Small; the 60th makes it Medium without sparkle; 60 + 39 + 1
			// = 100 makes it Large and turns the sparkle on.
			Water(plant, 39);
			Assert.Equal(Plant.States.Small, plant.State);
			Water(plant, 1);
			Assert.Equal(Plant.States.Medium, plant.State);
			Assert.False(plant.Sparkle.gameObject.activeSelf);
			Water(plant, 39);
			text = Water(plant, 1);
			Assert.Equal(Plant.States.Large, plant.State);
			Assert.Contains("sound: Sparkle", text);
			Assert.True(plant.Sparkle.gameObject.activeSelf);
			// Once grown it keeps playing its loop from LoopFrame.
			Play.Run("wait 60");
			Assert.True(plant.Animator.IsPlaying);
			Assert.True(plant.Animator.CurrentFrame >= plant.LoopFrame);
			Assert.Equal(S.Idle, guest.State);
		}

		[Fact]
		public void Job25_SprayedWatcherGiggles() {
			Play.Scene("plant", "wait 1");
			var host = Host;
			// Screen (952, 384) is world (440, 0); holding the can there sprays the host, who
			// giggles while the guest only looks.
			var text = Play.Run("touch 952 384", "wait 60");
			Assert.Equal(S.Spray, host.State);
			Assert.Contains("sound: Giggle", text);
			Assert.True(host.SprayCollider.gameObject.activeSelf);
			Assert.Equal(S.Look, Guest.State);
			// Moving the can to the middle stops the spray: the host leaves Spray within 30 frames
			// through SprayOut and returns to Look within 10 more.
			Play.Run("touch 512 384");
			Until(() => host.State != S.Spray, 30);
			Assert.Equal(S.SprayOut, host.State);
			Until(() => host.State == S.Look, 10);
		}

		[Fact]
		public void Job26_AfterTheLargePlantTheWatchersWaveAndTheHomeButtonLeaves() {
			Play.Scene("plant", "wait 1");
			var can = Can;
			// A hundred direct drops make the plant Large; the guest reaches GoodbyeIn within 600
			// frames and the host 30 frames after.
			var text = Water(Plant, 100) + Until(() => Guest.State == S.GoodbyeIn, 600);
			text += Until(() => Host.State == S.GoodbyeIn);
			Assert.Equal(30, Frames);
			// Once the can's touch area is off, a touch on it no longer grabs it.
			text += Until(() => !can.TouchArea.enabled);
			Play.Run("touch 402 324", "wait 1");
			Assert.False(can.IsGrabbed);
			// The curtain takes 1 s: 60 frames after the host's goodbye ended.
			text += Until(() => !can);
			Assert.Equal(59, Frames);
			Assert.Contains("Loading scene: WorldScene", text);
			// Two Bye sounds are printed before the can is gone with the scene.
			Assert.Equal(2, text.Split("sound: Bye").Length - 1);
		}

		[Fact]
		public void GoodbyeWaitsUntilBothWatchersAreIdle() {
			// A single drop reaction sent straight to the host, without the can.
			const string spray = "send Hosts/Host ReactToWaterDrop @WaterDrops/Drop";
			Play.Scene("plant", "wait 1");
			var guest = Guest;
			var host = Host;
			Water(Plant, 100);
			Until(() => host.State == S.Ooh, 30);
			// A drop does not cut an Ooh short.
			Play.Run(spray, "wait 1");
			Assert.Equal(S.Ooh, host.State);
			Until(() => host.State == S.Idle, 10);
			// Forty drops 5 frames apart keep the host spraying for 200 frames while the guest
			// idles, and no goodbye starts meanwhile.
			for (int i = 0; i < 40; i++) Play.Run(spray, "wait 5");
			Assert.Equal(S.Spray, host.State);
			Assert.Equal(S.Idle, guest.State);
			// Both idle again: the guest waves once more than 2 s have passed.
			Until(() => host.State == S.Idle, 40);
			Until(() => guest.State == S.GoodbyeIn);
			// From the host's return to Idle the guest waits 121 frames, one more than 2 s at 60
			// frames a second.
			Assert.Equal(121, Frames);
		}
	}
}
