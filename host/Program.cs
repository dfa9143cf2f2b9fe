// The start: plays the engine's part for the game. Builds the boot scene, runs frames at a fixed
// 1/30 s and reads commands from standard input (see README.md).
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.StandIn;
using AdService;
using GameServer;

static class Program
{
	const int MaxBootFrames = 3000;

	static int Main(string[] args)
	{
		StartServices();
		Engine.Reset();
		string boot = FindBootScene();
		if (boot == null)
		{
			Console.WriteLine("No boot scene (a scene file holding GameLoader) under " + Engine.ResourcesPath);
			return 1;
		}
		Console.WriteLine("Boot scene: " + boot);
		Engine.LoadScene(boot);
		if (Engine.MissingTypes.Count > 0)
		{
			Console.WriteLine("Not in the build yet: " + string.Join(", ", Engine.MissingTypes.Distinct()));
		}

		string line = Console.In.ReadLine();
		if (line == null)
		{
			// No input: run until the boot scene has handed over to the landing screen, then look.
			for (int i = 0; i < MaxBootFrames && Application.loadedLevelName != "LandingScreen" && !Engine.QuitRequested; i++)
			{
				Engine.Frame();
			}
			Engine.Step(30);
			Look();
		}
		for (; line != null && !Engine.QuitRequested; line = Console.In.ReadLine())
		{
			if (!Run(line.Trim()))
			{
				break;
			}
		}
		// Every way out (quit, the end of input, the game's own Application.Quit) is the engine's quit.
		Engine.Quit();
		return 0;
	}

	// The outside services the game reaches, as stand-ins on this machine, unless GAME_HOSTS names others.
	static void StartServices()
	{
		if (!string.IsNullOrEmpty(Environment.GetEnvironmentVariable("GAME_HOSTS")))
		{
			return;
		}
		int ads = new AdServiceStandIn().Start();
		int game = new GameServerStandIn().Start();
		Environment.SetEnvironmentVariable("GAME_HOSTS", "ads.example.invalid=127.0.0.1:" + ads
			+ ",gameserver.invalid=127.0.0.1:" + game + ",203.0.113.10=127.0.0.1:" + game);
	}

	static bool Run(string line)
	{
		string[] words = line.Split(new[] { ' ' }, 2, StringSplitOptions.RemoveEmptyEntries);
		if (words.Length == 0)
		{
			return true;
		}
		string arg = words.Length > 1 ? words[1].Trim() : "";
		Vector2 centre = new Vector2(Screen.width / 2f, Screen.height / 2f);
		switch (words[0])
		{
			case "step":
				int n;
				Engine.Step(int.TryParse(arg, out n) ? n : 1);
				break;
			case "tap":
				string[] tap = arg.Split(' ');
				int nth;
				if (tap.Length > 1 && int.TryParse(tap[tap.Length - 1], out nth))
				{
					Tap(arg.Substring(0, arg.LastIndexOf(' ')), nth);
				}
				else
				{
					Tap(arg, 1);
				}
				break;
			case "down":
				Engine.PointerDown(Position(arg) ?? centre);
				Engine.Frame();
				break;
			case "up":
				Engine.PointerUp(Position(arg));
				Engine.Frame();
				break;
			case "key":
				try
				{
					Engine.PressKey((KeyCode)Enum.Parse(typeof(KeyCode), arg, true));
					Engine.Frame();
				}
				catch (ArgumentException)
				{
					Console.WriteLine("No key " + arg);
				}
				break;
			case "look":
				Look();
				break;
			case "pause":
			case "resume":
				// The phone sends the game to the background and back.
				Engine.Pause(words[0] == "pause");
				break;
			case "set":
				if (!Engine.Set(arg))
				{
					Console.WriteLine("Nothing at " + arg);
				}
				break;
			case "open":
				Open(arg);
				break;
			case "quit":
				return false;
			default:
				Console.WriteLine("Commands: step N, tap PATH [N], down [X Y], up [X Y], key NAME, look, set PATH.Component.field = value, open SCENE, pause, resume, quit");
				break;
		}
		return true;
	}

