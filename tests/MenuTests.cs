/*
 * Drives the menus with command scripts and checks the state machine and the pages listed in each
 * status block. It covers the main menu's pages and the quit confirmation, pausing a Zen run and a
 * bonus round, and the Stats page with its scrolling achievements list. TwoHits leaves a scored
 * Zen run that the pause and Stats tests start from.
 */
using System.Globalization;
using Xunit;

public class MenuTests
{
	// Dismisses the warning, starts Zen and scores two hits (12.88 points, combo 2).
	const string TwoHits = "wait 1;tap Resume;wait 3;tap Play;wait 1;tap Zen;wait 5.5;drag 405 600 234 600 0.5;wait 6;";

	[Fact]
	public void MenuButtonsOpenTheirPagesAndBackAsksBeforeQuitting()
	{
		// Block 4 follows Resume out of Stats, back opens the confirmation (5) and No returns to
		// the menu (6); the status after Yes adds no block, so the count is seven.
		var run = GameRun.Play("wait 1;tap Resume;wait 3;tap Play;wait 1;status;key back;wait 1.5;tap Options;wait 1;status;key back;wait 1.5;"
			+ "tap Credits;wait 1;status;tap Resume;wait 1.5;tap Stats;wait 1;status;tap Resume;wait 1.5;status;"
			+ "key back;wait 1;status;tap No;wait 1.5;status;key back;wait 1;tap Yes;status");
		string[] pages = { "PlayMode", "Options", "Credits", "Stats" }, states = { "PLAY_MODE", "MENU_OPTIONS", "MENU_CREDITS", "MENU_STATS" };
		for (int i = 0; i < 4; i++)
		{
			Assert.Equal(states[i], run.Get("Tree_SM", i));
			Assert.True(run.Shows(pages[i], i));
		}
		Assert.Equal("MAIN_MENU", run.Get("Tree_SM", 4));
		Assert.False(run.Shows("GUI_Scroll", 4));
		Assert.Equal("CONFIRM_QUIT", run.Get("Tree_SM", 5));
		Assert.True(run.Shows("Confirm", 5));
		Assert.Equal("MAIN_MENU", run.Get("Tree_SM", 6));
		Assert.False(run.Shows("Confirm", 6));
		Assert.Equal(7, run.Statuses.Count);
		Assert.Equal("", run.Errors);
	}

	[Fact]
	public void PauseStopsTheStonesAndExitSavesTheRecords()
	{
		var run = GameRun.Play(TwoHits + "tap Pause;wait 0.5;status;wait 1;status;tap Resume;wait 1;status;key back;wait 1;status;"
			+ "tap Exit;wait 1;status;tap No;wait 1;status;tap Exit;wait 1;tap Yes;wait 4;status");
		Assert.Equal("MENU_PAUSE", run.Get("Tree_SM", 0));
		Assert.Equal("True", run.Get("pause", 0));
		Assert.True(run.Shows("Pause", 1));
		// Blocks 0 and 1, one second apart, show the same stones while paused; block 2, after
		// Resume, shows different ones.
		Assert.Equal(run.Get("stone", 0), run.Get("stone", 1));
		Assert.Equal("PLAY", run.Get("Tree_SM", 2));
		Assert.Equal("False", run.Get("pause", 2));
		Assert.NotEqual(run.Get("stone", 1), run.Get("stone", 2));
		Assert.Equal("MENU_PAUSE", run.Get("Tree_SM", 3));
		// Block 3 is the pause from the back key, and the stones stay unchanged through Exit's
		// confirmation and No (blocks 4 and 5).
		Assert.Equal(run.Get("stone", 3), run.Get("stone", 5));
		Assert.True(run.Shows("Confirm", 4));
		Assert.Equal("MENU_PAUSE", run.Get("Tree_SM", 5));
		Assert.Equal("MAIN_MENU", run.Get("Tree_SM", 6));
		Assert.Equal("Main_Menu", run.Get("Game.State", 6));
		Assert.True(run.Shows("GUI_Menu", 6));
		Assert.Empty(run.All("stone", 6));
		// The save line comes right before the move out of CONFIRM_QUIT, so the records are
		// written before the fade to the menu.
		Assert.Contains("Saved\nTree_SM: CONFIRM_QUIT -> FADE_TO_MENU", run.Output);
		Assert.Equal("", run.Errors);
	}

