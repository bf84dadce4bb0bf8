// Stand-in for the Facebook sharing plug-in: signs in at once; the feed dialog prints the feed to standard output.
using System;

namespace Drakkar.Plugins.Facebook
{
	public class FacebookFeed
	{
		public static string TableName;

		public string caption;
		public string description;
		public string link;
		public string name;
		public string picture;

		public static void SetTableName(string table)
		{
			TableName = table;
		}
	}

	public class FacebookManager
	{
		public FacebookFeed currentFeed;

		public static event Action loginSuccessfulEvent;
		public static event Action dialogSuccessfulEvent;
#pragma warning disable 67 // failures, cancels and logout: nothing here raises them
		public static event Action<string> loginFailedEvent;
		public static event Action<string> loginCancelledEvent;
		public static event Action logoutSuccessfulEvent;
		public static event Action<string> dialogFailedEvent;
		public static event Action<string> dialogCancelledEvent;
#pragma warning restore 67

		internal static void LoginSucceeded()
		{
			if (loginSuccessfulEvent != null)
				loginSuccessfulEvent();
		}

		internal static void DialogSucceeded()
		{
			if (dialogSuccessfulEvent != null)
				dialogSuccessfulEvent();
		}
	}

	public static class Facebook
	{
		public static readonly FacebookManager sharedManager = new FacebookManager();
		static bool authenticated;

		public static void Init()
		{
		}

		public static bool IsAuthenticated()
		{
			return authenticated;
		}

		/// <summary>
		/// A real Facebook sign-in waits for the user and reports back later through these events;
		/// here loginSuccessfulEvent fires before Login returns.
		/// </summary>
		public static void Login()
		{
			authenticated = true;
			FacebookManager.LoginSucceeded();
		}

		public static void ShowFeedDialog(FacebookFeed feed)
		{
			Console.WriteLine("Facebook feed: name=" + feed.name + "; caption=" + feed.caption + "; description=" + feed.description + "; link=" + feed.link + "; picture=" + feed.picture);
			FacebookManager.DialogSucceeded();
		}
	}
}
