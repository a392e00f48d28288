/* Stand-in for the game's server: answers the client's load, save and spin
 * requests on 127.0.0.1, keeps the player in a JSON file and serves scripted spin outcomes. */
using System;
using System.IO;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using System.Text.Encodings.Web;
using System.Text.Json;
using System.Text.Json.Nodes;

namespace gameserver
{
	public class GameServer
	{
		/* the client (library.io.CommHandler) checks replies with this salt; its session id is never set */
		private const string SALT = "<SALT>";
		private const string SID = "";

		/* shape of a spin without an outcome */
		private const int REELS = 5;
		private const int ROWS = 3;
		private const int SYMBOLS = 9;
		private const int PAYLINES = 25;

		/* game.reels.GameState.FREESPIN_MODE: the bet is not taken */
		private const long FREESPIN_MODE = 1;

		/* plain quotes inside the state text (\" rather than \u0022) */
		public static readonly JsonSerializerOptions writeOptions = new JsonSerializerOptions { Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping };

		private string playerFile;
		private JsonArray outcomes;
		private int outcomeIndex;
		private Random random = new Random();

		public static int Main(string[] args)
		{
			int port;
			if(args.Length < 2 || args.Length > 3 || !int.TryParse(args[0], out port) || port < 1 || port > 65535)
			{
				Console.Error.WriteLine("usage: GameServer <port> <playerFile> [outcomesFile]");
				return 2;
			}
			GameServer server = new GameServer(args[1]);
			if(args.Length == 3)
			{
				try
				{
					server.loadOutcomes(args[2]);
				}
				catch(Exception e)
				{
					Console.Error.WriteLine("cannot read outcomes file " + args[2] + ": " + e.Message);
					return 2;
				}
			}
			return server.run(port);
		}

		public GameServer(string playerFile)
		{
			this.playerFile = playerFile;
		}

		/* the outcomes file is a JSON array of objects: partial states or error replies */
		private void loadOutcomes(string path)
		{
			outcomes = JsonNode.Parse(File.ReadAllText(path)) as JsonArray;
			if(outcomes == null)
			{
				throw new InvalidDataException("not a JSON array");
			}
			for(int i = 0; i < outcomes.Count; i++)
			{
				if(!(outcomes[i] is JsonObject))
				{
					throw new InvalidDataException("entry " + i + " is not a JSON object");
				}
			}
		}

		private int run(int port)
		{
			string url = "http://127.0.0.1:" + port + "/";
			HttpListener listener = new HttpListener();
			listener.Prefixes.Add(url);
			// the same loopback address asked for by name
			listener.Prefixes.Add("http://localhost:" + port + "/");
			try
			{
				listener.Start();
			}
			catch(Exception e)
			{
				Console.Error.WriteLine("cannot listen on " + url + ": " + e.Message);
				return 1;
			}
			Console.WriteLine("listening on " + url);

			// one request at a time, so the player file is never written twice at once
			while(true)
			{
				HttpListenerContext context = listener.GetContext();
				try
				{
					handle(context);
				}
				catch(Exception e)
				{
					Console.WriteLine("request failed: " + e.Message);
				}
			}
		}

		private void handle(HttpListenerContext context)
		{
			string body;
			using(StreamReader reader = new StreamReader(context.Request.InputStream, Encoding.UTF8))
			{
				body = reader.ReadToEnd();
			}

			string reply;
			string summary;
			try
			{
				reply = answer(body, out summary);
			}
			catch(Exception e)
			{
				reply = error(1, e.Message);
				summary = "err 1 " + e.Message;
			}

			byte[] bytes = Encoding.UTF8.GetBytes(reply);
			HttpListenerResponse response = context.Response;
			response.StatusCode = 200;
			response.ContentType = "application/json; charset=utf-8";
			response.ContentLength64 = bytes.Length;
			response.OutputStream.Write(bytes, 0, bytes.Length);
			response.Close();

			Console.WriteLine(context.Request.HttpMethod + " " + context.Request.Url.AbsolutePath + " " + summary);
		}

		private string answer(string body, out string summary)
		{
			JsonObject request = null;
			try
			{
				request = JsonNode.Parse(body) as JsonObject;
			}
			catch(JsonException)
			{
			}
			if(request == null)
			{
				summary = "err 1 unreadable body";
				return error(1, "unreadable request body");
			}

			string action = text(request["action"]);
			long now = DateTimeOffset.UtcNow.ToUnixTimeSeconds();
			switch(action)
			{
				case "load":
					return load(now, out summary);
				case "save":
					return save(request, now, out summary);
				case "spin":
					return spin(request, now, out summary);
			}
			summary = "err 1 unknown action " + action;
			return error(1, "unknown action: " + action);
		}

		private string load(long now, out string summary)
		{
			Player player = Player.read(playerFile, now);
			string reply = sign(playerReply(player, now));
			player.active = now;
			player.write(playerFile);
			summary = "load -> " + player.tracking.Count + " counters, " + player.data.Count + " games";
			return reply;
		}

		private string save(JsonObject request, long now, out string summary)
		{
			JsonNode sent = request["tracking"];
			if(sent != null && !(sent is JsonObject))
			{
				throw new InvalidDataException("tracking is not an object");
			}
			Player player = Player.read(playerFile, now);
			player.merge((JsonObject)sent);
			string reply = sign(playerReply(player, now));
			player.active = now;
			player.write(playerFile);
			summary = "save " + (sent == null ? 0 : ((JsonObject)sent).Count) + " counters -> " + player.tracking.Count + " counters";
			return reply;
		}

