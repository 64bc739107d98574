// Stand-in for Google Play Games' PlayGamesPlatform: the local user signs in at once, reported
// scores are kept (the best per leaderboard) and printed, and the leaderboard UI prints its id.
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SocialPlatforms;

namespace GooglePlayGames
{
	public class PlayGamesPlatform : ISocialPlatform
	{
		private static PlayGamesPlatform instance;
		private readonly LocalUser user = new LocalUser();
		private readonly Dictionary<string, long> best = new Dictionary<string, long>();

		static PlayGamesPlatform()
		{
			Player.ResetHooks += () => { instance = null; Social.Active = null; };
		}

		public static PlayGamesPlatform Instance
		{
			get
			{
				if (instance == null) instance = new PlayGamesPlatform();
				return instance;
			}
		}

		/// <summary>Makes this platform the one behind UnityEngine.Social.</summary>
		public static PlayGamesPlatform Activate()
		{
			Social.Active = Instance;
			return Instance;
		}

		public ILocalUser localUser { get { return user; } }

		public void ReportScore(long score, string board, Action<bool> callback)
		{
			bool ok = user.authenticated;
			if (ok && (!best.ContainsKey(board) || score > best[board])) best[board] = score;
			Console.WriteLine("[PlayGames] score " + score + " to " + board + (ok ? " kept, best " + best[board] : " refused: not signed in"));
			if (callback != null) callback(ok);
		}

		public void ShowLeaderboardUI(string leaderboardId)
		{
			Console.WriteLine("[PlayGames] leaderboard " + leaderboardId + (best.ContainsKey(leaderboardId) ? ", best " + best[leaderboardId] : ", no score yet"));
		}

		private class LocalUser : ILocalUser
		{
			public bool authenticated { get; private set; }

			public void Authenticate(Action<bool> callback)
			{
				authenticated = true;
				Console.WriteLine("[PlayGames] local user signed in");
				if (callback != null) callback(true);
			}
		}
	}
}
