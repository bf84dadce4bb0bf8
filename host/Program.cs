// The host: does the engine's part. It registers the scenes, builds the first one, runs the frames and turns typed commands into the player's touches.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using UnityEngine;
using Drakkar;

namespace Garden
{
	public static class Program
	{
		/// <summary>
		/// Returns 2 on a bad argument or on a scene that LoadScene rejects with ArgumentException,
		/// and 0 once input ends or the game asks to quit.
		/// </summary>
		public static int Main(string[] args)
		{
			// The invariant culture applies for the whole run, so numbers parse and print with a
			// dot whatever the machine's settings.
			CultureInfo.DefaultThreadCurrentCulture = CultureInfo.CurrentCulture = CultureInfo.InvariantCulture;
			string scene = "LoadGame";
			for (int i = 0; i < args.Length; i++)
			{
				// Only --scene NAME is accepted; any other argument, or --scene with nothing after
				// it, prints the usage and exits.
				if (args[i] == "--scene" && i + 1 < args.Length)
					scene = args[++i];
				else
				{
					Console.Error.WriteLine("usage: Garden [--scene LoadGame|Garden|RateAppTest] < commands");
					return 2;
				}
			}
			Engine.RegisterScene("LoadGame", () => new GameObject("LoadGame").AddComponent<LoadGame>());
			Engine.RegisterScene("Garden", GardenScene.Build);
			Engine.RegisterScene("RateAppTest", () => new GameObject("RateAppTest").AddComponent<HelperGUI>());
			// Every state change of any machine is printed as one line, such as "Tree_SM: FROM ->
			// TO", with the names taken from its STATES enum.
			StateMachine.StateChanged += (m, from, to) =>
				Console.WriteLine(m.GetType().Name + ": " + StateName(m, from) + " -> " + StateName(m, to));
			try
			{
				Engine.LoadScene(scene);
			}
			catch (ArgumentException e)
			{
				Console.Error.WriteLine(e.Message);
				return 2;
			}

			string line;
			// A command that throws is reported and the next line is read, so one bad line does
			// not end the run.
			while (!Engine.QuitRequested && (line = Console.ReadLine()) != null)
			{
				line = line.Trim();
				if (line.Length == 0 || line[0] == '#')
					continue;
				try
				{
					Run(line);
				}
				catch (Exception e)
				{
					Console.Error.WriteLine("skipped '" + line + "': " + e.Message);
				}
			}
			return 0;
		}

		static void Run(string line)
		{
			// Splitting on null splits on any whitespace. a[0] always exists because Main skips
			// empty lines, and rest keeps the text after the command, inner spaces included, for
			// names.
			string[] a = line.Split((char[])null, StringSplitOptions.RemoveEmptyEntries);
			string rest = line.Substring(a[0].Length).Trim();
			switch (a[0])
			{
				case "wait":
					Args(a, 1, "wait SECONDS");
					// This gives the frames needed for the time, rounded up; the 0.001 keeps a
					// quotient such as 30.0000004 from float error at 30 frames rather than 31.
					// Zero or negative seconds run no frame.
					Frames((int)Math.Ceiling(Num(a[1]) / Engine.FrameTime - 0.001));
					break;
				case "frames":
					Args(a, 1, "frames N");
					Frames(int.Parse(a[1], CultureInfo.InvariantCulture));
					break;
				case "tap":
					if (rest.Length == 0)
						throw new FormatException("tap NAME or tap GUI/NAME");
					Tap(FindSprite(rest).GetPixelPosition());
					break;
				case "touch":
					Args(a, 2, "touch X Y");
					Tap(new Vector2(Num(a[1]), Num(a[2])));
					break;
				case "drag":
					Args(a, 5, "drag X1 Y1 X2 Y2 SECONDS");
					Drag(new Vector2(Num(a[1]), Num(a[2])), new Vector2(Num(a[3]), Num(a[4])), Num(a[5]));
					break;
				case "tapobj":
					Args(a, 1, "tapobj NAME");
					Tap(ObjectPoint(a[1]));
					break;
				case "key":
					Args(a, 1, "key NAME");
					// The key goes into KeysDown, and one frame runs with it.
					Engine.KeysDown.Add(KeyNamed(a[1]));
					Step();
					break;
				case "click":
					// When the label is missing and no frame has run yet, one frame is stepped and
					// the label is looked for again; only then is a missing label an error. The
					// click itself takes one more frame.
					if (!Engine.GuiButtons.Any(b => b.Value == rest) && Engine.FrameCount == 0)
						Step();
					if (!Engine.GuiButtons.Any(b => b.Value == rest))
						throw new ArgumentException("no GUI button labelled '" + rest + "'");
					Engine.ClickLabel = rest;
					Step();
					break;
				case "status":
					Args(a, 0, "status");
					Console.Write(Status());
					break;
				default:
					throw new FormatException("unknown command");
			}
		}

		static void Args(string[] a, int n, string usage)
		{
			// a holds the command too, so n arguments means n + 1 entries, and more or fewer both
			// fail.
			if (a.Length != n + 1)
				throw new FormatException("expected: " + usage);
		}

