using System.Linq;
using Xunit;

public class StoneTests
{
	const string Zen = "wait 1;tap Resume;wait 3;tap Play;wait 1;tap Zen;wait 2.5;";
	const string NoTutorials = "wait 1;tap Resume;wait 3;tap Options;wait 1;tap Tut_Toggle;tap Resume;wait 2;tap Play;wait 1;tap Zen;wait 2.5;";

	static int Healed(GameRun run, int i) => int.Parse(run.Get("counters", i).Split(' ').Single(c => c.StartsWith("HealedStones=")).Substring(13));

	[Fact]
	public void TapHealsAFuzzyStoneTheFirstStopsTheStonesAndOneLandingFuzzyIsAMiss()
	{
		// Level 51: the bonus stone's hint is tapped away, then Piece_3 (fuzzy), Piece_1 (fuzzy) and Piece_2 fall
		// on the three rails; at yaw 288 each meets its own colour.
		var run = GameRun.Play(Zen + "key K;frames 360;tapobj Unforseen;frames 200;drag 405 700 234 700 0.5;frames 350;status;wait 1;status;"
			+ "tapobj Piece_3;status;frames 60;status;wait 2.5;status;frames 10;status");
		Assert.Equal("", run.Errors);
		Assert.Equal("Tap the fuzzy stone to heal it", run.Text("FuzzyText", 0));
		Assert.Equal(new[] { "Piece_3(Clone) fuzzy=True at=148,449", "Piece_1(Clone) fuzzy=True at=492,444", "Piece_2(Clone) fuzzy=False at=320,439" }, run.All("stone", 0));
		Assert.Equal(run.All("stone", 0), run.All("stone", 1));
		Assert.Equal(0, Healed(run, 1));

		Assert.Equal(run.Number("score", 1) + 10, run.Number("score", 2), 0.001);
		Assert.Equal(1, Healed(run, 2));
		Assert.Null(run.Text("FuzzyText", 2));
		Assert.StartsWith("Piece_3(Clone) fuzzy=False", run.All("stone", 2)[0]);
		Assert.NotEqual(run.All("stone", 1)[2], run.All("stone", 2)[2]);

		Assert.Equal("288.0", run.Get("rotation", 3));
		Assert.Equal(run.Number("errors", 1) + 1, run.Number("errors", 3));
		Assert.Equal("0", run.Get("combo", 3));

		// A later fuzzy stone, two seconds down, no longer stops the stones.
		Assert.Contains(run.All("stone", 4), s => s.Contains("fuzzy=True"));
		Assert.Null(run.Text("FuzzyText", 4));
		Assert.NotEqual(run.All("stone", 4), run.All("stone", 5));
	}

	[Fact]
	public void BonusStoneTapAppliesItsEffectAndATimedOneCountsDownThenResets()
	{
		// Level 6: the first bonus stone is +200 points, the second triple points for 15 seconds.
		var run = GameRun.Play(NoTutorials + string.Concat(Enumerable.Repeat("key L;", 6)) + "frames 200;tapobj Unforseen;frames 1;status;"
			+ "frames 1520;tapobj Unforseen;frames 1;status;frames 170;status;frames 940;status;drag 234 700 405 700 0.5;frames 150;status");
		Assert.Equal("", run.Errors);
		Assert.Equal("200", run.Get("score", 0));
		Assert.Equal("+200 points", run.Text("Bonus", 0));
		Assert.Null(run.Text("Time", 0));

		Assert.Equal("Triple points", run.Text("Bonus", 1));
		Assert.Equal("15", run.Text("Time", 1));
		Assert.Equal("-0.20", run.Get("balance", 1));
		// A single hit at Balance -0.2 + 0.05 pays 5 x (1 - 0.075), three times over.
		Assert.Equal(3 * 5 * (1 - 0.075), run.Number("score", 2) - run.Number("score", 1), 0.011);
		Assert.Equal("13", run.Text("Time", 2));

		Assert.Null(run.Text("Bonus", 3));
		Assert.Null(run.Text("Time", 3));
		Assert.Equal("-0.20", run.Get("balance", 3));
		// Piece_1 and Piece_5 on yaw 72: a double at Balance -0.2 + 0.06, paid once.
		Assert.Equal("72.0", run.Get("rotation", 4));
		Assert.Equal("1", run.Get("combo", 4));
		Assert.Equal(8 * (1 - 0.07), run.Number("score", 4) - run.Number("score", 3), 0.011);
	}
}