	// A UI click as NGUI's camera sends it: only to an active object whose collider is enabled; the nth (from 1)
	// of the active objects at PATH, whose names may carry the #k that look prints.
	static void Tap(string path, int nth)
	{
		GameObject go = Find(path, nth);
		if (go == null)
		{
			Console.WriteLine("Nothing active at " + path + (nth > 1 ? " " + nth : ""));
			return;
		}
		Collider collider = go.GetComponent<Collider>();
		if (collider != null && !collider.enabled)
		{
			Console.WriteLine(path + " is disabled");
			return;
		}
		UICamera.Notify(go, "OnPress", true);
		UICamera.Notify(go, "OnPress", false);
		UICamera.Notify(go, "OnClick", null);
		Engine.Frame();
	}

	// A screen position "X Y" in pixels from the bottom left, as the engine's Input gives it; none when not given.
	static Vector2? Position(string arg)
	{
		string[] xy = arg.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
		float x, y;
		if (xy.Length == 2 && float.TryParse(xy[0], NumberStyles.Float, CultureInfo.InvariantCulture, out x)
			&& float.TryParse(xy[1], NumberStyles.Float, CultureInfo.InvariantCulture, out y))
		{
			return new Vector2(x, y);
		}
		return null;
	}

	// Opens a named scene as a developer does in the editor: loaded at once, the boot's kept objects stay.
	static void Open(string scene)
	{
		if (!File.Exists(Path.Combine(Engine.ResourcesPath, "Scenes", scene + ".scene")))
		{
			Console.WriteLine("No scene " + scene);
			return;
		}
		Engine.LoadScene(scene);
		Engine.Frame();
	}

	static void Look()
	{
		Console.WriteLine("scene: " + Application.loadedLevelName);
		foreach (GameObject go in Engine.AllObjects)
		{
			if (!go.activeInHierarchy)
			{
				continue;
			}
			UILabel label = go.GetComponent<UILabel>();
			if (label != null && label.enabled)
			{
				Console.WriteLine("  " + PathOf(go.transform) + ": " + label.text);
			}
		}
	}

	static GameObject Find(string path, int nth)
	{
		string[] parts = path.Split('/');
		foreach (GameObject go in Engine.AllObjects)
		{
			Transform t = go.transform;
			int i = parts.Length - 1;
			for (; i >= 0 && t != null && (t.name == parts[i] || NameOf(t) == parts[i]); i--)
			{
				t = t.parent;
			}
			if (i < 0 && go.activeInHierarchy && --nth == 0)
			{
				return go;
			}
		}
		return null;
	}

	static string PathOf(Transform t)
	{
		return t.parent == null ? t.name : PathOf(t.parent) + "/" + NameOf(t);
	}

	// An object's name, with "#k" (from 1) where active siblings share it, as tap takes it back.
	static string NameOf(Transform t)
	{
		if (t.parent == null)
		{
			return t.name;
		}
		Transform[] same = t.parent.Cast<Transform>().Where(s => s.name == t.name && s.gameObject.activeInHierarchy).ToArray();
		return same.Length > 1 ? t.name + "#" + (Array.IndexOf(same, t) + 1) : t.name;
	}

	static string FindBootScene()
	{
		string dir = Path.Combine(Engine.ResourcesPath, "Scenes");
		if (!Directory.Exists(dir))
		{
			return null;
		}
		foreach (string file in Directory.GetFiles(dir, "*.scene").OrderBy(f => f))
		{
			if (File.ReadLines(file).Any(l => !l.TrimStart().StartsWith("#") && l.Contains("GameLoader")))
			{
				return Path.GetFileNameWithoutExtension(file);
			}
		}
		return null;
	}
}
