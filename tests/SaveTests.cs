using Xunit;

public class SaveTests
{
	[Fact]
	public void SecondRunLoadsTheSavedStatsAndAchievements()
	{
		// Closing the options from the pause page saves in the middle of a Zen run: records, PlayNum and play1.
		var run = GameRun.Play("wait 1;tap Resume;wait 3;tap Play;wait 1;tap Zen;wait 5.5;drag 405 600 234 600 0.5;wait 6;"
			+ "tap Pause;wait 1;tap Options;wait 1;tap Resume;wait 1;status");
		Assert.Equal("MENU_PAUSE", run.Get("Tree_SM"));
		Assert.Equal("", run.Errors);

		run.Run("wait 3.5;tap Stats;wait 1;tap Achi;wait 1;status");
		Assert.Contains("Loaded", run.Output);
		Assert.DoesNotContain("WARNING", run.Output);
		Assert.Equal("MENU_STATS", run.Get("Tree_SM"));
		Assert.Equal("12", run.Text("BestZen"));
		Assert.Equal("2", run.Text("BestCombo"));
		Assert.Equal("1/42", run.Text("Achievements/Count"));
		Assert.Equal("", run.Errors);
	}
}
