/*
 * Loads the room scene and checks its pieces one by one: clock hands set from the time, one active
 * plant in the stash, a SoundSet that plays, delays and stops sounds by name, Align placing art on
 * a 1024 x 768 artboard, a layer fix for the pages, DepthOffset materials and sums, the depth
 * probe, depth layer commands, the Easter egg spawner and dates, music fading with the curtain,
 * easing functions and GetBounds. Some tests load the scene without a wait so they can change
 * objects before those objects first run. Mat reads materials so tests can compare material
 * identity.
 */
using System;
using System.Linq;
using CalterelAudio;
using Friends.Easter;
using RalroRel;
using TalveLio;
using UnityEngine;
using Xunit;
using static Friends.Tests.Play;
using ZenneVex;
using Object = UnityEngine.Object;

namespace Friends.Tests {
	public class RoomTests {
		/// <summary>
		/// sharedMaterial is read because reading material would make a renderer its own copy and
		/// spoil the identity checks.
		/// </summary>
		static Material Mat(string path) { return Get<Renderer>("Layers/Layer1/" + path).sharedMaterial; }

		[Fact]
		public void Job01_ClockShowsTheTime() {
			// Times are taken before and after loading, so a minute turning over during the load
			// still passes.
			var before = DateTime.Now;
			Play.Scene("room", "wait 1");
			var after = DateTime.Now;
			float hours = Get<Transform>("Clock/Hours").eulerAngles.z, minutes = Get<Transform>("Clock/Minutes").eulerAngles.z;
			// Maps the difference into [-180, 180) and tests for 0: at 3:30 the hour hand's -15
			// reads back as 345, a difference of 360 that maps to 0.
			Func<float, float, bool> same = (a, b) => Math.Abs(((a - b) % 360 + 540) % 360 - 180) < 0.01f;
			Assert.Contains(new[] { before, after }, t => same(hours, 90 - (t.Hour % 12 + t.Minute / 60f) * 30) && same(minutes, -t.Minute * 6));
		}

		[Fact]
		public void Job02_PlantStashShowsOnePlant() {
			Play.Scene("room", "wait 1");
			// Exactly one child of the stash is active.
			Assert.Single(GameObject.Find("PlantStash").transform.Cast<Transform>(), t => t.gameObject.activeSelf);
		}

		[Fact]
		public void Job03_SoundSetPlaysByName() {
			// An unknown name like Meow plays nothing and prints no error, while Chime and Tick
			// play under their own names.
			var text = Play.Scene("room", "wait 1", "send SoundSet Play Chime", "send SoundSet Play Meow", "send SoundSet Play Tick");
			Assert.Contains("sound: Chime (Chime)", text);
			Assert.Contains("sound: Tick (Tick)", text);
			Assert.DoesNotContain("Meow", text);
			Assert.DoesNotContain("Error", text);
		}

		[Fact]
		public void SoundSetDelaysStopsAndRefusesDuplicates() {
			Play.Scene("room", "wait 1");
			var set = Get<SoundSet>("SoundSet");
			// Each delay is 0.5 s; nothing prints in the first 30 frames, Tick is stopped before
			// it sounds, and the 31st frame prints only Knock.
			set.PlayDelayed("Knock", 0.5f);
			set.PlayDelayed("Tick", 0.5f);
			set.PlayDelayed("Meow", 0.5f);
			Assert.Equal("", Play.Run("wait 30"));
			set.Stop("Tick");
			// Carriage returns are removed so the check holds with either line ending.
			Assert.Equal("sound: Knock (Knock)\n", Play.Run("wait 1").Replace("\r", ""));
			var text = Play.Run("send BrokenSoundSet Play Chime");
			// The set with a repeated key fails on Play with this exception and plays nothing.
			Assert.Contains("InvalidOperationException: SoundSet BrokenSoundSet (SoundSet) contains duplicate key \"Chime\"", text);
			Assert.DoesNotContain("sound:", text);
		}

