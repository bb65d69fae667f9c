/*
 * Plays the food scene: items dragged by touch are tossed, land and rest, items let go at a
 * watching friend's mouth are eaten into crumbs, a held cup makes its owner drink, and once all
 * food is gone the friends burp, laugh and the scene changes. Touches are screen points whose
 * world position is the point minus (512, 384). Carry builds the command list for a drag, and
 * Count matches whole printed lines. Tests read the printed "sound: Name (Source)" lines and each
 * FoodEater's state, using Until to run frames up to a budget until a condition holds.
 */
using System;
using System.Linq;
using CalterelTouch;
using UnityEngine;
using Xunit;
using static Friends.Tests.Play;
using States = FoodEater.States;

namespace Friends.Tests {
	// Screen points (world + (512, 384)): item centres, the friends' mouths, a spot past the table's right edge.
	public class FoodTests {
		/// <summary>
		/// Apple's "512 269" is world (0, -115), the same y the apple rests at after a toss;
		/// GuestMouth is world (-260, 100) and HostMouth (260, 100).
		/// </summary>
		const string Sandwich = "432 264", Apple = "512 269", Cookie = "632 244", GuestCup = "172 274";
		const string GuestMouth = "252 484", HostMouth = "772 484", PastEdge = "960 500";

		static FoodEater Guest { get { return Get<FoodEater>("Guests/Guest"); } }
		static FoodEater Host { get { return Get<FoodEater>("Hosts/Host"); } }

		// A child's carry: finger on the item, to the spot, held while the item catches up, lifted.
		static string[] Carry(string from, string to, int hold = 30) {
			// The first 2-frame wait lets the grab register before the finger moves; the hold, 30
			// frames unless given, gives the item time to reach the target before the release.
			return new[] { "touch " + from, "wait 2", "touch " + to, "wait " + hold, "release" };
		}

		/// <summary>
		/// Lines are trimmed so a carriage return does not spoil the match, and only whole lines
		/// count, so a longer line that contains the text is not counted.
		/// </summary>
		static int Count(string text, string line) { return text.Split('\n').Count(l => l.Trim() == line); }

		[Fact]
		public void Job12_DraggedItemIsTossedLandsAndRests() {
			var text = Play.Scene("food", "wait 2", "touch " + Apple, "wait 2");
			var apple = Get<FoodItem>("Food/Apple");
			Assert.Contains("sound: Grab (Grab)", text);
			Assert.True(apple.IsBouncing);
			Assert.Equal(1, apple.Position.z); // one ahead of the cookie, the front item
			// Screen (600, 400) is world (88, 16); thirty frames later the apple has caught up
			// with the finger.
			Play.Run("touch 600 400", "wait 30");
			Near(88, apple.Position.x, 1);
			Near(16, apple.Position.y, 1);
			// A 20-pixel move one frame before the release gives the apple the speed it is tossed
			// with.
			Play.Run("touch 620 400", "wait 1", "release", "wait 1");
			Assert.Equal(ActivityItem.STATE_FREE, apple.State);
			Assert.Equal(5, apple.Position.z);
			// Until returns what the frames printed, so the Land sound must come by the frame the
			// squish starts.
			Assert.Contains("sound: Land (Land)", Until(() => apple.IsSquishing));
			float x = apple.Position.x;
			Play.Run("wait 60");
			// After 60 frames the apple rests at y -115, has slid on more than 5 to the right of
			// where it landed, and its squish is over at scale 1.
			Near(-115, apple.Position.y);
			Assert.True(apple.Position.x > x + 5, "slides on");
			Assert.Equal(Vector3.one, apple.transform.localScale);
		}

