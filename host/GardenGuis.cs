// The Garden scene's GUIs: one object each with its camera and sprites, in GUI units (one unit a pixel on 640x960, origin at the centre, y up).
using System.Collections.Generic;
using UnityEngine;
using Drakkar;
using Drakkar.TextBox;

namespace Garden
{
	public static partial class GardenScene
	{
		// The scroll's page area; every page lays its sprites out inside it: two columns, rows 110 apart from RowTop down.
		public const float PageWidth = 520, PageHeight = 720, RowTop = 270, RowStep = 110, Column = 125, ResumeY = -300, SliderEnd = 200;

		/// <summary>
		/// Creates every GUI object in turn, each with its own orthographic camera. The depth given
		/// to Gui is that camera's depth, so a higher number draws over a lower one: the menu at 10
		/// and 11, the HUD at 20, the scroll at 30 and 31 with its pages at 40, the achievements at
		/// 80 and 85, and the white cover at 90.
		/// </summary>
		static void BuildGuis()
		{
			// GUI_White is the only GUI here shown at start, and its depth of 90 is the highest,
			// so its full-screen 640 by 960 sprite draws over every other GUI.
			Gui("GUI_White", true, 90, Plain("White", 0, 0, 640, 960));
			Gui("GUI_Menu_back", false, 10, Plain("Logo", 0, 300, 500, 200));
			// The four menu buttons are 90 high and 120 apart (y 100, -20, -140, -260), which
			// leaves 30 units between them.
			Gui("GUI_Menu", false, 11, Button("Play", 0, 100, 300, 90), Button("Options", 0, -20, 300, 90),
				Button("Credits", 0, -140, 300, 90), Button("Stats", 0, -260, 300, 90));
			DrakkarGUI hud = Gui("GUI_Main", false, 20, Text("Score", 0, 430, 200, 60, "0"), Button("Pause", 270, 430, 80, 80),
				Text("Time", 0, 350, 150, 60, ""), Text("NewLevel", 0, 150, 460, 120, ""), Text("Combo", 0, 40, 300, 80, ""),
				Text("Bonus", 0, -60, 400, 80, ""), Plain("FuzzyFrame", 0, 0, 150, 150),
				Text("RotateText", 0, -380, 560, 60, "Drag to turn the tree"), Text("FuzzyText", 0, -300, 560, 60, "Tap the fuzzy stone to heal it"),
				Text("BonusText", 0, -300, 560, 60, "Tap the bonus stone"), Text("TapToSpinText", 0, -200, 560, 60, "Tap to spin"));
			hud.IsMainGUI = true;
			// Of the HUD's eleven sprites only Score and Pause start enabled; the timer, level,
			// combo and bonus texts, the fuzzy frame and the four hint texts start disabled.
			foreach (Sprite s in hud.Sprites)
				s.enabled = s.name == "Score" || s.name == "Pause";

			// Page lays its items out left then right, row by row: here Zen sits at (-125, 270),
			// Challenge at (125, 270) and Resume at (0, -300).
			Page("PlayMode", true, "Zen", "Challenge");
			Page("Replay", true, "From", "New");
			Page("Pause", true, "Options", "Stats", "Exit");
			// Each slider takes a whole row, so the three sliders fill the rows at y 270, 160 and
			// 50. Tut_Toggle and FB_Toggle then share the row at -60, and TW_Toggle and Twitter
			// the row at -170, above Resume at -300.
			Page("Options", true, "~MusicVolume", "~SfxVolume", "~Quality", "Tut_Toggle", "FB_Toggle", "TW_Toggle", "Twitter");
			Page("Stats", true, "=BestScore", "=BestZen", "=BestCombo", "LB", "Achi");
			Page("Credits", true);
			Page("Confirm", false, "Yes", "No");
			Page("Warning", true);
			// Eleven items fill six rows, the last holding only Achi on the left at y -280 (270 -
			// 110 × 5); this page has no Resume button.
			Page("GameOver", false, "=Score", "=BestScore", "=MaxCombo", "=BestCombo", "=Errors", "Retry", "Exit", "FB", "TW", "LB", "Achi");
			Page("TurnTheTree", true);
			Page("1Color", true);
			Page("StoneHealer", true);
			Page("ColorSwitch", true);
			Page("SlotMachine", true);
			// At depth 31 this draws just above GUI_Scroll at 30 and below the pages at 40; Two
			// gives its sprite a second state although it is not a button.
			Gui("GUI_ScrollCont", false, 31, Two(Plain("Cont", 0, 0, 600, 800)));

			// The achievements list and its item prefab.
			DrakkarGUI list = Gui("Achievements", false, 80, Plain("viewport", 0, 20, 560, 760), Button("Exit", 0, -420, 200, 80), Text("Count", 0, 430, 200, 60, ""));
			// The list's own camera sits under the GUI object, with the scroller and the top and
			// bottom marks, 3 units above and below, as its children.
			GameObject scrollCam = Obj("scroll_camera", list.transform);
			scrollCam.AddComponent<Camera>();
			Obj("scroller", scrollCam.transform);
			Obj("top", scrollCam.transform, new Vector3(0, 3, 0));
			Obj("bottom", scrollCam.transform, new Vector3(0, -3, 0));
			// The item is left without a parent and is marked as a prefab only once its icon, two
			// texts and AchiItem are in place; AchieView gets it as its Item.
			GameObject item = Obj("Item");
			Rend(item).bounds = new Bounds(Vector3.zero, new Vector3(5, 0.5f, 0.1f));
			Rend(Obj("icon", item.transform));
			Obj("title", item.transform).AddComponent<CCText>();
			Obj("desc", item.transform).AddComponent<CCText>();
			item.AddComponent<AchiItem>();
			Engine.MarkPrefab(item);
			AchieView view = list.gameObject.AddComponent<AchieView>();
			view.Item = item;
			view.BackSound = Sfx("Back");

			DrakkarGUI banner = Gui("AchievementBanner", false, 85, Text("icona", 0, 400, 560, 100, ""));
			// The hidden mark sits 1.5 units above the shown mark, which sits at the banner's
			// origin like the banner mark itself.
			banner.CustomTransforms = new Transform[] { Obj("banner", banner.transform).transform,
				Obj("hidden", banner.transform, new Vector3(0, 1.5f, 0)).transform, Obj("shown", banner.transform).transform };
			Achi_Show show = banner.gameObject.AddComponent<Achi_Show>();
			show.ShowCurve = Curve(0, 0, 1, 1);
			show.HideCurve = Curve(0, 0, 1, 1);
			show.bundle = "garden.achievements.";

			// The scroll comes last of the GUIs and before the tree: the tree's first state opens it.
			DrakkarGUI scroll = Gui("GUI_Scroll", false, 30, Two(Plain("scrollBack", 0, 0, 640, 960)),
				Plain("child", 0, 0, PageWidth, PageHeight), Plain("scroll", 0, 0, 560, 760));
			// Sprite 0 is scrollBack, whose two states from Two are fully transparent black and
			// black at 60% alpha.
			scroll.Sprites[0].States[0].color = new Color(0, 0, 0, 0);
			scroll.Sprites[0].States[1].color = new Color(0, 0, 0, 0.6f);
			Animation anim = scroll.gameObject.AddComponent<Animation>();
			anim.AddClip("open", 0.5f);
			anim.AddClip("closed", 0.5f);
			scroll.gameObject.AddComponent<Scroll_SC>();
			scroll.gameObject.AddComponent<Scroll_SM>();
			ScrollDriver driver = scroll.gameObject.AddComponent<ScrollDriver>();
			driver.ScrollSprite = "scroll";
			// The top and bottom trackers sit 760 above and below the centre, which is the height
			// of the scroll sprite.
			driver.ScrollTracker = Tracker("ScrollTracker", scroll.transform, 0);
			driver.TopTracker = Tracker("TopTracker", scroll.transform, 760);
			driver.BottomTracker = Tracker("BottomTracker", scroll.transform, -760);
		}

