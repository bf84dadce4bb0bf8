/*
 * Plays two runs on one save folder: the first shows the warning and then the menu after Resume,
 * while the second skips the warning and reports a load.
 */
using Xunit;

public class BootTests
{
	[Fact]
	public void FirstRunWarnsThenRemembersTheDismissal()
	{
		var run = GameRun.Play("wait 1;status;tap Resume;wait 3;status");
		Assert.Contains("Tree_SM: MAIN_MENU -> WARNING", run.Output);
		Assert.True(run.Shows("Warning", 0));
		Assert.Equal("MAIN_MENU", run.Get("Tree_SM"));
		Assert.True(run.Shows("GUI_Menu"));
		Assert.Equal("", run.Errors);

		run.Run("wait 1;status");
		Assert.DoesNotContain("WARNING", run.Output);
		Assert.Equal("MAIN_MENU", run.Get("Tree_SM"));
		Assert.Contains("Loaded", run.Output);
	}
}
