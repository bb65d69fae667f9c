/*
 * Build creates everything in one pass and returns nothing. The helpers Element, Page, Offset and
 * Egg each attach art and one configured component, then return what Build needs next, such as
 * page content, a transform to nest under, or a prefab.
 */
using CalterelAudio;
using Friends;
using Friends.Easter;
using RalroRel;
using UnityEngine;
using ZenneVex;
using B = Example.Build;

namespace Example {
	/// <summary>
	/// The room: clock, plant stash, sound sets, an artboard with aligned elements, the SagoBiz pages
	/// with the layer fix, depth layers and offsets with the depth probe, the Easter egg spawner, the
	/// curtain and the music.
	/// </summary>
	public static class RoomScene {
		public static void Build() {
			B.Camera();

			var clock = B.Add<Clock>(B.Obj("Clock", null, -400, 280)).transform;
			B.Art(B.Obj("Hours", clock), 10, 60);
			B.Art(B.Obj("Minutes", clock), 6, 90);

			var stash = B.Obj("PlantStash", null, 400, -250);
			foreach (var name in new[] { "Fern", "Cactus", "Tulip" }) B.Art(B.Obj(name, stash.transform), 100, 150);
			B.Add<PlantStash>(stash);

			var sounds = B.Add<SoundSet>(B.Obj("SoundSet")).transform;
			foreach (var name in new[] { "Chime", "Tick", "Knock" }) B.Sound(sounds, name);
			// Two sources of one name: refused when the set is first used.
			var broken = B.Add<SoundSet>(B.Obj("BrokenSoundSet")).transform;
			B.Sound(broken, "Chime");
			B.Sound(broken, "Chime");

			var board = B.Add<Artboard>(B.Obj("Artboard")).transform;
			Element(board, "Logo", AlignMode.TopLeft, 10, 10, 100, 50);
			Element(board, "Title", AlignMode.TopCenter, 0, 20, 300, 60);
			Element(board, "Play", AlignMode.MiddleCenter, 0, 0, 120, 120);
			// Only Home passes a scale, 1.5; the others keep the default 0, so Element adds no
			// Scale to them.
			Element(board, "Home", AlignMode.BottomRight, 20, 10, 80, 80, 1.5f);
			// Poster has AlignMode.None and is then given a fixed position with z 5.
			Element(board, "Poster", AlignMode.None, 0, 0, 200, 100).transform.position = new Vector3(-150, 60, 5);

			EngineHost.RegisterLayer("SagoBiz.Parents", 8);
			var biz = B.Add<SagoBiz.Controller>(B.Obj("SagoBiz"));
			// Each page is an Artboard under the controller holding one 100 by 40 button, and its
			// GameObject becomes that page's Content.
			biz.Parents.Content = Page(biz.transform, "Parents");
			biz.Promo.Content = Page(biz.transform, "Promo");
			B.Add<BootstrapLayerFix>(B.Obj("BootstrapLayerFix"));

			// The probe renders its background: not pure red, so depth reads as inverted.
			var probe = B.Prefab("DepthInvertedCheck");
			B.Add<Camera>(probe).backgroundColor = Color.black;
			B.Add<DepthInvertedCheck>(probe);

			var manager = B.Add<DepthLayerManager>(B.Obj("DepthLayerManager"));
			var shared = new Material("Room", "_Offset");
			// Layer1 takes the UniqueID of the manager's layer at index 1, so Layers must hold at
			// least two entries.
			var layer1 = B.Add<DepthLayer>(B.Obj("Layer1", B.Obj("Layers").transform), l => l.UniqueID = manager.Layers[1].UniqueID).transform;
			// Sofa, Cushion and Cat each nest in the one before; Sofa's offset 2 has IsRelative
			// false, while Cushion's 1 and Cat's 3 have it true.
			var sofa = Offset(B.Obj("Sofa", layer1, 0, -100, 4), false, 2, shared);
			var cushion = Offset(B.Obj("Cushion", sofa, 0, 10, 3), true, 1, shared);
			Offset(B.Obj("Cat", cushion, 0, 20, 2), true, 3, shared);
			B.Art(B.Obj("Lamp", sofa, 80, 50, 1), 20, 100, new Material("Plain"));
			// Shelf is a second DepthLayer inside Layer1, given the UniqueID "gone".
			var shelf = B.Add<DepthLayer>(B.Obj("Shelf", layer1, 200, 100, 6), l => l.UniqueID = "gone").transform;
			B.Art(B.Obj("Vase", shelf, 0, 0, 7), 30, 60, shared);

			var egg = B.Obj("EasterEggs", null, 0, -300);
			B.Add<EasterEggSpawner>(egg, s => B.Set(s, "m_EggPrefabs", new[] { Egg("BlueEgg"), Egg("PinkEgg") }));

			B.Add<AudioManager>(B.Obj("AudioManager"));
			B.Add<CurtainCallToScene>(B.Obj("Curtain"));
			var music = B.Obj("Music");
			// 44100 * 60 samples at 44100 per second in one channel gives a 60-second clip.
			B.Add<AudioSource>(music, s => { s.clip = AudioClip.Create("RoomMusic", 44100 * 60, 1, 44100, false); s.loop = true; s.volume = 0.8f; });
			B.Add<ActivityMusicController>(music);
		}

		/// <summary>
		/// Returns the Align so a caller can still move the element, as Poster does.
		/// </summary>
		static Align Element(Transform board, string name, AlignMode mode, float padX, float padY, float w, float h, float scale = 0) {
			var go = B.Obj(name, board);
			B.Art(go, w, h);
			if (scale != 0) B.Add<Scale>(go, s => B.Set(s, "m_Factor", scale));
			return B.Add<Align>(go, a => { a.Mode = mode; a.Padding = new Vector2(padX, padY); });
		}

		static GameObject Page(Transform parent, string name) {
			var go = B.Add<Artboard>(B.Obj(name, parent)).gameObject;
			B.Art(B.Obj("Button", go.transform), 100, 40);
			return go;
		}

		/// <summary>
		/// Returns the transform so Build can pass it to the next B.Obj call for nesting.
		/// </summary>
		static Transform Offset(GameObject go, bool relative, int offset, Material material) {
			B.Art(go, 100, 50, material);
			B.Add<DepthOffset>(go, d => { d.IsRelative = relative; d.LocalOffset = offset; });
			return go.transform;
		}

		static GameObject Egg(string name) {
			var egg = B.Prefab(name);
			B.Art(egg, 40, 50);
			return egg;
		}
	}
}
