/*
 * Plays scripted GameRun sessions and checks which achievements unlock, the order in which the
 * banner shows them, and the unlocked count on the achievements page. Each script is a series of
 * semicolon-separated commands, and each status command records a snapshot that the assertions
 * read by index. The second test checks that reaching level 50 in Zen leaves the count from
 * Challenge unchanged.
 */
using System.Collections.Generic;
using System.Linq;
using Xunit;

public class AchievementTests
{
	/// <summary>
	/// Builds n repeats of a one-second wait followed by a status. For example, Seconds(2) gives
	/// ";wait 1;status;wait 1;status", so the banner is sampled once a second.
	/// </summary>
	static string Seconds(int n) => string.Concat(Enumerable.Repeat(";wait 1;status", n));

	// The banner's titles in the order shown, from the statuses from the given one on.
	static List<string> Banners(GameRun run, int from)
	{
		var shown = new List<string>();
		for (int i = from; i < run.Statuses.Count; i++)
		{
			string title = run.Shows("AchievementBanner", i) ? run.Text("AchievementBanner/icona", i) : null;
			// A title is added only when it differs from the last one added, so a banner that
			// stays up over several statuses counts once. Statuses without the banner give null
			// and are skipped, so the same title seen again after a gap is also counted once.
			if (title != null && (shown.Count == 0 || shown[^1] != title))
				shown.Add(title);
		}
		return shown;
	}

	[Fact]
	public void ThresholdsUnlockAchievementsAndTheBannerShowsEachInTurn()
	{
		var run = GameRun.Play("wait 1;tap Resume;wait 3;key A;wait 0.5;status;wait 4;key A;wait 0.5;status"
			+ ";tap Play;wait 1;tap Challenge;wait 3;status;wait 2;key K" + Seconds(30));
		Assert.Equal("Good Eye", run.Text("AchievementBanner/icona", 0));
		Assert.False(run.Shows("AchievementBanner", 1));
		Assert.Equal("Welcome", run.Text("AchievementBanner/icona", 2));
		Assert.Equal("50", run.Get("level"));
		Assert.Equal(new[] { "Challenger", "Climber", "Persistent", "Unstoppable", "Champion", "Grand Master" },
			Banners(run, 3).SkipWhile(t => t == "Welcome"));
		Assert.False(run.Shows("AchievementBanner"));
		Assert.Equal("", run.Errors);
	}

	[Fact]
	public void LevelAchievementsNeedTheirThresholdInChallengeOnly()
	{
		// Tutorials off: the first bonus stone's hint would stop the stones.
		var run = GameRun.Play("wait 1;tap Resume;wait 3;tap Options;wait 1;tap Tut_Toggle;tap Resume;wait 1;tap Play;wait 1"
			+ ";tap Challenge;wait 3;key L;key L;key L;key L;key L" + Seconds(20) + ";tap Achi;wait 1;status"
			+ ";tap Achievements/Exit;wait 1;tap Retry;wait 3;key L;key L;key L;key L;wait 5;status");
		Assert.Equal(new[] { "DEATH", "5" }, new[] { run.Get("Tree_SM", -2), run.Get("level", -2) });
		Assert.Equal(new[] { "Welcome", "Challenger" }, Banners(run, 0));
		Assert.Equal("2/42", run.Text("Achievements/Count", -2));
		// After Retry the bonus stones' schedule starts over with the new run.
		Assert.Contains(run.All("stone"), s => s.StartsWith("Unforseen"));

		run.Run("wait 4;tap Play;wait 1;tap Zen;wait 3;key K;wait 1;status;key back;wait 1;tap Exit;wait 1;tap Yes;wait 5"
			+ ";tap Stats;wait 1;tap Achi;wait 1;status");
		Assert.Equal(new[] { "ZEN", "50" }, new[] { run.Get("mode", 0), run.Get("level", 0) });
		Assert.Contains("Tree_SM: CONFIRM_QUIT -> FADE_TO_MENU", run.Output);
		Assert.Equal("2/42", run.Text("Achievements/Count"));
		Assert.Equal("", run.Errors);
	}
}
