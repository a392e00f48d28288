/*
 * Turns scores and game actions into analytics events through the shared EventManager, so nothing
 * is sent until that manager has an analytics component.
 */
using System.Collections.Generic;
using library.data;

namespace library.game
{
	/// <summary>
	/// Publishes the player's scores and game actions, reported as analytics events.
	/// </summary>
	public class GameActions
	{
		private static GameActions instance;

		public static GameActions getInstance()
		{
			if (instance == null)
			{
				instance = new GameActions();
			}
			return instance;
		}

		public void publishScore(int score, string type)
		{
			EventManager.getInstance().logEvent("score", type, type, score);
		}

		public void publishAction(string action, string type, Dictionary<string, string> param)
		{
			string label = action;
			if (param != null)
			{
				foreach (KeyValuePair<string, string> pair in param)
				{
					// Pairs follow the dictionary's enumeration order, so action buy with {item:
					// 3} gives the label "buy item=3".
					label += " " + pair.Key + "=" + pair.Value;
				}
			}
			// Each action is logged with the value 1.
			EventManager.getInstance().logEvent("action", type, label, 1);
		}
	}
}
