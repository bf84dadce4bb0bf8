// Stand-in for the engine's Social API with its local platform (no Game Center): the user signs in at once; achievements and scores are kept for the run.
using System;
using System.Collections.Generic;
using UnityEngine.SocialPlatforms;

namespace UnityEngine
{
	public static class Social
	{
		/// <summary>
		/// A field of the concrete Local type here, whereas Unity's Social.Active is a property
		/// typed as the ISocialPlatform interface.
		/// </summary>
		public static Local Active = new Local();

		public static LocalUser localUser
		{
			get { return Active.localUser; }
		}

		public static void ReportScore(long score, string board, Action<bool> callback)
		{
			Active.ReportScore(score, board, callback);
		}

		public static void ShowLeaderboardUI()
		{
			Active.ShowLeaderboardUI();
		}
	}
}

namespace UnityEngine.SocialPlatforms
{
	public interface IAchievement
	{
		string id { get; set; }
		double percentCompleted { get; set; }
	}

	public class LocalUser
	{
		public bool authenticated;

		public void Authenticate(Action<bool> callback)
		{
			authenticated = true;
			callback(true);
		}
	}

	public class Local
	{
		public readonly LocalUser localUser = new LocalUser();
		readonly List<IAchievement> achievements = new List<IAchievement>();
		readonly Dictionary<string, List<long>> boards = new Dictionary<string, List<long>>();

		class Achievement : IAchievement
		{
			public string id { get; set; }
			public double percentCompleted { get; set; }
		}

		public void LoadAchievements(Action<IAchievement[]> callback)
		{
			callback(achievements.ConvertAll(a => (IAchievement)new Achievement { id = a.id, percentCompleted = a.percentCompleted }).ToArray());
		}

		public void ReportProgress(string id, double progress, Action<bool> callback)
		{
			if (!localUser.authenticated) { callback(false); return; }
			IAchievement a = achievements.Find(x => x.id == id);
			if (a == null)
				achievements.Add(new Achievement { id = id, percentCompleted = progress });
			else if (progress > a.percentCompleted)
				a.percentCompleted = progress;
			callback(true);
		}

		public void ReportScore(long score, string board, Action<bool> callback)
		{
			if (!localUser.authenticated) { callback(false); return; }
			if (!boards.ContainsKey(board))
				boards[board] = new List<long>();
			boards[board].Add(score);
			callback(true);
		}

		public void ShowLeaderboardUI()
		{
			if (boards.Count == 0)
				Console.WriteLine("Leaderboard: no scores");
			foreach (KeyValuePair<string, List<long>> b in boards)
			{
				List<long> scores = new List<long>(b.Value);
				scores.Sort((x, y) => y.CompareTo(x));
				Console.WriteLine("Leaderboard " + b.Key + ": " + string.Join(", ", scores));
			}
		}
	}
}
