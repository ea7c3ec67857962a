// Stand-in for Unity Ads (UnityEngine.Advertisements): Advertisement, ShowOptions, ShowResult.
// Ads are supported and ready once initialized; Show plays a video of VideoLength seconds of
// game time, which always finishes (ShowResult.Finished, handed to the result callback).
using System;

namespace UnityEngine.Advertisements
{
	public enum ShowResult
	{
		Failed,
		Finished,
	}

	public class ShowOptions
	{
		public bool pause;
		public Action<ShowResult> resultCallback;
	}

	public static class Advertisement
	{
		/// <summary>Length of every ad video in seconds of game time.</summary>
		public const float VideoLength = 3f;

		private static bool _initialized;
		private static bool _showing;

		static Advertisement()
		{
			// A video cut off by an engine reset is over.
			StubTicker.Cleared += () => _showing = false;
		}

		public static bool isSupported
		{
			get { return true; }
		}

		public static bool allowPrecache { get; set; }

		public static void Initialize(string appId, bool testMode)
		{
			_initialized = true;
		}

		public static bool isReady(string zoneId = null)
		{
			StubTicker.EnsureRunning();
			return _initialized && !_showing;
		}

		/// <summary>Plays the video; without Initialize, or while another plays, it fails at once.</summary>
		public static void Show(string zoneId = null, ShowOptions options = null)
		{
			StubTicker.EnsureRunning();
			Action<ShowResult> callback = options != null ? options.resultCallback : null;
			if (!isReady(zoneId))
			{
				Debug.Log("[Advertisement] Show: not ready");
				if (callback != null)
					callback(ShowResult.Failed);
				return;
			}
			_showing = true;
			Debug.Log("[Advertisement] Show: video started");
			StubTicker.After(VideoLength, () =>
			{
				_showing = false;
				Debug.Log("[Advertisement] Show: video finished");
				if (callback != null)
					callback(ShowResult.Finished);
			});
		}
	}
}
