// Helper of the third-party stand-ins (not a vendor library): runs their timed work (DOTween
// tweens, SDK answers that arrive later, the ad video) in the engine's frame loop, from the
// Engine.AfterInvokes event, in game time. A hidden, inactive sentinel object marks one engine
// session: when Engine.Reset has destroyed it (or the frame count went back to 0 since the last
// look, for a sentinel made while the reset was destroying objects), all pending work of the
// old session is dropped and Cleared tells the stand-ins to forget their session state.
using System;
using System.Collections.Generic;
using UnityEngine;

internal static class StubTicker
{
	private static GameObject _sentinel;
	private static int _lastFrame;
	private static readonly List<KeyValuePair<float, Action>> _timers = new List<KeyValuePair<float, Action>>();

	/// <summary>Raised once a frame, after Invoke (tweens step here).</summary>
	internal static event Action Frame;

	/// <summary>Raised when the engine was reset and pending work must be dropped.</summary>
	internal static event Action Cleared;

	/// <summary>Runs the action in the first frame at least the given game seconds from now
	/// (0: the next frame step).</summary>
	internal static void After(float seconds, Action action)
	{
		EnsureRunning();
		_timers.Add(new KeyValuePair<float, Action>(Time.time + seconds, action));
	}

	internal static void EnsureRunning()
	{
		bool reset = _sentinel == null || Time.frameCount < _lastFrame;
		_lastFrame = Time.frameCount;
		if (!reset)
			return;
		if (!ReferenceEquals(_sentinel, null))
			Clear();
		_sentinel = new GameObject("[third-party stand-ins]");
		_sentinel.SetActive(false);
		UnityEngine.Object.DontDestroyOnLoad(_sentinel);
		Engine.AfterInvokes -= Step;
		Engine.AfterInvokes += Step;
	}

	private static void Clear()
	{
		_timers.Clear();
		if (Cleared != null)
			Cleared();
	}

	private static void Step(float deltaTime)
	{
		EnsureRunning();
		if (Frame != null)
			Frame();
		if (_timers.Count == 0)
			return;
		var due = _timers.FindAll(t => t.Key <= Time.time);
		_timers.RemoveAll(t => t.Key <= Time.time);
		foreach (var timer in due)
		{
			try
			{
				timer.Value();
			}
			catch (Exception e)
			{
				Debug.LogException(e);
			}
		}
	}
}
