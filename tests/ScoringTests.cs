using System.Linq;
using Xunit;

public class ScoringTests
{
	const string NoTutorials = "wait 1;tap Resume;wait 3;tap Options;wait 1;tap Tut_Toggle;tap Resume;wait 2;tap Play;wait 1;tap Zen;wait 2.5;";

	// Fifty hits in a row in Zen from level 50 (singles, doubles and triples, every fuzzy stone healed), with a status
	// after hits 1, 2, 3, 4, before and after hit 10, after hits 11, 20, 30 and 50, and after the next fall, left alone.
	const string FiftyHits = "190 +2 147 s 14 t3 t1 +2 132 s 19 t4 +2 135 s 16 -1 136 s 15 t4 +2 161 t4 -1 151 t4 +2 151 t5 -2 511 t5 34 s 130 s "
		+ "17 -2 140 s 21 t2 -1 151 t4 -2 151 +1 161 t3 351 t4 191 t2 -2 151 t5 191 t5 +1 151 t2 -2 119 s 202 t2 181 t4 -2 161 t2 t5 -2 141 "
		+ "+1 161 t1 t4 371 t2 +2 321 +2 161 t2 -2 151 -2 110 s 41 t1 -1 161 t2 t5 181 t4 +2 151 +1 161 t1 t4 -2 141 t4 +1 331 t3 t5 181 t1 "
		+ "-2 151 t2 -2 151 t1 +2 151 +1 161 t3 t5 +1 321 t4 181 t3 +1 161 t5 +2 151 t2 t4 -2 151 +2 151 t2 t5 351 t3 +2 161 t5 146 s 420 s";

	// A number waits that many frames, +n / -n drags the tree n stones round (right raises the yaw), tK taps Piece_K, s is a status.
	static string Expand(string plan) => string.Join(";", plan.Split(' ').Select(t =>
		t == "s" ? "status" :
		t[0] == 't' ? "tapobj Piece_" + t.Substring(1) + ";frames 1" :
		t[0] == '+' || t[0] == '-' ? $"drag {(int)(320 - 85.5 * int.Parse(t))} 700 {(int)(320 + 85.5 * int.Parse(t))} 700 0.5;frames 1" :
		"frames " + t));

	[Fact]
	public void HitsPayByKindAndMoodAndCombosPayBonusesUntilAMiss()
	{
		var run = GameRun.Play(NoTutorials + "key K;" + Expand(FiftyHits));
		Assert.Equal("", run.Errors);
		// Each hit raises the balance first (single 0.05, double 0.06, triple 0.085), then pays
		// 5, 8 or 10 x (1 + Balance / 2); a healed stone pays 10.
		double balance = 0.55, score = 5 * (1 + 0.5 * balance);
		Assert.Equal(score, run.Number("score", 0), 0.006);
		Assert.Equal("0.55", run.Get("balance", 0));
		balance += 0.085;
		score += 20 + 10 * (1 + 0.5 * balance);
		Assert.Equal(score, run.Number("score", 1), 0.006);
		balance += 0.06;
		score += 10 + 8 * (1 + 0.5 * balance);
		Assert.Equal(score, run.Number("score", 2), 0.006);
		balance += 0.05;
		score += 5 * (1 + 0.5 * balance);
		Assert.Equal(score, run.Number("score", 3), 0.006);
		for (int i = 0; i < 4; i++)
			Assert.Equal((i + 1).ToString(), run.Get("combo", i));

		// Hits 10 and 11 are both doubles at full balance: the tenth pays 30 more.
		Assert.Equal("9", run.Get("combo", 4));
		Assert.Equal("X10 +30", run.Text("Combo", 5));
		double tenth = run.Number("score", 5) - run.Number("score", 4), eleventh = run.Number("score", 6) - run.Number("score", 5);
		Assert.Equal(30, tenth - eleventh, 0.011);
		Assert.Null(run.Text("Combo", 6));

		Assert.Equal("20", run.Get("combo", 7));
		Assert.Equal("X20 +50", run.Text("Combo", 7));
		Assert.Equal("30", run.Get("combo", 8));
		Assert.Equal("X30 +100", run.Text("Combo", 8));
		Assert.Equal("50", run.Get("combo", 9));
		Assert.Equal("X50 +500", run.Text("Combo", 9));
		Assert.Equal("0", run.Get("errors", 9));

		Assert.Equal("1", run.Get("errors", 10));
		Assert.Equal("0", run.Get("combo", 10));
	}

	[Fact]
	public void SimultaneousMissesCountOneErrorButEachCostsBalanceAndZenPoints()
	{
		// Level 6, the +200 bonus tapped; a single then a triple land on the wrong stones.
		var run = GameRun.Play(NoTutorials + string.Concat(Enumerable.Repeat("key L;", 6)) + "frames 200;tapobj Unforseen;frames 178;status;frames 200;status");
		Assert.Equal("", run.Errors);
		double balance = 0.5 - 1 / 7.0, score = 200 - 5 * (0.5 - 0.5 * balance);
		Assert.Equal("1", run.Get("errors", 0));
		Assert.Equal(score, run.Number("score", 0), 0.006);
		balance -= 3 / 7.0;
		score -= 3 * 5 * (0.5 - 0.5 * balance);
		Assert.Equal("2", run.Get("errors", 1));
		Assert.Equal(balance, run.Number("balance", 1), 0.006);
		Assert.Equal(score, run.Number("score", 1), 0.006);
	}
}
