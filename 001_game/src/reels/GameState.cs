/*
 * Holds one spin's server reply as a key-to-value dictionary and reads typed values from it. Each
 * load swaps in a new dictionary, so the getters reflect the latest reply. An absent key gives 0,
 * false or an empty array instead of an error. Bets, totals and win counts are worked out from the
 * other getters.
 */
using System;
using System.Collections.Generic;
using library.data;

namespace game.reels
{
	/**
	 * the state of one reel game as the server gives it after a spin
	 */
	public class GameState
	{
		public const int BASE_MODE = 0;
		public const int FREESPIN_MODE = 1;
		public const int BONUS_MODE = 2;

		private const int REELS = 5;

		protected int gameId;
		/// <summary>
		/// Starts empty, so each getter gives its default before the first load.
		/// </summary>
		protected Dictionary<string, object> data = new Dictionary<string, object>();

		public GameState(int gameId)
		{
			this.gameId = gameId;
		}

		/* unreadable text throws */
		public void load(string text)
		{
			data = new JsonSerialiser().deserialise(text);
		}

		public int getMode()
		{
			return getInt("mode");
		}

		public int getNextMode()
		{
			return getInt("nextMode");
		}

		public int getBalance()
		{
			return getInt("balance");
		}

		public int getProgressive()
		{
			return getInt("progressive");
		}

		public int getBetPerLine()
		{
			return getInt("betPerLine");
		}

		public int getLineBets()
		{
			return getInt("lines");
		}

		public int getTotalBet()
		{
			// Example: betPerLine 5 with 20 lines gives 100; either key missing gives 0.
			return getBetPerLine() * getLineBets();
		}

		/* before the first spin each reel is an empty column, which the game fills from its fake strip */
		public int[][] getReelSymbols(bool freespin)
		{
			List<int[]> reels = new List<int[]>();
			if (data.ContainsKey("reels"))
			{
				foreach (object column in (List<object>)data["reels"])
				{
					reels.Add(toInts(column));
				}
			}
			// Pads to REELS columns so callers can index every reel; more than five columns are
			// kept as they are.
			while (reels.Count < REELS)
			{
				reels.Add(new int[0]);
			}
			return reels.ToArray();
		}

		public int[] getWinnings(bool freespin)
		{
			return data.ContainsKey("winnings") ? toInts(data["winnings"]) : new int[0];
		}

		public int[] getMatches()
		{
			return data.ContainsKey("matches") ? toInts(data["matches"]) : new int[0];
		}

		public int getScatterWin()
		{
			return getInt("scatterWin");
		}

		public int getFreeSpinsLeft()
		{
			return getInt("freeSpinsLeft");
		}

		public int getFreeSpinWin()
		{
			return getInt("freeSpinWin");
		}

		public bool bonusTriggered()
		{
			// Only a stored true counts; a non-boolean value here throws on the cast.
			return data.ContainsKey("bonusTriggered") && (bool)data["bonusTriggered"];
		}

		public int getBonusWin()
		{
			return getInt("bonusWin");
		}

		/* the line wins and the scatter win, and the bonus win when asked */
		public int getTotalWin(bool withBonus)
		{
			// Example: scatter 10 with line wins 0, 25 and 5 totals 40, plus the bonus win when
			// withBonus is set.
			int total = getScatterWin();
			foreach (int win in getWinnings(false))
			{
				total += win;
			}
			if (withBonus)
			{
				total += getBonusWin();
			}
			return total;
		}

		/* the number of lines that won */
		public int getLineWins()
		{
			int count = 0;
			foreach (int win in getWinnings(false))
			{
				if (win > 0)
				{
					count++;
				}
			}
			return count;
		}

		private int getInt(string key)
		{
			// Convert.ToInt32 takes whichever numeric type the deserialiser produced; a value
			// beyond int range throws.
			return data.ContainsKey(key) ? Convert.ToInt32(data[key]) : 0;
		}

		private int[] toInts(object list)
		{
			List<object> items = (List<object>)list;
			int[] result = new int[items.Count];
			for (int i = 0; i < items.Count; i++)
			{
				result[i] = Convert.ToInt32(items[i]);
			}
			return result;
		}
	}
}
