// The Garden scene as the engine would load it: the objects and inspector values the scripts read, art and sound left blank.
using System.Collections.Generic;
using UnityEngine;
using Drakkar;

namespace Garden
{
	public static partial class GardenScene
	{
		// Stones stand on a ring of this radius around the trunk; the rails start this high above them.
		public const float Ring = 1f, RailHeight = 3f;

		/// <summary>
		/// Builds the GUIs before the world; Program.Main registers this method as the Garden
		/// scene, which Engine.LoadScene builds.
		/// </summary>
		public static void Build()
		{
			BuildGuis();
			BuildWorld();
		}

		static void BuildWorld()
		{
			// Two shadow materials shared by many objects: opaque black, and black at half alpha.
			Material shadow = Mat(Color.black), shadowAlpha = Mat(new Color(0, 0, 0, 0.5f));

			// Program.MainCamera finds this camera by its MainCamera tag, both to aim taps at
			// objects and to place stones in Status.
			GameObject cam = Obj("Main Camera", null, new Vector3(0, 1.2f, -6f));
			cam.tag = "MainCamera";
			Camera c = cam.AddComponent<Camera>();
			c.fieldOfView = 50;
			c.farClipPlane = 100;

			GameObject shadowCam = Obj("ShadowCamera", null, new Vector3(0, 8, -4));
			// The shadow camera stands 8 up and 4 back, pitched 60° down, at depth -1; Status
			// reports whether it is enabled, through its ShadowManager.
			shadowCam.transform.rotation = Quaternion.Euler(60, 0, 0);
			shadowCam.AddComponent<Camera>().depth = -1;
			shadowCam.AddComponent<ShadowManager>();

			GameObject debris = Obj("Debris");
			debris.AddComponent<ParticleSystem>();
			ShadowDebris sd = debris.AddComponent<ShadowDebris>();
			sd.NormalMaterial = Mat(Color.white);
			sd.ShadowMaterial = shadow;

			// Status lists the renderer of each RenderLOD object as enabled or not; Grass is set
			// to the MID level, and FlatLeaves to HIGH with reverse on.
			Rend(Obj("Grass", null, new Vector3(0, -0.5f, 0))).gameObject.AddComponent<RenderLOD>().Lod = GFX_LOD.MID;
			RenderLOD flat = Rend(Obj("FlatLeaves", null, new Vector3(0, 4, 0))).gameObject.AddComponent<RenderLOD>();
			flat.Lod = GFX_LOD.HIGH;
			flat.reverse = true;

			Obj("Facebook").AddComponent<FacebookComponent>();
			Obj("Twitter").AddComponent<TwitterComponent>();

			// Colour t serves pieces of type t and stone t alike, so the order of this array
			// matters.
			Color[] colours = { Color.red, new Color(1, 0.6f, 0), Color.yellow, Color.green, Color.blue };
			D_MainSpawner spawner = Obj("D_MainSpawner").AddComponent<D_MainSpawner>();
			spawner.Pools = new List<D_MainSpawner.Pool>();
			// Pool t holds 8 pieces of type t, named Piece_1 to Piece_5 (the cast takes the first
			// five Piece.Type values); the Unforseen pool holds 3, and the effect pools hold 12
			// and 6 with a lifetime of 1.5.
			for (int t = 0; t < 5; t++)
				spawner.Pools.Add(Pool("Piece_" + (t + 1), PiecePrefab("Piece_" + (t + 1), (Piece.Type)t, colours[t], shadow), 8, 0));
			spawner.Pools.Add(Pool("Unforseen", PiecePrefab("Unforseen", Piece.Type.UNFORSEEN, Color.white, shadow), 3, 0));
			spawner.Pools.Add(Pool("Defuzz_FX", Effect("Defuzz_FX"), 12, 1.5f));
			spawner.Pools.Add(Pool("P_Impact_LodH", Effect("P_Impact_LodH"), 6, 1.5f));

			// The tree: Tree_SC turns its own transform (TreeModel), the stones with it.
			Material tree1 = Mat(new Color(0.6f, 0.4f, 0.3f)), tree2 = Mat(new Color(0.4f, 0.6f, 0.3f));
			tree1.SetVector("_Shininess", new Vector4(0.5f, 0.5f, 0, 0));
			tree2.SetVector("_Shininess", new Vector4(0.5f, 0.5f, 0, 0));
			GameObject tree = Obj("Tree");
			Rend(tree, tree1);
			tree.AddComponent<Skin_Manager>().Skins = new Material[] { shadow, tree1, tree2 };
			Tree_SC sc = tree.AddComponent<Tree_SC>();
			tree.AddComponent<Tree_SM>();
			sc.TreeModel = tree.transform;
			for (int t = 0; t < 5; t++)
			{
				// Stones go round every 72° starting at 180°: yaw 180 puts Stone_1 at (0, 0, -1),
				// the side facing the camera, and the others fall at 252, 324, 36 and 108 degrees.
				GameObject stone = Obj("Stone_" + (t + 1), tree.transform, Around(180 + 72 * t, 0));
				Rend(stone, Mat(colours[t]));
				stone.AddComponent<Skin_Manager>().Skins = new Material[] { shadow };
				// Neighbouring stones are 2 × sin 36° ≈ 1.18 apart, so trigger spheres of radius
				// 0.6 just overlap.
				SphereCollider col = stone.AddComponent<SphereCollider>();
				col.isTrigger = true;
				col.radius = 0.6f;
				TargetStone ts = stone.AddComponent<TargetStone>();
				ts.Type = (Piece.Type)t;
				ts.SelectionMark = Rend(Obj("SelectionMark", stone.transform, stone.transform.position + Vector3.up * 0.3f)).gameObject;
			}

			sc.ShadowMaterial = shadow;
			sc.ShadowMaterialAlpha = shadowAlpha;
			sc.TreeMaterial1 = tree1;
			sc.TreeMaterial2 = tree2;
			Material gizmo = Mat(Color.white);
			// The gizmos stand in front of the ring (z -1.5 and -1.6, against z -1 for the front
			// stone) and share one material.
			sc.RotationGizmo = Rend(Obj("RotationGizmo", null, new Vector3(0, 0.2f, -1.5f)), gizmo).gameObject;
			sc.RotationGizmo2 = Rend(Obj("RotationGizmo2", null, new Vector3(0, 0.2f, -1.6f)), gizmo).gameObject;
			GameObject sky = Obj("Sky", null, new Vector3(0, 0, 20));
			Rend(sky);
			sc.Sky = sky.AddComponent<Skin_Manager>();
			sc.Sky.Skins = new Material[] { Mat(new Color(0.5f, 0.2f, 0.2f)), Mat(new Color(0.5f, 0.7f, 1f)) };

			GameObject carrier = Obj("SpawnCarrier");
			sc.SpawnCarrier = carrier.transform;
			// Rail yaws of 180, 108 and 252 put the spawn points 3 above Stone_1 and its two
			// neighbours, Stone_5 at 108 and Stone_2 at 252.
			float[] rails = { 180, 108, 252 };
			sc.SpawnPoints = new Transform[3];
			for (int i = 0; i < 3; i++)
			{
				GameObject p = Obj("SpawnPoint_" + i, carrier.transform, Around(rails[i], RailHeight));
				p.AddComponent<SpawnGizmo>();
				sc.SpawnPoints[i] = p.transform;
			}

			GameObject lightRot = Obj("LightRotation");
			sc.LightRotation = lightRot.transform;
			// The sun hangs 10 up and 5 back under LightRotation, so turning that transform swings
			// the light round.
			GameObject sun = Obj("Sun", lightRot.transform, new Vector3(0, 10, -5));
			sc.Sun = sun.AddComponent<Light>();

			// Rumble falls from 1 to 0 over one second; flash rises to 1 at 0.2 and is back at 0
			// by 1; message rises by 0.2 and stays at 1; bonus text rises over 0.5 and holds until
			// time 20.
			sc.RumbleCurve = Curve(0, 1, 1, 0);
			sc.FlashCurve = Curve(0, 0, 0.2f, 1, 1, 0);
			sc.MessageCurve = Curve(0, 0, 0.2f, 1, 1, 1);
			sc.BonusTextCurve = Curve(0, 0, 0.5f, 1, 20, 1);
			sc.FlashMaterial = Mat(Color.black);
			sc.Flashes = new Renderer[5];
			for (int t = 0; t < 5; t++)
				sc.Flashes[t] = Rend(Obj("Flash_" + (t + 1), tree.transform, Around(180 + 72 * t, 0.1f)), sc.FlashMaterial);

			// Each mood's specular pair is its intensity and half of it, e.g. (1.2, 0.6) for
			// Order; its fog takes the ambient colour, its leaves the light colour, and its
			// particle object is named after it, such as OrderParticles.
			sc.Order = Mood("Order", new Color(1, 1, 0.9f), 1.2f, new Color(0.5f, 0.6f, 0.7f));
			sc.Balance = Mood("Balance", new Color(1, 0.9f, 0.8f), 1f, new Color(0.4f, 0.4f, 0.4f));
			sc.Chaos = Mood("Chaos", new Color(1, 0.4f, 0.3f), 0.7f, new Color(0.4f, 0.2f, 0.2f));

			// As keyed, the neutral volume peaks at 1 at 0.5 and drops to 0.3 at both ends; the
			// good volume is 0 up to 0.65; and the evil volume reaches 0 at 0.35.
			sc.Sounds = new TreeSounds
			{
				Button = Sfx("Button"), Heal = Sfx("Heal"), StoneBreak = Sfx("StoneBreak"),
				Scroll = Sfx("Scroll"), TurnPage = Sfx("TurnPage"),
				NewLevel = Sfx("NewLevel"), BonusLevel = Sfx("BonusLevel"), BonusScore = Sfx("BonusScore"),
				MainTheme = Music("MainTheme"), NeutralLoop = Music("NeutralLoop"), GoodLoop = Music("GoodLoop"), EvilLoop = Music("EvilLoop"),
				TimeTic = Sfx("TimeTic"), TimeOver = Sfx("TimeOver"), GoodBonus = Sfx("GoodBonus"), BadBonus = Sfx("BadBonus"),
				NeutralVolume = Curve(-0.2f, 0.3f, 0.5f, 1, 1, 0.3f),
				GoodVolume = Curve(0.65f, 0, 1, 1),
				EvilVolume = Curve(-0.2f, 1, 0.35f, 0),
			};

			// Ten rising levels; each bonus round ends one level, Normal elsewhere.
			Game.LEVELTYPE[] ends = { Game.LEVELTYPE.Normal, Game.LEVELTYPE.Turn_The_Tree, Game.LEVELTYPE.Normal, Game.LEVELTYPE.Single_Color,
				Game.LEVELTYPE.Normal, Game.LEVELTYPE.Tap_To_Heal, Game.LEVELTYPE.Normal, Game.LEVELTYPE.Tap_To_Change,
				Game.LEVELTYPE.Normal, Game.LEVELTYPE.Slot_Machine };
			SpawnType[] spawns = { SpawnType.Center, SpawnType.Center, SpawnType.Single, SpawnType.Single, SpawnType.Double,
				SpawnType.Double, SpawnType.Triple, SpawnType.Triple, SpawnType.Triple, SpawnType.Triple };
			// Level i = 3, for example, gives ScoreCap 80, GameSpeed 0.95, SpawnFrequency 2.2, a
			// Single spawn, FuzzyCount 5 - 3/2 = 4 (integer division), FuzzyChance 0.3 and no
			// bonus, and it ends in Single_Color. Level 0 has no fuzzy stones, and level 9 has
			// FuzzyCount 1 with FuzzyChance 0.9.
			sc.Levels = new Game.LevelDetails[10];
			for (int i = 0; i < 10; i++)
				sc.Levels[i] = new Game.LevelDetails
				{
					ScoreCap = 50 + 10 * i,
					GameSpeed = 0.8f + 0.05f * i,
					SpawnFrequency = 2.5f - 0.1f * i,
					Spawn = spawns[i],
					FuzzyCount = i == 0 ? 0 : 5 - i / 2,
					FuzzyChance = 0.1f * i,
					HasBonus = i >= 4,
					EndOfLevel = ends[i],
				};
			sc.GoodBonusColor = Color.green;
			sc.BadBonusColor = Color.red;
		}

