/// <summary>
/// Unlocks the achievements whose thresholds the player's figures have reached. Achi_Show.Set
/// ignores the ones already unlocked, so every Check can run as often as its figure changes.
/// </summary>
public static class Achievements
{
	public const int STEPS = 6;
	
	/// <summary>
	/// Six rising thresholds per row, one row per family in ACHIEVEMENTS order, so step s of row r
	/// is the achievement r * STEPS + s. The descriptions in the Achievements text table say the
	/// same numbers.
	/// </summary>
	public static readonly int[,] Thresholds =
	{
		{ 500, 1000, 2500, 5000, 10000, 25000 },	// score: Game.Score
		{ 10, 20, 30, 50, 75, 100 },				// combo: Game.ComboCorrect
		{ 1, 10, 25, 50, 100, 250 },				// play: Game.Stats.PlayNum
		{ 10, 50, 100, 250, 500, 1000 },			// heal: Game.Stats.HealedStones
		{ 10, 25, 50, 100, 250, 500 },				// tree: Game.Stats.TreeRotations
		{ 1, 5, 10, 25, 50, 100 },					// lucky: Game.Stats.LuckyTests
		{ 5, 10, 15, 20, 30, 50 }					// level: Game.Stats.MaxLevel
	};
	
	public static void CheckScore()
	{
		Check(0, Game.Score);
	}
	
	public static void CheckCombo()
	{
		Check(1, Game.ComboCorrect);
	}
	
	public static void CheckPlay()
	{
		Check(2, Game.Stats.PlayNum);
	}
	
	public static void CheckStoneHealer()
	{
		Check(3, Game.Stats.HealedStones);
	}
	
	public static void CheckTreeRotations()
	{
		Check(4, Game.Stats.TreeRotations);
	}
	
	public static void CheckLucky()
	{
		Check(5, Game.Stats.LuckyTests);
	}
	
	public static void CheckLevels()
	{
		Check(6, Game.Stats.MaxLevel);
	}
	
	private static void Check(int row, float figure)
	{
		for(int i = 0; i < STEPS; i++)
		{
			if(figure >= Thresholds[row, i])
				Achi_Show.Set((ACHIEVEMENTS)(row * STEPS + i));
		}
	}
}