		[Fact]
		public void Job04_AlignPlacesElementsOnTheArtboard() {
			Play.Scene("room", "wait 2");
			// The view is 1024 x 768 around (0, 0).
			Assert.Equal(new Vector3(-512 + 50 + 10, 384 - 25 - 10, 0), Get<Transform>("Artboard/Logo").position);
			Assert.Equal(new Vector3(0, 384 - 30 - 20, 0), Get<Transform>("Artboard/Title").position);
			Assert.Equal(Vector3.zero, Get<Transform>("Artboard/Play").position);
			// Scale 1.5: art 120 x 120, padding (20, 10) grown to (30, 15).
			Assert.Equal(new Vector3(512 - 60 - 30, -384 + 60 + 15, 0), Get<Transform>("Artboard/Home").position);
			Assert.Equal(new Vector3(-150, 60, 5), Get<Transform>("Artboard/Poster").position);
		}

		[Fact]
		public void AlignNineModesPutTheBoundsNotThePivotOnTheSpot() {
			Play.Scene("room", "wait 1");
			var logo = Get<Align>("Artboard/Logo");
			// Art off its pivot by (20, 10); padded extents (60, 35).
			logo.GetComponent<Renderer>().localBounds = new Bounds(new Vector3(20, 10, 0), new Vector3(100, 50, 0));
			logo.transform.position = new Vector3(1, 2, 3);
			// Columns left, centre, right and rows top, middle, bottom that each mode's bounds
			// centre lands on.
			float[] xs = { -512 + 60, 0, 512 - 60 }, ys = { 384 - 35, 0, -384 + 35 };
			for (int i = 0; i < 9; i++) {
				// Modes run row by row from TopLeft, so i % 3 picks the column and i / 3 the row;
				// the centre case i = 4 gives (0 - 20, 0 - 10, 3), and z keeps its 3.
				logo.Mode = AlignMode.TopLeft + i;
				Play.Run("wait 1");
				Assert.Equal(new Vector3(xs[i % 3] - 20, ys[i / 3] - 10, 3), logo.transform.position);
			}
		}

		[Fact]
		public void Job05_SagoBizPagesGoToTheirLayer() {
			Play.Scene("room", "wait 1");
			// Each page and its button go to layer 8; the root above them stays at 0.
			foreach (var path in new[] { "SagoBiz/Parents", "SagoBiz/Parents/Button", "SagoBiz/Promo", "SagoBiz/Promo/Button" })
				Assert.Equal(8, GameObject.Find(path).layer);
			Assert.Equal(0, GameObject.Find("SagoBiz").layer);
		}

		[Fact]
		public void LayerFixSkipsAPageWithoutArtboard() {
			// No wait, so the fix is turned off before it has run.
			Play.Scene("room");
			// The page loses its artboard before the fix starts.
			var fix = Get<BootstrapLayerFix>("BootstrapLayerFix");
			fix.enabled = false;
			// Destroy takes effect at the end of the frame, hence the frame before the fix is
			// enabled again.
			Object.Destroy(Get<Artboard>("SagoBiz/Promo"));
			Play.Run("wait 1");
			fix.enabled = true;
			// The page without its artboard is skipped without an exception and keeps layer 0,
			// while the other page still moves to 8.
			Assert.DoesNotContain("Exception", Play.Run("wait 1"));
			Assert.Equal(8, GameObject.Find("SagoBiz/Parents").layer);
			Assert.Equal(0, GameObject.Find("SagoBiz/Promo").layer);
		}

		[Fact]
		public void Job06_DepthOffsetsInvertedAtStartThenApplyAll() {
			Play.Scene("room", "wait 1");
			var shared = Mat("Shelf/Vase");
			string[] paths = { "Sofa", "Sofa/Cushion", "Sofa/Cushion/Cat" };
			var copies = paths.Select(Mat).ToArray();
			// The three renderers with offsets each get their own material copy, none the vase's
			// shared one, with their offsets negated: -20, -10, -40.
			Assert.Equal(3, copies.Distinct().Count());
			Assert.DoesNotContain(shared, copies);
			Assert.Equal(new[] { -20f, -10f, -40f }, copies.Select(m => m.GetFloat("_Offset")));
			Assert.Equal(0, shared.GetFloat("_Offset"));
			// The lamp keeps a material named Plain.
			Assert.Equal("Plain", Mat("Sofa/Lamp").name);
			DepthOffset.ApplyAll();
			// ApplyAll keeps the same copies and flips their signs to 20, 10, 40.
			Assert.Equal(copies, paths.Select(Mat));
			Assert.Equal(new[] { 20f, 10f, 40f }, copies.Select(m => m.GetFloat("_Offset")));
			DepthOffset.RevertAll();
			// RevertAll puts the shared material back on all three, and a new ApplyAll makes fresh
			// copies unlike both the old ones and the shared one.
			Assert.All(paths.Select(Mat), m => Assert.Same(shared, m));
			DepthOffset.ApplyAll();
			Assert.Empty(paths.Select(Mat).Intersect(copies.Append(shared)));
		}