		/// <summary>
		/// A point on the ring at a yaw in degrees, lifted by height; Around(90, 0) turns (0, 0, 1)
		/// into (1, 0, 0).
		/// </summary>
		static Vector3 Around(float yaw, float height)
		{
			return Quaternion.Euler(0, yaw, 0) * new Vector3(0, 0, Ring) + Vector3.up * height;
		}

		/// <summary>
		/// Each piece prefab gets layer 11, a 0.2 collider, a Rigidbody, the shadow skin and a tone
		/// named after it, such as Tone_Piece_1, and is marked as a prefab only once complete.
		/// </summary>
		static GameObject PiecePrefab(string name, Piece.Type type, Color colour, Material shadow)
		{
			GameObject go = Obj(name);
			go.layer = 11;
			Rend(go, Mat(colour));
			go.AddComponent<AudioSource>();
			go.AddComponent<SphereCollider>().radius = 0.2f;
			go.AddComponent<Rigidbody>();
			go.AddComponent<Skin_Manager>().Skins = new Material[] { shadow };
			Piece p = go.AddComponent<Piece>();
			p.type = type;
			p.Pebble = Obj("Pebble", go.transform).transform;
			p.Particles = Obj("Particles", go.transform).transform;
			p.FuzzyFx = Obj("FuzzyFx", go.transform).AddComponent<ParticleSystem>();
			p.Tone = Sfx("Tone_" + name);
			Engine.MarkPrefab(go);
			return go;
		}

