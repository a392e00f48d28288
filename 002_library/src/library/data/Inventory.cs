/*
 * Keeps each item's count in TrackingStore under the counter name item_ plus its id; add and
 * remove read the current count and write back the sum, and every write is logged with the item's
 * registered name, or item and its id when none was set.
 */
using System.Collections.Generic;
using library.util;

namespace library.data
{
	/// <summary>
	/// Item counts, kept as tracking counters so they are saved with the tracking.
	/// </summary>
	public class Inventory
	{
		private static Dictionary<int, string> names = new Dictionary<int, string>();

		public static void setName(int id, string name)
		{
			names[id] = name;
		}

		public static int getCount(int id)
		{
			return TrackingStore.getCounter(counterName(id));
		}

		public static void addItems(int id, int count, string reason)
		{
			setItemCount(id, getCount(id) + count, reason);
		}

		public static void removeItems(int id, int count, string reason)
		{
			// Nothing keeps the count at zero or above, so removing 5 from 3 stores -2.
			setItemCount(id, getCount(id) - count, reason);
		}

		public static void setItemCount(int id, int count, string reason = null)
		{
			TrackingStore.setCounter(counterName(id), count);
			Logger.info("inventory: " + getName(id) + " = " + count + (reason == null ? "" : " (" + reason + ")"));
		}

		private static string getName(int id)
		{
			return names.ContainsKey(id) ? names[id] : "item " + id;
		}

		private static string counterName(int id)
		{
			return "item_" + id;
		}
	}
}
