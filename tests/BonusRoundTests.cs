/*
 * Drives scripted GameRun sessions through one bonus round each. A session skips to a chosen level
 * with L keys, then plays stones to the end of that level with drags and taps. It then plays the
 * round and checks the round's counter, the payout added to the score, and the return to PLAY on
 * the next level. Round builds the lead-in script and checks the bonus page, Plan turns a compact
 * plan into script commands, and PaysAndReturns and Returns hold the checks shared on the last
 * statuses.
 */
using System;
using System.Linq;
using Xunit;

// Each bonus round from the end of its level to the payout and back to PLAY, in a run skipped to that level with
// the L key and played to its score cap.
public class BonusRoundTests
{
	/// <summary>
	/// A 0.4-second drag along y 750 from x 10 to x 630, crossing the screen from left to right;
	/// the Turn The Tree round repeats it as right turns.
	/// </summary>
	const string Right = "drag 10 750 630 750 0.4";

	// A plan: a number waits that many frames, +k / -k drags the tree k stones (72 degrees) right / left,
	// "x,y" taps that point, s writes a status.
	static string Plan(string plan, string dragSeconds = "0.6")
	{
		return string.Join(";", plan.Split(' ').Select(t =>
		{
			if (t == "s") return "status";
			if (t.Contains(',')) return "touch " + t.Replace(',', ' ');
			if (t[0] != '+' && t[0] != '-') return "frames " + t;
			// The drag is roughly centred on x 320 and is 171 pixels long per stone. For example,
			// +2 gives "drag 148 750 490 750" and -1 gives "drag 406 750 235 750", each followed
			// by two frames.
			int k = int.Parse(t), x = 320 - 86 * k;
			return $"drag {x} 750 {x + 171 * k} 750 {dragSeconds};frames 2";
		}));
	}

	// Plays to the end of the level, then shows the round's page (status 0), taps Resume (status 1) and goes on.
	static GameRun Round(int level, string lead, string round, string dragSeconds = "0.6", string mode = "Challenge")
	{
		// One L key per level to skip; for level 3 this gives ";key L;key L;key L".
		string keys = string.Concat(Enumerable.Repeat(";key L", level));
		var run = GameRun.Play("wait 1;tap Resume;wait 3;tap Play;wait 1;tap " + mode + ";wait 5.5" + keys + ";" + Plan(lead, dragSeconds) + ";wait 3.5;status;tap Resume;frames 59;status;" + round);
		Assert.Equal("", run.Errors);
		Assert.Contains("Tree_SM: PLAY -> BONUS_LEVEL", run.Output);
		// Status 0 must be the bonus page on the same level number, so the lead-in plan has to end
		// exactly that level.
		Assert.Equal("Bonus", run.Get("Game.State", 0));
		Assert.Equal(level.ToString(), run.Get("level", 0));
		return run;
	}

	/// <summary>
	/// Reads the counters field as space-separated name=value pairs. For example, "HealedStones=4
	/// LuckyTests=1" with name LuckyTests gives 1; First throws if the name is absent.
	/// </summary>
	static int Counter(GameRun run, string name, int i) =>
		int.Parse(run.Get("counters", i).Split(' ').First(c => c.StartsWith(name + "=")).Substring(name.Length + 1));

	// Time-out, payout and return, 2 s apart.
	const string Payout = ";wait 0.5;status;wait 2;status;wait 2.5;status";

	// PLAY on the next level with the combo cleared.
	static void Returns(GameRun run, float score, int level)
	{
		Assert.Equal("PLAY", run.Get("Tree_SM"));
		Assert.Equal("Play", run.Get("Game.State"));
		Assert.Equal("Normal", run.Get("Game.Type"));
		Assert.Equal((level + 1).ToString(), run.Get("level"));
		// The expected float is floored before comparing, so an expected 1234.6 checks for 1234.
		Assert.Equal(Math.Floor(score), run.Number("score"), 2);
		Assert.Equal("0", run.Get("combo"));
	}