		static float Num(string s)
		{
			return float.Parse(s, NumberStyles.Float, CultureInfo.InvariantCulture);
		}

		static void Frames(int n)
		{
			for (int i = 0; i < n && !Engine.QuitRequested; i++)
				Step();
		}

		static void Step()
		{
			if (Engine.QuitRequested)
				return;
			// A frame that throws is printed with its frame count, and the run goes on with the
			// next frame.
			try
			{
				Engine.Frame();
			}
			catch (Exception e)
			{
				Console.Error.WriteLine("frame " + Engine.FrameCount + ": " + e);
			}
		}

		// Screen points are in pixels from the top left, as the player sees them; touches are from the bottom left.
		static void Touch(Vector2 p, TouchPhase phase, Vector2 delta)
		{
			Touch t = new Touch();
			// If Screen.height is 960, a point 100 from the top becomes a touch at y 860, and a
			// downward delta turns negative.
			t.position = new Vector2(p.x, Screen.height - p.y);
			t.deltaPosition = new Vector2(delta.x, -delta.y);
			t.deltaTime = Engine.FrameTime;
			t.phase = phase;
			t.fingerId = 0;
			Engine.Touches.Add(t);
		}

		static void Tap(Vector2 p)
		{
			// A tap spans three frames: the touch begins, the touch ends, then a frame with no
			// touch.
			Touch(p, TouchPhase.Began, Vector2.zero);
			Step();
			Lift(p);
		}

		static void Drag(Vector2 from, Vector2 to, float seconds)
		{
			// There is one move frame per frame time, and at least one: four frames from (0, 0) to
			// (100, 0) move to x 25, 50, 75 and 100, each with a delta of 25.
			int n = Math.Max(1, (int)Math.Round(seconds / Engine.FrameTime));
			Touch(from, TouchPhase.Began, Vector2.zero);
			Step();
			Vector2 last = from;
			for (int i = 1; i <= n; i++)
			{
				Vector2 p = Vector2.Lerp(from, to, (float)i / n);
				// A drag of zero length gives Stationary touches, since each point equals the one
				// before.
				Touch(p, p == last ? TouchPhase.Stationary : TouchPhase.Moved, p - last);
				Step();
				last = p;
			}
			Lift(to);
		}

		static void Lift(Vector2 p)
		{
			Touch(p, TouchPhase.Ended, Vector2.zero);
			Step();
			// A lifted finger leaves at least one frame with no touch before the next comes down.
			Step();
		}

		// Of the GUIs shown, focused ones first; or of the GUI named before the slash, shown or not.
		static Sprite FindSprite(string name)
		{
			int slash = name.IndexOf('/');
			// OrderBy is stable, so focused GUIs come first and each group keeps the table's
			// order.
			IEnumerable<D_DrakkarGUI> guis = D_DrakkarGUI.ShownGUIs().OrderBy(g => g.Focus ? 0 : 1);
			if (slash >= 0)
			{
				string gui = name.Substring(0, slash);
				name = name.Substring(slash + 1);
				// With a GUI name, only that GUI is searched, shown or not, and destroyed GUIs are
				// skipped.
				guis = D_DrakkarGUI.Table.Values.Where(g => g && g.name == gui);
			}
			// The first sprite of that name in this order wins.
			foreach (D_DrakkarGUI g in guis)
				foreach (Sprite s in g.Sprites)
					if (s.name == name)
						return s;
			throw new ArgumentException(slash >= 0 ? "no GUI holds that sprite" : "no shown GUI holds '" + name + "'");
		}

		// The screen point of the first active object whose name starts with the given one, through the main camera.
		static Vector2 ObjectPoint(string name)
		{
			GameObject go = Engine.Objects.FirstOrDefault(o => o.active && o.name.StartsWith(name, StringComparison.Ordinal));
			if (go == null)
				throw new ArgumentException("no active object named '" + name + "...'");
			Camera cam = MainCamera();
			if (cam == null)
				throw new InvalidOperationException("no main camera");
			Vector3 s = cam.WorldToScreenPoint(go.transform.position);
			// A z at or below 0 means the object is behind the camera; such points, and any
			// outside the screen, cannot be tapped.
			if (s.z <= 0 || s.x < 0 || s.x > Screen.width || s.y < 0 || s.y > Screen.height)
				throw new ArgumentException(go.name + " is off the screen");
			// The point is turned back to top-left pixels, which Tap flips again.
			return new Vector2(s.x, Screen.height - s.y);
		}

		// The camera tagged MainCamera, enabled or not (the game switches it off in the menus).
		static Camera MainCamera()
		{
			// Takes the first object, in Engine.Objects order, that has the tag and a camera.
			GameObject go = Engine.Objects.FirstOrDefault(o => o.tag == "MainCamera" && o.camera != null);
			return go != null ? go.camera : null;
		}

