// The engine's part, and no more: starts the stand-in servers, creates the AppController object
// (the start), runs frames, turns typed commands into the input the engine would deliver and prints
// the scene as text. Commands (stdin or a script file given as the first argument):
//   wait S | show | click NAME | press I J | drag I J | release | open CLASS [ARGS...] | quit
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using UnityEngine;

public static class Program
{
	private const float Step = 1f / 30f;

	private static GameObject _pressed;

	public static int Main(string[] args)
	{
		StartServers();
		new GameObject("AppController").AddComponent<AppController>();
		Run(1f);
		TextReader input = args.Length > 0 ? new StreamReader(args[0]) : Console.In;
		string line;
		while ((line = input.ReadLine()) != null)
		{
			var words = line.Split(new[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries);
			if (words.Length == 0 || words[0].StartsWith("#"))
			{
				continue;
			}
			if (words[0] == "quit")
			{
				break;
			}
			try
			{
				Execute(words);
			}
			catch (Exception e)
			{
				Console.WriteLine("error: " + e.Message);
			}
		}
		Engine.Quit();
		Servers.GameServer.Stop();
		Servers.FlowerEventServer.Stop();
		Servers.CrossPromoServer.Stop();
		Servers.AvatarServer.Stop();
		return 0;
	}

	private static void StartServers()
	{
		// The stand-in servers of stubs/Servers, on 127.0.0.1 at the ports of Configuration (the OK
		// pictures at the port of their addresses in the OK test user's file).
		var config = new JsonObject.JSON(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "Resources", "Configuration.json")));
		Servers.GameServer.Start(config.ToInt("game_server_port"));
		Servers.FlowerEventServer.Start(new Uri(config.ToString("flower_event_url")).Port);
		Servers.CrossPromoServer.Start(new Uri(config.ToString("cross_promo_url")).Port);
		Servers.AvatarServer.Start();
	}

	private static void Execute(string[] words)
	{
		switch (words[0])
		{
			case "wait":
				Run(float.Parse(words[1], CultureInfo.InvariantCulture));
				return;
			case "show":
				Show();
				return;
			case "click":
				var button = Active().LastOrDefault(go => go.name == words[1] && go.GetComponent<tk2dUIItem>() != null);
				if (button == null)
				{
					Console.WriteLine("no button " + words[1]);
					return;
				}
				button.GetComponent<tk2dUIItem>().SimulateClick();
				break;
			case "press":
				_pressed = Cell(words);
				Input.SetMouseButton(0, true);
				Engine.SendMouse(_pressed, "OnMouseDown");
				break;
			case "drag":
				Engine.SendMouse(Cell(words), "OnMouseEnter");
				break;
			case "release":
				Input.SetMouseButton(0, false);
				if (_pressed != null)
				{
					Engine.SendMouse(_pressed, "OnMouseUp");
				}
				_pressed = null;
				break;
			case "open":
				Open(words);
				break;
			default:
				Console.WriteLine("unknown command " + words[0]);
				return;
		}
		Run(Step);
	}

	private static void Run(float seconds)
	{
		// The whole number of frames: a float sum of steps runs short on long waits.
		for (int frame = 0, frames = (int)Math.Ceiling((seconds - 0.0001f) / Step); frame < frames; frame++)
		{
			Engine.Tick(Step);
		}
	}

	private static IEnumerable<GameObject> Active()
	{
		return Engine.Objects.Where(go => go != null && go.activeInHierarchy).ToList();
	}

	private static GameObject Cell(string[] words)
	{
		int i = int.Parse(words[1]);
		int j = int.Parse(words[2]);
		// The item that takes the mouse, as the engine's ray would hit its collider: the last one at
		// the cell with an OnMouseDown, else the last one at the cell.
		var items = Active().Select(go => go.GetComponent<BaseItem>())
			.Where(b => b != null && b.Coords.I == i && b.Coords.J == j).ToList();
		var item = items.LastOrDefault(b => Engine.Handles(b.gameObject, "OnMouseDown")) ?? items.LastOrDefault();
		if (item == null)
		{
			throw new ArgumentException("no board item at " + i + " " + j);
		}
		return item.gameObject;
	}

	private static void Open(string[] words)
	{
		var type = typeof(AppController).Assembly.GetType(words[1]);
		if (type == null)
		{
			throw new ArgumentException("no class " + words[1]);
		}
		var window = new GameObject(words[1]).AddComponent(type);
		int count = words.Length - 2;
		var init = type.GetMethods().FirstOrDefault(m => m.Name == "Init" && m.GetParameters().Length >= count
			&& m.GetParameters().Skip(count).All(p => p.IsOptional));
		if (init != null)
		{
			var values = init.GetParameters()
				.Select((p, k) => k < count ? Convert(words[k + 2], p.ParameterType) : p.DefaultValue).ToArray();
			init.Invoke(window, values);
		}
	}

	private static object Convert(string word, Type type)
	{
		if (type.IsEnum)
		{
			return Enum.Parse(type, word);
		}
		if (word == "null" && !type.IsValueType)
		{
			return null;
		}
		return System.Convert.ChangeType(word, type, CultureInfo.InvariantCulture);
	}

	private static void Show()
	{
		// Each object under its parent: from the root objects down, children after their parent.
		var children = Active().ToLookup(go => go.transform.parent);
		foreach (var root in children[null])
		{
			Show(root, 0, children);
		}
	}

	private static void Show(GameObject go, int depth, ILookup<Transform, GameObject> children)
	{
		var parts = new List<string>();
		if (go.GetComponent<BaseWindow>() != null)
		{
			parts.Add("[window " + go.name + "]");
		}
		if (go.GetComponent<tk2dUIItem>() != null)
		{
			parts.Add("[button " + go.name + "]");
		}
		var text = go.GetComponent<TextMesh>();
		if (text != null && !string.IsNullOrEmpty(text.text))
		{
			parts.Add("\"" + text.text.Replace("\n", " / ") + "\"" + (text.color == Color.white ? "" : " " + text.color));
		}
		var sprite = go.GetComponent<tk2dBaseSprite>();
		var renderer = go.GetComponent<Renderer>();
		if (sprite != null && (renderer == null || renderer.enabled) && sprite.CurrentSprite != null && !string.IsNullOrEmpty(sprite.CurrentSprite.name))
		{
			parts.Add("sprite " + sprite.CurrentSprite.name);
		}
		if (renderer != null && renderer.enabled && renderer.material.mainTexture != null)
		{
			parts.Add("picture " + renderer.material.mainTexture.width + "x" + renderer.material.mainTexture.height);
		}
		var item = go.GetComponent<BaseItem>();
		if (item != null)
		{
			parts.Add("cell " + item.Coords.I + " " + item.Coords.J + " " + item.Type);
		}
		if (parts.Count > 0)
		{
			Console.WriteLine(new string(' ', 2 * depth) + string.Join(" ", parts));
		}
		foreach (var child in children[go.transform])
		{
			Show(child, depth + 1, children);
		}
	}
}