		static GameObject Effect(string name)
		{
			GameObject go = Obj(name);
			go.AddComponent<ParticleSystem>();
			Engine.MarkPrefab(go);
			return go;
		}

		static D_MainSpawner.Pool Pool(string name, GameObject prefab, int size, float lifetime)
		{
			return new D_MainSpawner.Pool { name = name, prefab = prefab, size = size, lifetime = lifetime };
		}

		static LightingCondition Mood(string name, Color light, float intensity, Color ambient)
		{
			return new LightingCondition
			{
				LightColor = light, LightIntensity = intensity, Ambient = ambient,
				Particles = Obj(name + "Particles").AddComponent<ParticleSystem>(),
				SpecSettings = new Vector4(intensity, intensity * 0.5f, 0, 0),
				FogColor = ambient, FogOffset = 5, FogScale = 0.05f, LeavesTint = light,
			};
		}

		static SoundFX Sfx(string name)
		{
			// The volume stays at SoundFX's default of 1.
			return new SoundFX { name = name, type = SoundFX.TYPE.Sfx };
		}

		static SoundFX Music(string name)
		{
			return new SoundFX { name = name, type = SoundFX.TYPE.Music };
		}

		// Pairs of time, value.
		static AnimationCurve Curve(params float[] tv)
		{
			// An odd count drops the last value, since tv.Length / 2 rounds down; Curve(0, 1, 1,
			// 0) gives the keys (0, 1) and (1, 0).
			Keyframe[] keys = new Keyframe[tv.Length / 2];
			for (int i = 0; i < keys.Length; i++)
				keys[i] = new Keyframe(tv[2 * i], tv[2 * i + 1]);
			return new AnimationCurve(keys);
		}

		static Material Mat(Color colour)
		{
			Material m = new Material();
			m.color = colour;
			return m;
		}

		static GameObject Obj(string name, Transform parent = null, Vector3 position = default(Vector3))
		{
			GameObject go = new GameObject(name);
			// The position is set while the object still has no parent, so it is given in world
			// space.
			go.transform.position = position;
			if (parent != null)
				go.transform.parent = parent;
			return go;
		}

		static Renderer Rend(GameObject go, Material m = null)
		{
			go.AddComponent<MeshFilter>();
			MeshRenderer r = go.AddComponent<MeshRenderer>();
			// With no material given, the renderer gets a fresh blank one, so no two such
			// renderers share a material.
			r.sharedMaterial = m ?? new Material();
			return r;
		}
	}
}