	// The last three statuses: the round's counter (X n) at time-out, the payout, then PLAY on the next level.
	static int PaysAndReturns(GameRun run, int rate, int level)
	{
		// The first of the three Payout statuses, the time-out.
		int timeOut = run.Statuses.Count - 3;
		float before = run.Number("score", 0);
		Assert.Null(run.Text("Time", timeOut));
		Assert.Equal(before, run.Number("score", timeOut), 2);
		// Substring(2) drops the "X " prefix, so "X 7" gives 7.
		int n = int.Parse(run.Text("Combo", timeOut).Substring(2));
		Assert.True(n > 0);
		// With rate 10 and n = 7, the payout status must show "+70" and the score must rise by
		// exactly 70.
		Assert.Equal("+" + n * rate, run.Text("Combo", timeOut + 1));
		Assert.Equal(before + n * rate, run.Number("score", timeOut + 1), 2);
		Returns(run, before + n * rate, level);
		return n;
	}

	[Fact]
	public void TurnTheTreeCountsRightTurnsOnlyAndPaysTenATurn()
	{
		var run = Round(1, "174 -1 126 +2 138 -2 126 -1 126 +2 126 -1 132 +1 126 +2 138 +1 114",
			"drag 630 750 10 750 0.4;status;" + string.Join(";", Enumerable.Repeat(Right, 5)) + ";wait 7" + Payout);
		Assert.Contains("BONUS_LEVEL -> BONUSLEVEL_ROTATION", run.Output);
		Assert.Equal("Turn_The_Tree", run.Get("Game.Type", 0));
		Assert.True(run.Shows("TurnTheTree", 0));
		// Status 2 follows the single left drag; the counter stays at X 0 and the rotation is
		// unchanged, so a left turn is neither counted nor applied.
		Assert.Equal("X 0", run.Text("Combo", 1));
		Assert.Equal("10", run.Text("Time", 1));
		Assert.Equal(run.Get("rotation", 1), run.Get("rotation", 2));
		Assert.Equal("X 0", run.Text("Combo", 2));
		int n = PaysAndReturns(run, 10, 1);
		Assert.Equal(n, Counter(run, "TreeRotations", -3));
	}

	[Fact]
	public void ColorCollectorSendsOneColourAndPaysTenAMatch()
	{
		var run = Round(3, "420 +2 126 -2 126 -2 126 +1 12 +1 102 +1 96 +2 102 492,174 23 -1 66 +2",
			Plan("108 s -1 48 +1 54 s -1 36 s -1 42 +2 204 s -2 126 s +2 210 -1 18") + Payout);
		Assert.Contains("BONUS_LEVEL -> BONUSLEVEL_1COLOR", run.Output);
		Assert.Equal("Single_Color", run.Get("Game.Type", 0));
		Assert.True(run.Shows("1Color", 0));
		Assert.Equal("20", run.Text("Time", 1));
		// Range(2, 5) takes statuses 2 to 6, the five s marks in the round plan. The text before
		// '(' in each stone entry must be one value across all of them.
		var stones = Enumerable.Range(2, 5).SelectMany(i => run.All("stone", i)).ToList();
		Assert.True(stones.Count >= 5);
		Assert.Single(stones.Select(s => s.Substring(0, s.IndexOf('('))).Distinct());
		// The errors value is the same at the page and at the time-out, so the round added no
		// errors.
		Assert.Equal(run.Get("errors", 0), run.Get("errors", -3));
		PaysAndReturns(run, 10, 3);
	}

