// Stand-in for the Twitter sharing plug-in: signs in at once; the tweet dialog and alerts print to standard output.
using System;
using System.Collections;

namespace Drakkar.Plugins.Twitter
{
	public class TwitterFeed
	{
		public string link;
		public string text;
		public string picture;
	}

	public class TwitterManager
	{
		public TwitterFeed currentFeed;

		public static event Action<string> loginSuccessfulEvent;
		public static event Action showFeedDialogSuccessfulEvent;
#pragma warning disable 67 // failures, direct posts and the timeline: nothing here raises them
		public static event Action<string> loginFailedEvent;
		public static event Action<string> showFeedDialogFailedEvent;
		public static event Action postFeedSuccessfulEvent;
		public static event Action<string> postFeedFailedEvent;
		public static event Action<ArrayList> timelineReceiveSuccessfulEvent;
		public static event Action<string> timelineReceiveFailedEvent;
#pragma warning restore 67

		internal static void LoginSucceeded(string username)
		{
			if (loginSuccessfulEvent != null)
				loginSuccessfulEvent(username);
		}

		internal static void DialogSucceeded()
		{
			if (showFeedDialogSuccessfulEvent != null)
				showFeedDialogSuccessfulEvent();
		}
	}

	public static class Twitter
	{
		public const string UserName = "player";
		public static readonly TwitterManager sharedManager = new TwitterManager();
		static bool authenticated;

		public static void Init()
		{
		}

		public static bool IsAuthenticated()
		{
			return authenticated;
		}

		public static void Login()
		{
			authenticated = true;
			TwitterManager.LoginSucceeded(UserName);
		}

		public static void ShowFeedDialog(TwitterFeed feed)
		{
			Console.WriteLine("Twitter feed: text=" + feed.text + "; link=" + feed.link + "; picture=" + feed.picture);
			TwitterManager.DialogSucceeded();
		}
	}

	public static class PlatformUtilities
	{
		public static void ShowAlert(string title, string message)
		{
			Console.WriteLine("Alert: " + title + ": " + message);
		}
	}
}