		[Fact]
		public void DepthOffsetRelativeSumsStopAtTheFirstAbsolute() {
			Play.Scene("room", "wait 1");
			var sofa = Get<DepthOffset>("Layers/Layer1/Sofa");
			Assert.Equal(4, Get<DepthOffset>("Layers/Layer1/Sofa/Cushion/Cat").Offset);
			sofa.IsRelative = true;
			// Cat's own share is 3 and Cushion's 1: with Sofa absolute neither adds Sofa's 2,
			// giving 3 + 1 = 4; once Sofa is relative, Cat gives 3 + 1 + 2 = 6 and Cushion 1 + 2 =
			// 3.
			Assert.Equal(6, Get<DepthOffset>("Layers/Layer1/Sofa/Cushion/Cat").Offset);
			Assert.Equal(3, Get<DepthOffset>("Layers/Layer1/Sofa/Cushion").Offset);
			Assert.Equal(2, sofa.Offset);
		}

		[Fact]
		public void DepthProbeRunsOnceAndRedMeansNotInverted() {
			Play.Scene("room");
			var probe = (GameObject)Resources.Load("DepthInvertedCheck");
			// The probe asset's background is set red before the scene's first frame runs the
			// probe.
			probe.GetComponent<Camera>().backgroundColor = Color.red;
			Play.Run("wait 1", "send Layers/Layer1/Shelf AddDepthOffsetToChildren", "wait 1");
			// Adding offsets to the shelf's children does not start a second probe.
			Assert.Single(Object.FindObjectsOfType<DepthInvertedCheck>());
			// Red means not inverted, so no copies are made and Sofa and Vase keep the same Room
			// material.
			Assert.Equal("Room", Mat("Sofa").name);
			Assert.Same(Mat("Sofa"), Mat("Shelf/Vase"));
			// Checked again with every subscriber gone, the answer goes to no one.
			DepthInvertedCheck.Check();
		}

		[Fact]
		public void Job07_DepthLayerMenuItems() {
			Play.Scene("room", "wait 1", "send Layers/Layer1 SyncChildren", "send Layers/Layer1/Shelf AddDepthOffsetToChildren",
				"send Layers/Layer1 ResetIndex", "send Layers/Layer1/Shelf ResetIndex", "wait 1");
			// After the commands the layer's children sit at local z 0, the shelf at 6 and the
			// vase at 7.
			foreach (var path in new[] { "Sofa", "Sofa/Cushion", "Sofa/Cushion/Cat", "Sofa/Lamp" })
				Assert.Equal(0, Get<Transform>("Layers/Layer1/" + path).localPosition.z);
			Assert.Equal(6, Get<Transform>("Layers/Layer1/Shelf").localPosition.z);
			Assert.Equal(7, Get<Transform>("Layers/Layer1/Shelf/Vase").localPosition.z);
			// The offset goes onto the shelf's child, not onto the shelf.
			Assert.NotNull(Get<DepthOffset>("Layers/Layer1/Shelf/Vase"));
			Assert.Null(Get<DepthOffset>("Layers/Layer1/Shelf"));
			// The added offset got the probe's answer replayed: its own copy.
			Assert.NotEqual("Room", Mat("Shelf/Vase").name);
			var layers = Get<DepthLayerManager>("DepthLayerManager").Layers;
			// The manager lists two layers; Layer1 uses index 1 and the shelf index 0, each with
			// the matching layer's UniqueID.
			Assert.Equal(new[] { " ", "Layer 1" }, layers.Select(l => l.Name));
			var layer1 = Get<DepthLayer>("Layers/Layer1");
			var shelf = Get<DepthLayer>("Layers/Layer1/Shelf");
			Assert.Equal(1, layer1.LayerIndex);
			Assert.Equal(layers[1].UniqueID, layer1.UniqueID);
			Assert.Equal(0, shelf.LayerIndex);
			Assert.Equal(layers[0].UniqueID, shelf.UniqueID);
		}