		/* the load / save message: the player's tracking, times and game states */
		private string playerReply(Player player, long now)
		{
			JsonObject time = new JsonObject();
			time["now"] = now;
			time["active"] = player.active;
			time["created"] = player.created;

			JsonObject message = new JsonObject();
			message["tracking"] = player.tracking.DeepClone();
			message["time"] = time;
			message["data"] = player.data.DeepClone();

			JsonObject reply = new JsonObject();
			reply["err"] = 0;
			reply["message"] = message;
			return reply.ToJsonString(writeOptions);
		}

		private string spin(JsonObject request, long now, out string summary)
		{
			string game = text(request["game"]);
			long bpl;
			long lines;
			long balance;
			if(game == null || !number(request["bpl"], out bpl) || !number(request["lines"], out lines) || !number(request["balance"], out balance))
			{
				throw new InvalidDataException("spin needs game, bpl, lines and balance");
			}

			JsonObject outcome = null;
			if(outcomes != null && outcomeIndex < outcomes.Count)
			{
				outcome = (JsonObject)outcomes[outcomeIndex];
				outcomeIndex++;
			}

			// a scripted error reply goes out as it is, plain
			long err;
			if(outcome != null && number(outcome["err"], out err) && err != 0)
			{
				summary = "spin game" + game + " -> outcome " + outcomeIndex + ": err " + err;
				return outcome.ToJsonString(writeOptions);
			}

			Player player = Player.read(playerFile, now);
			JsonObject state = defaultState(player.progressive);
			if(outcome != null)
			{
				foreach(var pair in outcome)
				{
					if(pair.Key == "err" || pair.Key == "betPerLine" || pair.Key == "lines" || pair.Key == "balance")
					{
						continue;
					}
					state[pair.Key] = pair.Value == null ? null : pair.Value.DeepClone();
				}
			}

			long mode;
			number(state["mode"], out mode);
			long bet = bpl * lines;
			bool paid = mode != FREESPIN_MODE;
			long win = sum(state["winnings"]) + value(state["scatterWin"]) + value(state["bonusWin"]);

			// the progressive grows by 1% of each bet taken, unless the outcome sets it
			long progressive;
			if(outcome == null || !number(outcome["progressive"], out progressive))
			{
				progressive = player.progressive + (paid ? bet / 100 : 0);
			}
			player.progressive = progressive;

			state["progressive"] = progressive;
			state["betPerLine"] = bpl;
			state["lines"] = lines;
			state["balance"] = balance - (paid ? bet : 0) + win;

			string stateText = state.ToJsonString(writeOptions);
			player.data["game" + game] = stateText;
			player.active = now;
			player.write(playerFile);

			JsonObject reply = new JsonObject();
			reply["err"] = 0;
			reply["message"] = stateText;
			summary = "spin game" + game + " bet " + (paid ? bet : 0) + " win " + win + " -> balance " + state["balance"]
				+ (outcome != null ? " (outcome " + outcomeIndex + ")" : "");
			return sign(reply.ToJsonString(writeOptions));
		}

		/* a base-mode spin where nothing wins: random reels, all line wins zero */
		private JsonObject defaultState(long progressive)
		{
			JsonArray reels = new JsonArray();
			for(int i = 0; i < REELS; i++)
			{
				JsonArray column = new JsonArray();
				for(int j = 0; j < ROWS; j++)
				{
					column.Add(random.Next(1, SYMBOLS + 1));
				}
				reels.Add(column);
			}
			JsonArray winnings = new JsonArray();
			JsonArray matches = new JsonArray();
			for(int i = 0; i < PAYLINES; i++)
			{
				winnings.Add(0);
				matches.Add(0);
			}

			JsonObject state = new JsonObject();
			state["mode"] = 0;
			state["nextMode"] = 0;
			state["balance"] = 0;
			state["progressive"] = progressive;
			state["betPerLine"] = 0;
			state["lines"] = 0;
			state["reels"] = reels;
			state["winnings"] = winnings;
			state["matches"] = matches;
			state["scatterWin"] = 0;
			state["freeSpinsLeft"] = 0;
			state["freeSpinWin"] = 0;
			state["bonusTriggered"] = false;
			state["bonusWin"] = 0;
			return state;
		}

		/* the reply text followed by the hash CommHandler.decode checks */
		private static string sign(string json)
		{
			byte[] hash = SHA1.HashData(Encoding.UTF8.GetBytes(json + SID + SALT));
			return json + Convert.ToHexStringLower(hash);
		}

		private static string error(int code, string message)
		{
			JsonObject reply = new JsonObject();
			reply["err"] = code;
			reply["message"] = message;
			return reply.ToJsonString(writeOptions);
		}

		/* a string or number as text, null when absent */
		private static string text(JsonNode node)
		{
			if(node == null)
			{
				return null;
			}
			string s;
			if(node is JsonValue && ((JsonValue)node).TryGetValue<string>(out s))
			{
				return s;
			}
			return node.ToJsonString();
		}

		/* a whole number, given as a number or a numeric string */
		public static bool number(JsonNode node, out long result)
		{
			result = 0;
			JsonValue v = node as JsonValue;
			if(v == null)
			{
				return false;
			}
			double d;
			string s;
			if(v.TryGetValue<long>(out result))
			{
				return true;
			}
			if(v.TryGetValue<double>(out d) && d == Math.Floor(d) && Math.Abs(d) < 9e18)
			{
				result = (long)d;
				return true;
			}
			if(v.TryGetValue<string>(out s) && long.TryParse(s, out result))
			{
				return true;
			}
			result = 0;
			return false;
		}

		private static long value(JsonNode node)
		{
			long result;
			number(node, out result);
			return result;
		}

		private static long sum(JsonNode node)
		{
			long total = 0;
			JsonArray list = node as JsonArray;
			if(list != null)
			{
				foreach(JsonNode item in list)
				{
					total += value(item);
				}
			}
			return total;
		}
	}
}
