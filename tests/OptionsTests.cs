/*
 * Sets the Options sliders and toggles with drags and taps, and checks the status values and the
 * view each quality step gives. It then starts a second process on the same save folder to see
 * every setting loaded back.
 */
using Xunit;

public class OptionsTests
{
	[Fact]
	public void OptionsSetVolumesQualityAndTogglesAndSaveOnClose()
	{
		var run = GameRun.Play("wait 1;tap Resume;wait 3;tap Options;wait 1;drag 520 210 320 210 0.5;drag 520 320 120 320 0.5;tap Tut_Toggle;tap FB_Toggle;"
			+ "drag 520 430 120 430 0.5;wait 0.2;status;drag 120 430 520 430 0.5;wait 0.2;status;drag 520 430 430 430 0.5;wait 0.2;status;key back;wait 1.5;status");
		Assert.Equal("0.21", run.Get("music", 0));
		Assert.Equal("0.00", run.Get("sfx", 0));
		Assert.Equal("False", run.Get("tutorials", 0));
		Assert.Equal("False", run.Get("fb", 0));
		Assert.Equal("POOR", run.Get("lod", 0));
		Assert.StartsWith("shader=20 ShadowCamera=False Grass=False FlatLeaves=True", run.Get("view", 0));
		Assert.Equal("HIGH", run.Get("lod", 1));
		Assert.StartsWith("shader=100 ShadowCamera=True Grass=True FlatLeaves=False", run.Get("view", 1));
		Assert.Equal("MID", run.Get("lod", 2));
		Assert.StartsWith("shader=80 ShadowCamera=False Grass=True FlatLeaves=True", run.Get("view", 2));
		Assert.Equal("MAIN_MENU", run.Get("Tree_SM", 3));
		// The save line follows the move from Options to the main menu, so closing the page writes
		// the settings.
		Assert.Contains("MENU_OPTIONS -> MAIN_MENU\nSaved", run.Output);
		Assert.Equal("", run.Errors);

		// The same GameRun keeps the same save folder: block 0 is the menu after start-up and
		// block 1 the reopened Options page.
		run.Run("wait 3.5;status;tap Options;wait 1;status");
		foreach (int i in new[] { 0, 1 })
		{
			Assert.Equal("MID", run.Get("lod", i));
			Assert.Equal("0.21", run.Get("music", i));
			Assert.Equal("0.00", run.Get("sfx", i));
			Assert.Equal("False", run.Get("tutorials", i));
			Assert.Equal("False", run.Get("fb", i));
		}
		Assert.Contains("Grass=True FlatLeaves=True", run.Get("view", 0));
		Assert.Equal("MENU_OPTIONS", run.Get("Tree_SM", 1));
		Assert.Equal("", run.Errors);
	}
}
