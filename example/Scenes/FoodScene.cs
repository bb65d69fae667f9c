using CalterelAudio;
using CalterelEngine;
using CalterelTouch;
using Friends.Buttons;
using UnityEngine;
using B = Example.Build;

namespace Example {
	/// <summary>
	/// Food: a table with its edges, the crumb stash, three foods and the two drinks under the item
	/// controller, the guest and the host (mesh sets, faces, mouths), the home button and the curtain.
	/// The table top is at y -150; screen point = world + (512, 384).
	/// </summary>
	public static class FoodScene {
		// Each clip the eaters play, its frame count, and whether it loops.
		static readonly string[] Clips = { "Idle", "IdleExtra", "DrinkIn", "Drink", "DrinkOut", "EatIn", "Eat", "WatchFoodIn", "WatchFood", "WatchFoodOut", "Burp", "Laugh" };
		static readonly int[] Frames = { 20, 20, 10, 30, 10, 8, 20, 8, 30, 8, 30, 40 };

		public static void Build() {
			B.Camera();
			B.Add<TouchDispatcher>(B.Obj("TouchDispatcher"));
			B.Add<AudioManager>(B.Obj("AudioManager"));

			var table = B.Add<ActivityItemTable>(B.Obj("Table", null, 0, -165, 20)).transform;
			B.Art(table.gameObject, 800, 30);
			B.Obj("LeftEdge", table, -400, 0);
			B.Obj("RightEdge", table, 400, 0);

			var stash = B.Add<FoodCrumbStash>(B.Obj("CrumbStash")).transform;
			var pool = B.Obj("Pool", stash).transform;
			for (int i = 0; i < 16; i++) B.Art(B.Add<FoodCrumb>(B.Obj("Crumb", pool)).gameObject, 1, 1, new Material("Crumb"));

			Friend("Guests", "Guest", -260);
			Friend("Hosts", "Host", 260);

			var food = B.Add<FoodItemController>(B.Obj("Food")).transform;
			Food(food, "Sandwich", -80, 120, 60, 6, 1, new Color(0.9f, 0.7f, 0.4f));
			Food(food, "Apple", 0, 70, 70, 5, 1, Color.red);
			Food(food, "Cookie", 120, 60, 20, 2, 2, new Color(0.5f, 0.3f, 0.1f));
			Cup(food, "GuestDrink", Drink.Owners.Guests, -340, 10);
			Cup(food, "HostDrink", Drink.Owners.Hosts, 340, 11);

			B.Art(B.Add<HomeButtonFriends>(B.Obj("HomeButton", null, -460, 330)).gameObject, 80, 80);
			B.Add<CurtainCallToScene>(B.Obj("Curtain"));
		}

		// A friend under its owner's object (Drink finds its drinker by that name) at z 50, behind the table.
		static void Friend(string owner, string name, float x) {
			var hero = B.Add<FoodEater>(B.Obj(name, B.Obj(owner, null, x, 80, 50).transform)).transform;
			var body = B.Add<MeshSet>(B.Obj("Body", hero)).transform;
			for (int i = 0; i < Clips.Length; i++) {
				var clip = B.Obj(Clips[i], body);
				B.Art(clip, 200, 300);
				B.Add<MeshAnimator>(clip, a => {
					a.FrameCount = Frames[i];
					a.Loop = Clips[i] == "Drink" || Clips[i] == "WatchFood";
					var sound = Clips[i] == "Eat" ? "Chomp" : Clips[i] == "Burp" || Clips[i] == "Laugh" ? Clips[i] : null;
					if (sound != null) a.Animation = Voice(sound);
				});
			}
			B.Art(B.Add<TargetTrackingFace>(B.Obj("Face", hero, 0, 80), f => { f.Distance = 8; f.Response = 0.3f; }).gameObject, 120, 100);
			B.Add<FoodHole>(B.Obj("Mouth", hero, 0, 20));
		}

		// A clip's sound at its third frame, played through the AudioManager.
		static MeshAnimation Voice(string clip) {
			var animation = ScriptableObject.CreateInstance<MeshAnimation>();
			animation.Audio = new MeshAnimationAudio { Frames = new[] { 2 }, Clips = new[] { AudioClip.Create(clip, 22050, 1, 44100, false) } };
			return animation;
		}

		// Food resting on the table top (its rest height and depth), with its Grab and Land sounds.
		static void Food(Transform parent, string name, float x, float w, float h, float z, int group, Color crumbs) {
			var go = B.Obj(name, parent, x, -150 + h / 2, z);
			B.Art(go, w, h);
			B.Add<FoodItem>(go, f => { f.DepthGroup = group; f.RestoreToRestDepth = f.ReorderRestDepth = true; f.CrumbColor = crumbs; });
			var sounds = B.Add<SoundSet>(B.Obj("Sounds", go.transform)).transform;
			B.Sound(sounds, "Grab", 0.3f);
			B.Sound(sounds, "Land", 0.3f);
		}

		// A cup standing on the table (pivot at its bottom) with its liquid, straw and looping slurp.
		static void Cup(Transform parent, string name, Drink.Owners owner, float x, float z) {
			var go = B.Obj(name, parent, x, -150, z);
			var cup = go.transform;
			B.Art(B.Obj("Cup", cup, 0, 40), 60, 80);
			var liquid = B.Obj("Liquid", cup, 0, 15);
			B.Art(liquid, 50, 30);
			B.Obj("Top", liquid.transform, 0, 15);
			var straw = B.Obj("Straw", cup, 15, 100).transform;
			B.Art(B.Obj("Liquid", straw), 4, 60);
			B.Obj("LiquidTop", straw, 0, 30);
			B.Add<AudioSource>(go, s => { s.clip = AudioClip.Create("Slurp", 44100, 1, 44100, false); s.loop = true; });
			B.Add<Drink>(go, d => { d.Owner = owner; d.DepthGroup = 0; });
		}
	}
}
