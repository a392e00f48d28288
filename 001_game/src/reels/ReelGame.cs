using library.data;
using pumpkin.display;
using UnityEngine;

namespace game.reels
{
	/**
	 * one of the reel games: sets the tables the base game reads, and draws the reels
	 */
	public class ReelGame : BaseReelGame
	{
		public ReelGame(int id, Comms comms, World world, string state, Stage stage, AudioSource audio)
			: base(comms, world, state, stage, audio)
		{
			gameId = id;
			reelCount = 5;
			rows = 3;
			assetPrefix = "game" + id;

			allowedBetLines = new int[] { 1, 5, 10, 15, 20, 25 };
			allowedBetPerLines = new int[] { 1, 2, 5, 10, 20, 50, 100, 200, 500, 1000 };

			winlineLayout = new int[][] {
				new int[] { 1, 1, 1, 1, 1 }, new int[] { 0, 0, 0, 0, 0 }, new int[] { 2, 2, 2, 2, 2 },
				new int[] { 0, 1, 2, 1, 0 }, new int[] { 2, 1, 0, 1, 2 }, new int[] { 0, 0, 1, 2, 2 },
				new int[] { 2, 2, 1, 0, 0 }, new int[] { 1, 0, 0, 0, 1 }, new int[] { 1, 2, 2, 2, 1 },
				new int[] { 1, 0, 1, 2, 1 }, new int[] { 1, 2, 1, 0, 1 }, new int[] { 0, 1, 1, 1, 0 },
				new int[] { 2, 1, 1, 1, 2 }, new int[] { 0, 1, 0, 1, 0 }, new int[] { 2, 1, 2, 1, 2 },
				new int[] { 1, 1, 0, 1, 1 }, new int[] { 1, 1, 2, 1, 1 }, new int[] { 0, 0, 2, 0, 0 },
				new int[] { 2, 2, 0, 2, 2 }, new int[] { 0, 2, 2, 2, 0 }, new int[] { 2, 0, 0, 0, 2 },
				new int[] { 1, 0, 2, 0, 1 }, new int[] { 1, 2, 0, 2, 1 }, new int[] { 0, 2, 0, 2, 0 },
				new int[] { 2, 0, 2, 0, 2 }
			};

			// pay per line for 0..5 matching symbols, by symbol id
			cardValues = new int[][] {
				new int[] { 0, 0, 0, 0, 0, 0 }, new int[] { 0, 0, 0, 5, 25, 100 },
				new int[] { 0, 0, 0, 5, 25, 100 }, new int[] { 0, 0, 0, 10, 30, 125 },
				new int[] { 0, 0, 0, 10, 30, 125 }, new int[] { 0, 0, 0, 15, 50, 200 },
				new int[] { 0, 0, 0, 20, 75, 250 }, new int[] { 0, 0, 2, 25, 100, 500 },
				new int[] { 0, 0, 2, 50, 200, 1000 }, new int[] { 0, 0, 5, 100, 500, 5000 }
			};

			fakeReels = new int[] { 3, 7, 1, 5, 9, 2, 4, 6, 8, 1, 3, 5, 7, 2, 9, 4, 6, 1, 8, 3, 5, 2, 7, 4, 9, 6, 1, 3, 8, 2 };

			reelOriginX = 40;
			reelOriginY = 60;
			reelWidth = CARD_WIDTH;
			reelHeight = CARD_HEIGHT;
			payTablePageCount = 3;
			matchValueReel = 2;

			// the choices the player made last time in this game
			selectedBetPerLine = TrackingStore.getCounter(assetPrefix + "_selectedbpl", allowedBetPerLines[0], false);
			selectedBetLines = TrackingStore.getCounter(assetPrefix + "_selectedlines", selectedBetLines, false);
			turboMode = TrackingStore.getBool(assetPrefix + "_turbo");
		}

		/* the lines overview stays up as long as one win line does */
		protected override bool stateWaitOver()
		{
			if (state == STATE_DISPLAY_SPAGETTI)
			{
				return timeInState() > 2000;
			}
			return base.stateWaitOver();
		}

		/* the bonus round waits for the player's pick in the bonus window */
		protected override bool moreItemsToPick()
		{
			return !getBonusPicked();
		}

		protected override void updateReelDisplay()
		{
			displaySymbols(currentGameState.getReelSymbols(displayingFreeSpin), reelOffsets, reelDisplayMode, reelOriginX, reelOriginY, reelWidth, reelHeight);
		}
	}
}