	[Fact]
	public void PauseDuringARoundResumesTheRound()
	{
		// Key L skips to level 1; nine hits pass its cap and start Turn the Tree.
		var run = GameRun.Play("wait 1;tap Resume;wait 3;tap Play;wait 1;tap Zen;wait 2.5;key L;wait 3.25;drag 405 600 234 600 0.5;wait 5.75;"
			+ "drag 149 600 491 600 0.5;wait 2.5;drag 491 600 149 600 0.5;wait 2.75;drag 405 600 234 600 0.5;wait 2.5;drag 149 600 491 600 0.5;wait 2.75;"
			+ "drag 491 600 149 600 0.5;wait 2.5;drag 149 600 491 600 0.5;wait 2.5;drag 149 600 491 600 0.5;wait 4.25;status;wait 1.75;tap Resume;wait 2;status;"
			+ "tap Pause;wait 1;status;tap Resume;wait 1;status");
		// The round's title shows at its start, though the "Bonus Level" banner ends in that frame.
		Assert.Equal("BONUSLEVEL_ROTATION", run.Get("Tree_SM", 0));
		Assert.Equal("Turn the Tree", run.Text("NewLevel", 0));
		Assert.Equal("BONUSLEVEL_ROTATION", run.Get("Tree_SM", 1));
		Assert.Equal("MENU_PAUSE", run.Get("Tree_SM", 2));
		Assert.Equal("True", run.Get("pause", 2));
		Assert.Equal("BONUSLEVEL_ROTATION", run.Get("Tree_SM", 3));
		Assert.Equal("Turn_The_Tree", run.Get("Game.Type", 3));
		Assert.Equal("False", run.Get("pause", 3));
		// Time is lower in block 3 than in block 1, so after pause and resume the round continues
		// instead of starting over.
		Assert.True(int.Parse(run.Text("Time", 3)) < int.Parse(run.Text("Time", 1)));
		Assert.Equal("", run.Errors);
	}

	[Fact]
	public void StatsPageShowsTheRecordsAndTheAchievementsList()
	{
		// Each up drag sweeps 740 px in 0.2 s.
		string up = ";drag 320 830 320 90 0.2";
		var run = GameRun.Play(TwoHits + "tap Pause;wait 1;tap Stats;wait 1;tap Achi;wait 1;status;drag 320 400 320 700 0.5;status;"
			+ "drag 320 700 320 400 0.5;status" + up + up + up + up + up + up + up + ";status;tap Exit;wait 1;status;tap Resume;wait 1;status");
		Assert.Equal("MENU_STATS", run.Get("Tree_SM", 0));
		Assert.Equal("0", run.Text("BestScore", 0));
		Assert.Equal("12", run.Text("BestZen", 0));
		Assert.Equal("2", run.Text("BestCombo", 0));
		Assert.True(run.Shows("Achievements", 0));
		Assert.Equal("1/42", run.Text("Achievements/Count", 0));
		// A drag down at the top leaves the scroller at 0, one drag up moves it to 0.94, and the
		// seven up drags take it to 15.
		Assert.Equal(0f, Scroller(run, 0));
		Assert.Equal(0f, Scroller(run, 1));
		Assert.Equal(0.94f, Scroller(run, 2));
		Assert.Equal(15f, Scroller(run, 3));
		// Exit closes only the list and leaves the page in MENU_STATS; Resume then goes back to
		// the pause page that Stats was opened from.
		Assert.False(run.Shows("Achievements", 4));
		Assert.Contains("Stats*", run.All("gui", 4));
		Assert.Equal("MENU_STATS", run.Get("Tree_SM", 4));
		Assert.Equal("MENU_PAUSE", run.Get("Tree_SM", 5));
		Assert.True(run.Shows("Pause", 5));
		Assert.Equal("", run.Errors);
	}

	/// <summary>
	/// Takes the number after "scroller=" in the view line and parses it with the invariant
	/// culture, so '.' is the decimal mark.
	/// </summary>
	static float Scroller(GameRun run, int i) => float.Parse(run.Get("view", i).Split("scroller=")[1], CultureInfo.InvariantCulture);
}