		static Transform Tracker(string name, Transform parent, float y)
		{
			GameObject go = Obj(name, parent, new Vector3(0, y, 0));
			go.AddComponent<GUI_Tracker>();
			return go.transform;
		}

		// A page shown in the scroll: "Name" a button, "=Name" a text, "~Name" a slider across a whole row; a Resume button at the bottom.
		static DrakkarGUI Page(string name, bool resume, params string[] items)
		{
			List<Sprite> sprites = new List<Sprite>();
			// cell counts half-row slots: cell / 2 is the row and cell % 2 the column, 0 for left
			// and 1 for right.
			int cell = 0;
			foreach (string item in items)
			{
				string n = item.TrimStart('=', '~');
				if (item[0] == '~')
				{
					// A slider needs a whole row, so an odd cell (left half already taken) moves
					// on to the next row's start, e.g. 3 becomes 4, while an even cell stays.
					cell += cell % 2;
					float y = RowTop - RowStep * (cell / 2);
					// The slider knob is a 60 by 60 button whose on state stands at x 200 and off
					// state at x -200, the two ends of its row.
					Sprite s = Button(n, SliderEnd, y, 60, 60);
					s.States[0].Position = new Vector2(-SliderEnd, y);
					sprites.Add(s);
					cell += 2;
					continue;
				}
				// Even cells go left at -125 and odd ones right at 125; cell 5, for instance,
				// gives x 125 and y 270 - 110 × 2 = 50.
				float x = cell % 2 == 0 ? -Column : Column, row = RowTop - RowStep * (cell / 2);
				// An = item becomes a text sprite with empty text, and any other item a 230 by 80
				// button.
				sprites.Add(item[0] == '=' ? Text(n, x, row, 230, 80, "") : Button(n, x, row, 230, 80));
				cell++;
			}
			if (resume)
				sprites.Add(Button("Resume", 0, ResumeY, 230, 80));
			// Every page is hidden at start and drawn at depth 40, above the scroll.
			return Gui(name, false, 40, sprites.ToArray());
		}

