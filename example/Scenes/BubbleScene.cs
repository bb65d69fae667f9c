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
			// 1 world unit = 100 screen points, the scale the scripts are written for.
			B.Camera("Main Camera", scene.transform).orthographicSize = 3.84f;
			var wandTarget = B.Obj("WandTarget", null, 0, -1);
			B.Add<BubbleSceneController>(scene, c => {
				B.Set(c, "m_InactivityTimeout", 5f);
				B.Set(c, "m_MinimumActionCount", 1);
				B.Set(c, "m_TableCollisionBounds", new Bounds(new Vector3(0, -3.34f, 0), new Vector3(10.24f, 1, 10)));
				B.Set(c, "m_DefaultAutoMoveTarget", wandTarget);
				B.Set(c, "m_OffscreenMinY", -4.34f);
			});
			B.Art(B.Obj("Table", null, 0, -3.34f, 5), 10.24f, 1);

			// A bubble: 0.6 across at scale 1 (the wand's radius 1), a shine kept upright, a kinematic body until
			// it breaks off, then slowed by the air and sinking slowly.
			var bubble = B.Prefab("Bubble");
			B.Art(bubble, 0.6f, 0.6f);
			var shine = B.Obj("Shine", bubble.transform, -0.12f, 0.12f, -0.01f);
			B.Art(shine, 0.16f, 0.16f);
			B.Add<Rigidbody2D>(bubble, r => { r.isKinematic = true; r.gravityScale = 0.02f; r.drag = 1; });
			B.Add<Bubble>(bubble, b => { B.Set(b, "m_maxDurationRange", new Vector2(10, 20)); B.Set(b, "m_CounterRotateObject", shine); });
			var pool = B.Add<GameObjectPool>(B.Obj("BubblePool"), p => B.Set(p, "m_Prefab", bubble));

			var wand = B.Obj("Wand", null, 0, -2.3f, -1);
			B.Art(wand, 0.2f, 1.6f);
			B.Obj("LoopCenter", wand.transform, 0, 1.1f);
			var sounds = B.Add<SoundSet>(B.Obj("Sounds", wand.transform)).transform;
			B.Sound(sounds, "Pop", 0.3f);
			B.Add<BubbleWand>(wand, w => B.Set(w, "m_BubblePool", pool));

			Friend("Guests", ActivateChildByHeroName.HeroTypes.Guest, -3, 1);
			Friend("Hosts", ActivateChildByHeroName.HeroTypes.Host, 3, -1);

			B.Add<TouchDispatcher>(B.Obj("TouchDispatcher"));
			B.Art(B.Add<HomeButtonFriends>(B.Obj("HomeButton", null, -4.62f, 3.34f)).gameObject, 0.8f, 0.8f);
			B.Add<CurtainCallToScene>(B.Obj("Curtain"));
			B.Add<DevUI>(B.Obj("DevUI"));
		}

		// A friend: the hero-type parent in place, the character at its origin (the high five lifts it from
		// there) with its collider, clips, face, mouth and blow position (in front of the mouth, toward
		// the middle: side 1 faces right).
		static void Friend(string parent, ActivateChildByHeroName.HeroTypes type, float x, float side) {
			var root = B.Add<ActivateChildByHeroName>(B.Obj(parent, null, x, -1, 2), a => a.HeroType = type).transform;
			var friend = B.Obj(type.ToString(), root);
			B.Add<BoxCollider2D>(friend, c => c.size = new Vector2(2, 3));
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
			var face = B.Obj("Face", friend.transform, 0, 0.6f, -0.5f);
			B.Art(face, 1.2f, 1);
			B.Add<TargetTrackingFace>(face, f => f.Distance = 0.1f);
			var mouth = B.Obj("Mouth", friend.transform, 0.2f * side, 0.4f);
			var blow = B.Obj("BlowPosition", friend.transform, 0.9f * side, 0.4f);
			B.Add<BubbleCharacter>(friend, c => { B.Set(c, "m_Mouth", mouth); B.Set(c, "m_BlowPosition", blow); });
		}

		static void Clip(Transform set, string name, int frames, bool loop) {
			var go = B.Obj(name, set);
			B.Add<MeshAnimator>(go, a => { a.FrameCount = frames; a.Loop = loop; });
			B.Art(go, 2, 3).enabled = false;
		}
	}
}
