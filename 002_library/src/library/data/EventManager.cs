/*
 * Keeps one lazily created instance shared by all callers, and that instance forwards events to
 * the analytics component; until setGoogleAnalytics is given a non-null component, logEvent drops
 * every event.
 */
using UnityEngine;

namespace library.data
{
	/// <summary>
	/// Analytics events, sent to the analytics component once one is set.
	/// </summary>
	public class EventManager
	{
		public enum GameID
		{
			LorlabexMergedShadow
		}

		private static EventManager instance;

		private GoogleAnalyticsV3 analytics;
		private GameID gameId;

		public static EventManager getInstance()
		{
			if (instance == null)
			{
				instance = new EventManager();
			}
			return instance;
		}

		public void setGoogleAnalytics(GoogleAnalyticsV3 analytics)
		{
			this.analytics = analytics;
		}

		public void setGameId(GameID id)
		{
			gameId = id;
		}

		public void logEvent(string category, string action, string label, double value)
		{
			if (analytics != null)
			{
				// The value is truncated toward zero, so 2.9 is logged as 2.
				analytics.LogEvent(category, action, label, (long)value);
			}
		}
	}
}