		static DrakkarGUI Gui(string name, bool shown, float depth, params Sprite[] sprites)
		{
			GameObject go = Obj(name);
			// The renderer is what D_DrakkarGUI.SetRender switches on and off.
			Rend(go);
			Camera cam = go.AddComponent<Camera>();
			cam.orthographic = true;
			// 480 is half of 960, so one GUI unit is one pixel on a 960-pixel-high screen.
			cam.orthographicSize = 480;
			cam.depth = depth;
			DrakkarGUI gui = go.AddComponent<DrakkarGUI>();
			gui.cam = cam;
			gui.ShownAtStart = shown;
			gui.Sprites = new List<Sprite>(sprites);
			return gui;
		}

		static Sprite Plain(string name, float x, float y, float w, float h)
		{
			return new Sprite(name, new Vector2(x, y), w, h);
		}

		static Sprite Text(string name, float x, float y, float w, float h, string text)
		{
			Sprite s = Plain(name, x, y, w, h);
			s.Text = text;
			return s;
		}

		// A button, with two states (off, on) as the scripts set them.
		static Sprite Button(string name, float x, float y, float w, float h)
		{
			Sprite s = Two(Plain(name, x, y, w, h));
			s.IsButton = true;
			// The on state is tinted pale blue (0.8, 0.8, 1), and the off state keeps its default
			// colour.
			s.States[1].color = new Color(0.8f, 0.8f, 1f, 1f);
			return s;
		}

		static Sprite Two(Sprite s)
		{
			// Keeps the first state as it is and adds a second at the sprite's position and size;
			// Button and Page then change one of the two.
			s.States = new SpriteState[] { s.States[0], new SpriteState(s.Position, s.SizeX, s.SizeY) };
			return s;
		}
	}
}
