/* Stand-in for the game's server: the player record it keeps, one JSON file
 * {"tracking":{...},"data":{...},"created":s,"active":s,"progressive":N}. */
using System;
using System.IO;
using System.Text.Json;
using System.Text.Json.Nodes;

namespace gameserver
{
	public class Player
	{
		private const long START_PROGRESSIVE = 1000000;

		/* tracking counters, whole numbers */
		public JsonObject tracking;

		/* game states by name ("game1"), each a GameState JSON text */
		public JsonObject data;

		/* seconds since 1970 */
		public long created;
		public long active;

		public long progressive;

		/* read the player file; a new player when it is absent */
		public static Player read(string path, long now)
		{
			Player player = new Player();
			player.tracking = new JsonObject();
			player.data = new JsonObject();
			player.created = now;
			player.active = now;
			player.progressive = START_PROGRESSIVE;
			if(!File.Exists(path))
			{
				return player;
			}

			JsonObject obj = JsonNode.Parse(File.ReadAllText(path)) as JsonObject;
			if(obj == null)
			{
				throw new InvalidDataException("player file is not a JSON object: " + path);
			}
			if(obj["tracking"] is JsonObject)
			{
				player.merge((JsonObject)obj["tracking"]);
			}
			if(obj["data"] is JsonObject)
			{
				player.data = (JsonObject)obj["data"].DeepClone();
			}
			long n;
			if(GameServer.number(obj["created"], out n))
			{
				player.created = n;
			}
			player.active = player.created;
			if(GameServer.number(obj["active"], out n))
			{
				player.active = n;
			}
			if(GameServer.number(obj["progressive"], out n))
			{
				player.progressive = n;
			}
			return player;
		}

		/* merge sent counters key by key: a sent value replaces the stored one */
		public void merge(JsonObject sent)
		{
			if(sent == null)
			{
				return;
			}
			foreach(var pair in sent)
			{
				long n;
				if(pair.Value != null && pair.Value.GetValueKind() == JsonValueKind.Number && GameServer.number(pair.Value, out n))
				{
					tracking[pair.Key] = n;
				}
				else
				{
					tracking[pair.Key] = pair.Value == null ? null : pair.Value.DeepClone();
				}
			}
		}

		/* write the whole file next to the old one, then move it over */
		public void write(string path)
		{
			JsonObject obj = new JsonObject();
			obj["tracking"] = tracking.DeepClone();
			obj["data"] = data.DeepClone();
			obj["created"] = created;
			obj["active"] = active;
			obj["progressive"] = progressive;

			string dir = Path.GetDirectoryName(Path.GetFullPath(path));
			if(!Directory.Exists(dir))
			{
				Directory.CreateDirectory(dir);
			}
			string temp = path + ".tmp";
			File.WriteAllText(temp, obj.ToJsonString(GameServer.writeOptions));
			File.Move(temp, path, true);
		}
	}
}
