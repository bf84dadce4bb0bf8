using System;
using System.Globalization;
using Xunit;

public class RotationTests
{
	const string Zen = "wait 1;tap Resume;wait 3;tap Play;wait 1;tap Zen;wait 2.5;";

	static float Yaw(GameRun run, int i) => float.Parse(run.Get("rotation", i), CultureInfo.InvariantCulture);

	// The yaw's distance from the nearest stone (a multiple of 72 degrees).
	static float OffStone(float yaw) => Math.Abs(yaw - 72 * MathF.Round(yaw / 72));

	[Fact]
	public void DragTurnsTheTreeWhichCoastsThenSnapsToAStoneAndHidesTheHint()
	{
		// 150 px of a 640 px screen turns the tree 150 / 640 x 270 = 63.3 degrees; it coasts 2.8 more in the frame after the lift.
		var run = GameRun.Play(Zen + "status;drag 250 700 400 700 0.1;status;frames 30;status;wait 3;status");
		Assert.Equal("", run.Errors);
		Assert.Equal("0.0", run.Get("rotation", 0));
		Assert.Equal("Drag to turn the tree", run.Text("RotateText", 0));
		Assert.Equal(63.3f + 2.8f, Yaw(run, 1), 0.1f);
		Assert.True(Yaw(run, 2) > 100, "the released tree coasts on: " + Yaw(run, 2));
		Assert.Equal("144.0", run.Get("rotation", 3));
		for (int i = 1; i <= 3; i++)
			Assert.Null(run.Text("RotateText", i));
	}

	[Fact]
	public void ShortDragSnapsBackAcrossZeroKeepsTheHintAndFrozenStonesBlockTurning()
	{
		// 40 px left: -16.9 degrees (and 0.3 of coasting), under the 50 that dismisses the hint; stone 0 is nearest, across 360.
		// After K the first bonus stone's hint stops the stones, and a drag then does not turn the tree.
		var run = GameRun.Play(Zen + "drag 340 700 300 700 0.2;status;wait 2;status;key K;wait 5.5;status;drag 250 700 400 700 0.3;frames 1;status");
		Assert.Equal("", run.Errors);
		Assert.Equal("342.8", run.Get("rotation", 0));
		Assert.True(OffStone(Yaw(run, 1)) < 0.1f, "snapped to " + Yaw(run, 1));
		Assert.Equal("Drag to turn the tree", run.Text("RotateText", 1));

		Assert.Equal("Tap the bonus stone", run.Text("BonusText", 2));
		Assert.Equal(run.Get("rotation", 2), run.Get("rotation", 3));
		Assert.Equal(run.All("stone", 2), run.All("stone", 3));
		Assert.Equal("Drag to turn the tree", run.Text("RotateText", 3));
	}
}
