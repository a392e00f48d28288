using System;
using System.Collections.Generic;

namespace library.data
{
	/// <summary>
	/// Named integer counters kept for the player. They come from the server with load, and
	/// save hands back the ones changed since the last save, which is what goes to the server.
	/// </summary>
	public class TrackingStore
	{
		private static Dictionary<string, int> counters = new Dictionary<string, int>();
		private static HashSet<string> changed = new HashSet<string>();

		public static void load(Dictionary<string, object> data)
		{
			counters = new Dictionary<string, int>();
			changed.Clear();
			foreach (KeyValuePair<string, object> pair in data)
			{
				counters[pair.Key] = Convert.ToInt32(pair.Value);
			}
		}

		public static void reset()
		{
			counters.Clear();
			changed.Clear();
		}

		/* the counters changed since the last save, or null when none; clear forgets the changes */
		public static Dictionary<string, object> save(bool clear)
		{
			if (changed.Count == 0)
			{
				return null;
			}
			Dictionary<string, object> result = new Dictionary<string, object>();
			foreach (string name in changed)
			{
				result[name] = counters[name];
			}
			if (clear)
			{
				changed.Clear();
			}
			return result;
		}

		/* a missing counter gives def, and is stored with it when create is set */
		public static int getCounter(string name, int def = 0, bool create = true)
		{
			if (counters.ContainsKey(name))
			{
				return counters[name];
			}
			if (create)
			{
				counters[name] = def;
			}
			return def;
		}

		public static void setCounter(string name, int value)
		{
			counters[name] = value;
			changed.Add(name);
		}

		public static int incrementCounter(string name, int amount = 1)
		{
			int value = getCounter(name) + amount;
			setCounter(name, value);
			return value;
		}

		public static void setBool(string name, bool value)
		{
			setCounter(name, value ? 1 : 0);
		}

		public static bool getBool(string name, bool def = false)
		{
			return getCounter(name, def ? 1 : 0) != 0;
		}
	}
}
