using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Threading;
using game;
using game.reels;
using library.data;
using pumpkin.display;
using pumpkin.events;
using pumpkin.text;
using UnityEngine;

namespace tests
{
	/* World with its running game and state in view */
	public class TestWorld : World
	{
		public BaseReelGame getGame()
		{
			return game;
		}

		public bool commsWorking()
		{
			return comms.working();
		}
	}

	/// <summary>
	/// One run of the game against the game server stand-in on 127.0.0.1: a copy of the game's
	/// resources pointing at the server, the scene the player builds, and frames on demand.
	/// </summary>
	public class GameRun : IDisposable
	{
		public static string repo = findRepo();

		public string dir = Path.Combine(Path.GetTempPath(), "gamerun-" + Guid.NewGuid().ToString("N"));
		public string playerFile;
		public TestWorld world;
		public GoogleAnalyticsV3 analytics;
		private Process server;

		public GameRun(string outcomes = null, string player = null)
		{
			string res = Path.Combine(dir, "Resources");
			copy(Path.Combine(repo, "001_game", "Resources"), res);
			int port = ReplyServer.freePort();
			File.WriteAllText(Path.Combine(res, "settings", "server_url.txt"), "http://127.0.0.1:" + port + "/game");
			playerFile = Path.Combine(dir, "player.json");
			if (player != null)
			{
				File.WriteAllText(playerFile, player);
			}
			string args = "exec " + Path.Combine(AppContext.BaseDirectory, "GameServer.dll") + " " + port + " " + playerFile;
			if (outcomes != null)
			{
				File.WriteAllText(Path.Combine(dir, "outcomes.json"), outcomes);
				args += " " + Path.Combine(dir, "outcomes.json");
			}
			server = startServer(args);

			EngineLoop.reset();
			Stage.instance = new Stage();
			TrackingStore.reset();
			Resources.root = res;
			Application.persistentDataPath = dir;
			Application.quitRequested = false;
			GameObject camera = new GameObject("Main Camera", typeof(Camera), typeof(AudioSource));
			camera.tag = "MainCamera";
			analytics = new GameObject("analytics").AddComponent<GoogleAnalyticsV3>();
		}

		/* the world as the start component makes it, loaded to the lobby */
		public TestWorld start()
		{
			world = new TestWorld();
			world.init();
			until(() => find("lobby") != null);
			return world;
		}

		/* one frame as the start component runs it; the engine logs what a frame throws */
		public void frame()
		{
			try
			{
				world.tick();
				world.paint();
			}
			catch (Exception e)
			{
				UnityEngine.Debug.LogError(e.Message);
			}
			EngineLoop.step(1 / 60f);
		}

		public void frames(int count)
		{
			for (int i = 0; i < count; i++)
			{
				frame();
			}
		}

		/* runs frames until the condition holds; fails after about fifteen seconds */
		public void until(Func<bool> condition)
		{
			Stopwatch watch = Stopwatch.StartNew();
			while (!condition())
			{
				if (watch.ElapsedMilliseconds > 15000)
				{
					throw new TimeoutException("condition not reached");
				}
				frame();
				Thread.Sleep(1);
			}
		}

		/* enters a game from the lobby and waits until it is idle */
		public BaseReelGame enter(int id)
		{
			click("lobby.game_" + id);
			until(() => world.getGame() != null && world.getGame().getState() == BaseReelGame.STATE_IDLE);
			return world.getGame();
		}

		/* the analytics events logged so far, one string */
		public string events()
		{
			return string.Join("\n", analytics.loggedEvents);
		}

		public void pressJump()
		{
			Input.setButton("Jump", true);
			frame();
			Input.setButton("Jump", false);
		}

		/* a dot path of names from the stage, found as the player finds it */
		public DisplayObject find(string path)
		{
			return player.Player.find(path);
		}

		public bool visible(string path)
		{
			return find(path).visible;
		}

		/* the names of every object below the container */
		public static List<string> names(DisplayObjectContainer node)
		{
			List<string> list = new List<string>();
			for (int i = 0; i < node.numChildren; i++)
			{
				list.Add(node.getChildAt(i).name);
				if (node.getChildAt(i) is DisplayObjectContainer)
				{
					list.AddRange(names((DisplayObjectContainer)node.getChildAt(i)));
				}
			}
			return list;
		}

		public string text(string path)
		{
			return ((TextField)find(path)).text;
		}

		/* a mouse event on the object at the path, as the player sends it */
		public void mouse(string type, string path)
		{
			find(path).dispatchEvent(new MouseEvent(type));
		}

		public void click(string path)
		{
			mouse(MouseEvent.MOUSE_OVER, path);
			mouse(MouseEvent.MOUSE_DOWN, path);
			mouse(MouseEvent.MOUSE_UP, path);
			mouse(MouseEvent.CLICK, path);
			frame();
		}

		public string readPlayer()
		{
			return File.ReadAllText(playerFile);
		}

		public void Dispose()
		{
			Input.setButton("Jump", false);
			server.Kill();
			server.WaitForExit();
			Directory.Delete(dir, true);
		}

		private static Process startServer(string args)
		{
			ProcessStartInfo info = new ProcessStartInfo("dotnet", args);
			info.RedirectStandardOutput = true;
			Process p = Process.Start(info);
			string line = p.StandardOutput.ReadLine();
			if (line == null || !line.StartsWith("listening on"))
			{
				throw new InvalidOperationException("game server did not start: " + line);
			}
			new Thread(() => p.StandardOutput.ReadToEnd()).Start();
			return p;
		}

		private static void copy(string from, string to)
		{
			Directory.CreateDirectory(to);
			foreach (string file in Directory.GetFiles(from))
			{
				File.Copy(file, Path.Combine(to, Path.GetFileName(file)));
			}
			foreach (string sub in Directory.GetDirectories(from))
			{
				copy(sub, Path.Combine(to, Path.GetFileName(sub)));
			}
		}

		private static string findRepo()
		{
			string d = AppContext.BaseDirectory;
			while (!Directory.Exists(Path.Combine(d, "001_game")))
			{
				d = Path.GetDirectoryName(d);
			}
			return d;
		}
	}
}
