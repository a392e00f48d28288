/*
 * Sends the game's load, save and spin requests: each method builds a parameter dictionary, and
 * call stamps it with its action name, remembers that name for getLastCall and passes the
 * dictionary to send. The server address comes from a text resource that the constructor reads
 * once.
 */
using System.Collections.Generic;
using library.io;
using UnityEngine;

namespace game
{
	/**
	 * the game's requests to its server: load, save and spin
	 */
	public class Comms : CommHandler
	{
		private string lastCall;

		public Comms()
		{
			TextAsset url = Resources.Load("settings/server_url") as TextAsset;
			// A missing resource leaves connectUrl null instead of throwing.
			connectUrl = url == null ? null : url.text.Trim();
		}

		public void load()
		{
			Dictionary<string, object> param = new Dictionary<string, object>();
			param["action"] = "load";
			call(param);
		}

		public void save(Dictionary<string, object> data)
		{
			// This is a copy, so the caller's dictionary is not changed, and any action key in it
			// is overwritten with save.
			Dictionary<string, object> param = new Dictionary<string, object>(data);
			param["action"] = "save";
			call(param);
		}

		public void spin(int gameId, int mode, int betPerLine, int lines, int balance, int subMode)
		{
			Dictionary<string, object> param = new Dictionary<string, object>();
			param["action"] = "spin";
			param["game"] = gameId;
			param["mode"] = mode;
			param["bpl"] = betPerLine;
			param["lines"] = lines;
			param["balance"] = balance;
			param["submode"] = subMode;
			call(param);
		}

		/* the action of the last request sent */
		public string getLastCall()
		{
			return lastCall;
		}

		private void call(Dictionary<string, object> param)
		{
			lastCall = (string)param["action"];
			send(param);
		}
	}
}
