/*
 * Drives game scenes inside the test process and checks what three social integrations do: the
 * rate-app dialog, Twitter feed posting and the Game Center leaderboard and achievements.
 * Social.Active, Twitter.sharedManager and the live GameObjects outlive each test, so every test
 * restores or replaces any state it changes.
 */
using System.IO;
using System.Linq;
using Drakkar.Plugins.Twitter;
using UnityEngine;
using UnityEngine.SocialPlatforms;
using Xunit;

// The game never calls TwitterWantToPostFeed (its TW buttons are switched off), and the Game Center stand-in
// keeps its board and achievements for the process: both are seen in this process.
[Collection("InProcess")]
public class SocialTests
{
	[Fact]
	public void TheRateAppPanelDrivesTheRatingDialog()
	{
		var run = GameRun.Play("click Show;click IncCounter;click IncCounter;click Show;click IncCounter;click Show"
			+ ";click Reset;click Show;click ChangeText;click Show force", "RateAppTest");
		// The expected output holds only two dialogs: one before Reset, and the one that Show
		// force opens with the texts ChangeText set.
		Assert.Equal("Rate dialog: Rate this game | If you enjoy playing, would you take a moment to rate it? | [Rate it now] [Remind me later] [No, thanks]\n"
			+ "Sono dentro l'evento OnRateDialogDidShowEvent\n"
			+ "Sono dentro l'evento OnResetSuccessfulEvent\n"
			+ "Rate dialog: titolo | vuoi tu ratare l'app? | [si lo voglio] [forse dopo] [mai]\n"
			+ "Sono dentro l'evento OnRateDialogDidShowEvent\n", run.Output);
		Assert.Equal("", run.Errors);
	}

	[Fact]
	public void ATweetSignsInPostsOnceAndClearsTheFeed()
	{
		InProcess.Play("wait 1");
		var feed = new TwitterFeed { text = "I've just scored 24 points", link = "http://game.example/" };
		const string shown = "Twitter feed: text=I've just scored 24 points; link=http://game.example/; picture=\n";
		Assert.False(Twitter.IsAuthenticated());
		Assert.Equal(shown, InProcess.Capture(() => TwitterComponent.TwitterWantToPostFeed(feed)));
		Assert.True(Twitter.IsAuthenticated());
		Assert.Null(Twitter.sharedManager.currentFeed);
		// The second post, now signed in, shows the same line and also clears the feed.
		Assert.Equal(shown, InProcess.Capture(() => TwitterComponent.TwitterWantToPostFeed(feed)));
		Assert.Null(Twitter.sharedManager.currentFeed);

		GameObject component = Engine.Objects.First(g => g.GetComponent<TwitterComponent>() != null);
		component.active = false;
		// With the component inactive, the post is not shown and the feed stays pending in
		// currentFeed.
		InProcess.Capture(() => TwitterComponent.TwitterWantToPostFeed(feed));
		Assert.Same(feed, Twitter.sharedManager.currentFeed);
		component.active = true;
		// Restores both so later tests in this process start clean.
		Twitter.sharedManager.currentFeed = null;
	}

	[Fact]
	public void GameCenterGetsTheScoreOnceAndTheAchievementsAtBoot()
	{
		// Both sessions use this folder, so the second one loads what the first one saved.
		string data = Directory.CreateTempSubdirectory("garden-").FullName;
		Social.Active = new Local();
		InProcess.Play("wait 1;tap Resume;wait 3;tap Play;wait 1;tap Challenge;wait 5.5;drag 405 600 234 600 0.5;wait 40"
			+ ";tap Exit;wait 1;tap No;wait 1", data);
		Assert.Equal(Game.GAMESTATES.GameOver, Game.State);
		Assert.Equal("Leaderboard " + Tree_SC.instance.GCLeaderboardID + ": 24\n", InProcess.Capture(Social.ShowLeaderboardUI));

		// A new session whose server has heal1 done and tree1 half done: play1, unlocked here, is reported.
		Social.Active = new Local();
		Social.localUser.authenticated = true;
		string bundle = Achi_Show.instance.bundle;
		// These reports reach the server before the game boots, so boot merges against them.
		Social.Active.ReportProgress(bundle + "heal1", 100, ok => { });
		Social.Active.ReportProgress(bundle + "tree1", 50, ok => { });
		InProcess.Play("wait 1", data);
		IAchievement[] server = null;
		Social.Active.LoadAchievements(a => server = a);
		// Boot adds only play1; heal1 and tree1 keep their server percentages.
		Assert.Equal(new[] { "heal1 100", "tree1 50", "play1 100" },
			server.Select(a => a.id.Substring(bundle.Length) + " " + a.percentCompleted));
		Assert.True(Game.Achievements[(int)ACHIEVEMENTS.heal1]);
		// The 50 percent tree1 stays locked, while the completed heal1 is unlocked locally.
		Assert.False(Game.Achievements[(int)ACHIEVEMENTS.tree1]);
	}
}