		[Fact]
		public void Job13_FoodAtAWatchingMouthIsEatenIntoCrumbs() {
			// Held 30 frames at the guest's mouth, the apple makes both friends watch it.
			Play.Scene("food", "wait 2", "touch " + Apple, "wait 2", "touch " + GuestMouth, "wait 30");
			var apple = Get<FoodItem>("Food/Apple");
			Assert.Equal(States.WatchFood, Guest.State);
			Assert.Equal(States.WatchFood, Host.State);
			Assert.Same(apple.transform, Guest.Face.Target);
			Near(72, Guest.Face.transform.localPosition.y, 0.1f); // looks down at the food
			// Two frames after the release the apple is feeding and the guest has begun EatIn.
			Play.Run("release", "wait 2");
			Assert.Equal(FoodItem.STATE_FEEDING, apple.State);
			Assert.Equal(States.EatIn, Guest.State);
			// When the apple goes inactive it is scaled to 0.8, holds the guest's food hole, and
			// eight red crumbs are active under the stash.
			Until(() => !apple.gameObject.activeSelf, 30);
			Assert.Same(Guest.FoodHole, apple.FoodHole);
			Assert.Equal(0.8f, apple.transform.localScale.x, 3);
			var crumbs = Get<FoodCrumbStash>("CrumbStash").GetComponentsInChildren<FoodCrumb>();
			Assert.Equal(8, crumbs.Length);
			Assert.All(crumbs, c => Assert.Equal(Color.red, c.Color));
			// Chomp is printed before the guest is back in Idle, within 40 frames.
			Assert.Contains("sound: Chomp (AudioManager)", Until(() => Guest.State == States.Idle, 40));
			Assert.Equal(States.Idle, Host.State);
			Play.Run("wait 60");
			// After 60 more frames no crumb is active and the stash's Pool object holds 16
			// children.
			Assert.Empty(Get<FoodCrumbStash>("CrumbStash").GetComponentsInChildren<FoodCrumb>());
			Assert.Equal(16, GameObject.Find("CrumbStash").transform.Find("Pool").childCount);
		}

		[Fact]
		public void Job14_HoldingTheDrinkMakesItsOwnerDrink() {
			// Twenty frames of touching the guest's cup: the guest drinks while the host stays
			// idle, and slurp volume and straw fill are partway, between 0.1 and 0.9.
			var text = Play.Scene("food", "wait 2", "touch " + GuestCup, "wait 20");
			var drink = Get<Drink>("Food/GuestDrink");
			var slurp = drink.GetComponent<AudioSource>();
			Assert.Equal(States.Drink, Guest.State);
			Assert.Equal(States.Idle, Host.State);
			Assert.Contains("sound: Slurp (GuestDrink)", text);
			Assert.InRange(slurp.volume, 0.1f, 0.9f);
			Assert.InRange(drink.StrawLiquidScale, 0.1f, 0.9f);
			// By 40 frames both have reached 1 and the liquid has dropped below local y 15.
			Play.Run("wait 20");
			Assert.Equal(1, slurp.volume);
			Assert.Equal(1, drink.StrawLiquidScale);
			Assert.True(drink.Liquid.localPosition.y < 15);
			// Let go after some 30 frames of drinking: the drink goes on to its 60 frames.
			Play.Run("release", "wait 25");
			Assert.Equal(States.Drink, Guest.State);
			// DrinkOut comes within 10 frames after the 25 checked above.
			Until(() => Guest.State == States.DrinkOut, 10);
			// Twenty frames later the slurp is silent and stopped, the straw is empty and the
			// guest is Idle.
			Play.Run("wait 20");
			Assert.Equal(0, slurp.volume);
			Assert.False(slurp.isPlaying);
			Assert.Equal(0, drink.StrawLiquidScale);
			Assert.Equal(States.Idle, Guest.State);
		}

		[Fact]
		public void Job15_AllFoodEatenTheFriendsBurpLaughAndLeave() {
			var text = Play.Scene("food", "wait 2");
			// Sandwich to the guest, apple to the host, cookie to the guest, with 60 frames
			// between carries.
			text += Play.Run(Carry(Sandwich, GuestMouth).Concat(new[] { "wait 60" }).Concat(Carry(Apple, HostMouth))
				.Concat(new[] { "wait 60" }).Concat(Carry(Cookie, GuestMouth)).ToArray());
			// Both burps must be over by the time the guest starts laughing.
			text += Until(() => Guest.State == States.Laugh);
			Assert.True(Guest.IsFinishedBurp && Host.IsFinishedBurp, "the laugh waits for both burps");
			text += Until(() => Guest.IsFinishedLaugh && Host.IsFinishedLaugh);
			// Each friend burps and laughs once, and the first burp is printed before the first
			// laugh.
			Assert.Equal(2, Count(text, "sound: Burp (AudioManager)"));
			Assert.Equal(2, Count(text, "sound: Laugh (AudioManager)"));
			Assert.True(text.IndexOf("sound: Burp") < text.IndexOf("sound: Laugh"));
			// At the end every touch area in the scene is off, so no item can be picked up again.
			Assert.All(UnityEngine.Object.FindObjectsOfType<TouchArea>(), a => Assert.False(a.enabled));
			// The scene change is printed within 61 frames of both laughs ending.
			Assert.Contains("Loading scene: WorldScene", Play.Run("wait 61"));
		}

