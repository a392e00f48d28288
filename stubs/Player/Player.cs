// Plays the Unity player's part: sets the resources root and the persistent-data folder, builds
// the scene in code, runs frames about 60 a second in real time and acts on input lines (from a
// file or stdin) between frames: mouse events on the stage, held buttons, waits and the display tree.
using System;
using System.Collections.Concurrent;
using System.Globalization;
using System.IO;
using System.Threading;
using pumpkin.display;
using pumpkin.events;
using pumpkin.text;
using UnityEngine;

namespace player
{
	public class Player
	{
		private const double FRAME = 1.0 / 60.0;
		private const double MAX_STEP = 0.1;

		private System.Diagnostics.Stopwatch clock = System.Diagnostics.Stopwatch.StartNew();
		private double last;
		private bool running = true;
		private DisplayObject hovered;
		private DisplayObject pressed;
		private string heldKey;

		public static int Main(string[] args)
		{
			string input = "-";
			string resources = null;
			string data = null;
			for (int i = 0; i < args.Length; i++)
			{
				if (args[i] == "--resources" && i + 1 < args.Length)
				{
					resources = args[++i];
				}
				else if (args[i] == "--data" && i + 1 < args.Length)
				{
					data = args[++i];
				}
				else if (args[i].StartsWith("--"))
				{
					Console.Error.WriteLine("usage: Player [inputFile|-] [--resources DIR] [--data DIR]");
					return 1;
				}
				else
				{
					input = args[i];
				}
			}
			resources = resources ?? findResources();
			if (resources == null || !Directory.Exists(resources))
			{
				Console.Error.WriteLine("no resources folder (001_game/Resources) found");
				return 1;
			}
			data = data ?? Path.Combine(Path.GetTempPath(), "player-" + Guid.NewGuid().ToString("N"));
			Directory.CreateDirectory(data);
			if (input != "-" && !File.Exists(input))
			{
				Console.Error.WriteLine("no such input file: " + input);
				return 1;
			}
			Resources.root = Path.GetFullPath(resources);
			Application.persistentDataPath = Path.GetFullPath(data);
			Console.WriteLine("player: resources " + Resources.root + ", data " + Application.persistentDataPath);
			new Player().run(input == "-" ? Console.In : new StreamReader(input));
			return 0;
		}

		/* the first folder up from here holding 001_game/Resources */
		private static string findResources()
		{
			for (DirectoryInfo dir = new DirectoryInfo(Directory.GetCurrentDirectory()); dir != null; dir = dir.Parent)
			{
				string path = Path.Combine(dir.FullName, "001_game", "Resources");
				if (Directory.Exists(path))
				{
					return path;
				}
			}
			return null;
		}

		private void run(TextReader reader)
		{
			GameObject camera = new GameObject("Main Camera", typeof(Camera), typeof(AudioSource));
			camera.tag = "MainCamera";
			new GameObject("GoogleAnalytics", typeof(GoogleAnalyticsV3));
			new GameObject("Game", typeof(game.Main));

			/* lines are read aside, so frames go on while stdin waits */
			BlockingCollection<string> lines = new BlockingCollection<string>();
			Thread thread = new Thread(() =>
			{
				string line;
				while ((line = reader.ReadLine()) != null)
				{
					lines.Add(line);
				}
				lines.CompleteAdding();
			});
			thread.IsBackground = true;
			thread.Start();

			while (running)
			{
				string line;
				if (lines.TryTake(out line))
				{
					line = line.Trim();
					if (line.Length == 0 || line.StartsWith("#"))
					{
						continue;
					}
					Console.WriteLine("> " + line);
					try
					{
						act(line);
					}
					catch (Exception e)
					{
						Console.WriteLine("Error: " + e);
					}
				}
				else if (lines.IsCompleted)
				{
					break;
				}
				frame();
			}
		}

