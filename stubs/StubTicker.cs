// Helper of the third-party stand-ins (not a vendor library): runs their timed work (DOTween
// tweens, SDK answers that arrive later, the ad video) in the engine's frame loop, from the
// Engine.AfterInvokes event, in game time. A hidden, inactive sentinel object marks one engine
// session: Engine.Reset destroys it, and then all pending work of the old session is dropped.
using System;
using System.Collections.Generic;
using UnityEngine;

internal static class StubTicker
{
	private static GameObject _sentinel;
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
		if (_sentinel != null)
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
		if (_sentinel == null)
		{
			Clear();
			return;
		}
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