		[Fact]
		public void Job16_FoodPastTheTableEdgeFallsAwayAndIsGone() {
			Play.Scene("food", "wait 2");
			// Screen (960, 500) is world (448, 116), past the table's right edge; the cookie is
			// held there 20 frames and let go.
			Play.Run(Carry(Cookie, PastEdge, 20));
			var cookie = Get<FoodItem>("Food/Cookie");
			// Within 80 frames it has dropped below y -384, the bottom of the 768-high view, and
			// gone inactive without being eaten.
			Until(() => !cookie.gameObject.activeSelf, 80);
			Assert.True(cookie.Position.y < -384);
			Assert.Equal(ActivityItem.STATE_FREE, cookie.State);
			// The host no longer looks at it or counts it as food in play, and no crumbs were
			// made.
			Assert.Null(Host.Face.Target);
			Assert.Empty(Host.FoodInPlay);
			Assert.Empty(Get<FoodCrumbStash>("CrumbStash").GetComponentsInChildren<FoodCrumb>());
			Until(() => Guest.State == States.Idle && Host.State == States.Idle, 20);
		}

		[Fact]
		public void Job17_LastTouchedGoesFrontOfItsGroupAndTakesTouchesFirst() {
			Play.Scene("food", "wait 2");
			// The sandwich is lifted 36 and held 10 frames, then given 40 frames to land and
			// settle.
			Play.Run(Carry(Sandwich, "432 300", 10).Concat(new[] { "wait 40" }).ToArray());
			// Lower z is nearer: the sandwich at 5 is now in front of the apple at 6.
			Assert.Equal(new[] { 5f, 6f, 2f, 10f, 11f }, new[] { "Sandwich", "Apple", "Cookie", "GuestDrink", "HostDrink" }
				.Select(n => GameObject.Find("Food/" + n).transform.position.z));
			// Touch priorities now put the sandwich's 1 above the apple's 0; both drinks stay at
			// -1.
			Assert.Equal(new[] { 1, 0, 2, -1, -1 }, new[] { "Sandwich", "Apple", "Cookie", "GuestDrink", "HostDrink" }
				.Select(n => Get<TouchArea>("Food/" + n).Priority));
			// Where the sandwich and the apple overlap, the sandwich (now in front) is taken.
			Play.Run("touch 482 264", "wait 2");
			Assert.Equal(ActivityItem.STATE_GRABBED, Get<FoodItem>("Food/Sandwich").State);
			Assert.Equal(ActivityItem.STATE_FREE, Get<FoodItem>("Food/Apple").State);
		}

		[Fact]
		public void FoodLetGoBelowTheTableTopIsTossedUpOntoIt() {
			// The apple is held at world y -184, below the table top, for 30 frames and let go.
			Play.Scene("food", "wait 2", "touch " + Apple, "wait 2", "touch 512 200", "wait 30", "release", "wait 1");
			var apple = Get<FoodItem>("Food/Apple");
			// Bottom 69 under the table top: flung to clear it by 20; the front depth stays until it lands.
			Near(Mathf.Sqrt(2 * 0.5f * (69 + 20)), apple.Velocity.y, 0.1f);
			Assert.Equal(1, apple.Position.z);
			Assert.Contains("sound: Land (Land)", Until(() => apple.IsSquishing));
			// The depth changes from the front value 1 to the resting 5 only once it lands.
			Assert.Equal(5, apple.Position.z);
			Play.Run("wait 60");
			Near(-115, apple.Position.y);
		}

