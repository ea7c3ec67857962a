// Stand-in for the Unity engine's social API (UnityEngine.Social and UnityEngine.SocialPlatforms).
// Until a platform is activated (the Play Games stand-in does), Social.Active is the engine's
// local platform, as on a desktop player: the local user signs in at once and achievement
// progress is kept in memory.
using System;
using System.Collections.Generic;
using UnityEngine.SocialPlatforms;

namespace UnityEngine.SocialPlatforms
{
	public interface ILocalUser
	{
		void Authenticate(Action<bool> callback);
		bool authenticated { get; }
	}

	public interface ISocialPlatform
	{
		ILocalUser localUser { get; }
		void ReportProgress(string achievementID, double progress, Action<bool> callback);
	}

	/// <summary>The engine's own platform on a desktop player.</summary>
	public class Local : ISocialPlatform, ILocalUser
	{
		public readonly Dictionary<string, double> Progress = new Dictionary<string, double>();

		public ILocalUser localUser => this;
		public bool authenticated { get; private set; }

		public void Authenticate(Action<bool> callback)
		{
			authenticated = true;
			callback?.Invoke(true);
		}

		public void ReportProgress(string achievementID, double progress, Action<bool> callback)
		{
			Progress[achievementID] = progress;
			callback?.Invoke(authenticated);
		}
	}
}

namespace UnityEngine
{
	public static class Social
	{
		private static ISocialPlatform _active;

		public static ISocialPlatform Active
		{
			get { return _active ?? (_active = new Local()); }
			set { _active = value; }
		}

		public static ILocalUser localUser => Active.localUser;

		public static void ReportProgress(string achievementID, double progress, Action<bool> callback) => Active.ReportProgress(achievementID, progress, callback);
	}
}
