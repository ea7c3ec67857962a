// Stand-in for Google Play Games for Unity (GooglePlayGames, GooglePlayGames.BasicApi):
// PlayGamesClientConfiguration(.Builder) and PlayGamesPlatform, Unity's social platform for
// Play Games. Sign-in always succeeds; achievement progress and increments are recorded
// (Achievements) and logged.
using System;
using System.Collections.Generic;
using GooglePlayGames.BasicApi;
using UnityEngine;
using UnityEngine.SocialPlatforms;

namespace GooglePlayGames.BasicApi
{
	public class PlayGamesClientConfiguration
	{
		public class Builder
		{
			public PlayGamesClientConfiguration Build()
			{
				return new PlayGamesClientConfiguration();
			}
		}
	}
}

namespace GooglePlayGames
{
	public class PlayGamesLocalUser : ILocalUser
	{
		public bool authenticated { get; private set; }

		public void Authenticate(Action<bool> callback)
		{
			authenticated = true;
			Debug.Log("[PlayGames] signed in");
			if (callback != null)
				callback(true);
		}
	}

	public class PlayGamesPlatform : ISocialPlatform
	{
		private static PlayGamesPlatform _instance;
		private static PlayGamesClientConfiguration _configuration;
		private readonly PlayGamesLocalUser _localUser = new PlayGamesLocalUser();
		private readonly Dictionary<string, double> _achievements = new Dictionary<string, double>();

		public static bool DebugLogEnabled { get; set; }

		public static PlayGamesPlatform Instance
		{
			get
			{
				if (_instance == null)
					_instance = new PlayGamesPlatform();
				return _instance;
			}
		}

		/// <summary>Progress reported (percent) or steps incremented, per achievement id.</summary>
		public IReadOnlyDictionary<string, double> Achievements
		{
			get { return _achievements; }
		}

		public ILocalUser localUser
		{
			get { return _localUser; }
		}

		public static void InitializeInstance(PlayGamesClientConfiguration configuration)
		{
			_configuration = configuration;
		}

		/// <summary>Makes Play Games the platform that Unity's Social calls go to.</summary>
		public static PlayGamesPlatform Activate()
		{
			Social.Active = Instance;
			return Instance;
		}

		public void ReportProgress(string achievementID, double progress, Action<bool> callback)
		{
			_achievements[achievementID] = progress;
			Debug.Log("[PlayGames] achievement " + achievementID + " progress " + progress);
			if (callback != null)
				callback(true);
		}

		public void IncrementAchievement(string achievementID, int steps, Action<bool> callback)
		{
			double done;
			_achievements.TryGetValue(achievementID, out done);
			_achievements[achievementID] = done + steps;
			Debug.Log("[PlayGames] achievement " + achievementID + " +" + steps + " steps");
			if (callback != null)
				callback(true);
		}
	}
}
