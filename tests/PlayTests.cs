/*
 * Plays Zen and Challenge runs with timed drags that turn the tree, and checks scoring, misses,
 * combo, balance, Challenge's game over, checkpoint replay and the level keys. Each drag constant
 * ends with one frame.
 */
using System.Linq;
using Xunit;

public class PlayTests
{
	const string Menu = "wait 1;tap Resume;wait 3;tap Play;wait 1;";
	// A drag of 171 px turns the tree one stone (72 degrees); right raises the yaw.
	const string Left = "drag 405 700 234 700 0.5;frames 1;", Right2 = "drag 149 700 491 700 0.5;frames 1;", Left2 = "drag 491 700 149 700 0.5;frames 1;";

	[Fact]
	public void ZenRunScoresMatchesChargesMissesAndNeverDies()
	{
		// The stones fall Piece_2, Piece_2, Piece_5 on the centre rail; Piece_2 lands on its colour at yaw 288.
		var run = GameRun.Play(Menu + "tap Zen;wait 8.5;status;" + Left + "wait 3;status;wait 3;status;wait 30;status");
		Assert.Equal("", run.Errors);
		Assert.Equal("ZEN", run.Get("mode", 0));
		Assert.Equal("0", run.Get("score", 0));
		Assert.Equal("1", run.Get("errors", 0));

		// The first miss (errors 1 in block 0) takes 1/7 and the hit adds 0.05, giving balance 0.5
		// - 0.1429 + 0.05 = 0.4071 and score 5 × (1 + 0.5 × 0.4071) ≈ 6.02.
		double balance = 0.5 - 1 / 7.0 + 0.05, score = 5 * (1 + 0.5 * balance);
		Assert.Equal("288.0", run.Get("rotation", 1));
		Assert.Equal(score, run.Number("score", 1), 0.006);
		Assert.Equal("1", run.Get("combo", 1));

		// The second miss takes another 1/7 (balance ≈ 0.2643) and costs 5 × (0.5 - 0.5 × 0.2643)
		// ≈ 1.84, which leaves about 4.18.
		balance -= 1 / 7.0;
		score -= 5 * (0.5 - 0.5 * balance);
		Assert.Equal(score, run.Number("score", 2), 0.006);
		Assert.Equal("2", run.Get("errors", 2));
		Assert.Equal("0", run.Get("combo", 2));

		// Thirty seconds later the balance sits at -0.20 and the state is still PLAY.
		Assert.Equal("-0.20", run.Get("balance", 3));
		Assert.Equal("PLAY", run.Get("Tree_SM", 3));
		Assert.DoesNotContain("DEATH", run.Output);
	}

	[Fact]
	public void ChallengeRunEndsInGameOverAndTheReplayPageResumesOrStartsOver()
	{
		var run = GameRun.Play(Menu + "tap Challenge;wait 2.5;frames 160;" + Left + "wait 3;status;key K;status;wait 12;status;tap Retry;wait 1;status;tap From;wait 3;status");
		Assert.Equal("", run.Errors);
		Assert.Contains("PLAY_MODE -> INITIAL_FADE", run.Output);
		Assert.Equal("CHALLENGE", run.Get("mode", 0));
		Assert.Equal("6.38", run.Get("score", 0));
		// After key K, block 1 is at level 50 with score 6, and the banner names level 51 as a
		// checkpoint.
		Assert.Equal("50", run.Get("level", 1));
		Assert.Equal("6", run.Get("score", 1));
		Assert.Equal("Level 51\\nCheckpoint", run.Text("NewLevel", 1));

		Assert.Equal("DEATH", run.Get("Tree_SM", 2));
		Assert.True(run.Shows("GameOver", 2));
		Assert.Equal("-0.20", run.Get("balance", 2));
		Assert.Equal("6", run.Get("score", 2));
		Assert.Equal("6", run.Text("GameOver/Score", 2));

		Assert.Equal("CONTINUE_PLAY", run.Get("Tree_SM", 3));
		// Continuing from level 50 resumes play at level 49 with the score kept and the balance
		// back at 0.50.
		Assert.Equal("Continue from level 50", run.Text("Replay/From", 3));
		Assert.Equal("PLAY", run.Get("Tree_SM", 4));
		Assert.Equal("CHALLENGE", run.Get("mode", 4));
		Assert.Equal("49", run.Get("level", 4));
		Assert.Equal("6", run.Get("score", 4));
		Assert.Equal("0.50", run.Get("balance", 4));

		// A new process on the same save folder still offers checkpoint 50, and New starts over at
		// level 0 with score 0.
		run.Run("wait 4;tap Play;wait 1;tap Challenge;wait 1;status;tap New;wait 3;status;" + string.Concat(Enumerable.Repeat("key L;", 10)) + "status;key K;status");
		Assert.Equal("", run.Errors);
		Assert.Equal("Continue from level 50", run.Text("Replay/From", 0));
		Assert.Equal("PLAY", run.Get("Tree_SM", 1));
		Assert.Equal("0", run.Get("level", 1));
		Assert.Equal("0", run.Get("score", 1));
		// The saved checkpoint (50) is past level 10, so level 10 is no checkpoint now; level 60 is.
		Assert.Equal("Level 11", run.Text("NewLevel", 2));
		Assert.Equal("Level 61\\nCheckpoint", run.Text("NewLevel", 3));
	}

	[Fact]
	public void ScorePastTheCapStartsTheNextLevelAndKeysSkipLevels()
	{
		// Eight hits of 5 x (1 + Balance / 2), Balance 0.55 .. 0.9, make 54.5: past level 0's cap of 50.
		var run = GameRun.Play(Menu + "tap Zen;wait 2.5;frames 160;" + Left + "frames 350;" + Right2 + "frames 150;" + Left2 + "frames 160;" + Left
			+ "frames 150;" + Right2 + "frames 160;" + Left + "frames 150;" + Right2 + "frames 150;status;frames 250;status;key L;status;key K;status;key L;key L;key L;status");
		Assert.Equal("", run.Errors);
		Assert.Equal("1", run.Get("level", 0));
		Assert.Equal("8", run.Get("combo", 0));
		Assert.Equal("54", run.Get("score", 0));
		// The banner's number is one above level, so level 1 shows "Level 2".
		Assert.Equal("Level 2", run.Text("NewLevel", 0));
		Assert.NotEmpty(run.All("stone", 1));

		Assert.Equal("2", run.Get("level", 2));
		Assert.Equal("Level 3", run.Text("NewLevel", 2));
		Assert.Empty(run.All("stone", 2));
		// Key K moves 50 levels, from 2 to 52, and each key L moves one, reaching 55 with the
		// score kept at 54.
		Assert.Equal("52", run.Get("level", 3));
		Assert.Equal("Level 53", run.Text("NewLevel", 3));
		// Level 55 is a checkpoint level, but Zen has none.
		Assert.Equal("55", run.Get("level", 4));
		Assert.Equal("Level 56", run.Text("NewLevel", 4));
		Assert.Equal("54", run.Get("score", 4));
	}
}
