using CalterelDebug;
using CalterelEngine;
using CalterelTouch;
using Friends.Bubble;
using Friends.Buttons;
using UnityEngine;
using B = Example.Build;

namespace Example {
	/// <summary>
	/// The bubbles: the scene controller (camera beneath it) with the table bounds, the wand with its
	/// loop, pop sound and bubble pool, the bubble prefab, the guest and host under their hero-type
	/// parents with mouths, blow positions, faces and clips, the touch dispatcher, the home button,
	/// the curtain and the Dev UI.
	/// </summary>
	public static class BubbleScene {
		public static void Build() {
			var scene = B.Obj("BubbleSceneController");
			B.Camera("Main Camera", scene.transform);
			var wandTarget = B.Obj("WandTarget", null, 0, -100);
			B.Add<BubbleSceneController>(scene, c => {
				B.Set(c, "m_InactivityTimeout", 5f);
				B.Set(c, "m_MinimumActionCount", 1);
				B.Set(c, "m_TableCollisionBounds", new Bounds(new Vector3(0, -334, 0), new Vector3(1024, 100, 10)));
				B.Set(c, "m_DefaultAutoMoveTarget", wandTarget);
				B.Set(c, "m_OffscreenMinY", -434f);
			});
			B.Art(B.Obj("Table", null, 0, -334, 5), 1024, 100);

			// A bubble: 60 points across at scale 1, a shine kept upright, a kinematic body until it breaks off.
			var bubble = B.Prefab("Bubble");
			B.Art(bubble, 60, 60);
			var shine = B.Obj("Shine", bubble.transform, -12, 12, -0.01f);
			B.Art(shine, 16, 16);
			B.Add<Rigidbody2D>(bubble, r => r.isKinematic = true);
			B.Add<Bubble>(bubble, b => { B.Set(b, "m_maxDurationRange", new Vector2(10, 20)); B.Set(b, "m_CounterRotateObject", shine); });
			var pool = B.Add<GameObjectPool>(B.Obj("BubblePool"), p => B.Set(p, "m_Prefab", bubble));

			var wand = B.Obj("Wand", null, 0, -230, -1);
			B.Art(wand, 20, 160);
			B.Obj("LoopCenter", wand.transform, 0, 110);
			var sounds = B.Add<SoundSet>(B.Obj("Sounds", wand.transform)).transform;
			B.Sound(sounds, "Pop", 0.3f);
			B.Add<BubbleWand>(wand, w => B.Set(w, "m_BubblePool", pool));

			Friend("Guests", ActivateChildByHeroName.HeroTypes.Guest, -300, 1);
			Friend("Hosts", ActivateChildByHeroName.HeroTypes.Host, 300, -1);

			B.Add<TouchDispatcher>(B.Obj("TouchDispatcher"));
			B.Art(B.Add<HomeButtonFriends>(B.Obj("HomeButton", null, -462, 334)).gameObject, 80, 80);
			B.Add<CurtainCallToScene>(B.Obj("Curtain"));
			B.Add<DevUI>(B.Obj("DevUI"));
		}

		// A friend: the hero-type parent, the character with its collider, clips, face, mouth and
		// blow position (in front of the mouth, toward the middle: side 1 faces right).
		static void Friend(string parent, ActivateChildByHeroName.HeroTypes type, float x, float side) {
			var root = B.Add<ActivateChildByHeroName>(B.Obj(parent), a => a.HeroType = type).transform;
			var friend = B.Obj(type.ToString(), root, x, -100, 2);
			B.Add<BoxCollider2D>(friend, c => c.size = new Vector2(200, 300));
			B.Add<MeshAnimatorDelegate>(friend);
			var set = B.Add<MeshSet>(B.Obj("MeshSet", friend.transform)).transform;
			Clip(set, "Idle", 30, true);
			Clip(set, "IdleToPuppet", 8, false);
			Clip(set, "Puppet", 30, true);
			Clip(set, "PuppetToIdle", 8, false);
			Clip(set, "Celebrate", 40, false);
			Clip(set, "Laugh", 40, false);
			Clip(set, "Ooh", 30, false);
			Clip(set, "BlowIn", 10, false);
			Clip(set, "BlowHold", 20, true);
			Clip(set, "BlowOut", 15, false);
			Clip(set, "GoodbyeIn", 40, false);
			Clip(set, "GoodbyeLoop", 30, true);
			Clip(set, "HighFive", 25, false);
			if (type == ActivateChildByHeroName.HeroTypes.Host) Clip(set, "HighFiveFx", 20, false);
			var face = B.Obj("Face", friend.transform, 0, 60, -0.5f);
			B.Art(face, 120, 100);
			B.Add<TargetTrackingFace>(face, f => f.Distance = 10);
			var mouth = B.Obj("Mouth", friend.transform, 20 * side, 40);
			var blow = B.Obj("BlowPosition", friend.transform, 90 * side, 40);
			B.Add<BubbleCharacter>(friend, c => { B.Set(c, "m_Mouth", mouth); B.Set(c, "m_BlowPosition", blow); });
		}

		static void Clip(Transform set, string name, int frames, bool loop) {
			var go = B.Obj(name, set);
			B.Add<MeshAnimator>(go, a => { a.FrameCount = frames; a.Loop = loop; });
			B.Art(go, 200, 300).enabled = false;
		}
	}
}