	[Fact]
	public void StoneHealerCountsFullyHealedTriplesOnly()
	{
		var run = Round(5, "126 492,189 113 -1",
			"frames 78;status;" + Plan("492,186 148,189 4 320,178 83 492,183 5 320,171") + ";frames 989" + Payout);
		Assert.Contains("BONUS_LEVEL -> BONUSLEVEL_TAPHEAL", run.Output);
		Assert.Equal("Tap_To_Heal", run.Get("Game.Type", 0));
		Assert.True(run.Shows("StoneHealer", 0));
		Assert.Equal("20", run.Text("Time", 1));
		// Status 2 comes 78 frames into the round, before any healing tap; exactly three stones
		// are fuzzy there.
		Assert.Equal(3, run.All("stone", 2).Count(s => s.Contains("fuzzy=True")));
		Assert.Equal(2, PaysAndReturns(run, 10, 5));
		// HealedStones is the same at the round's page and at the last status, so the healing in
		// this round does not add to it.
		Assert.Equal(Counter(run, "HealedStones", 0), Counter(run, "HealedStones", -1));
	}

	[Fact]
	public void ColorSwitchCountsTriplesTappedToTheirColours()
	{
		var run = Round(7, "96 -1 60 148,186 5 320,189 77 -1 30 492,184 11 -1 96 -1 12 148,179 41 +2 126 -2 30 492,179 23",
			Plan("108 492,211 148,215 10 320,211 137 492,209 148,211") + ";frames 2104" + Payout);
		Assert.Contains("BONUS_LEVEL -> BONUSLEVEL_TAPCHANGE", run.Output);
		Assert.Equal("Tap_To_Change", run.Get("Game.Type", 0));
		Assert.True(run.Shows("ColorSwitch", 0));
		Assert.Equal("40", run.Text("Time", 1));
		Assert.Equal(2, PaysAndReturns(run, 20, 7));
	}

	[Fact]
	public void SlotMachineSpinsOnATapAndPaysAThousand()
	{
		var run = Round(9, "78 -1 492,267 53 148,188 17 +1 24 148,181 53 148,186 34 -1 148,249 47 320,187 34 -1 492,261 148,268 34 492,188 41 +2 90 320,187 89 -2",
			"touch 320 700;status;wait 12;status;wait 2;status", "0.4");
		Assert.Contains("BONUS_LEVEL -> BONUSLEVEL_LUCKY_1", run.Output);
		Assert.Equal("Slot_Machine", run.Get("Game.Type", 0));
		Assert.True(run.Shows("SlotMachine", 0));
		// Status 1, taken before the spin tap, shows the prompt; status 2, right after the tap,
		// has the state LUCKY_2 and no prompt.
		Assert.Equal("Tap to spin", run.Text("TapToSpinText", 1));
		Assert.Equal("BONUSLEVEL_LUCKY_2", run.Get("Tree_SM", 2));
		Assert.Null(run.Text("TapToSpinText", 2));
		Assert.Contains("BONUSLEVEL_LUCKY_2 -> BONUSLEVEL_LUCKY_3", run.Output);
		float before = run.Number("score", 0);
		Assert.Equal("+1000", run.Text("Combo", 3));
		Assert.Equal(before + 1000, run.Number("score", 3), 2);
		// A winning spin raises LuckyTests by one between the page and the payout.
		Assert.Equal(Counter(run, "LuckyTests", 0) + 1, Counter(run, "LuckyTests", 3));
		Returns(run, before + 1000, 9);
	}

	[Fact]
	public void SlotMachineMissPaysNothingAndReturns()
	{
		var run = Round(9, "192 -1 492,263 143 +1 148,261 149 148,181 40 -2 48 148,175 77 +1 18 148,183 11 +2 126 +2 320,236 149 492,179 148,183 160",
			"touch 320 700;status;wait 14;status", mode: "Zen");
		Assert.Equal("BONUSLEVEL_LUCKY_2", run.Get("Tree_SM", 2));
		Assert.Contains("BONUSLEVEL_LUCKY_2 -> BONUSLEVEL_LUCKY_3", run.Output);
		// A miss in Zen writes no payout line, leaves LuckyTests and the score as they were, and
		// goes back to the main GUI.
		Assert.DoesNotContain("Combo: +", run.Output);
		Assert.Equal(Counter(run, "LuckyTests", 0), Counter(run, "LuckyTests", -1));
		Assert.True(run.Shows("GUI_Main"));
		Returns(run, run.Number("score", 0), 9);
	}
}
