using System;
using System.Linq;
using Friends.Bubble;
using UnityEngine;
using Xunit;
using static Friends.Tests.Play;
using CharacterState = Friends.Bubble.BubbleCharacter.BubbleCharacterState;
using State = Friends.Bubble.BubbleSceneController.BubbleSceneControllerState;

namespace Friends.Tests {
	public class BubbleTests {
		static BubbleSceneController Scene { get { return BubbleSceneController.Current; } }
		static BubbleWand Wand { get { return BubbleWand.Current; } }
		static BubbleCharacter Guest { get { return Scene.Guest; } }
		static BubbleCharacter Host { get { return Scene.Host; } }

		static string Clip(BubbleCharacter c) { return c.CurrentAnimator.name; }

		static string Tap(int frames) { return Play.Run("touch 512 200", "wait 1", "release", "wait " + frames); }

		// A bubble made in the loop with the wand held still at screen x, then let go.
		static Friends.Bubble.Bubble Make(int x) {
			Play.Run("touch " + x + " 300", "wait 40", "release", "wait 5");
			return Wand.ActiveBubbles.Last();
		}

		[Fact]
		public void Job36_TheWandMakesABubbleTheFriendsWatchAndAMoveLetsItGo() {
			Play.Scene("bubble", "wait 1", "touch 512 300", "wait 40");
			var bubble = Wand.Bubble;
			Assert.False(bubble.IsFree);
			Assert.Equal(Wand.LoopCenter.position, bubble.transform.position);
			foreach (var friend in new[] { Guest, Host }) {
				Assert.Equal(CharacterState.PuppetBubble, friend.State);
				Assert.Same(bubble.transform, friend.Face.Target);
				Assert.True(friend.Face.Enabled);
			}
			// A move of 40 points keeps it; a quick one of 100 breaks it off.
			Play.Run("touch 552 300", "wait 20");
			Assert.Same(bubble, Wand.Bubble);
			Play.Run("touch 652 300", "wait 2");
			Assert.True(bubble.IsFree);
			Assert.Null(Wand.Bubble);
			Assert.True(bubble.Rigidbody.velocity.x > 8);
			Play.Run("wait 20");
			Assert.True(bubble.transform.position.x > 2);
			Assert.NotEqual(1f, bubble.transform.localScale.x);
		}

		[Fact]
		public void BubblesPopAtTheEndOfTheirLifeOffScreenOrOnTheTable() {
			Play.Scene("bubble", "wait 1");
			Example.Build.Set(Scene, "m_MinimumActionCount", -1);
			var bubble = Make(512);
			bubble.Rigidbody.gravityScale = 0;
			Assert.Equal("", Play.Run("wait 590"));
			Assert.True(bubble.gameObject.activeSelf);
			Assert.Contains("sound: Pop", Play.Run("wait 620"));
			Assert.False(bubble.gameObject.activeSelf);
			Assert.Empty(Wand.ActiveBubbles);

			// Flung: gone once out of sight.
			Play.Run("touch 512 300", "wait 30");
			bubble = Wand.Bubble;
			Assert.Contains("sound: Pop", Play.Run("touch 900 300", "wait 2", "release", "wait 10"));
			Assert.False(bubble.gameObject.activeSelf);

			// On the table only after its first half second.
			Play.Run("wait 60");
			bubble = Make(512);
			bubble.transform.position = new Vector3(0, -3.2f, -1);
			Play.Run("wait 20");
			Assert.True(bubble.gameObject.activeSelf);
			Assert.Contains("sound: Pop", Play.Run("wait 15"));
		}

		[Fact]
		public void Job37_PoppingAFreeBubbleTheWatcherCelebratesTheOtherLaughs() {
			// One bubble let go at the left, one at the right; a third, flung off screen, pops, so each
			// friend turns to the bubble nearer its mouth.
			Play.Scene("bubble", "wait 1");
			var left = Make(312);
			var right = Make(712);
			Play.Run("touch 512 300", "wait 40", "touch 512 500", "wait 1", "release", "wait 40");
			Assert.Same(left.transform, Guest.Face.Target);
			Assert.Same(right.transform, Host.Face.Target);
			// The finger on it (1 unit: 100 points).
			var text = Play.Run("touch 312 " + (int)(left.transform.position.y * 100 + 384), "wait 1");
			// The touch went to the bubble, not the wand.
			Assert.Null(Wand.Touch);
			text += Play.Run("release", "wait 1");
			Assert.Contains("sound: Pop (Pop)", text);
			Assert.False(left.gameObject.activeSelf);
			Assert.Equal(new[] { right }, Wand.ActiveBubbles);
			Assert.Equal(CharacterState.Celebrate, Guest.State);
			Assert.Equal(CharacterState.Laugh, Host.State);
		}

