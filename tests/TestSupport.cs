// Test helpers: a fresh engine, a temporary player folder, the start as the host does it, frames.
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

public static class TestSupport
{
	public const float Step = 1f / 30f;

	/// <summary>Clears the engine and points GAME_DATA_DIR at a new empty folder.</summary>
	public static string Fresh()
	{
		Engine.Reset();
		var dir = Path.Combine(Path.GetTempPath(), "game-tests-" + Guid.NewGuid().ToString("N"));
		Directory.CreateDirectory(dir);
		Environment.SetEnvironmentVariable("GAME_DATA_DIR", dir);
		return dir;
	}

	/// <summary>Starts the game as the host does (the engine creates AppController) and runs a second.</summary>
	public static AppController Start(bool freshData = true)
	{
		if (freshData)
		{
			Fresh();
		}
		else
		{
			Engine.Reset();
		}
		var app = new GameObject("AppController").AddComponent<AppController>();
		Run(1f);
		return app;
	}

	public static void Run(float seconds)
	{
		for (int frame = 0, frames = (int)Math.Ceiling((seconds - 0.0001f) / Step); frame < frames; frame++)
		{
			Engine.Tick(Step);
		}
	}

	/// <summary>
	/// Runs frames until the condition holds; false when it still fails after maxSeconds of game time
	/// and of clock time (frames run faster than the clock, and the stand-in servers answer in clock
	/// time: past the game time the frames slow down to wait for them).
	/// </summary>
	public static bool RunUntil(Func<bool> condition, float maxSeconds = 10f)
	{
		var clock = Stopwatch.StartNew();
		for (float t = 0f; t < maxSeconds || clock.Elapsed.TotalSeconds < maxSeconds; t += Step)
		{
			if (condition())
			{
				return true;
			}
			if (t >= maxSeconds)
			{
				Thread.Sleep(10);
			}
			Engine.Tick(Step);
		}
		return condition();
	}

	/// <summary>
	/// Plays the level that the map offers and wins it with these stars, as the field ends it: the
	/// victory windows lead back to the map, which shows its windows.
	/// </summary>
	public static void WinOfferedLevel(AppController app, int stars)
	{
		Click("playButton");
		Assert.True(RunUntil(() => SceneManager.GetActiveScene().name == "game"));
		Run(0.5f);
		var result = UserDataHolder.EndBattle(new LevelEndData { IsWin = true, Season = app.currentSeason, LevelNumber = app.currentLevel, Stars = stars, Points = 1000 * stars });
		UnityEngine.Object.FindObjectOfType<FieldWindowsHelper>().ShowVictoryWindows(result);
		Assert.True(RunUntil(() => UnityEngine.Object.FindObjectOfType<WinLevelWindow>() != null));
		Click("ContinueButton");
		Assert.True(RunUntil(() => SceneManager.GetActiveScene().name == "map" && UnityEngine.Object.FindObjectOfType<BaseWindow>() != null));
		Run(Step);
	}

	/// <summary>What is logged while the action runs (the stand-ins log what they are handed).</summary>
	public static string Logged(Action action)
	{
		var log = new StringWriter();
		var stderr = Console.Error;
		Console.SetError(log);
		try
		{
			action();
		}
		finally
		{
			Console.SetError(stderr);
		}
		return log.ToString();
	}

	public static GameObject FindActive(string name)
	{
		return Engine.Objects.LastOrDefault(go => go != null && go.activeInHierarchy && go.name == name);
	}

	/// <summary>Clicks the active button named name, as the host's click does, and runs one frame.</summary>
	public static void Click(string name)
	{
		var button = Engine.Objects.LastOrDefault(go => go != null && go.activeInHierarchy && go.name == name && go.GetComponent<tk2dUIItem>() != null);
		Assert.True(button != null, "no active button " + name);
		button.GetComponent<tk2dUIItem>().SimulateClick();
		Run(Step);
	}
}