		[Fact]
		public void Job08_EasterEggsAtEasterOnly() {
			Play.Scene("room", "wait 1");
			var spawner = Get<EasterEggSpawner>("EasterEggs");
			// The spawner's enabled state and whether it holds an egg both match whether it is
			// Easter now.
			Assert.Equal(Easter.Easter.IsEasterNow, spawner.enabled);
			Assert.Equal(Easter.Easter.IsEasterNow, (bool)spawner.CurrentEgg);
			// What Awake does at Easter.
			spawner.enabled = true;
			Play.Run("wait 1");
			var egg = spawner.CurrentEgg;
			// One frame after enabling, a clone of one of the two eggs sits under the spawner.
			Assert.Contains(egg.name, new[] { "BlueEgg(Clone)", "PinkEgg(Clone)" });
			Assert.Same(spawner.transform, egg.transform.parent);
			// With the egg destroyed there is still none after 590 frames, a new one within 700
			// more, and only one child at a time.
			Play.Run("destroy EasterEggs/" + egg.name, "wait 590");
			Assert.False(spawner.CurrentEgg);
			Play.Run("wait 700");
			Assert.True(spawner.CurrentEgg);
			Assert.Single(spawner.transform.Cast<Transform>());
		}

		[Fact]
		public void EasterRunsFromGoodFridayToEasterMonday() {
			// Easter Sunday 2025 is April 20.
			Assert.False(Easter.Easter.IsEaster(new DateTime(2025, 4, 17, 23, 59, 59)));
			Assert.True(Easter.Easter.IsEaster(new DateTime(2025, 4, 18)));
			Assert.True(Easter.Easter.IsEaster(new DateTime(2025, 4, 21, 23, 59, 59)));
			Assert.False(Easter.Easter.IsEaster(new DateTime(2025, 4, 22)));
		}

		[Fact]
		public void Job09_MusicFadesWithTheCurtain() {
			// Ninety frames in, the music is fading in near 0.4; by 190 frames it is Playing at
			// 0.8.
			var text = Play.Scene("room", "wait 90");
			Assert.Contains("sound: RoomMusic (Music)", text);
			var music = Get<AudioSource>("Music");
			Near(0.4f, music.volume, 0.02f);
			Assert.Contains("State=Playing", Play.Run("wait 100", "show Music"));
			Assert.Equal(0.8f, music.volume);
			// Fourteen frames after the curtain is drawn the music is in FadeOut near half volume;
			// 17 frames later it is Stopped and silent, and the scene change follows within 40.
			Assert.Contains("State=FadeOut", Play.Run("send Curtain DrawCurtain WorldScene", "wait 14", "show Music"));
			Near(0.4f, music.volume, 0.02f);
			Assert.Contains("State=Stopped", Play.Run("wait 17", "show Music"));
			Assert.False(music.isPlaying);
			Assert.Contains("Loading scene: WorldScene", Play.Run("wait 40"));
		}

		[Fact]
		public void MusicStaysSilentWithoutAudioManager() {
			// No wait, so the curtain is held off while AudioManager is destroyed.
			Play.Scene("room");
			// The AudioManager is gone before the curtain opens.
			var curtain = Get<CurtainCallToScene>("Curtain");
			curtain.enabled = false;
			Object.Destroy(GameObject.Find("AudioManager"));
			Play.Run("wait 1");
			curtain.enabled = true;
			// Without AudioManager no sound plays, yet the music reports Stopped and the curtain
			// still loads WorldScene.
			var text = Play.Run("wait 200", "show Music", "send Curtain DrawCurtain WorldScene", "wait 61");
			Assert.DoesNotContain("sound:", text);
			Assert.Contains("State=Stopped", text);
			Assert.Contains("Loading scene: WorldScene", text);
		}