		/* one frame, paced to the real clock */
		private void frame()
		{
			if (!running)
			{
				return;
			}
			double wait = last + FRAME - clock.Elapsed.TotalSeconds;
			if (wait > 0)
			{
				Thread.Sleep(TimeSpan.FromSeconds(wait));
			}
			double now = clock.Elapsed.TotalSeconds;
			EngineLoop.step((float)Math.Min(now - last, MAX_STEP));
			last = now;
			if (heldKey != null)
			{
				// A key command holds its button for one frame only, because the next frame
				// releases it, unlike the Unity player, where a button stays down for as long as
				// it is physically held.
				Input.setButton(heldKey, false);
				heldKey = null;
			}
			if (Application.quitRequested)
			{
				Console.WriteLine("application quit");
				running = false;
			}
		}

		private void act(string line)
		{
			int space = line.IndexOf(' ');
			string command = space < 0 ? line : line.Substring(0, space);
			string arg = space < 0 ? "" : line.Substring(space + 1).Trim();
			DisplayObject target = null;
			if (command == "click" || command == "hover" || command == "press")
			{
				target = find(arg);
				if (target == null)
				{
					Console.WriteLine("no such object: " + arg);
					return;
				}
			}
			switch (command)
			{
				case "click":
					moveTo(target);
					send(target, MouseEvent.MOUSE_DOWN);
					send(target, MouseEvent.MOUSE_UP);
					send(target, MouseEvent.CLICK);
					break;
				case "hover":
					send(hovered, MouseEvent.MOUSE_OUT);
					hovered = target;
					send(target, MouseEvent.MOUSE_OVER);
					break;
				case "press":
					moveTo(target);
					send(target, MouseEvent.MOUSE_DOWN);
					pressed = target;
					break;
				case "release":
					send(pressed, MouseEvent.MOUSE_UP);
					pressed = null;
					break;
				case "key":
					heldKey = arg;
					Input.setButton(arg, true);
					break;
				case "wait":
					double end = clock.Elapsed.TotalSeconds + double.Parse(arg, CultureInfo.InvariantCulture);
					while (running && clock.Elapsed.TotalSeconds < end)
					{
						frame();
					}
					break;
				case "show":
					show(Stage.instance, 0);
					break;
				case "pause":
					EngineLoop.broadcast("OnApplicationPause", true);
					break;
				case "resume":
					EngineLoop.broadcast("OnApplicationPause", false);
					break;
				case "quit":
					running = false;
					break;
				default:
					Console.WriteLine("unknown command: " + line);
					break;
			}
		}

		/* the pointer moves onto the target: out on the old hovered object, over on the target */
		private void moveTo(DisplayObject target)
		{
			if (target != hovered)
			{
				send(hovered, MouseEvent.MOUSE_OUT);
				hovered = target;
				send(target, MouseEvent.MOUSE_OVER);
			}
		}

		private static void send(DisplayObject target, string type)
		{
			if (target != null)
			{
				target.dispatchEvent(new MouseEvent(type));
			}
		}

		/* a dot path of names from the stage; unnamed containers are looked through */
		public static DisplayObject find(string path)
		{
			DisplayObject obj = Stage.instance;
			foreach (string name in path.Split('.'))
			{
				obj = obj == null || name.Length == 0 ? null : child(obj as DisplayObjectContainer, name);
			}
			return obj == Stage.instance ? null : obj;
		}

		private static DisplayObject child(DisplayObjectContainer container, string name)
		{
			for (int i = 0; container != null && i < container.numChildren; i++)
			{
				DisplayObject c = container.getChildAt(i);
				DisplayObject found = c.name == name ? c : c.name == null ? child(c as DisplayObjectContainer, name) : null;
				if (found != null)
				{
					return found;
				}
			}
			return null;
		}

		/* one line per object; the children of a hidden object are left out */
		private static void show(DisplayObject obj, int depth)
		{
			string line = new string(' ', depth * 2) + (obj.name ?? "(unnamed)");
			if (!obj.visible)
			{
				line += " [hidden]";
			}
			if (obj is TextField)
			{
				line += " = \"" + (((TextField)obj).text ?? "").Replace("\\", "\\\\").Replace("\"", "\\\"").Replace("\n", "\\n") + "\"";
			}
			Console.WriteLine(line);
			DisplayObjectContainer container = obj as DisplayObjectContainer;
			if (container != null && obj.visible)
			{
				for (int i = 0; i < container.numChildren; i++)
				{
					show(container.getChildAt(i), depth + 1);
				}
			}
		}
	}
}