		static KeyCode KeyNamed(string name)
		{
			if (name.Equals("back", StringComparison.OrdinalIgnoreCase))
				return KeyCode.Escape;
			KeyCode k;
			// TryParse also takes numbers such as 99999, and IsDefined refuses any that match no
			// named key.
			if (!Enum.TryParse(name, true, out k) || !Enum.IsDefined(typeof(KeyCode), k))
				throw new ArgumentException("no key '" + name + "'");
			return k;
		}

		static string StateName(StateMachine m, byte state)
		{
			// The machine's nested STATES enum names the byte; with no such enum, or no member
			// with that value, the number is printed instead.
			Type states = m.GetType().GetNestedType("STATES");
			return states == null ? state.ToString() : Enum.GetName(states, Enum.ToObject(states, state)) ?? state.ToString();
		}

		// One "name: value" a line; see the README.
		public static string Status()
		{
			StringBuilder o = new StringBuilder();
			Action<string, object> put = (k, v) => o.Append(k).Append(": ").Append(Convert.ToString(v, CultureInfo.InvariantCulture)).Append('\n');
			List<StateMachine> machines = new List<StateMachine>();
			foreach (GameObject go in Engine.Objects)
			{
				StateMachine m = go.GetComponent<StateMachine>();
				if (m != null)
					machines.Add(m);
			}
			// false sorts before true, so Tree_SM comes first and the other machines follow in
			// object order.
			foreach (StateMachine m in machines.OrderBy(m => m.GetType().Name != "Tree_SM"))
				put(m.GetType().Name, StateName(m, m.CurrentState));
			put("Game.State", Game.State);
			put("Game.Type", Game.Type);
			Tree_SC tree = Tree_SC.instance;
			if (tree != null)
				put("mode", tree.GameMode);
			put("level", Game.CurrentLevel);
			// The score is rounded to two places and printed without trailing zeros: 7 shows as 7,
			// and 7.5 as 7.5.
			put("score", Math.Round(Game.Score, 2).ToString("0.##", CultureInfo.InvariantCulture));
			put("balance", Game.Balance.ToString("0.00", CultureInfo.InvariantCulture));
			put("errors", Game.Errors);
			put("combo", Game.ComboCorrect);
			put("pause", DrakkarTime.Pause);
			put("lod", Game.Stats.Lod);
			put("music", Game.Stats.MusicVolume.ToString("0.00", CultureInfo.InvariantCulture));
			put("sfx", Game.Stats.SfxVolume.ToString("0.00", CultureInfo.InvariantCulture));
			put("tutorials", Game.Stats.Tutorials);
			put("fb", Game.Stats.FB);
			put("counters", "TreeRotations=" + Game.Stats.TreeRotations + " LuckyTests=" + Game.Stats.LuckyTests + " HealedStones=" + Game.Stats.HealedStones);
			// This is one line: the global shader LOD, then name=True or False for each shadow
			// camera's enabled flag and for each RenderLOD renderer, then the achievement
			// scroller's y when the list exists.
			put("view", "shader=" + Shader.globalMaximumLOD + string.Concat(Engine.Objects.Where(g => g.GetComponent<ShadowManager>() != null).Select(g => " " + g.name + "=" + g.camera.enabled))
				+ string.Concat(Engine.Objects.Where(g => g.GetComponent<RenderLOD>() != null).Select(g => " " + g.name + "=" + g.renderer.enabled))
				+ (AchieView.instance != null ? " scroller=" + AchieView.instance.scroller.localPosition.y.ToString("0.00", CultureInfo.InvariantCulture) : ""));
			if (tree != null && tree.TreeModel != null)
				put("rotation", tree.TreeModel.rotation.eulerAngles.y.ToString("0.0", CultureInfo.InvariantCulture));
			// The shown GUIs are listed once, so the gui lines and the text lines cover the same
			// GUIs; a focused GUI is marked with *.
			List<D_DrakkarGUI> shown = D_DrakkarGUI.ShownGUIs().ToList();
			foreach (D_DrakkarGUI g in shown)
				put("gui", g.name + (g.Focus ? "*" : ""));
			foreach (D_DrakkarGUI g in shown)
				foreach (Sprite s in g.Sprites)
					if (s.enabled && s.Text != null)
						put("text", g.name + "/" + s.name + ": " + s.Text.Replace("\n", "\\n"));
			foreach (KeyValuePair<Rect, string> b in Engine.GuiButtons)
				put("button", b.Value);
			Camera cam = MainCamera();
			foreach (GameObject go in Engine.Objects)
			{
				Piece p = go.active ? go.GetComponent<Piece>() : null;
				if (p == null)
					continue;
				// The point is given from the top left, as tap and touch take it; without a main
				// camera it prints as 0 and the screen height.
				Vector3 at = cam != null ? cam.WorldToScreenPoint(go.transform.position) : Vector3.zero;
				put("stone", go.name + " fuzzy=" + p.Fuzzy + " at=" + Mathf.RoundToInt(at.x) + "," + Mathf.RoundToInt(Screen.height - at.y));
			}
			return o.ToString();
		}
	}
}
