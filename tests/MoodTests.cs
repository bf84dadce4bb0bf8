/*
 * Runs the host's Program.Main inside the test process, so a test can read the live scene a script
 * leaves and then step more frames itself. InProcess resets the static state an earlier run left
 * behind, feeds the script through stdin and fails the test on any stderr output. MoodTests then
 * sets the balance frame by frame and reads the light, fog, skins, particles and loops, and the
 * materials in use while the shadow event fires. The collection turns off parallel runs because
 * all of this state is static.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using Drakkar;
using UnityEngine;
using Xunit;

[CollectionDefinition("InProcess", DisableParallelization = true)]
public class InProcessCollection { }

// The host's own Program.Main played in this process on a command script, so that a test can look at the
// scene it leaves and run more frames; the static state a run leaves behind is reset first.
static class InProcess
{
	public static string Play(string commands, string dataPath = null)
	{
		Environment.SetEnvironmentVariable("PERSISTENT_DATA_PATH", dataPath ?? Directory.CreateTempSubdirectory("garden-").FullName);
		const BindingFlags statics = BindingFlags.NonPublic | BindingFlags.Static;
		// Private statics are reset by reflection (the cached prefs, the StateChanged handlers and
		// the plugin's authenticated flag), so Main starts the way a fresh process would.
		typeof(PlayerPrefs).GetField("data", statics).SetValue(null, null);
		typeof(StateMachine).GetField("StateChanged", statics).SetValue(null, null);
		typeof(Drakkar.Plugins.Twitter.Twitter).GetField("authenticated", statics).SetValue(null, false);
		// A fixed seed gives every in-process run the same random sequence.
		UnityEngine.Random.seed = 5489;
		Shader.globalMaximumLOD = int.MaxValue;
		Game.Stats = new Game.Statistics();
		Game.State = Game.GAMESTATES.Init;
		Game.Type = Game.LEVELTYPE.Normal;
		Piece.Move = true;
		DrakkarTime.SetPause(false);
		Scroll_SC.Open = false;
		Achi_Show.Coda.Clear();
		Engine.QuitRequested = false;
		TextReader stdin = Console.In;
		TextWriter stderr = Console.Error, errors = new StringWriter();
		Console.SetIn(new StringReader(commands.Replace(";", "\n")));
		Console.SetError(errors);
		try
		{
			return Capture(() => Garden.Program.Main(new string[0]));
		}
		finally
		{
			Console.SetIn(stdin);
			Console.SetError(stderr);
			// This runs after stderr is restored; any text the run wrote there fails the test.
			Assert.Equal("", errors.ToString());
		}
	}

	/// <summary>
	/// Stdout is restored in finally even if the action throws, and everything the action printed
	/// is returned.
	/// </summary>
	public static string Capture(Action action)
	{
		TextWriter stdout = Console.Out;
		var output = new StringWriter();
		Console.SetOut(output);
		try
		{
			action();
		}
		finally
		{
			Console.SetOut(stdout);
		}
		return output.ToString();
	}

	public static T Field<T>(object o, string name) => (T)o.GetType().GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(o);
}

// The mood the balance sets (light, fog, skins, particles and music loops) and the shadow pass between the
// shadow camera's OnPreRender and OnPostRender, run in this process: the host's status cannot show them.
[Collection("InProcess")]
public class MoodTests
{
	const string Paused = "wait 1;tap Resume;wait 3;tap Play;wait 1;tap Zen;wait 3;key back;wait 1";

	/// <summary>
	/// Colours are compared by their summed absolute RGB difference, ignoring alpha, with a
	/// tolerance of 0.001.
	/// </summary>
	static void Near(Color e, Color a)
	{
		Assert.True(Mathf.Abs(e.r - a.r) + Mathf.Abs(e.g - a.g) + Mathf.Abs(e.b - a.b) < 0.001f, e + " != " + a);
	}

	static SoundFX Loop(Tree_SC tree) => InProcess.Field<AudioManager>(tree, "Audio").Playing[2];

	static Renderer Named(string name) => Engine.Objects.First(g => g.name == name).renderer;

	static void Balance(float b)
	{
		// Sets both balance fields to b and runs one frame so the scene applies it.
		Game.Balance = Game.curBalance = b;
		Engine.Frame();
	}

	[Fact]
	public void TheBalanceSetsTheMoodAndTheShadowPassSwapsSkins()
	{
		InProcess.Play(Paused);
		Tree_SC tree = Tree_SC.instance;
		Assert.StartsWith("Tree_SM: MENU_PAUSE\n", Garden.Program.Status());
		Renderer trunk = tree.renderer, sky = tree.Sky.renderer, debris = Named("Debris"), stone = Named("Stone_1");
		Material stoneLook = stone.sharedMaterial;
		Material[] skins = tree.GetComponent<Skin_Manager>().Skins;
		ShadowDebris fx = debris.GetComponent<ShadowDebris>();
		Material[] inPass = null;
		// Records the trunk, debris and stone materials at the moment the shadow mode event fires.
		Action grab = () => inPass = new[] { trunk.sharedMaterial, debris.sharedMaterial, stone.sharedMaterial };
		ShadowManager.ShadowModeEvent += grab;
		try
		{
			// Tests 0, 0.5 and 1 against the Chaos, Balance and Order moods; sky and trunk skins
			// switch at 0.5, while particles and loops come on only at 0 or 1.
			foreach (var (b, mood) in new[] { (0f, tree.Chaos), (0.5f, tree.Balance), (1f, tree.Order) })
			{
				inPass = null;
				Balance(b);
				Near(mood.LightColor, tree.Sun.color);
				Assert.Equal(mood.LightIntensity, tree.Sun.intensity, 3);
				Near(mood.Ambient, RenderSettings.ambientLight);
				Near(mood.Ambient, tree.ShadowMaterial.color);
				Near(mood.FogColor, (Color)Shader.GetGlobalVector("_fog"));
				Assert.Equal(mood.FogOffset, Shader.GetGlobalFloat("_fstart"), 3);
				Assert.Same(tree.Sky.Skins[b < 0.5f ? 0 : 1], sky.sharedMaterial);
				Assert.Equal(b == 0f, tree.Chaos.Particles.enableEmission);
				Assert.Equal(b == 1f, tree.Order.Particles.enableEmission);
				Assert.Same(b == 0f ? tree.Sounds.EvilLoop : b == 1f ? tree.Sounds.GoodLoop : null, Loop(tree));
				// During the pass the trunk and the stone both wear skins[0] and the debris wears
				// its shadow material; after the frame each is back to its own look.
				Assert.Equal(new[] { skins[0], fx.ShadowMaterial, skins[0] }, inPass);
				Assert.Same(skins[b < 0.5f ? 1 : 2], trunk.sharedMaterial);
				Assert.Same(fx.NormalMaterial, debris.sharedMaterial);
				Assert.Same(stoneLook, stone.sharedMaterial);
			}
		}
		finally
		{
			ShadowManager.ShadowModeEvent -= grab;
		}
	}

	[Fact]
	public void BelowHighDetailTheBalancePicksTheSkinWithNoParticlesNorShadowPass()
	{
		InProcess.Play(Paused);
		Tree_SC tree = Tree_SC.instance;
		Material[] skins = tree.GetComponent<Skin_Manager>().Skins;
		// SetGraphics applies MID before any frame, so 0.1 and 0.9 still choose skins 1 and 2, but
		// no particles start and the shadow event never fires.
		Game.Stats.Lod = GFX_LOD.MID;
		tree.SetGraphics();
		int passes = 0;
		Action count = () => passes++;
		ShadowManager.ShadowModeEvent += count;
		try
		{
			Balance(0.1f);
			Assert.Same(skins[1], tree.renderer.sharedMaterial);
			Assert.False(tree.Chaos.Particles.enableEmission);
			Balance(0.9f);
			Assert.Same(skins[2], tree.renderer.sharedMaterial);
			Assert.False(tree.Order.Particles.enableEmission);
		}
		finally
		{
			ShadowManager.ShadowModeEvent -= count;
		}
		Assert.Equal(0, passes);
	}

	[Fact]
	public void AStoneLightsItsMarkOnlyUnderAFallingStoneOfItsColour()
	{
		InProcess.Play("wait 1;tap Resume;wait 3;tap Play;wait 1;tap Zen;wait 4");
		TargetStone[] stones = Engine.Objects.Select(g => g.GetComponent<TargetStone>()).Where(t => t != null).ToArray();
		var lit = new System.Collections.Generic.List<string>();
		// Steps 480 frames; by frame 240 the first stone has missed, and the tree is then set to
		// yaw 288 for the next one.
		for (int f = 0; f < 480; f++)
		{
			// The first Piece_2 falls on the UNO stone of the tree at rest (a miss); the next on DUE, turned to 288.
			if (f == 240)
			{
				Assert.Equal(1, Game.Errors);
				Tree_SC.instance.TreeModel.rotation = Quaternion.Euler(0, 288, 0);
			}
			Engine.Frame();
			// Each frame records the types of the stones whose selection mark is active, joined by
			// commas.
			lit.Add(string.Join(",", stones.Where(s => s.SelectionMark.active).Select(s => s.Type)));
		}
		Assert.All(lit.Take(240), l => Assert.Equal("", l));
		Assert.Contains("DUE", lit);
		Assert.All(lit, l => Assert.True(l == "" || l == "DUE", l));
		// The last frame has no mark lit, so a lit mark does not stay on.
		Assert.Equal("", lit[^1]);
	}

	[Fact]
	public void LoadingTheSceneAgainLeavesNoHandlerOnTheDestroyedObjects()
	{
		InProcess.Play("wait 1;tap Resume;wait 3;tap Play;wait 1;tap Zen;wait 4");
		// Reloads the scene and runs one frame; each handler left on the three static events must
		// target a live object, because the UnityEngine.Object bool conversion is false for
		// destroyed ones.
		Engine.LoadScene("Garden");
		Engine.Frame();
		var handlers = new[] { (typeof(ShadowManager), "ShadowModeEvent"), (typeof(ShadowManager), "NormalModeEvent"), (typeof(Tree_SC), "Piece_BroadCast") }
			.Select(e => (Delegate)e.Item1.GetField(e.Item2, BindingFlags.NonPublic | BindingFlags.Static).GetValue(null));
		Assert.All(handlers.SelectMany(d => d?.GetInvocationList() ?? new Delegate[0]), h => Assert.True((UnityEngine.Object)h.Target, h.Method.Name));
	}
}
