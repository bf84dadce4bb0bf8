using System.Linq;
using Xunit;

// DrakkarInput's helpers as the game's pages use them. Button, RadioButtons and Drag(Sprite) are never
// called by the game, so they are left untested.
public class InputTests
{
	const string Options = "wait 1;tap Resume;wait 3;tap Options;wait 1";

	[Fact]
	public void APageButtonFiresOnlyForATouchThatBeginsAndEndsOnIt()
	{
		// Zen spans x 80..310, y 170..250.
		var run = GameRun.Play("wait 1;tap Resume;wait 3;tap Play;wait 1;drag 195 400 195 210 0.3;wait 0.5;status"
			+ ";drag 195 210 195 400 0.3;wait 0.5;status;drag 150 200 240 220 0.3;wait 1;status");
		Assert.Equal(new[] { "PLAY_MODE", "PLAY_MODE", "INITIAL_FADE" }, Enumerable.Range(0, 3).Select(i => run.Get("Tree_SM", i)));
		Assert.Equal("", run.Errors);
	}

	[Fact]
	public void AToggleFlipsOnceForEachTouchThatBeginsOnIt()
	{
		// Tut_Toggle spans x 80..310 at y 540; x 320 is between the columns.
		var run = GameRun.Play(Options + ";tap Tut_Toggle;status;drag 320 540 195 540 0.3;status;drag 195 540 195 540 0.5;status"
			+ ";tap Tut_Toggle;tap Resume;wait 1;status");
		Assert.Equal(new[] { "False", "False", "True", "False" }, Enumerable.Range(0, 4).Select(i => run.Get("tutorials", i)));
		Assert.Equal("MAIN_MENU", run.Get("Tree_SM"));
		Assert.Equal("", run.Errors);
	}

	[Fact]
	public void ASliderKnobMovesOnlyWhenGrabbedAndStopsAtTheEnds()
	{
		// The music knob starts at x 520 (1.00); its track runs x 120..520 at y 210.
		var run = GameRun.Play(Options + ";drag 420 210 120 210 0.3;status;drag 520 210 0 210 0.5;status;drag 120 210 640 210 0.5;status;drag 520 210 480 210 0.3;status");
		Assert.Equal(new[] { "1.00", "0.00", "1.00" }, Enumerable.Range(0, 3).Select(i => run.Get("music", i)));
		Assert.InRange(run.Number("music", 3), 0.75f, 0.95f);
		Assert.Equal("1.00", run.Get("sfx"));
		Assert.Equal("", run.Errors);
	}
}