		[Fact]
		public void FriendsWatchTheWandThenOnlyFreeBubbles() {
			Play.Scene("bubble", "wait 310");
			Assert.Equal(CharacterState.PuppetWand, Guest.State);
			Assert.Same(Wand.LoopCenter, Host.Face.Target);
			Play.Run("touch 512 300", "wait 40");
			Assert.Equal(CharacterState.PuppetBubble, Guest.State);
			// After a laugh the guest looks for a free bubble; the held one doesn't count.
			Play.Run("send Guests/Guest Laugh", "wait 45");
			Assert.Equal(CharacterState.Idle, Guest.State);
			Assert.Equal(CharacterState.PuppetBubble, Host.State);
		}

		[Fact]
		public void Job38_TheWandAtAMouthTheFriendBlowsTheOtherSaysOoh() {
			// The loop on the guest's blow position, world (-2.1, -0.6).
			Play.Scene("bubble", "wait 1", "touch 302 214");
			Until(() => Guest.State == CharacterState.Blow, 200);
			var bubble = Wand.Bubble;
			Assert.Equal("BlowIn", Clip(Guest));
			// Laughing is no reason to stop blowing.
			Play.Run("send Guests/Guest Laugh", "wait 1");
			Assert.Equal(CharacterState.Blow, Guest.State);
			Until(() => Clip(Guest) == "BlowHold", 200);
			Until(() => Clip(Guest) == "BlowOut", 200);
			Assert.True(bubble.IsFree);
			Assert.Equal(CharacterState.Ooh, Host.State);
			Assert.Same(bubble.transform, Host.Face.Target);
			Play.Run("release");
			Until(() => Guest.State == CharacterState.PuppetBubble, 200);
			Assert.Same(bubble.transform, Guest.Face.Target);
			Until(() => Host.State == CharacterState.PuppetBubble, 200);
			Assert.Same(bubble.transform, Host.Face.Target);
			// Blown well away from the mouth.
			Assert.True(bubble.transform.position.x > -1.6f);

			// Taken away mid-blow, the friend stops blowing.
			Play.Run("touch 302 214");
			Until(() => Clip(Guest) == "BlowIn", 200);
			Play.Run("release", "wait 2");
			Assert.Equal(CharacterState.Idle, Guest.State);
		}

		[Fact]
		public void Job39_AfterTheTimeoutGoodbyesThenTheBubblesGoAndTheHomeButtonLeaves() {
			Play.Scene("bubble", "wait 1");
			var bubble = Make(512);
			var gui = Play.Run("wait 236", "gui");
			foreach (var line in new[] { "Bubble Scene", "Timeout (5.0s)", "Min Actions To Timeout: 1", "Current Action Count: 1", "Time Since Last Action: 4.0s" })
				Assert.Contains(line, gui);
			Play.Run("wait 70");
			Assert.Equal(State.Exiting, Scene.State);
			Assert.Equal(CharacterState.Goodbye, Guest.State);
			Assert.NotEqual(CharacterState.Goodbye, Host.State);
			var text = Play.Run("wait 60");
			Assert.Equal(CharacterState.Goodbye, Host.State);
			text += Until(() => Scene.State == State.Exit, 200);
			Assert.False(bubble.gameObject.activeSelf);
			Assert.DoesNotContain("sound:", text);
			Play.Run("touch 512 300", "wait 10");
			Assert.Null(Wand.Bubble);
			Assert.Empty(Wand.ActiveBubbles);
			Assert.Contains("Loading scene: WorldScene", Play.Run("release", "wait 51"));
		}

		[Fact]
		public void InputDuringGoodbyeCancelsTheHostsTurnAndMinimumActionsGate() {
			Play.Scene("bubble", "wait 1");
			Tap(330);
			Assert.Equal(State.Exiting, Scene.State);
			Tap(1);
			Assert.Equal(State.Playing, Scene.State);
			Play.Run("wait 120");
			Assert.NotEqual(CharacterState.Goodbye, Host.State);
			// The guest's wave already begun is not undone.
			Assert.Equal(CharacterState.Goodbye, Guest.State);
			Play.Run("wait 200");
			Assert.Equal(State.Exiting, Scene.State);

			// A minimum of 0 needs no action; -1 never times out.
			Play.Scene("bubble", "wait 1");
			Example.Build.Set(Scene, "m_MinimumActionCount", 0);
			Play.Run("wait 310");
			Assert.Equal(State.Exiting, Scene.State);
			Play.Scene("bubble", "wait 1");
			Example.Build.Set(Scene, "m_MinimumActionCount", -1);
			Tap(400);
			Assert.Equal(State.Playing, Scene.State);
		}
	}
}