		[Fact]
		public void MouthsTakeOnlySlowFoodWithinTheirRadius() {
			// Let go 70 beside the mouth (radius 65): it falls past.
			Play.Scene("food", "wait 2");
			// Screen (322, 484) is world (-190, 100), 70 to the right of the guest's mouth at
			// -260.
			Play.Run(Carry(Apple, "322 484"));
			var apple = Get<FoodItem>("Food/Apple");
			Assert.Contains("sound: Land (Land)", Until(() => apple.IsSquishing));
			Assert.True(apple.gameObject.activeSelf);
			// The guest, who watched the apple pass, goes back to Idle within 20 frames.
			Until(() => Guest.State == States.Idle, 20);
			// Flung down through the mouth at 30 a frame (limit 15): it flies through.
			Play.Scene("food", "wait 2", "touch " + Apple, "wait 2", "touch 252 564", "wait 30", "touch 252 414", "wait 1", "release");
			// The scene was reloaded, so the apple is looked up again.
			apple = Get<FoodItem>("Food/Apple");
			Assert.Contains("sound: Land (Land)", Until(() => apple.IsSquishing));
			Assert.Equal(ActivityItem.STATE_FREE, apple.State);
			Until(() => Guest.State == States.Idle, 20);
		}

		[Fact]
		public void DrinkingLastsWhileHeldEmptiesTheCupAndWaitsForTheChewing() {
			// After 260 frames of holding the cup the guest is still drinking though the cup is
			// empty: the straw liquid is at its top, scaled to 0, and turned 180 degrees.
			Play.Scene("food", "wait 2", "touch " + GuestCup, "wait 260");
			var drink = Get<Drink>("Food/GuestDrink");
			Assert.Equal(States.Drink, Guest.State);
			Assert.True(drink.IsEmpty);
			Assert.Equal(0, drink.StrawLiquidScale);
			Assert.Equal(drink.StrawLiquidTop.position, drink.StrawLiquid.position);
			Near(180, drink.StrawLiquid.localEulerAngles.z);
			Play.Run("release", "wait 1");
			// DrinkOut comes on the first frame after the release.
			Until(() => Guest.State == States.DrinkOut, 1);
			// The cup taken while the guest chews: the drink starts only after the chewing's frame 10.
			Play.Scene("food", "wait 2");
			// Twelve frames after the apple is let go at the guest's mouth, the cup is touched and
			// held 2 frames while the guest still chews.
			Play.Run(Carry(Apple, GuestMouth).Concat(new[] { "wait 12", "touch " + GuestCup, "wait 2" }).ToArray());
			Assert.Equal(States.Eat, Guest.State);
			Until(() => Guest.State != States.Eat, 20);
			Assert.Equal(States.DrinkIn, Guest.State);
			// When chewing ends DrinkIn starts at once, and the Eat animator stood between indices
			// 11 and 18 at that point.
			Assert.InRange(Guest.MeshSet.FindAnimator("Eat").CurrentIndex, 11, 18);
		}

		[Fact]
		public void OnlyFriendsWhoAteOrDrankBurpThenBothLaugh() {
			// Every item is carried past the edge, 5 frames apart, so no friend eats anything.
			var dropAll = Carry(Cookie, PastEdge, 20).Concat(new[] { "wait 5" }).Concat(Carry(Apple, PastEdge, 20))
				.Concat(new[] { "wait 5" }).Concat(Carry(Sandwich, PastEdge, 20)).ToArray();
			var text = Play.Scene("food", "wait 2") + Play.Run(dropAll);
			text += Until(() => Guest.IsFinishedLaugh && Host.IsFinishedLaugh);
			// With nothing eaten or drunk no burp is printed, yet both friends still laugh and the
			// scene changes 61 frames later.
			Assert.DoesNotContain("Burp", text);
			Assert.Equal(2, Count(text, "sound: Laugh (AudioManager)"));
			Assert.Contains("Loading scene: WorldScene", Play.Run("wait 61"));
			// The guest drank first: the guest alone burps, then both laugh.
			text = Play.Scene("food", "wait 2", "touch " + GuestCup, "wait 20", "release", "wait 80") + Play.Run(dropAll);
			text += Until(() => Guest.IsFinishedLaugh && Host.IsFinishedLaugh);
			Assert.Equal(1, Count(text, "sound: Burp (AudioManager)"));
			Assert.True(Guest.IsFinishedBurp && !Host.IsFinishedBurp);
			Assert.True(text.IndexOf("sound: Burp") < text.IndexOf("sound: Laugh"));
			Assert.Equal(2, Count(text, "sound: Laugh (AudioManager)"));
		}
	}
}