		[Fact]
		public void Job10_Easings() {
			// Each: EaseIn, EaseOut, EaseInOut from 0 to 10, and the in/out values at t = 0.5.
			var table = new (Func<float, float, float, float>[] f, float In, float Out)[] {
				(new Func<float, float, float, float>[] { BrivaLix.Quadratic.EaseIn, BrivaLix.Quadratic.EaseOut, BrivaLix.Quadratic.EaseInOut }, 2.5f, 7.5f),
				(new Func<float, float, float, float>[] { BrivaLix.Cubic.EaseIn, BrivaLix.Cubic.EaseOut, BrivaLix.Cubic.EaseInOut }, 1.25f, 8.75f),
				(new Func<float, float, float, float>[] { BrivaLix.Quartic.EaseIn, BrivaLix.Quartic.EaseOut, BrivaLix.Quartic.EaseInOut }, 0.625f, 9.375f),
			};
			foreach (var row in table) {
				foreach (var f in row.f) {
					// Every ease starts at 0 at t = 0 and ends at 10 at t = 1.
					Near(0, f(0, 10, 0), 0.001f);
					Near(10, f(0, 10, 1), 0.001f);
				}
				// Ease-in at 0.5 is 10 x 0.5^n (2.5, 1.25, 0.625 for powers 2, 3, 4), ease-out its
				// mirror, and in-out is 5 at the half and ease-in's half-way value halved at 0.25:
				// quadratic 5 x 0.5^2 = 1.25.
				Near(row.In, row.f[0](0, 10, 0.5f));
				Near(row.Out, row.f[1](0, 10, 0.5f));
				Near(5, row.f[2](0, 10, 0.5f));
				Near(row.In / 2, row.f[2](0, 10, 0.25f));
			}
			// Vectors ease per component: halfway from (0, 10, 0) to (4, 0, -8) is (2, 5, -4).
			Assert.Equal(new Vector3(2, 5, -4), BrivaLix.Cubic.EaseInOut(new Vector3(0, 10, 0), new Vector3(4, 0, -8), 0.5f));
			// Exponential and Sine have only what the scripts call.
			foreach (var f in new Func<float, float, float, float>[] { BrivaLix.Exponential.EaseOut, BrivaLix.Sine.EaseOut, BrivaLix.Sine.EaseInOut }) {
				Near(0, f(0, 10, 0), 0.001f);
				Near(10, f(0, 10, 1), 0.001f);
			}
			// Exactly 10 at t = 1, not the 9.990 that 1 - 2^-10 would give.
			Assert.Equal(10, BrivaLix.Exponential.EaseOut(0, 10, 1));
			// 10 x (1 - 2^-5) = 10 x 0.96875 = 9.6875; the vector form applies the same 0.96875 to
			// each component.
			Near(9.6875f, BrivaLix.Exponential.EaseOut(0, 10, 0.5f));
			Assert.Equal(new Vector3(3.875f, 0.3125f, -7.75f), BrivaLix.Exponential.EaseOut(new Vector3(0, 10, 0), new Vector3(4, 0, -8), 0.5f));
			// 10 x sin(45 degrees) = 7.071; in-out at 0.25 gives 5 x (1 - cos 45 degrees) = 1.464.
			Near(7.071f, BrivaLix.Sine.EaseOut(0, 10, 0.5f));
			Near(5, BrivaLix.Sine.EaseInOut(0, 10, 0.5f));
			Near(1.464f, BrivaLix.Sine.EaseInOut(0, 10, 0.25f));
		}

		[Fact]
		public void Job11_GetBoundsRecentresEmptyBounds() {
			Play.Scene("room", "wait 1");
			var renderer = Get<Renderer>("Artboard/Play");
			renderer.transform.position = new Vector3(7, 8, 9);
			renderer.localBounds = new Bounds(new Vector3(30, 0, 0), Vector3.zero);
			// Bounds of size zero come back centred on the transform's position, ignoring the
			// local centre; non-empty bounds are centred at position plus local centre, (7 + 30,
			// 8, 9).
			Assert.Equal(new Bounds(new Vector3(7, 8, 9), Vector3.zero), renderer.GetBounds());
			renderer.localBounds = new Bounds(new Vector3(30, 0, 0), new Vector3(10, 10, 0));
			Assert.Equal(new Vector3(37, 8, 9), renderer.GetBounds().center);
		}
	}
}
