/*
 * Checks the game-over page of a Challenge run through the host's status blocks: its score and
 * record texts, Retry, Exit with its confirmation, the share buttons, the achievements list and
 * the rating prompt. Each test starts with the same Over script, so the page shows the same
 * numbers, and Page checks one status block at a time by its index.
 */
using System.Linq;
using System.Text.RegularExpressions;
using Xunit;

public class GameOverTests
{
	// A Challenge run that scores 24 with a best combo of 2, then misses down to game over.
	const string Over = "wait 1;tap Resume;wait 3;tap Play;wait 1;tap Challenge;wait 5.5;drag 405 600 234 600 0.5;wait 40";

	/// <summary>
	/// Block i must be in DEATH and list GameOver with its trailing '*'; the five page texts are
	/// compared as one array, so a failure shows them all, and Errors is checked against the same
	/// block's errors value.
	/// </summary>
	static void Page(GameRun run, int i, string score, string best, string combo, string bestCombo)
	{
		Assert.Equal("DEATH", run.Get("Tree_SM", i));
		Assert.Contains("GameOver*", run.All("gui", i));
		Assert.Equal(new[] { score, best, combo, bestCombo, run.Get("errors", i) },
			new[] { "Score", "BestScore", "MaxCombo", "BestCombo", "Errors" }.Select(s => run.Text("GameOver/" + s, i)));
	}

	[Fact]
	public void GameOverShowsTheRecordsAndRetryPlaysAgain()
	{
		var run = GameRun.Play(Over + ";status;tap Retry;wait 3;status;drag 234 600 405 600 0.5;wait 35;status");
		Page(run, 0, "24", "24", "2", "2");
		Assert.Equal("7", run.Get("errors", 0));
		Assert.Contains("Tree_SM: DEATH -> FADE_TO_RETRY", run.Output);
		// Block 1, three seconds after Retry, is a new Challenge play with score and errors back
		// at zero.
		Assert.Equal(new[] { "PLAY", "CHALLENGE", "0", "0" }, new[] { "Tree_SM", "mode", "score", "errors" }.Select(k => run.Get(k, 1)));
		// The retried run's best combo is its own.
		Page(run, 2, "9", "24", "1", "2");
		// Only the last test, which first clicks IncCounter three times, expects the rating
		// prompt.
		Assert.DoesNotContain("Rate dialog", run.Output);
		Assert.Equal("", run.Errors);
	}

	[Fact]
	public void ExitAsksFirstAndYesLeavesForTheMenuWithTheRecordsSaved()
	{
		var run = GameRun.Play(Over + ";tap Exit;wait 1;status;tap No;wait 1;status;tap Exit;wait 1;tap Yes;wait 5;status");
		Assert.Equal("CONFIRM_QUIT", run.Get("Tree_SM", 0));
		Assert.Contains("Confirm*", run.All("gui", 0));
		Page(run, 1, "24", "24", "2", "2");
		Assert.Equal("MAIN_MENU", run.Get("Tree_SM"));
		Assert.Contains("GUI_Menu*", run.All("gui"));
		// A new process on the same save folder shows 24 and 2 on Stats only if Yes saved the
		// records before leaving.
		run.Run("wait 4;tap Stats;wait 1;status");
		Assert.Equal(new[] { "24", "2" }, new[] { run.Text("BestScore"), run.Text("BestCombo") });
		Assert.Equal("", run.Errors);
	}

	[Fact]
	public void TheFacebookShareTellsTheScoreUnlessSharingIsOff()
	{
		var run = GameRun.Play(Over + ";tap FB;wait 1;status;tap TW;tap GameOver/LB;wait 1");
		Assert.Single(Regex.Matches(run.Output, "Facebook feed: .*; description=I've just scored 24 point "));
		Page(run, 0, "24", "24", "2", "2");
		// The TW and LB buttons are switched off on this page.
		Assert.DoesNotContain("Twitter feed", run.Output);
		Assert.DoesNotContain("Leaderboard", run.Output);

		// This run has a save folder of its own; it switches FB_Toggle off and then lets a
		// Challenge run reach DEATH with no drags.
		run = GameRun.Play("wait 1;tap Resume;wait 3;tap Options;wait 1;tap FB_Toggle;tap Resume;wait 1;tap Play;wait 1;tap Challenge;wait 40;status;tap FB;wait 1");
		Assert.Equal(new[] { "DEATH", "False" }, new[] { run.Get("Tree_SM"), run.Get("fb") });
		Assert.DoesNotContain("Facebook feed", run.Output);
		Assert.Equal("", run.Errors);
	}

	[Fact]
	public void TheAchievementsListOpensOverThePageAndClosesBackToIt()
	{
		var run = GameRun.Play(Over + ";tap Achi;wait 1;status;tap Retry;wait 1;status;tap Achievements/Exit;wait 1;status;tap Retry;wait 1");
		Assert.Equal(new[] { "GameOver", "Achievements*" }, run.All("gui", 0).Where(g => g.StartsWith("GameOver") || g.StartsWith("Achi")));
		Assert.Equal("1/42", run.Text("Achievements/Count", 0));
		// A Retry tapped while the list is open leaves the page in DEATH; after Achievements/Exit
		// closes the list (block 2), the second Retry fades to retry.
		Assert.Equal("DEATH", run.Get("Tree_SM", 1));
		Assert.DoesNotContain("Achievements*", run.All("gui", 2));
		Page(run, 2, "24", "24", "2", "2");
		Assert.Contains("Tree_SM: DEATH -> FADE_TO_RETRY", run.Output);
		Assert.Equal("", run.Errors);
	}

	[Fact]
	public void TheRatingPromptComesAtGameOverOnceTheAppWasUsedEnough()
	{
		// Three IncCounter clicks in the RateAppTest scene come first; Run then replays Over on
		// the same save folder, so the count carries over.
		var run = GameRun.Play("click IncCounter;click IncCounter;click IncCounter", "RateAppTest");
		run.Run(Over);
		// Only output after PLAY -> DEATH counts, so the prompt must come at game over.
		string after = run.Output.Substring(run.Output.IndexOf("Tree_SM: PLAY -> DEATH"));
		Assert.Single(Regex.Matches(after, @"Rate dialog: Rate this game \| If you enjoy playing"));
		Assert.Equal("", run.Errors);
	}
}
