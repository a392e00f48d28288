/*
 * Runs a five-reel slot game as a state machine driven by frames. The host calls init once, then
 * calls tick every frame to advance the state and paint to redraw, while updateUI, hoverControls
 * and handleControls pass button state through a parameter dictionary. Loading is spread over many
 * ticks by loadCounter: loadGraphics fetches the clips, constructGraphics layers them, and
 * FinishLoading moves to idle. A spin runs through SPINUP (sends the request and takes the bet
 * outside free spins), SPINNING (polls comms until a GameState parses) and STOPPING (settles
 * balance, XP and challenges and picks how to show wins). STATE_UPDATE_GAME_MODE then routes to
 * the free spin or bonus transitions or back to idle, and every state change goes through setState
 * so timers and entry work reset.
 */
using System;
using System.Linq;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using pumpkin;
using pumpkin.text;
using pumpkin.display;
using pumpkin.swf;
using pumpkin.tweener;
using library.game;
using library.render;
using library.sys;
using library.util;
using library.data;
using UnityEngine;

namespace game.reels
{
	/// <summary>
	/// gameId, assetPrefix, rows, reel geometry, winlineLayout, cardValues, fakeReels and the two
	/// allowed bet arrays are read here but never assigned in this class. They must hold values
	/// before init and the loading ticks run, or the lookups that use them fail.
	/// </summary>
	public class BaseReelGame
	{

		/// <summary>
		/// Each state constant is also an index into STATE_NAMES, so the values must stay
		/// contiguous from 0 to 20 in the same order as that array.
		/// </summary>
		public const int STATE_INTRO = 0;
		public const int STATE_IDLE = 1;
		public const int STATE_OUTRO = 2;
		public const int STATE_END = 3;
		public const int STATE_SPINUP = 4;
		public const int STATE_SPINNING = 5;
		public const int STATE_STOPPING = 6;
		public const int STATE_FORCESTOP = 7;
		public const int STATE_DISPLAY_JACKPOT = 8;
		public const int STATE_DISPLAY_SPAGETTI = 9;
		public const int STATE_DISPLAY_WINLINES = 10;
		public const int STATE_ENTER_FREESPIN = 11;
		public const int STATE_EXIT_FREESPIN = 12;
		public const int STATE_ENTER_BONUS = 13;
		public const int STATE_EXIT_BONUS = 14;
		public const int STATE_UPDATE_GAME_MODE = 15;
		public const int STATE_BONUS_INTRO = 16;
		public const int STATE_BONUS_PICK = 17;
		public const int STATE_BONUS_REVEAL = 18;
		public const int STATE_BONUS_REVEAL_ALL = 19;
		public const int STATE_LOADING = 20;

		/// <summary>
		/// Used only to build log lines and GameHandler.errorLocation strings in setState, so a new
		/// state needs a matching entry here or setState will index past the end.
		/// </summary>
		private string[] STATE_NAMES = new string[] {
	      "STATE_INTRO","STATE_IDLE","STATE_OUTRO","STATE_END","STATE_SPINUP","STATE_SPINNING","STATE_STOPPING","STATE_FORCESTOP","STATE_DISPLAY_JACKPOT","STATE_DISPLAY_SPAGETTI","STATE_DISPLAY_WINLINES","STATE_ENTER_FREESPIN","STATE_EXIT_FREESPIN","STATE_ENTER_BONUS","STATE_EXIT_BONUS","STATE_UPDATE_GAME_MODE","STATE_BONUS_INTRO","STATE_BONUS_PICK","STATE_BONUS_REVEAL","STATE_BONUS_REVEAL_ALL","STATE_LOADING"
	    };

		/// <summary>
		/// Per-reel states stored in reelState; setAllReelState treats REEL_STATE_STOPPING
		/// specially by snapping moving reels to offset zero.
		/// </summary>
		protected const int REEL_STATE_STOPPED = 0;
		protected const int REEL_STATE_STARTING = 1;
		protected const int REEL_STATE_SPINNING = 2;
		protected const int REEL_STATE_STOPPING = 3;

		/// <summary>
		/// Selects which clip getSymbolGraphic builds, and it is part of the symbol cache key, so
		/// the same cell can hold separate static and animated entries.
		/// </summary>
		protected const int SYMBOL_MODE_STATIC = 0;
		protected const int SYMBOL_MODE_BLURRED = 1;
		protected const int SYMBOL_MODE_ANIMATED = 2;

		protected static int CARD_HEIGHT = 133;
		protected static int CARD_WIDTH = 118;
		protected static float SCALEFACTOR = 1;
		/// <summary>
		/// The fixed layout resolution: it is passed to world.setScreenResolution, and the
		/// backgrounds are scaled so that their height becomes L_GAME_RES_HEIGHT.
		/// </summary>
		private static int L_GAME_RES_WIDTH = 800;
		private static int L_GAME_RES_HEIGHT = 600;

		public const float REEL_CRUISINGSPEED = 50f;
		public const float REEL_IDLETIME = 2f;

		/// <summary>
		/// Sizes reelOffsets and reelDisplayMode in init and sets the width of the visible clip
		/// rectangle in renderReel; the other per-reel lists are built as literal five-element
		/// lists.
		/// </summary>
		private const int REEL_COUNT = 5;

		protected float frameCounter = 1;
		protected float cycleCounter = 1;

		// messages
		protected const string MESSAGE_LEVELUP = "levelup";
		protected const string MESSAGE_JACKPOT = "jackpot";
		protected const string MESSAGE_ACHIEVEMENT = "achievement";
		protected const string MESSAGE_CHALLENGE = "challenge";

		// designer thresholds
		protected const int JACKPOT_THRESHOLD = 5;

		private Stage stage;
		private DisplayObjectContainer ui;
		private AudioSource audio;
		protected World world;


		protected int oldState;
		/// <summary>
		/// Changed only inside setState, which also records the previous value in oldState; it
		/// starts at 0 (STATE_INTRO) until init switches it to STATE_LOADING.
		/// </summary>
		protected int state;
		protected int tickCounter;
		/// <summary>
		/// stateCounter is reset to zero by setState and incremented on every tick, while
		/// tickCounter is never reset.
		/// </summary>
		protected int stateCounter;
		/// <summary>
		/// Drives the staged loading in tick: values 0 to 99 call loadGraphics, 100 to 119 call
		/// constructGraphics, and the first tick at 120 calls FinishLoading.
		/// </summary>
		protected int loadCounter;

		/// <summary>
		/// Remaining automatic spins. The idle state counts it down, one spin per entry into idle,
		/// and while it is above zero queued popup messages are held back.
		/// </summary>
		protected int autoSpinCounter;

		protected bool turboMode;

		/// <summary>
		/// currentGameState is replaced by each parsed spin response in STATE_SPINNING, and the one
		/// it replaces is kept in oldGameState.
		/// </summary>
		protected GameState currentGameState;
		protected GameState oldGameState;

		protected Comms comms;
		protected Assets assets;

		/// <summary>
		/// Millisecond timestamp of the last state change, set at the end of setState; timeInState
		/// measures from it.
		/// </summary>
		protected int stateStartTime;

		public int reelCount;
		protected int rows;
		public int gameId;

		protected int selectedBetPerLine;
		protected int selectedBetLines = 25;
		protected int selectedXp;

		protected int selectedBetIdx;
		protected int selectedBetPerLineIdx;

		/// <summary>
		/// Names the open popup: "context_window", "bet_table", "betline_table", "autospin_table",
		/// or null when none is open; updateUI shows tables from it.
		/// </summary>
		private String contextMenuOpen;

		/// <summary>
		/// Millisecond start time for the win counter tweens in updateUI, set by resetWinDisplay
		/// when a spin pays.
		/// </summary>
		protected int winDisplayTime;

		/// <summary>
		/// Zero means the paytable is hidden; otherwise it is the 1-based page number that
		/// updatePayTable switches on.
		/// </summary>
		protected int currentPayTable;

		/// <summary>
		/// The popup being shown now. While it is non-null, displayLastMessage does nothing, so
		/// clearLastMessage must be called before the next queued message can appear.
		/// </summary>
		protected Dictionary<string, object> currentMessage;

		public bool bonusPicked;
		protected bool showingBonusWindow;
		protected bool bonusWindowCreated;
		protected bool displayingFreeSpin;
		/// <summary>
		/// Incremented on each accepted spin press and mixed into getFakeReelIndex, so the filler
		/// symbols above and below the result differ from spin to spin.
		/// </summary>
		protected int sessionSpin = 0;
		/// <summary>
		/// A one-shot speed-up for the current spin, set from the spin button or the Jump input
		/// during SPINUP or SPINNING and cleared again in idle and in STATE_UPDATE_GAME_MODE.
		/// </summary>
		protected bool fastStopPressed;

		// graphics
		protected MovieClip background;
		protected MovieClip freespinBackground;
		protected MovieClip reelItems;
		protected MovieClip winlines;
		protected MovieClip reelOverlay;
		protected MovieClip freespinReelOverlay;
		protected MovieClip reelMask;
		protected MovieClip freeSpinStart;
		protected MovieClip freeSpinEnd;
		protected MovieClip bonusStart;
		protected MovieClip bonusEnd;
		protected MovieClip jackpot;
		protected MovieClip winAnimation;

		/// <summary>
		/// One clip per winlineLayout entry, indexed by line id, which displayWinline adds to the
		/// winlines layer.
		/// </summary>
		protected List<MovieClip> winlineClips;
		/// <summary>
		/// Indexes of the winning lines, ordered by payout from highest to lowest, rebuilt each
		/// time STATE_DISPLAY_WINLINES is entered.
		/// </summary>
		protected List<int> winlineDisplayList;

		protected String winlineMessage;
		/// <summary>
		/// The free spin total already shown, used as the starting value of the incremental win
		/// tween so the counter does not restart from zero on each free spin.
		/// </summary>
		protected int lastFreeSpinWin;

		protected MovieClip bonusBackground;
		protected MovieClip waitingWindow;

		protected MovieClip payTable;

		/// <summary>
		/// When true, the winlines layer is added under the reel overlay; when false, it is added
		/// on top of it (see constructGraphics case 114).
		/// </summary>
		protected bool winlinesBeforeOverlay;

		/// <summary>
		/// Static, so every instance shares it. getSymbolId reads it for rows outside the spin
		/// result, through getFakeReelIndex.
		/// </summary>
		public static int[] fakeReels;

		/// <summary>
		/// winlineLayout[line][column] gives the row of that line on that reel; displayWinline and
		/// getWinlineSymbols walk it column by column.
		/// </summary>
		protected int[][] winlineLayout;
		/// <summary>
		/// cardValues[symbol][matchIndex] holds base payouts that rebuildPaytable multiplies by
		/// selectedBetPerLine.
		/// </summary>
		protected int[][] cardValues;

		public int[] allowedBetLines;
		public int[] allowedBetPerLines;

		protected Dictionary<string, object> symbolCache;
		protected Dictionary<string, object> testSymbolCache;

		protected List<float> reelOffsets;
		protected List<float> reelVelocity;
		protected int[] reelDisplayMode;

		protected List<float> reelStopOffsets;
		protected List<float> reelFakeShift;
		protected List<int> reelState;

		protected int reelOriginX;
		protected int reelOriginY;
		protected int reelWidth;
		protected int reelHeight;

		protected string assetPrefix;
		protected string initalState;

		/// <summary>
		/// Countdown in ticks for the line preview drawn in idle after the line count changes;
		/// handleControls sets it to 180 and clearWinlines zeroes it.
		/// </summary>
		protected int winlineChangeDisplay;
		protected int displayedLine = 0;
		protected int displayedType = 0;

		protected bool reelDisplayModified = false;

		private int symbolHit = 0;
		private int symbolMiss = 0;

		private bool showBetHighlight;

		protected bool winlineOverItems;

		// win value label rendering
		protected int matchValueReel;
		/// <summary>
		/// Length in milliseconds of the animation started on state entry, derived from the frame
		/// count; the transition states wait on it.
		/// </summary>
		protected int currentAnimLength;
		/// <summary>
		/// Counts updateUI calls while the spin button stays held; after more than 30 the autospin
		/// table is requested.
		/// </summary>
		protected int waitTimer;

		/// <summary>
		/// Set after the first comms error, so the fatal error popup opens once and the waiting
		/// popup is not added after it.
		/// </summary>
		private bool critErrorOpen = false;

		private DisplayObjectContainer gameContainer;
		private Dictionary<string, object> animCache;
		protected MovieClip progressWindow;
		private int progressWindowState;
		private int oldIdx;
		private int oldToDisplay;
		private bool displayOnce;
		protected int paytableDisplayIndex;
		private bool fastMode;
		private int lastWinnings;
		private int autoSpins;
		private bool autoplay;
		protected int payTablePageCount;
		private float autoSpinTableTimer;
		private string curButton;
		private bool showAutoSpinTable;

		/// <summary>
		/// Spin counts offered by autospin_table items 0 to 7, in item order; handleControls copies
		/// the chosen entry into autoSpinCounter.
		/// </summary>
		private int[] autoSpinTable = new int[] { 5, 10, 25, 50, 100, 250, 500, 1000 };
		private Dictionary<string, object> publishTable = new Dictionary<string, object>();

		private Action<object> log = library.util.Logger.debug;
		private Action<object> wtf = library.util.Logger.wtf;

		/// <summary>
		/// updateUI eases contextEase toward contextTarget to slide the context window; 10 is the
		/// open position and 171 the closed one.
		/// </summary>
		private int contextTarget = 680;
		private float contextEase = 681f;
		private int betCoins = 99;

		/// <summary>
		/// Stores only the collaborators and the initial state text. Nothing is loaded until init
		/// runs, and tick should not run before init.
		/// </summary>
		public BaseReelGame(Comms comms, World world, string state, Stage stage, AudioSource audio)
		{
			this.comms = comms;

			assets = library.sys.Assets.getInstance();
			this.world = world;
			this.initalState = state;
			this.stage = stage;
			this.audio = audio;

			log("loading in BaseReelGame.cs");
		}

		/// <summary>
		/// Checks the asset library under the game's own domain, assetPrefix.
		/// </summary>
		protected virtual bool hasMovieClip(string name)
		{
			if (!assets.hasMovieclip(name, getDomain()))
			{
				return false;
			}

			return true;
		}

		/// <summary>
		/// A missing asset is logged, but the lookup still goes ahead, so the caller gets whatever
		/// getLibraryMc returns for that name.
		/// </summary>
		protected virtual MovieClip getMovieClip(string name)
		{
			if (!assets.hasMovieclip(name, getDomain()))
			{
				log("missing asset: " + name);
			}

			return assets.getLibraryMc(name, getDomain());
		}

		public String getDomain()
		{
			return assetPrefix;
		}

		/// <summary>
		/// Sets a flag that handleControls clears again when "bet" or "maxbet" is pressed.
		/// </summary>
		public void maxBetChanged() {
			showBetHighlight = true;
		}

		public void setBonusPicked(bool input)
		{
			bonusPicked = input;
		}

		public bool getBonusPicked()
		{
			return bonusPicked;
		}

		/// <summary>
		/// Controls are locked when the next spin is a free spin (those start by themselves), in
		/// every state other than idle and line display, and while a bonus has triggered but has
		/// not been picked.
		/// </summary>
		protected virtual bool controlsDisabled()
		{
			if (currentGameState.getNextMode() == GameState.FREESPIN_MODE)
			{
				return true;
			}

			if (state != STATE_IDLE && state != STATE_DISPLAY_WINLINES)
			{
				return true;
			}

			if (currentGameState.bonusTriggered() && !getBonusPicked())
			{
				return true;
			}

			return false;
		}

		/// <summary>
		/// True for the persistent turbo setting or for a fast stop pressed during the current
		/// spin.
		/// </summary>
		protected virtual bool inTurboMode()
		{
			return turboMode || fastStopPressed;
		}

		/// <summary>
		/// Persists the choice under the key assetPrefix + "_turbo" in TrackingStore.
		/// </summary>
		protected void setTurboMode(bool turbo)
		{
			turboMode = turbo;

			TrackingStore.setBool(assetPrefix + "_turbo", turboMode);
		}

		/// <summary>
		/// Closes any popup and the paytable first, then acts only from idle or line display.
		/// sessionSpin and the start sound happen before the balance check, so a press with too few
		/// coins still shifts the filler symbols.
		/// </summary>
		private void startSpin()
		{
			contextMenuOpen = null;

			hidePayTable();

			if (state == STATE_IDLE || state == STATE_DISPLAY_WINLINES)
			{
				sessionSpin++;

				playSound("spin_start");

				if (getSelectedBet() <= world.getBalance())
				{
					setState(STATE_SPINUP);

					updateXpSelection();
				}
				else
				{
					showOutOfCoins();
				}
			}
		}

		/// <summary>
		/// Hides the reels and overlay so the paytable page replaces them, starting on page 1.
		/// </summary>
		protected virtual void showPayTable()
		{
			currentPayTable = 1;

			reelItems.visible = false;
			reelOverlay.visible = false;

			payTable.visible = true;
		}

		/// <summary>
		/// Game 3 keeps its paytable on screen all the time, so hiding is skipped for it.
		/// </summary>
		protected virtual void hidePayTable()
		{
			if (gameId != 3)
			{
				currentPayTable = 0;

				reelItems.visible = true;
				reelOverlay.visible = true;

				payTable.visible = false;
			}
		}

		/// <summary>
		/// Only reacts in idle. A null button clears the lines unless the line-count preview is
		/// still running. A name such as "markers.wl_7" shows line index 6 with zero matches, which
		/// draws only the line clip; a suffix that is not numeric makes Convert.ToInt32 throw.
		/// </summary>
		public void buttonHover(String buttonName, String window)
		{
			if (state == STATE_IDLE)
			{
				if (buttonName == null && this.winlineChangeDisplay <= 0)
				{
					this.clearWinlines();
				}
				else if (buttonName == null)
				{
					return;
				}

				else if (buttonName.IndexOf("markers.wl_") == 0)
				{
					var wl = buttonName.Substring("markers.wl_".Length);
					int wlNum = Convert.ToInt32(wl);

					this.clearWinlines();
					this.displayWinline(wlNum - 1, 0);
					this.log(wl + wlNum);
				}
			}
		}

		/// <summary>
		/// Delegates to world.tweenCoinDisplay, counting from startValue toward total as time runs
		/// from 0 to animLen.
		/// </summary>
		protected virtual String getIncrementalWinDisplay(int total, int startValue, int time, int animLen = 5000)
		{
			return world.tweenCoinDisplay(total, time, animLen, startValue);
		}

		protected virtual String getWinDisplay(int total, int time, int animLen = 5000)
		{
			return world.tweenCoinDisplay(total, time, animLen, 0);
		}

		/// <summary>
		/// In free spins the tween starts from the free spin total so far; otherwise it starts from
		/// zero. The timestamp restarts the counter animation.
		/// </summary>
		protected virtual void resetWinDisplay()
		{
			if (currentGameState.getMode() == GameState.FREESPIN_MODE)
			{
				lastFreeSpinWin = currentGameState.getFreeSpinWin();
			}
			else
			{
				lastFreeSpinWin = 0;
			}

			log("resetting win display anim " + winDisplayTime);
			winDisplayTime = (int)PDTime.getTime(PDTime.TIME_MILLISECONDS);
		}

		protected virtual String getBalanceText()
		{
			return "Balance: " + world.getBalanceDisplay(true, false);
		}

		protected virtual String getBetPerlineText()
		{
			return "Bet Per Line: " + world.getCoinDisplay(selectedBetPerLine, false);
		}

		/// <summary>
		/// idx must be a valid index into allowedBetLines. The choice is persisted, and the XP per
		/// spin is recomputed because it depends on the total bet.
		/// </summary>
		protected virtual void setBetLineIndex(int idx)
		{
			selectedBetLines = allowedBetLines[idx];

			TrackingStore.setCounter(assetPrefix + "_selectedlines", selectedBetLines);

			updateXpSelection();
		}

		/// <summary>
		/// idx must be a valid index into allowedBetPerLines; the value is persisted under the key
		/// assetPrefix + "_selectedbpl".
		/// </summary>
		protected virtual void setBetAmountIndex(int idx)
		{
			selectedBetPerLine = allowedBetPerLines[idx];

			TrackingStore.setCounter(assetPrefix + "_selectedbpl", selectedBetPerLine);

			updateXpSelection();
		}

		protected virtual int maxSelectableBetLinesIndex()
		{
			return allowedBetLines.Length - 1;
		}

		/// <summary>
		/// The highest bet-per-line index allowed, limited by the world's max bet index. For
		/// example, with 10 entries and a world maximum of 4, it returns 4.
		/// </summary>
		protected virtual int maxSelectableBetIndex()
		{
			int maxIdx = allowedBetPerLines.Length - 1;
			if (maxIdx > world.getMaxBetIndex())
			{
				maxIdx = world.getMaxBetIndex();
			}

			if (maxIdx > allowedBetPerLines.Length - 1) {
				maxIdx = allowedBetPerLines.Length - 1;
			}

			return maxIdx;
		}

		/// <summary>
		/// Finds the array positions of the current selections, falling back to index 0 when a
		/// value is not listed. XP is the total bet divided by 1000, clamped to 1..500: for
		/// example, 100 per line × 25 lines = 2500, which gives 2 XP.
		/// </summary>
		protected virtual void updateXpSelection()
		{
			selectedBetIdx = 0;
			for (var i = 0; i < allowedBetLines.Length; i++) {
				if (selectedBetLines == allowedBetLines[i]) {
					selectedBetIdx = i;
					break;
				}
			}

			selectedBetPerLineIdx = 0;
			for (var i = 0; i < allowedBetPerLines.Length; i++) {
				if (selectedBetPerLine == allowedBetPerLines[i]) {
					selectedBetPerLineIdx = i;
					break;
				}
			}

			var xpBet = (allowedBetPerLines[selectedBetPerLineIdx] * allowedBetLines[selectedBetIdx]);
			selectedXp = xpBet / 1000;
			if (selectedXp < 1) {
				selectedXp = 1;
			}
			if (selectedXp > 500) {
				selectedXp = 500;
			}

			log("xp per spin is now " + selectedXp);
		}

		protected virtual int getSelectedBet()
		{
			return selectedBetPerLine * selectedBetLines;
		}

		/// <summary>
		/// Finds the largest affordable bet in two passes and keeps whichever gives the larger
		/// total. With lines {1,10,25}, per-line bets {1,5,10} and a balance of 60, pass one (most
		/// lines first) gives 25×1=25, pass two (highest per-line bet first) gives 1×10=10, so 25
		/// lines at 1 is kept. If nothing fits, the selection stays unchanged.
		/// </summary>
		protected virtual void calculateMaxBet()
		{
			int playerBalance = world.getBalance();
			bool foundGoodValue = false;
			int bestBpl = 0;
			int bestBetLines = 0;

			for (var z = maxSelectableBetLinesIndex(); z >= 0; z--)
			{
				bestBetLines = allowedBetLines[z];

				for (var i = maxSelectableBetIndex(); i >= 0; i--)
				{
					bestBpl = allowedBetPerLines[i];

					if (bestBpl * bestBetLines <= playerBalance)
					{
						foundGoodValue = true;
						break;
					}
				}

				if (foundGoodValue)
				{
					break;
				}
			}

			// The second pass tries the highest per-line bet first, then the most lines that still
			// fit under the balance.
			if (foundGoodValue)
			{
				bool foundBetterValue = false;
				int bestBplPrime = 0;
				int bestBetLinesPrime = 0;

				for (var i = maxSelectableBetIndex(); i >= 0; i--)
				{
					bestBplPrime = allowedBetPerLines[i];

					for (var z = maxSelectableBetLinesIndex(); z >= 0; z--)
					{
						bestBetLinesPrime = allowedBetLines[z];

						if (bestBplPrime * bestBetLinesPrime <= playerBalance)
						{
							foundBetterValue = true;
							break;
						}
					}

					if (foundBetterValue)
					{
						break;
					}
				}

				if (foundBetterValue)
				{
					// Only a strictly larger total replaces the first pass result, so on a tie the
					// choice with more lines wins.
					if (bestBplPrime * bestBetLinesPrime > bestBpl * bestBetLines)
					{
						bestBetLines = bestBetLinesPrime;
						bestBpl = bestBplPrime;
					}
				}
			}

			if (foundGoodValue)
			{
				selectedBetLines = bestBetLines;
				selectedBetPerLine = bestBpl;

				TrackingStore.setCounter(assetPrefix + "_selectedlines", selectedBetLines);
				TrackingStore.setCounter(assetPrefix + "_selectedbpl", selectedBetPerLine);

				updateXpSelection();
			}
		}

		public int demoSpins()
		{
			return 0;
		}

		/// <summary>
		/// Each entry is [line index, win]; the comparer negates CompareTo, so the biggest wins
		/// come first.
		/// </summary>
		protected virtual System.Collections.Generic.List<System.Collections.Generic.List<int>> sortWinlines(System.Collections.Generic.List<System.Collections.Generic.List<int>> windata)
		{
			windata.Sort((List<int> a, List<int> b) =>
			{
				return -1 * a[1].CompareTo(b[1]);
			});

			return windata;
		}

		/// <summary>
		/// Records the previous state, resets stateCounter and the state timer, and runs the entry
		/// work for the new state. Free spin banners are hidden on every change.
		/// </summary>
		public void setState(int newState)
		{

			GameHandler.errorLocation = "BaseReelGame.setState";

			// A request for the current state returns here without any state change.
			if (newState == state)
			{
				return;
			}

			// STATE_NAMES is indexed by both the old and the new state, so any value outside 0..20
			// throws here.
			log("changing state from " + STATE_NAMES[state] + " to " + STATE_NAMES[newState]);
			GameHandler.errorLocation = "BaseReelGame.setState.from." + STATE_NAMES[state] + ".to." + STATE_NAMES[newState];

			if (freeSpinStart != null)
			{
				freeSpinStart.visible = false;
			}

			if (freeSpinEnd != null)
			{
				freeSpinEnd.visible = false;
			}

			oldState = state;
			state = newState;
			stateCounter = 0;

			switch (state)
			{
				// Entering a spin: challenge counters go up (wager only for paid spins, scaled by
				// 100), the bonus pick flag resets, lines are cleared, and each reel's filler
				// shift goes back to zero.
				case STATE_SPINUP:
					if (currentGameState.getNextMode() != GameState.FREESPIN_MODE) {
						updateChallenge("wager", getSelectedBet() / 100);
					}
					updateChallenge("spins", 1);
					if (turboMode) {
						updateChallenge("fastspin", 1);
					}
					setBonusPicked(false);
					reelMask.visible = false;
					clearWinlines();
					for (var i = 0; i < this.reelFakeShift.Count; i++)
					{
						this.reelFakeShift[i] = 0;
					}
					break;

				case STATE_DISPLAY_SPAGETTI:
					if (this.winAnimation != null) {
						this.winAnimation.visible = true;
						this.winAnimation.gotoAndPlay(1);
					}
					break;

				// Builds the ordered list of winning lines from the current state. displayedLine
				// -1 makes the first line display draw even if that line was shown before.
				case STATE_DISPLAY_WINLINES:
					displayedLine = -1;
					winlineDisplayList = new System.Collections.Generic.List<int>();
					var windat = new System.Collections.Generic.List<System.Collections.Generic.List<int>>();
					// Takes the winnings for the board being shown (free spin or base) as a list
					// with one payout per line index.
					var activewl = System.Linq.Enumerable.ToList(currentGameState.getWinnings(displayingFreeSpin));
					if (activewl != null)
					{
						for (var i = 0; i < activewl.Count; i++)
						{
							if (activewl[i] > 0)
							{
								var item = new System.Collections.Generic.List<int>();
								item.Add(i);
								item.Add(activewl[i]);
								windat.Add(item);
							}
						}
					}

					windat = sortWinlines(windat);

					for (var i = 0; i < windat.Count; i++)
					{
						winlineDisplayList.Add(windat[i][0]);
					}
					break;

				case STATE_DISPLAY_JACKPOT:
					updateChallenge(MESSAGE_JACKPOT, 1);
					playSound(MESSAGE_JACKPOT);
					jackpot.visible = true;
					jackpot.gotoAndPlay(1);
					// Converts frames to milliseconds at about 16.666 ms per frame: 120 frames
					// gives (int)1999.92 = 1999 ms.
					currentAnimLength = (int)(jackpot.totalFrames * 16.666);
					log("jackpot anim Length is " + currentAnimLength);
					break;


				case STATE_ENTER_FREESPIN:
					updateChallenge("freespin", 1);
					playSound("freespin_start");
					freeSpinStart.visible = true;
					// Moves the banner to child index 4 on the stage so it sits above the game
					// layers.
					stage.setChildIndex(freeSpinStart,4);
					freeSpinStart.gotoAndPlay(1);
					currentAnimLength = (int)(freeSpinStart.totalFrames * 16.666);
					log("enter freespin anim Length is " + currentAnimLength);
					break;

				case STATE_EXIT_FREESPIN:
					playSound("freespin_end");
					freeSpinEnd.visible = true;
					stage.setChildIndex(freeSpinEnd,4);
					freeSpinEnd.gotoAndPlay(1);
					currentAnimLength = (int)(freeSpinEnd.totalFrames * 16.666);
					log("exit freespin anim Length is " + currentAnimLength);
					break;

				case STATE_ENTER_BONUS:
					playSound("bonus_start");
					autoSpinCounter = 0;
					clearWinlines();
					bonusWindowCreated = false;
					bonusStart.visible = true;
					stage.setChildIndex(bonusStart,4);
					bonusStart.gotoAndPlay(1);
					currentAnimLength = (int)(bonusStart.totalFrames * 16.666);
					log("enter bonus anim Length is " + currentAnimLength);
					break;

				// The bonus start banner is hidden once picking starts.
				case STATE_BONUS_PICK:
					bonusStart.visible = false;
					break;

				case STATE_EXIT_BONUS:
					updateChallenge("pickme", 1);
					playSound("bonus_end");
					bonusEnd.visible = true;
					stage.setChildIndex(bonusEnd,4);
					bonusEnd.gotoAndPlay(1);
					currentAnimLength = (int)(bonusEnd.totalFrames * 16.666);
					log("exit bonus anim Length is " + currentAnimLength);
					break;
			}

			// Set after the entry work, so timeInState counts from the moment the new state was
			// fully set up.
			stateStartTime = (int)PDTime.getTime(PDTime.TIME_MILLISECONDS);
		}

		protected virtual int timeInState()
		{
			return (int)PDTime.getTime(PDTime.TIME_MILLISECONDS) - stateStartTime;
		}

		/// <summary>
		/// Decides whether a state's timed part is over. States not listed here return true, so
		/// they may move on during their first tick.
		/// </summary>
		protected virtual bool stateWaitOver()
		{
			switch (state)
			{
				case STATE_DISPLAY_JACKPOT:
					return timeInState() > 5000;
				case STATE_ENTER_BONUS:
					// Opens the bonus window once, after the entry animation ends;
					// showingBonusWindow keeps it from opening again on later ticks.
					if (timeInState() > currentAnimLength && !showingBonusWindow) {
						world.createBonusWindow(getDomain());
						showingBonusWindow = true;
					}
					return timeInState() > currentAnimLength;
				case STATE_EXIT_BONUS:
					// When this closes the bonus window and calls setState(STATE_IDLE), the timer
					// restarts, so the value returned below is measured from that new idle start.
					if (timeInState() > currentAnimLength && showingBonusWindow) {
						world.clearBonusWindow();
						bonusEnd.visible = false;
						publishGameWinAction("bonus_end", currentGameState.getBonusWin(), 0);
						setState(STATE_IDLE);
						showingBonusWindow = false;
					}
					return timeInState() > currentAnimLength;
				case STATE_ENTER_FREESPIN:
					return timeInState() > currentAnimLength;
				case STATE_EXIT_FREESPIN:
					return timeInState() > currentAnimLength;
			}

			return true;
		}

		public int getState()
		{
			return state;
		}

		protected virtual int getSubMode()
		{
			return 3;
		}

		/// <summary>
		/// Sends game, mode, bet per line, line count, balance and the sub mode; the reply is read
		/// by updateGameState.
		/// </summary>
		protected virtual void sendSpinCall()
		{
			comms.spin(gameId, world.getGameMode(), selectedBetPerLine, selectedBetLines, world.getBalance(), getSubMode());
		}

		/// <summary>
		/// Returns null while the request is still in flight or when it brought no response,
		/// which keeps the spinning state waiting. Once done it builds a fresh GameState and, for
		/// a spin reply, loads it from response["message"] and stores the same text with the world.
		/// </summary>
		protected virtual GameState updateGameState()
		{
			GameHandler.errorLocation = "BaseReelGame.updateGameState.start";

			if (comms.working())
			{
				return null;
			}

			GameHandler.errorLocation = "BaseReelGame.updateGameState.readresult";
			var response = comms.getResponse();

			GameHandler.errorLocation = "BaseReelGame.updateGameState.errcheck";

			// An error opens a fatal popup once, but the code still goes on to check the response
			// below.
			var error = comms.getError();
			if (error != null && !critErrorOpen) {

				world.loadMessageWindow("The Application has hit an Error and must close!", true, "Quit");

				critErrorOpen = true;
			}

			if (response == null)
			{
				wtf("Comms result was null");
				return null;
			}

			GameHandler.errorLocation = "BaseReelGame.updateGameState.loadresponse";

			GameHandler.errorLocation = "BaseReelGame.updateGameState.createnewstate";
			GameState newState = new GameState(gameId);

			GameHandler.errorLocation = "BaseReelGame.updateGameState.loadstate";
			// A reply to any other call still yields a new GameState that has not been loaded.
			if (comms.getLastCall() == "spin")
			{
				GameHandler.errorLocation = "BaseReelGame.updateGameState.loadresult";
				newState.load(response["message"].ToString());
				GameHandler.errorLocation = "BaseReelGame.updateGameState.setgamestate";
				world.setGameState(getDomain(), response["message"].ToString());
			}

			GameHandler.errorLocation = "BaseReelGame.updateGameState.end";

			return newState;
		}

		/// <summary>
		/// Loads the saved state text, falling back to a fresh GameState when parsing throws. It
		/// then creates the per-reel lists only if they are still null and enters the loading
		/// state.
		/// </summary>
		public void init()
		{
			GameHandler.errorLocation = "BaseReelGame.init.start";

			try {
				currentGameState = new GameState(gameId);
				currentGameState.load(initalState);
			}
			catch (Exception)
			{
				wtf("state data is unparseable, using default ");
				currentGameState = new GameState(gameId);
			}

			GameHandler.errorLocation = "BaseReelGame.init.loadreels";
			// Every reel starts with offset 0, because 0f * i is always zero.
			if (reelOffsets == null)
			{
				reelOffsets = new List<float>();
				for (int i = 0; i < REEL_COUNT; i++)
				{
					reelOffsets.Add(0f * i);
				}
			}

			if (reelVelocity == null)
			{
				reelVelocity = new List<float> { 1, 1, 1, 1, 1 };
			}

			if (reelDisplayMode == null)
			{
				reelDisplayMode = new int[REEL_COUNT];
			}

			if (reelState == null)
			{
				reelState = new List<int> { 0, 0, 0, 0, 0 };
			}

			if (reelFakeShift == null)
			{
				reelFakeShift = new List<float>() { 0, 0, 0, 0, 0 };
			}

			setState(STATE_LOADING);
		}

		/// <summary>
		/// Called once per tick while loadCounter is below 100. Only the multiples of 6 from 0 to
		/// 48 do work, which spreads the asset fetches over separate frames.
		/// </summary>
		protected virtual void loadGraphics()
		{
			GameHandler.errorLocation = "BaseReelGame.init.loadGraphics";

			switch (this.loadCounter)
			{
				case 0:
					background = getMovieClip("background");
					break;
				// Loads the normal background as the free spin background first, so a game without
				// its own free spin art still has a clip; case 18 replaces it when one exists.
				case 6:
					freespinBackground = getMovieClip("background");
					break;
				case 12:
					reelOverlay = getMovieClip("reeloverlay");
					break;
				case 18:
					// Game 2 skips all free spin art. Games without a "freespin_reeloverlay" reuse
					// the normal overlay.
					if (this.gameId != 2)
					{
						if (hasMovieClip("freespin_background"))
						{
							freespinBackground = getMovieClip("freespin_background");
						}
						if (hasMovieClip("freespin_reeloverlay"))
						{
							freespinReelOverlay = getMovieClip("freespin_reeloverlay");
						}
						else
						{
							freespinReelOverlay = getMovieClip("reeloverlay");
						}
						if (hasMovieClip("freespin_start"))
						{
							freeSpinStart = getMovieClip("freespin_start");
							freeSpinStart.gotoAndStop(1);
						}
						if (hasMovieClip("freespin_end"))
						{
							freeSpinEnd = getMovieClip("freespin_end");
							freeSpinEnd.gotoAndStop(1);
						}
					}
					break;
				case 24:
					payTable = getMovieClip("paytable");
					constructPayTable();
					break;
				case 30:
					if (this.gameId == 3)
					{
						if (hasMovieClip("win_animation"))
						{
							winAnimation = getMovieClip("win_animation");
							winAnimation.gotoAndStop(1);
							winAnimation.visible = false;
						}
					}
					break;
				case 36:
					// Only games 2, 4 and 5 get bonus banners. A missing banner becomes an empty
					// MovieClip, so the later gotoAndStop and visibility calls still have an
					// object.
					if (this.gameId == 2 || this.gameId == 4 || this.gameId == 5)
					{
						if (hasMovieClip("bonus_start"))
						{
							bonusStart = getMovieClip("bonus_start");
						}
						else
						{
							bonusStart = new MovieClip();
						}
						if (hasMovieClip("bonus_end"))
						{
							bonusEnd = getMovieClip("bonus_end");
						}
						else
						{
							bonusEnd = new MovieClip();
						}
						bonusStart.gotoAndStop(1);
						bonusEnd.gotoAndStop(1);
					}
					break;
				case 42:
					jackpot = getMovieClip("jackpot");
					jackpot.gotoAndStop(1);
					break;
				case 48:
					reelMask = getMovieClip("reel_mask");
					break;
			}
		}

		/// <summary>
		/// Runs for loadCounter 100 to 119, but only 111 to 119 do work. The order of addChild
		/// calls sets the drawing order: background, then the game container holding free spin
		/// background, reels, mask, overlay and lines, then the banners on the stage.
		/// </summary>
		protected virtual void constructGraphics()
		{
			switch (this.loadCounter) {
				case 111:
					GameHandler.errorLocation = "BaseReelGame.init.constructGraphics";
					gameContainer = new DisplayObjectContainer();

					background.visible = false;
					stage.addChild(background);
					stage.addChild(gameContainer);

					reelItems = new MovieClip();
					winlines = new MovieClip();
					break;
				case 112:
					// Scales each background so that its height becomes 600; for example, a height
					// of 300 gives a factor of 2. The normal background is then centred on x =
					// 380.
					var scaleFactor = L_GAME_RES_HEIGHT / (float)background.height;

					background.scaleX = scaleFactor;
					background.scaleY = scaleFactor;
					background.x = 380f - (background.width / 2);
					scaleFactor = L_GAME_RES_HEIGHT / (float)freespinBackground.height;

					freespinBackground.scaleX = scaleFactor;
					freespinBackground.scaleY = scaleFactor;
					freespinBackground.x = -(freespinBackground.width / 2);
					break;
				case 113:
					if (this.gameId != 2 && freespinBackground != null)
					{
						gameContainer.addChild(freespinBackground);
						freespinBackground.visible = false;
					}
					gameContainer.addChild(reelItems);
					gameContainer.addChild(reelMask);
					reelMask.visible = false;
					break;
				case 114:
					// Decides whether the win lines sit under or over the reel overlay.
					if (this.winlinesBeforeOverlay)
					{
						gameContainer.addChild(winlines);
					}
					gameContainer.addChild(reelOverlay);
					reelOverlay.visible = false;
					if (this.gameId != 2 && freespinReelOverlay != null)
					{
						gameContainer.addChild(freespinReelOverlay);
						freespinReelOverlay.visible = false;
					}
					if (!winlinesBeforeOverlay)
					{
						gameContainer.addChild(winlines);
					}
					break;
				case 116:
					if (this.gameId != 2)
					{
						if (freeSpinStart != null)
						{
							stage.addChild(freeSpinStart);
							freeSpinStart.visible = false;
						}
						if (freeSpinEnd != null)
						{
							stage.addChild(freeSpinEnd);
							freeSpinEnd.visible = false;
						}
					}

					stage.addChild(jackpot);
					jackpot.visible = false;

					if (bonusStart != null)
					{
						stage.addChild(bonusStart);
						bonusStart.visible = false;
					}

					if (bonusEnd != null)
					{
						stage.addChild(bonusEnd);
						bonusEnd.visible = false;
					}

					if (winAnimation != null)
					{
						stage.addChild(winAnimation);
					}

					break;
				case 117:
					if (this.gameId == 2)
					{
						winlineClips = new List<MovieClip>();

						if (this.winlineLayout != null)
						{
							for (int i = 0; i < this.winlineLayout.Length; i++)
							{
								var winlineClip = new MovieClip();
								if (i + 1 == 14 && hasMovieClip("winline_" + (i + 1)))
								{
									winlineClip = getMovieClip("winline_" + (i + 1));
									winlineClip.name = "winline_" + (i + 1);
								}

								winlineClips.Add(winlineClip);
							}
						}
					}
					else
					{
						winlineClips = new List<MovieClip>();
						if (this.winlineLayout != null)
						{
							for (int i = 0; i < this.winlineLayout.Length; i++)
							{

								MovieClip clipz;
								if (hasMovieClip("winline_" + (i + 1)))
								{
									clipz = getMovieClip("winline_" + (i + 1));
									clipz.name = "winline_" + (i + 1);
								}
								else
								{
									clipz = new MovieClip();
								}

								winlineClips.Add(clipz);
							}
						}
					}
					break;
				case 118:
					if (payTable != null)
					{
						gameContainer.addChild(payTable);
						if (gameId == 3)
						{
							currentPayTable = 1;
						}
						payTable.visible = false;
					}
					break;
				case 119:
					// Sends the shared loading bar to frame 101.
					world.loadingProgress.gotoAndStop(101);
					break;
			}
		}

		/// <summary>
		/// Reached on the first tick with loadCounter at 120. Switching to idle here ends the
		/// loading state, so it runs once.
		/// </summary>
		protected virtual void FinishLoading()
		{
			world.setScreenResolution(L_GAME_RES_WIDTH, L_GAME_RES_HEIGHT, true);

			world.createWindow("controls", false, "ui-mainv2", "prefabs/");

			background.visible = true;
			reelOverlay.visible = true;

			if (this.gameId == 3)
			{
				payTable.visible = true;
			}

			// Game 4 gets a small fixed offset of the background and stage, followed by a bounds
			// refresh.
			if (this.gameId == 4)
			{
				this.background.y += 4;
				this.stage.y -= 2;
				stage.updateBounds();
			}

			setState(STATE_IDLE);
		}

		/// <summary>
		/// True for an empty list, since no reel can differ.
		/// </summary>
		protected virtual bool allReelsInState(int state)
		{
			for (int i = 0; i < this.reelState.Count; i++)
			{
				if (this.reelState[i] != state)
				{
					return false;
				}
			}

			return true;
		}

		/// <summary>
		/// Returns early when all reels already share the state. Switching to stopping snaps any
		/// reel with a non-zero offset back to 0.
		/// </summary>
		protected virtual void setAllReelState(int state)
		{
			if (allReelsInState(state))
			{
				return;
			}

			for (int i = 0; i < this.reelState.Count; i++)
			{
				this.reelState[i] = state;

				bool moving = false;
				if (i < this.reelOffsets.Count && this.reelOffsets[i] != 0)
				{
					moving = true;
				}


				if (state == REEL_STATE_STOPPING)
				{
					if (moving)
					{
						this.reelOffsets[i] = 0;
					}
				}
			}
		}

		/// <summary>
		/// Returns the smallest absolute velocity truncated to int, or int.MaxValue when there are
		/// no reels.
		/// </summary>
		protected virtual int getSlowestReelVelocity()
		{
			int slowest = int.MaxValue;

			for (int i = 0; i < this.reelVelocity.Count; i++)
			{
				if (Mathf.Abs(this.reelVelocity[i]) < slowest)
				{
					slowest = (int)Mathf.Abs(this.reelVelocity[i]);
				}
			}

			return slowest;
		}

		/// <summary>
		/// A reel counts as stopped when its offset is exactly zero; paint uses this before drawing
		/// the bonus display.
		/// </summary>
		protected virtual bool allReelsStopped()
		{
			for (int i = 0; i < this.reelOffsets.Count; i++)
			{
				if (this.reelOffsets[i] != 0)
				{
					return false;
				}
			}

			return true;
		}

		/// <summary>
		/// Ignores the time and ramp and always returns maxVelocity.
		/// </summary>
		protected virtual int getRampUpVelocity(int time, int maxVelocity, int rampUpTime)
		{
			return maxVelocity;
		}

		/// <summary>
		/// Rows inside the result column read the real symbol; rows above or below the result come
		/// from fakeReels, so a scrolling reel shows filler.
		/// </summary>
		protected virtual int getSymbolId(object[] items, int columnId, int rowId)
		{
			int[] column = (int[])items[columnId];
			int id = 0;

			if (rowId >= 0 && rowId < column.Length)
			{
				id = column[rowId];
			}
			else
			{
				// A negative fake index is logged and replaced by 0.
				int fakeIdx = getFakeReelIndex(columnId, rowId);

				if (fakeIdx < 0)
				{
					log("IDX: " + fakeIdx);
					fakeIdx = 0;
				}

				id = fakeReels[fakeIdx];
			}

			return id;
		}

		/// <summary>
		/// Mixes the row, the column, sessionSpin and the reel's fake shift into a position in
		/// fakeReels. For example, row -1, column 2, sessionSpin 3, shift 0 and 100 entries give 1
		/// + 5×1337 = 6686, and 6686 % 100 - 1 = 85.
		/// </summary>
		protected virtual int getFakeReelIndex(int columnId, int rowId)
		{
			int idx = Mathf.Abs(rowId) + ((columnId + this.sessionSpin) * 1337);
			int totalFakeReel = fakeReels.Length;

			// The fake shift is measured in pixels, so dividing by reelHeight turns it into whole
			// symbols.
			idx += (int)(this.reelFakeShift[columnId] / reelHeight);

			while (idx < 0)
			{
				idx += totalFakeReel;
			}

			if (idx < 0)
			{
				idx = -idx;
			}

			if (idx <= 0)
			{
				idx = 1;
			}

			// When idx is a multiple of the length, the result is -1, and the sign flip turns it
			// into 1.
			int result = idx % totalFakeReel - 1;
			if (result < 0)
			{
				result *= -1;
			}

			return result;
		}

		/// <summary>
		/// Passes the source clip through unchanged; getSymbolGraphic stores whatever this returns
		/// in its cache.
		/// </summary>
		protected virtual MovieClip getBakedMovieClip(string key, MovieClip src, bool animated)
		{
			return src;
		}

		/// <summary>
		/// Only the static mode is cached and returned here; any other mode gets a fresh fixed
		/// static symbol clip.
		/// </summary>
		protected MovieClip testGetSymbolGraphic(int columnId, int rowId, int id, int mode)
		{
			if (this.testSymbolCache == null)
			{
				this.testSymbolCache = new Dictionary<string, object>();
			}

			StringBuilder builder = new StringBuilder();
			builder.Append(columnId);
			builder.Append(rowId);
			builder.Append(id);
			builder.Append(mode);

			var key = builder.ToString();

			if (this.testSymbolCache.ContainsKey(key) && this.testSymbolCache[key] != null)
			{
				return (MovieClip)testSymbolCache[key];
			}

			// set the default
			string symbolName = "symbol_" + id + "_static";

			var symbol = new MovieClip();

			switch (mode)
			{
				case SYMBOL_MODE_STATIC:
					symbol = getMovieClip(symbolName);
					symbol.name = symbolName;
					this.testSymbolCache[key] = symbol;
					return symbol;
			}

			return getMovieClip("symbol_9_static");
		}

		/// <summary>
		/// Returns a cached clip keyed on column, row, symbol id and mode, building it on a miss.
		/// Because the same cached object comes back, a clip used twice is moved rather than copied
		/// when it is added to a display list.
		/// </summary>
		protected virtual DisplayObject getSymbolGraphic(int columnId, int rowId, int id, int mode)
		{
			if (symbolCache == null)
			{
				symbolCache = new Dictionary<string, object>();
			}

			StringBuilder builder = new StringBuilder();
			builder.Append(columnId);
			builder.Append(rowId);
			builder.Append(id);
			builder.Append(mode);

			var key = builder.ToString();

			MovieClip output;

			// A key that is present but stored as null counts as a miss and gets rebuilt.
			if ((this.symbolCache.ContainsKey(key) && this.symbolCache[key] == null) || !this.symbolCache.ContainsKey(key))
			{
				symbolMiss++;

				// set the default
				string symbolName = "symbol_" + id + "_static";

				output = new MovieClip();
				switch (mode)
				{
					// The blurred version stacks two copies of the static clip in one container
					// and passes it through getBakedMovieClip.
					case SYMBOL_MODE_BLURRED:
						var lilSwf = getMovieClip(symbolName);
						var lilSwf2 = getMovieClip(symbolName);
						output.addChild(lilSwf);
						output.addChild(lilSwf2);

						this.symbolCache[key] = getBakedMovieClip(id + "_" + mode, output, false);
						break;
					// Static clips are cached and returned right away, without the restart step
					// below.
					case SYMBOL_MODE_STATIC:
						output = getMovieClip(symbolName);
						output.name = symbolName;
						this.symbolCache[key] = output;
						return output;
					case SYMBOL_MODE_ANIMATED:
						symbolName = "symbol_" + id;
						output = getMovieClip(symbolName);
						output.name = symbolName;
						this.symbolCache[key] = getBakedMovieClip(id + "_" + mode, output, true);
						break;
				}
			}
			else
			{
				symbolHit++;
			}

			output = (MovieClip)symbolCache[key];
			// Animated clips are restarted on every fetch: at frame 2 if they have more frames, or
			// held on frame 1 if they have only one.
			if (mode == SYMBOL_MODE_ANIMATED && output != null)
			{
				if (output.totalFrames == 1)
				{
					output.gotoAndStop(1);
				}
				else
				{
					output.gotoAndPlay(2);
				}
			}

			// When the mode matches none of the cases, nothing is stored, so this logs and returns
			// null.
			if (symbolCache.ContainsKey(key))
			{
				return (DisplayObject)symbolCache[key];
			}
			else
			{
				log("we don't have key: " + key);
			}
			return null;
		}

		protected virtual bool isBlankSymbol(int symbolId)
		{
			return false;
		}

		/// <summary>
		/// Places the symbols for one column, from one slot above to one slot below the loop range,
		/// moving down by itemHeight + gap per slot. toSkip and missingSize come from the scroll
		/// offset.
		/// </summary>
		protected void renderReel(int columnId, int[][] items, int mode, int xp, int yp, float yOffset, int yGap = 0)
		{
			int itemHeight = 0;
			var gap = yGap * SCALEFACTOR;

			var overflow = 1;
			var toSkip = (int)(yOffset / (int)(itemHeight + gap)) * -1;
			var missingSize = (int)yOffset % (int)(itemHeight + gap);
			var spawnPos = yp + missingSize - (overflow * (itemHeight + gap));


			// cull the stuff I can't see
			var viewableSize = new Rect(reelOriginX, reelOriginY, reelWidth * SCALEFACTOR * REEL_COUNT, reelHeight * 3);
			reelItems.clipRect = viewableSize;

			// With overflow 1 the loop runs from -1 to items.Length, which is items.Length + 2
			// passes; for a length of 5 that is 7 slots.
			for (var i = -overflow; i < items.Length + overflow + 1; i++)
			{
				var currentSymbol = i + toSkip;
				var id = getSymbolId(items, columnId, currentSymbol);
				var symbol = getSymbolGraphic(columnId, i, id, SYMBOL_MODE_STATIC);
				if (symbol != null)
				{
					// A cached symbol is only added if it is not already a child, then
					// repositioned; this is why the same clip object is reused across frames.
					if (this.reelItems.getChildIndex(symbol) == -1)
					{
						this.reelItems.addChild(symbol);
					}
					symbol.visible = true;
					symbol.x = xp;
					symbol.y = (int)spawnPos;
					symbol.scaleX = SCALEFACTOR;
					symbol.scaleY = SCALEFACTOR;
				}

				spawnPos += itemHeight + gap;
			}
		}

		// win handler code
		protected virtual void showOutOfCoins()
		{
			// Plays the out-of-coins sound and opens the shared popup; callers stop the spin or
			// autospins themselves.
			log("out of coins!");
			playSound("outofcoins");
			world.createWindow("popup_outofcoins", false, "ui-mainv2", "prefabs/");
		}

		/// <summary>
		/// Replaces any progress popup that is showing and fills it from the challenge data. The
		/// bar frame is the progress fraction × 100, so 0.5 shows frame 50. The fade sequence then
		/// runs in, hold, out, remove.
		/// </summary>
		protected void notifyProgress(string type)
		{
			killProgressWindow();
			progressWindowState = 1;
			progressWindow = assets.getLibraryMc("popup_progress", "ui-mainv2");


			progressWindow.scaleX = 0.8f;
			progressWindow.scaleY = 0.8f;

			var obj = world.getChallengeInfo(type, gameId);
			var rank = world.getChallengeRank(type, gameId);
			var val = world.getChallengeValue(type, gameId);
			var thres = world.getChallengeThreshold(type, gameId, rank + 1);

			// A title of "#" cancels the popup before anything is added to the stage.
			String title = (String)obj["title"];
			if (title == "#")
			{
				progressWindowState = 0;
				progressWindow = null;
				return;
			}

			TextField challengeCasted = (TextField)progressWindow.getChildByName("challengename");
			challengeCasted.text = title;

			TextField progressCasted = (TextField)progressWindow.getChildByName("progress");

			progressCasted.text = "rank " + (rank + 1) + " - " + TextUtils.formatInt(val) + " / " + TextUtils.formatInt(thres);

			var progressValue = (int)(world.getChallengeProgress(type, gameId) * 100);
			MovieClip progressBar = (MovieClip)progressWindow.getChildByName("progressbar");
			progressBar.gotoAndStop(progressValue);

			stage.addChild(progressWindow);
			progressWindowIn();
			log("queuing progress notification");
		}

		/// <summary>
		/// State 2 is the half-second fade in; when it completes, progressWindowOut starts.
		/// </summary>
		private void progressWindowIn()
		{
			progressWindowState = 2;
			var time = 0.5f;

			progressWindow.alpha = 0;

			Hashtable obj = new Hashtable();
			obj.Add("alpha", 1);
			obj.Add("delay", 0);
			obj.Add("time", time);
			obj.Add("transition", Tweener.TransitionType.linear);

			Tweener.addTween(progressWindow, obj).OnComplete(progressWindowOut);
		}

		/// <summary>
		/// State 3 holds at full opacity for 4 seconds, fades out over 0.5 seconds, then removes
		/// the popup.
		/// </summary>
		private void progressWindowOut()
		{
			progressWindowState = 3;
			var hang = 4f;
			var delay = .5f;

			progressWindow.alpha = 1;

			Hashtable obj2 = new Hashtable();
			obj2.Add("alpha", 0);
			obj2.Add("delay", hang);
			obj2.Add("time", delay);
			obj2.Add("transition", Tweener.TransitionType.linear);

			Tweener.addTween(progressWindow, obj2).OnComplete(killProgressWindow);
		}

		/// <summary>
		/// Removes the tweens before removing the clip, so a later callback cannot act on a popup
		/// that was replaced. State 0 means no popup.
		/// </summary>
		private void killProgressWindow()
		{
			if (progressWindow != null)
			{
				Tweener.removeTweens(progressWindow);
				stage.removeChild(progressWindow);
				progressWindowState = 0;
				progressWindow = null;
			}
		}

		/// <summary>
		/// Amounts of zero are ignored, and so are challenges this game does not have. A rank-up
		/// publishes a completion and queues a popup; otherwise crossing 25, 50 or 75 percent of
		/// the current rank band shows the progress popup.
		/// </summary>
		protected void updateChallenge(string type, int amount)
		{
			if (amount == 0)
			{
				return;
			}
			if (!world.hasChallenge(type, gameId))
			{
				return;
			}
			log("Challenge updated: " + type + " : " + amount);

			var oldValue = world.getChallengeValue(type, gameId);
			var oldRank = world.getChallengeRank(type, gameId);

			var change = world.updateChallenge(type, gameId, amount);

			// world.updateChallenge returns true when the update reached a new rank.
			if (change)
			{
				var newRank = world.getChallengeRank(type, gameId);

				var challengeParam = new Dictionary<string, string>();
				challengeParam["game"] = "" + gameId;
				challengeParam["rank"] = "" + newRank;
				challengeParam["value"] = "" + world.getChallengeThreshold(type, gameId, newRank);
				challengeParam["type"] = type;
				publishChallengeCompleteAction(type, challengeParam);

				queueMessage(MESSAGE_CHALLENGE, challengeParam);

				world.gamePlayEvent("game_" + gameId + "_challenge", type, newRank);
			}
			else
			{
				var newValue = world.getChallengeValue(type, gameId);
				var thres = world.getChallengeThreshold(type, gameId, oldRank + 1);
				var previousThreshold = world.getChallengeThreshold(type, gameId, oldRank);

				// Progress is measured inside the current rank band. For thresholds 100 and 200,
				// going from 120 to 160 moves from 0.2 to 0.6.
				var length = thres - previousThreshold;
				var oldOff = oldValue - previousThreshold;
				var newOff = newValue - previousThreshold;


				var oldProgress = oldOff / (float)length;
				var newProgress = newOff / (float)length;

				log("challenge progress, " + type + ", " + oldProgress + ", " + newProgress);
				// Only the first threshold crossed fires: in the 0.2 to 0.6 example, the 25
				// percent branch shows one popup even though 50 percent was also passed.
				if (oldProgress < 0.25 && newProgress >= 0.25)
				{
					notifyProgress(type);
				}
				else if (oldProgress < 0.50 && newProgress >= 0.50)
				{
					notifyProgress(type);
				}
				else if (oldProgress < 0.75 && newProgress >= 0.75)
				{
					notifyProgress(type);
				}
			}
		}

		/// <summary>
		/// Each winning line is shown for 2000 ms, so 4500 ms in the state gives index 2.
		/// </summary>
		protected virtual int getWinlineDisplayIndex()
		{
			int length = 2000;
			return timeInState() / length;
		}

		/// <summary>
		/// Wraps the type and params into a queue entry on world.messageQueue. With unique set, a
		/// type already queued is skipped; the params check skips only when the same dictionary
		/// object is already queued.
		/// </summary>
		public void queueMessage(String messageType, Dictionary<string, string> param, bool unique = false)
		{
			var obj = new Dictionary<string, object>();
			obj["type"] = messageType;
			obj["params"] = param;

			if (unique)
			{
				for (int i = 0; i < world.messageQueue.Count; i++)
				{
					Dictionary<string, object> queuedMessage = world.messageQueue[i];
					// The type is compared as an object reference, not by string content.
					if (queuedMessage["type"] == (object)messageType)
					{
						return;
					}
				}
			}

			for (int i = 0; i < world.messageQueue.Count; i++)
			{
				Dictionary<string, object> queuedMessage = world.messageQueue[i];

				if (queuedMessage["params"] == obj["params"])
				{
					return;
				}
			}

			world.messageQueue.Add(obj);
		}

		/// <summary>
		/// Needs a non-empty queue, which tick checks first. It takes the oldest message, hands it
		/// to the world and opens the popup for its type; an unknown type opens nothing.
		/// </summary>
		protected void displayLastMessage()
		{
			if (currentMessage == null)
			{
				currentMessage = world.messageQueue[0];
				world.messageQueue.RemoveAt(0);
				world.setPopupMessage(currentMessage);
				String type = (String)currentMessage["type"];

				switch (type)
				{
					case MESSAGE_LEVELUP:
						playSound(MESSAGE_LEVELUP);
						world.createWindow("popup_levelup", false, "ui-mainv2", "prefabs/");
						break;
					case MESSAGE_JACKPOT:
						world.createWindow("popup_jackpot", false, "ui-mainv2", "prefabs/");
						break;
					case MESSAGE_ACHIEVEMENT:
						world.createWindow("popup_achievement", false, "ui-mainv2", "prefabs/");
						break;
					case MESSAGE_CHALLENGE:
						world.createWindow("popup_challenge", false, "ui-mainv2", "prefabs/");
						break;
				}
			}
		}

		public void clearLastMessage()
		{
			currentMessage = null;
		}

		/// <summary>
		/// Swaps between the normal and free spin background and overlay, and records which board
		/// getWinnings and getReelSymbols should read.
		/// </summary>
		protected virtual void displayFreespin(bool displayFreespin)
		{
			if (displayFreespin)
			{
				background.visible = false;
				reelOverlay.visible = false;
				freespinBackground.visible = true;
				freespinReelOverlay.visible = true;
			}
			else
			{
				background.visible = true;
				reelOverlay.visible = true;
				freespinBackground.visible = false;
				freespinReelOverlay.visible = false;
			}
			this.displayingFreeSpin = displayFreespin;
			this.reelDisplayModified = true;
		}

		protected virtual String getWinlineMessage(int lineId, int matches, int win, int symbol)
		{
			return "Line " + (lineId + 1) + " pays " + world.getDisplayString(win, 1);
		}

		protected virtual String getScatterMessage(int objId, int matches, int win)
		{
			return "Scatter pays " + world.getCoinDisplay(win, false);
		}

		protected virtual bool moreItemsToPick()
		{
			return false;
		}

		/// <summary>
		/// Advances the game by one frame. It handles the spin input first, then runs the work for
		/// the current state; most states wait on stateWaitOver or timeInState before calling
		/// setState.
		/// </summary>
		public void tick()
		{
			// Once loading is done, the screen resolution is set again every 10 ticks.
			if (tickCounter % 10 == 0 && loadCounter > 120)
			{
				world.setScreenResolution(L_GAME_RES_WIDTH, L_GAME_RES_HEIGHT, true);
			}

			GameHandler.errorLocation = "BaseReelGame.tick";

			tickCounter++;
			stateCounter++;

			// Jump starts a spin when the controls allow it; otherwise, during spin up or
			// spinning, it requests a fast stop.
			if (Input.GetButton("Jump"))
			{
				if (!controlsDisabled())
				{
					startSpin();
				}
				else
				{
					if (state == STATE_SPINUP || state == STATE_SPINNING)
					{
						log("fast stop pressed");
						fastStopPressed = true;
					}
				}
			}

			switch (state)
			{
				// Each tick advances loadCounter by one, so the whole load takes about 121 ticks.
				case STATE_LOADING:
					if (loadCounter < 100)
					{
						loadGraphics();
					}
					else if (loadCounter < 120)
					{
						constructGraphics();
					}
					else
					{
						FinishLoading();
					}

					loadCounter++;
					break;

				case STATE_INTRO:
					GameHandler.errorLocation = "BaseReelGame.tick.intro";

					if (currentGameState != null && currentGameState.getNextMode() == GameState.FREESPIN_MODE)
					{
						displayFreespin(true);
					}

					// Computes the XP per spin from the restored bet, and marks a triggered bonus
					// as already picked, so a restored game does not lock its controls.
					updateXpSelection();

					if (currentGameState != null && currentGameState.bonusTriggered())
					{
						setBonusPicked(true);
					}

					setState(STATE_IDLE);
					break;

				case STATE_IDLE:
					GameHandler.errorLocation = "BaseReelGame.tick.idle";

					if (this.publishTable == null)
					{
						this.publishTable = new Dictionary<string, object>();
					}

					fastStopPressed = false;

					// Decrements on every idle tick, even after it reaches zero; only positive
					// values draw the preview.
					winlineChangeDisplay--;

					if (winlineChangeDisplay > 0)
					{
						// Integer division: from 180 down to 10 the alpha clamps to 1, and below
						// 10 it is 0. The lines are cleared once the counter drops under 2.
						var alphaDiv = winlineChangeDisplay / 10;
						if (alphaDiv > 1)
						{
							alphaDiv = 1;
						}
						displayWinlineChange(selectedBetLines, alphaDiv);

						if (winlineChangeDisplay < 2)
						{
							clearWinlines();
						}
					}

					// A pending free spin starts by itself from idle, before messages or autospins
					// are looked at.
					if (currentGameState.getNextMode() == GameState.FREESPIN_MODE)
					{
						log("spinning again because we're in freespin");

						if (this.winAnimation != null)
						{
							this.winAnimation.gotoAndStop(1);
							this.winAnimation.visible = false;
						}

						setState(STATE_SPINUP);
					}
					else if (world.messageQueue.Count > 0 && autoSpinCounter == 0)
					{
						// Popups are shown only when no autospins remain, so an autospin run is
						// not interrupted.
						displayLastMessage();
					}
					else
					{
						// Each autospin checks the balance first; running short shows the
						// out-of-coins popup and ends the run.
						if (this.autoSpinCounter > 0)
						{
							autoSpinCounter--;

							if (getSelectedBet() <= world.getBalance())
							{
								if (this.winAnimation != null)
								{
									this.winAnimation.gotoAndStop(1);
									this.winAnimation.visible = false;
								}
								updateChallenge("auto", 1);
								setState(STATE_SPINUP);
							}
							else
							{
								showOutOfCoins();
								autoSpinCounter = 0;
							}
						}
					}
					break;

				case STATE_SPINUP:
					GameHandler.errorLocation = "BaseReelGame.tick.spinup";

					// Waits until comms is idle. Paid spins take the bet from the local balance
					// right away; STATE_STOPPING later replaces it with the balance from the
					// server.
					if (stateWaitOver() && !comms.working())
					{
						sendSpinCall();

						if (currentGameState.getNextMode() != GameState.FREESPIN_MODE)
						{
							world.decreaseBalance(getSelectedBet(), "betting spins");
						}

						setState(STATE_SPINNING);
					}
					break;

				case STATE_SPINNING:
					GameHandler.errorLocation = "BaseReelGame.tick.spinning";

					// After 5 seconds without a reply, a waiting popup is added once, unless the
					// fatal error popup is already open.
					if (timeInState() > 5000 && waitingWindow == null && !critErrorOpen)
					{
						log("loading waitingWindow");
						waitingWindow = assets.getLibraryMc("popup_waiting", "ui-mainv2");
						stage.addChild(waitingWindow);
					}

					if (this.stateWaitOver())
					{
						GameHandler.errorLocation = "BaseReelGame.tick.spinning.updatestate";

						// A null result keeps the game in this state, and it polls again on the
						// next tick.
						GameState result = this.updateGameState();
						if (result != null)
						{
							if (waitingWindow != null)
							{
								log("removing waitingWindow");
								stage.removeChild(waitingWindow);
								waitingWindow = null;
							}
							GameHandler.errorLocation = "BaseReelGame.tick.spinning.assignstate";

							// The new state is installed before STATE_STOPPING, so everything from
							// here on reads the result of this spin.
							oldGameState = currentGameState;
							currentGameState = result;


							setState(STATE_STOPPING);
						}

					}
					break;

				case STATE_STOPPING:
					GameHandler.errorLocation = "BaseReelGame.tick.stopping";

					// With the base stateWaitOver, this runs on the first tick of stopping, taking
					// the balance and progressive value from the result.
					if (this.stateWaitOver())
					{
						world.setBalance(this.currentGameState.getBalance(), "reel spinning");
						world.setProgressive(this.currentGameState.getProgressive());

						var matches = this.currentGameState.getMatches();

						// Each match count of 3, 4 or 5 on a line counts toward its own challenge.
						foreach (var wl in matches)
						{
							if (wl == 3)
							{
								updateChallenge("3xmatch", 1);
							}
							if (wl == 4)
							{
								updateChallenge("4xmatch", 1);
							}
							if (wl == 5)
							{
								updateChallenge("5xmatch", 1);
							}

						}

						updateChallenge("scatter", currentGameState.getScatterWin() / 100);


						// world.addXp returns true on a level-up, which queues a level-up popup.
						if (world.addXp(selectedXp))
						{

							var levelParam = new Dictionary<string, string>();
							levelParam.Add("level", string.Empty + world.getLevel());

							queueMessage(MESSAGE_LEVELUP, levelParam);
						}

						if (this.currentGameState.getTotalWin(false) > 0)
						{
							resetWinDisplay();

							updateChallenge("won", this.currentGameState.getTotalWin(false) / 100);

							// show big win animations here
							if (this.currentGameState.getTotalBet() > 0)
							{
								// Integer win/bet ratio chooses the sound and published action.
								// For example, a win of 250 on a bet of 100 gives 2, which plays
								// win_large and publishes jackpot_small.
								var bitGrade = this.currentGameState.getTotalWin(false) / this.currentGameState.getTotalBet();

								if (bitGrade < 1)
								{
									playSound("win_small");
								}
								else if (bitGrade < 2)
								{
									playSound("win_medium");
								}
								else if (bitGrade < 3)
								{
									playSound("win_large");
									publishGameWinAction("jackpot_small", currentGameState.getTotalWin(false), currentGameState.getTotalBet());
								}
								else if (bitGrade <= 5)
								{
									playSound("win_large");
									publishGameWinAction("jackpot_medium", currentGameState.getTotalWin(false), currentGameState.getTotalBet());
								}
								else if (bitGrade <= 10)
								{
									playSound("win_huge");
									publishGameWinAction("jackpot_large", currentGameState.getTotalWin(false), currentGameState.getTotalBet());
								}
								else if (bitGrade <= 15)
								{
									playSound("win_huge");
									publishGameWinAction("jackpot_huge", currentGameState.getTotalWin(false), currentGameState.getTotalBet());
								}
								else if (bitGrade <= 20)
								{
									playSound("win_huge");
									publishGameWinAction("jackpot_epic", currentGameState.getTotalWin(false), currentGameState.getTotalBet());
								}
								else
								{
									playSound("win_huge");
								}
							}

							// Big wins outside free spins show the jackpot banner first; other
							// wins go to the line overview.
							if (currentGameState.getMode() != GameState.FREESPIN_MODE && this.currentGameState.getTotalWin(false) >= this.currentGameState.getTotalBet() * JACKPOT_THRESHOLD)
							{
								setState(STATE_DISPLAY_JACKPOT);
							}
							else
							{
								setState(STATE_DISPLAY_SPAGETTI);
							}
						}
						else
						{
							setState(STATE_UPDATE_GAME_MODE);
						}
					}

					break;

				case STATE_DISPLAY_JACKPOT:
					GameHandler.errorLocation = "BaseReelGame.tick.jackpot";

					// The mask shows over the reels while the banner counts up the win over 3
					// seconds.
					this.reelMask.visible = true;

					TextField valueCasted = (TextField)getWindowObject(jackpot, "value");
					if (valueCasted != null)
					{
						valueCasted.text = world.tweenCoinDisplay(currentGameState.getTotalWin(false), timeInState(), 3000, 0);
					}

					// After the 5 second jackpot wait, a jackpot popup is queued unless one is
					// already queued.
					if (this.stateWaitOver())
					{
						var msg = new Dictionary<string, string>();
						msg["bet"] = "" + currentGameState.getTotalBet();
						msg["won"] = "" + currentGameState.getTotalWin(false);
						queueMessage(MESSAGE_JACKPOT, msg, true);

						jackpot.visible = false;
						setState(STATE_DISPLAY_SPAGETTI);
					}

					break;

				case STATE_DISPLAY_SPAGETTI:
					GameHandler.errorLocation = "BaseReelGame.tick.spagetti";

					// Exits when the wait is over, when at most one line won outside free spins,
					// or when no line won in free spins. With the base stateWaitOver this is true
					// on the first tick; an override that holds the state lets the else branch
					// redraw every winning line each tick.
					if (this.stateWaitOver() || (this.currentGameState.getLineWins() <= 1 && currentGameState.getMode() != GameState.FREESPIN_MODE) || this.currentGameState.getLineWins() == 0 && this.currentGameState.getMode() == GameState.FREESPIN_MODE)
					{
						this.clearWinlines();

						updateChallenge("matched", this.currentGameState.getLineWins());

						if (this.currentGameState.getMode() == GameState.FREESPIN_MODE)
						{
							// Free spin results skip the line-by-line display and go straight to
							// mode routing.
							this.setState(STATE_UPDATE_GAME_MODE);
						}
						else
						{
							this.setState(STATE_DISPLAY_WINLINES);
						}

					}
					else
					{
						this.displayWinSpagetti(this.currentGameState.getWinnings(this.displayingFreeSpin));
					}
					break;

				case STATE_DISPLAY_WINLINES:
					GameHandler.errorLocation = "BaseReelGame.tick.winlines";

					// An empty list means no line won, so the state moves on to mode routing.
					if (winlineDisplayList.Count > 0)
					{
						this.reelMask.visible = true;

						var winnings = this.currentGameState.getWinnings(this.displayingFreeSpin);
						int displayIndex = this.getWinlineDisplayIndex();
						// The sequence has one slot per winning line plus one for the scatter when
						// it pays. With 3 lines and a scatter, the length is 4, and 9000 ms gives
						// index 4, which shows slot 0.
						int sequenceLength = winlineDisplayList.Count + (currentGameState.getScatterWin() > 0 ? 1 : 0);

						var toDisplay = displayIndex % sequenceLength;

						if (displayIndex != oldIdx || toDisplay != oldToDisplay)
						{
							oldIdx = displayIndex;
							oldToDisplay = toDisplay;

							log("idx: " + displayIndex + ", toDisplay: " + toDisplay + ", sequenceLength: " + sequenceLength);
						}

						// handle scatters
						if (toDisplay == winlineDisplayList.Count)
						{
							displayedLine = -1;
							winlineMessage = getScatterMessage(STATE_DISPLAY_WINLINES, 0, currentGameState.getScatterWin());
							// displayedType -1 marks that a line was drawn last, so the scatter
							// highlight is drawn once when its slot begins.
							if (displayedType == -1)
							{
								this.clearWinlines();
								// The value of STATE_DISPLAY_WINLINES, 10, is passed as the symbol
								// id, so cells holding symbol 10 are highlighted.
								this.displayScatter(STATE_DISPLAY_WINLINES);
								displayedType = STATE_DISPLAY_WINLINES;
							}
						}
						else
						{
							displayedType = -1;
							// After one full pass, the display stops for a bonus, a pending free
							// spin, running autospins or queued messages; otherwise it keeps
							// cycling until the player spins.
							if (displayIndex >= sequenceLength)
							{
								if (currentGameState.bonusTriggered() == true)
								{
									this.reelMask.visible = false;
									this.setState(STATE_UPDATE_GAME_MODE);
									break;
								}

								if (currentGameState.getNextMode() == game.reels.GameState.FREESPIN_MODE || this.autoSpinCounter > 0 || world.messageQueue.Count > 0)
								{
									this.reelMask.visible = false;
									this.setState(STATE_UPDATE_GAME_MODE);
									break;
								}
							}

							// endSymbol is the symbol on the first reel at that line's first row,
							// and it is passed to getWinlineMessage.
							var item = winlineDisplayList[toDisplay];
							var matches = this.currentGameState.getMatches()[item];
							var items = this.currentGameState.getReelSymbols(this.displayingFreeSpin);
							var endSymbol = getSymbolId(items, 0, winlineLayout[item][0]);

							if (displayIndex >= sequenceLength && this.winAnimation != null)
							{
								this.winAnimation.gotoAndStop(1);
								this.winAnimation.visible = false;
							}

							// Each line is redrawn only when the line changes, and its sound plays
							// only during the first pass.
							if (displayedLine != item)
							{
								clearWinlines();
								displayedLine = item;
								var winDisplay = world.getCoinDisplay(winnings[winlineDisplayList[toDisplay]], false);
								displayWinline(item, matches, 1, winDisplay);

								if (displayIndex < sequenceLength) {
									playSound("winline_" + displayedLine);
								}
							}

							winlineMessage = getWinlineMessage(winlineDisplayList[toDisplay], matches, winnings[winlineDisplayList[toDisplay]], endSymbol);
						}
					}
					else
					{
						this.reelMask.visible = false;
						this.setState(STATE_UPDATE_GAME_MODE);
					}
					break;

				case STATE_UPDATE_GAME_MODE:
					GameHandler.errorLocation = "BaseReelGame.tick.updatemode";
					// Also clears the one-shot fast stop before the routing below.
					this.fastStopPressed = false;

					var currentMode = this.currentGameState.getMode();
					var nextMode = this.currentGameState.getNextMode();

					log("---------- " + currentMode + " -:- " + nextMode);

					// A triggered bonus always wins. Equal current and next modes return to idle;
					// otherwise the current mode decides between the free spin enter or exit
					// transitions and the bonus exit.
					if (this.currentGameState.bonusTriggered())
					{
						this.setState(STATE_ENTER_BONUS);
					}
					else if (this.currentGameState.getMode() == this.currentGameState.getNextMode())
					{
						log("resetting to idle state");
						this.setState(STATE_IDLE);
					}
					else
					{
						switch (currentMode)
						{
							case GameState.BASE_MODE:
								if (this.currentGameState.getNextMode() == GameState.FREESPIN_MODE)
								{
									this.setState(STATE_ENTER_FREESPIN);
								}
								else if (this.currentGameState.bonusTriggered())
								{
									this.setState(STATE_ENTER_BONUS);
								}
								break;
							case GameState.FREESPIN_MODE:
								if (this.currentGameState.getNextMode() == GameState.BASE_MODE)
								{
									this.setState(STATE_EXIT_FREESPIN);
								}
								else if (this.currentGameState.bonusTriggered())
								{
									this.setState(STATE_ENTER_BONUS);
								}
								break;
							case GameState.BONUS_MODE:
								if (this.currentGameState.getNextMode() == GameState.FREESPIN_MODE)
								{
									this.setState(STATE_EXIT_BONUS);
								}
								else if (this.currentGameState.getNextMode() == GameState.BASE_MODE)
								{
									this.setState(STATE_EXIT_BONUS);
								}
								break;
						}
					}
					break;

				case STATE_ENTER_FREESPIN:
					GameHandler.errorLocation = "BaseReelGame.tick.enterfreespin";

					// The backgrounds switch halfway through the banner animation, while the
					// banner covers the screen.
					if (this.timeInState() > this.currentAnimLength / 2)
					{
						this.displayFreespin(true);
					}

					if (this.stateWaitOver())
					{
						playMusic("freespin_music", 1);
						publishGameTriggerAction("freespin_start");
						setState(STATE_IDLE);
					}

					break;

				case STATE_EXIT_FREESPIN:
					GameHandler.errorLocation = "BaseReelGame.tick.exitfreespin";

					TextField exitCasted = (TextField)getWindowObject(freeSpinEnd, "value");

					if (exitCasted != null)
					{
						// The free spin total counts up during the first half of the exit
						// animation, and the normal board returns at the halfway point.
						exitCasted.text = "WON: " + world.tweenCoinDisplay(this.currentGameState.getFreeSpinWin(), this.timeInState(), this.currentAnimLength / 2, 0);
					}

					if (this.timeInState() > this.currentAnimLength / 2)
					{
						this.displayFreespin(false);
					}

					if (this.stateWaitOver())
					{
						publishGameWinAction("freespin_end", this.currentGameState.getFreeSpinWin(), 0);
						this.setState(STATE_IDLE);
					}

					break;

				case STATE_ENTER_BONUS:
					GameHandler.errorLocation = "BaseReelGame.tick.enterbonus";
					if (this.stateWaitOver())
					{
						publishGameTriggerAction("bonus_start");
						this.setState(STATE_BONUS_PICK);
					}

					break;

				case STATE_BONUS_PICK:
					GameHandler.errorLocation = "BaseReelGame.tick.pickme";
					if (this.stateWaitOver())
					{
						this.setState(STATE_BONUS_REVEAL);
					}

					break;

				case STATE_BONUS_REVEAL:
					GameHandler.errorLocation = "BaseReelGame.tick.pickme";

					if (this.stateWaitOver())
					{
						if (this.moreItemsToPick())
						{
							this.setState(STATE_BONUS_PICK);
						}
						else
						{
							// Sets frameCounter to 32 before the reveal-all state.
							this.frameCounter = 32;
							this.setState(STATE_BONUS_REVEAL_ALL);
						}
					}

					break;

				case STATE_BONUS_REVEAL_ALL:
					GameHandler.errorLocation = "BaseReelGame.tick.pickme";

					if (this.stateWaitOver())
					{
						setState(STATE_EXIT_BONUS);
					}

					break;

				case STATE_EXIT_BONUS:
					GameHandler.errorLocation = "BaseReelGame.tick.exitbonus";

					// With the base hooks this is reached when stateWaitOver is true;
					// stateWaitOver itself may already have moved to idle once the animation
					// ended.
					if (this.stateWaitOver())
					{
						this.bonusEnd.visible = false;
						publishGameWinAction("bonus_end", this.currentGameState.getBonusWin(), 0);
						this.setState(STATE_IDLE);
					}
					break;
			}

			GameHandler.errorLocation = "BaseReelGame.tick.end";
		}

		/// <summary>
		/// Loads audio/game{gameId}/{name} from Resources on every call and plays it on the one
		/// shared AudioSource, replacing any clip already playing; a missing clip is logged and
		/// still assigned.
		/// </summary>
		protected virtual void playSound(string name, float volume = 1f)
		{
			log("playing soundclip: 'game" + gameId + "/" + name + "'");

			AudioClip clip = Resources.Load("audio/game" + gameId + "/" + name) as AudioClip;

			if (clip == null)
			{
				log("No such soundclip: 'game" + gameId + "/" + name + "'");
			}

			audio.clip = clip;
			audio.volume = volume;
			// mute is set straight from world.getSoundPlaying().
			audio.mute = world.getSoundPlaying();
			audio.Play();
		}

		protected virtual void playMusic(string name, int volume = 1)
		{
			return;
		}

		public void getAudioFiles()
		{
		}

		/// <summary>
		/// Published under the key assetPrefix + "_" + action, with the win and bet as display
		/// strings.
		/// </summary>
		protected virtual void publishGameWinAction(String action, int win, int bet)
		{
			var param = new Dictionary<string, string>();
			param.Add("win", string.Empty + world.getDisplayString(win, 1));
			param.Add("bet", string.Empty + world.getDisplayString(bet, 1));
			GameActions.getInstance().publishAction(this.assetPrefix + '_' + action, "win", param);
		}

		protected virtual void publishGameMatchedAction(String action)
		{
			GameActions.getInstance().publishAction(this.assetPrefix + "_" + action, "match", null);
		}

		protected virtual void publishGameTriggerAction(String action)
		{
			GameActions.getInstance().publishAction(this.assetPrefix + "_" + action, "trigger", null);
		}

		protected virtual void publishChallengeCompleteAction(String action, Dictionary<string, string> Params)
		{
			GameActions.getInstance().publishAction(this.assetPrefix + "_World.CHALLENGE_" + action, "complete", Params);
		}

		/// <summary>
		/// Draws the bonus display only when a bonus has triggered, the reels are stopped and the
		/// bonus window is open; otherwise it redraws the reels, except while loading.
		/// </summary>
		public void paint()
		{
			GameHandler.errorLocation = "BaseReelGame.paint";

			if (currentGameState.bonusTriggered() && allReelsStopped() && showingBonusWindow)
			{
				GameHandler.errorLocation = "BaseReelGame.paint.bonus";

				updateBonusDisplay();
			}
			else
			{
				GameHandler.errorLocation = "BaseReelGame.paint.reels";

				if (!this.displayOnce && this.state != STATE_LOADING)
				{
					this.updateReelDisplay();
				}
			}

			GameHandler.errorLocation = "BaseReelGame.paint.end";
		}

		/// <summary>
		/// Any click closes the bet, line, autospin or context popup.
		/// </summary>
		public void ClickToHideTables()
		{
			if (this.contextMenuOpen == "betline_table" || this.contextMenuOpen == "autospin_table" || this.contextMenuOpen == "bet_table" || this.contextMenuOpen == "context_window")
			{
				this.contextMenuOpen = null;
			}
		}

		public void shutdown()
		{
			return;
		}

		protected virtual void updateReelDisplay()
		{
			return;
		}

		protected virtual void updateBonusDisplay()
		{
			return;
		}

		/// <summary>
		/// Clears the reel layer, then draws each column with renderReel, moving right by xGap
		/// scaled by SCALEFACTOR per column.
		/// </summary>
		protected virtual void displaySymbols(int[][] items, List<float> displayOffset, int[] mode, int xOffset, int yOffset, int xGap, int yGap)
		{
			this.reelItems.removeAllChildren();


			var xp = xOffset;
			for (int i = 0; i < items.Length; i++)
			{
				this.renderReel(i, items, mode[i], xp, yOffset, displayOffset[i], yGap);

				xp += (int)(xGap * SCALEFACTOR);
			}
		}

		/// <summary>
		/// Collects the indexes of lines with a positive win and draws them all at once.
		/// </summary>
		protected virtual void displayWinSpagetti(int[] winnings, float alpha = 1) {
			List<int> displayList = new List<int>();
			if (winnings != null)
			{
				for (int i = 0; i < winnings.Length; i++)
				{
					if (winnings[i] > 0)
					{
						displayList.Add(i);
					}
				}
			}
			this.displaySpagetti(displayList, alpha);
		}

		protected virtual void displayWinlineChange(int winlines, float alpha = 1) {
			for (int i = 0; i < winlines; i++)
			{
				this.displayWinline(i, 0, alpha);
			}
		}

		protected virtual void displaySpagetti(List<int> displayList, float alpha = 1) {
			this.clearWinlines();

			for (int i = 0; i < displayList.Count; i++)
			{
				var winline = displayList[i];
				this.displayWinline(winline, 0, alpha);
			}
		}

		// no lines, so fill just scatters
		protected virtual void displayScatter(int type) {
			this.winlines.removeAllChildren();

			// Walks every cell of the board being shown and places an animated symbol wherever the
			// id matches type, using the reel origin plus column × width and row × height.
			var allSymbols = this.currentGameState.getReelSymbols(this.displayingFreeSpin);
			for (int x = 0; x < allSymbols.Length; x++)
			{
				var array = allSymbols[x];
				for (int y = 0; y < array.Length; y++)
				{
					if (array[y] == type)
					{
						var symbolGraphic = this.getSymbolGraphic(x, y, type, SYMBOL_MODE_ANIMATED);
						this.winlines.addChild(symbolGraphic);

						symbolGraphic.x = this.reelOriginX + x * this.reelWidth;
						symbolGraphic.y = this.reelOriginY + y * this.reelHeight;
					}
				}
			}
		}

		/// <summary>
		/// Resolves a dotted path such as "a.b" child by child from the window; the result is null
		/// when the first child is missing.
		/// </summary>
		private object getWindowObject(MovieClip window, string name)
		{
			DisplayObject output;
			var path = name.Split(new char[]{'.'});
			output = window.getChildByName(path[0]);

			if (path.Length > 1 && output != null)
			{
				for (int i = 1; i < path.Length; i++)
				{
					output = UniSWF.getChildByName((DisplayObjectContainer)output, path[i]);
				}
			}

			return output;
		}

		/// <summary>
		/// Draws a line: the line clip goes under or over the symbols depending on
		/// winlineOverItems. The first matches columns get animated symbols, and an optional win
		/// label goes under one of them.
		/// </summary>
		protected virtual void displayWinline(int id, int matches, float alpha = 1, String winDisplay = null) {
			MovieClip clip;
			if (!this.winlineOverItems && this.winlineClips != null)
			{
				clip = this.winlineClips[id];
				this.winlines.addChild(clip);
				if (clip.alpha != alpha)
				{
					clip.alpha = alpha;
				}
			}

			if (alpha > 1)
			{
				alpha = 1;
			}
			else if (alpha < 0)
			{
				alpha = 0;
			}

			var symbols = this.currentGameState.getReelSymbols(this.displayingFreeSpin);
			var winlineSymbols = this.getWinlineSymbols(symbols, this.winlineLayout[id]);

			int[] layout = this.winlineLayout[id];
			// With matches 0, only the line clip is drawn, which is how previews and hovers show a
			// line.
			for (var i = 0; i < matches; i++)
			{
				int rowId = layout[i];
				var symbolId = winlineSymbols[i];

				DisplayObject symbolGraphic = this.getSymbolGraphic(i, rowId, symbolId, SYMBOL_MODE_ANIMATED);
				this.winlines.addChild(symbolGraphic);

				symbolGraphic.x = this.reelOriginX + i * this.reelWidth;
				symbolGraphic.y = this.reelOriginY + rowId * this.reelHeight;

				var matcherValue = this.matchValueReel;

				// The label goes on reel matchValueReel, or on the last matched reel when the
				// match is shorter. With matchValueReel 2, 3 matches label reel 2 and 2 matches
				// label reel 1.
				if (matches <= this.matchValueReel) {
					matcherValue = matches - 1;
				} else {
					matcherValue = this.matchValueReel;	
				}

				if (winDisplay != null && i == matcherValue) {
					MovieClip smallWin = getMovieClip("small_win_amount");

					smallWin.x = symbolGraphic.x + this.reelWidth / 2;
					smallWin.y = symbolGraphic.y + this.reelHeight;

					TextField valueCasted = (TextField)getWindowObject(smallWin, "value");
					if (valueCasted != null)
					{
						valueCasted.text = winDisplay;
					}

					this.winlines.addChild(smallWin);
					// Index 0 puts the label behind the symbols and the line clip.
					this.winlines.setChildIndex(smallWin, 0);
				}
			}

			if (this.winlineOverItems && this.winlineClips != null)
			{
				clip = this.winlineClips[id];
				this.winlines.addChild(clip);
				if (clip.alpha != alpha)
				{
					clip.alpha = alpha;
				}
			}
		}

		/// <summary>
		/// Reads one symbol per column along the layout rows through getSymbolId, so a row outside
		/// the result gives a fake symbol.
		/// </summary>
		protected List<int> getWinlineSymbols(int[][] items, int[] layout)
		{
			var symbols = new List<int>();
			for(var i = 0; i < layout.Length; i++) {
				var rowId = layout[i];
				symbols.Add(this.getSymbolId(items, i, rowId));
			}
			return symbols;
		}

		/// <summary>
		/// Also ends the line-count preview by zeroing its countdown.
		/// </summary>
		protected virtual void clearWinlines()
		{
			this.winlineChangeDisplay = 0;
			this.winlines.removeAllChildren();
		}

		protected virtual void handlePermanentPaytable(Exception e) {
		}

		/// <summary>
		/// Enables the page buttons, and the close button for every game except 3.
		/// </summary>
		protected virtual void constructPayTable()
		{
			var param = new Dictionary<string, object>();

			param["next_paytable"] = new i<bool>(true);
			param["previous_paytable"] = new i<bool>(true);

			if (gameId != 3)
			{
				param["close_paytable"] = new i<bool>(true);
			}

			this.world.applyParameters(this.payTable, param);
		}

		// update paytable menu
		protected virtual void updatePayTable()
		{
			// Marks only the current page visible. Previous is hidden on page 1 and next on the
			// last page; for 3 pages on page 1, prev is false and next is true.
			Dictionary<string, object> param = new Dictionary<string, object>();

			for (var i = 0; i < this.payTablePageCount; i++)
			{
				if (i + 1 == currentPayTable)
				{
					param["paytable" + (i + 1)] = true;
				}
				else
				{
					param["paytable" + (i + 1)] = false;
				}
			}

			if (currentPayTable > 0)
			{
				param["previous_paytable"] = true;
				param["next_paytable"] = true;

				if (currentPayTable == 1)
				{
					param["previous_paytable"] = false;
				}
				if (currentPayTable == this.payTablePageCount)
				{
					param["next_paytable"] = false;
				}
			}

			world.applyParameters(payTable, param);
		}

		/// <summary>
		/// Registers every control the window may toggle: 8 autospin items and 25 items each for
		/// the bet and line tables.
		/// </summary>
		public virtual void createUI(Dictionary<string, object> param, string windowName)
		{
			var visible = new i<bool>(true);
			param["hud.lobby"] = visible;
			param["hud.addcoins"] = visible;
			param["spinautostop_block.spin"] = visible;
			param["spinautostop_block.autostop"] = visible;
			param["bet"] = visible;
			param["spinautostop_block.auto"] = visible;
			param["winlines"] = visible;
			param["maxbet"] = visible;
			param["freespin_block"] = false;
			param["context_window.context"] = visible;
			param["context_window.close"] = visible;
			param["context_window.fastmode_off"] = visible;
			param["context_window.fastmode_on"] = visible;
			param["context_window.sound_on"] = visible;
			param["context_window.sound_off"] = visible;
			param["context_window.paytable"] = visible;

			if (getDomain() == "game3")
			{
				param["fast_on"] = visible;
				param["fast_off"] = visible;
			}

			param["autospin_table.item_0"] = visible;
			param["autospin_table.item_1"] = visible;
			param["autospin_table.item_2"] = visible;
			param["autospin_table.item_3"] = visible;
			param["autospin_table.item_4"] = visible;
			param["autospin_table.item_5"] = visible;
			param["autospin_table.item_6"] = visible;
			param["autospin_table.item_7"] = visible;

			for (var i = 0; i < 25; i++)
			{
				param["bet_table.item_" + i] = visible;
			}

			for (var i = 0; i < 25; i++)
			{
				param["betline_table.item_" + i] = visible;
			}
		}

		private void setAutoplay(bool auto) {
			autoplay = auto;
		}

		/// <summary>
		/// Autoplay falls back to false whenever no autospins remain.
		/// </summary>
		private bool getAutoplay() {
			if (autoplay && autoSpinCounter == 0) {
				setAutoplay(false);
			}
			return autoplay;
		}

		/// <summary>
		/// With fake set, it returns a fixed five-column grid; otherwise it returns the real base
		/// board, or null while a request is running.
		/// </summary>
		private int[][] getResponse(bool fake = true)
		{
			if (fake)
			{
				return new int[][]{
					new int[] { 1, 1, 1 },
					new int[] { 2, 2, 2 },
					new int[] { 3, 3, 3 },
					new int[] { 4, 4, 4 },
					new int[] { 5, 5, 5 },
				};
			}
			else
			{
				if (!comms.working())
				{
					return this.currentGameState.getReelSymbols(false);
				}
				else
				{
					return null;
				}
			}
		}

		/// <summary>
		/// With fake set, it returns a random value from 0 to 999; otherwise it returns the real
		/// base total win.
		/// </summary>
		private int winnings(bool fake = false)
		{
			if (fake)
			{
				return UnityEngine.Random.Range(0, 1000);
			}
			else
			{
				return this.currentGameState.getTotalWin(false);
			}
		}

		/// <summary>
		/// Called per window update to push the current state into param. It slides the context
		/// window, sets the win and bet texts, locks controls, fills the tables and handles the
		/// long press for autospins.
		/// </summary>
		public virtual void updateUI(Dictionary<string, object> param, string windowName)
		{
			if (this.contextMenuOpen == "context_window")
			{
				this.contextTarget = 10;
			}
			else
			{
				this.contextTarget = 171;
			}

			param["context_window.shine"] = new o<bool>(false);
			param["context_window.context"] = !(this.contextMenuOpen == "context_window");
			param["context_window.close"] = this.contextMenuOpen == "context_window";

			// Moves 1/2.5 of the remaining distance on each call: from 681 toward 171 it goes to
			// 477, then about 355, until the truncated value reaches the target.
			if ((int)this.contextEase != contextTarget)
			{
				this.contextEase += (contextTarget - this.contextEase) / 2.5f;
				param["context_window"] = new p<int>((int)this.contextEase);
			}

			// During free spins, the free spin block replaces the spin controls and counts up from
			// lastFreeSpinWin.
			if (this.displayingFreeSpin)
			{
				param["freespin_block"] = true;
				param["spinautostop_block"] = false;
				param["freespin_block.fs_amount"] = "" + this.currentGameState.getFreeSpinsLeft();
				param["win_amount"] = this.getIncrementalWinDisplay(this.currentGameState.getFreeSpinWin(), this.lastFreeSpinWin, (int)PDTime.getTime(PDTime.TIME_MILLISECONDS) - winDisplayTime, 1800);
			}
			else
			{
				param["freespin_block"] = false;
				param["spinautostop_block"] = true;

				// The win is shown only during the win display states or after a bonus pick;
				// otherwise the field is blank.
				if (state == STATE_DISPLAY_JACKPOT || state == STATE_DISPLAY_SPAGETTI || state == STATE_DISPLAY_WINLINES || this.getBonusPicked())
				{
					param["win_amount"] = getWinDisplay(this.currentGameState.getTotalWin(this.getBonusPicked()), (int)PDTime.getTime(PDTime.TIME_MILLISECONDS) - winDisplayTime, 1800);
				}
				else
				{
					param["win_amount"] = string.Empty;
				}
			}

			param["context_window.sound_on"] = !world.getSoundPlaying();
			param["context_window.sound_off"] = world.getSoundPlaying();
			param["context_window.fastmode_off"] = !turboMode;
			param["context_window.fastmode_on"] = turboMode;

			param["freespin_block.betperline"] = "Bet Per Line: " + (float)(currentGameState.getBetPerLine() / 100);
			param["freespin_block.winline_text"] = "BET LINES: " + currentGameState.getLineBets();

			param["winline_block"] = new o<bool>(false);
			param["winline_block.winline_text"] = new q<string>("LINES: " + selectedBetLines);

			if (gameId == 3 || gameId == 2)
			{
				param["winline_block"] = new j<bool>(false);
				param["winlines"] = new j<bool>(false);
			}

			param["spinautostop_block.ac_block"] = new o<bool>(false);

			param["spinautostop_block.ac_block.auto_count"] = (this.autoSpinCounter <= 0 ? string.Empty : "" + this.autoSpinCounter + " Spins");

			// The total bet is divided by 100 for display: 20 per line × 25 lines shows 5.
			param["bet_amount"] = "" + (float)this.selectedBetPerLine * this.selectedBetLines / 100f;

			// Holding spin for more than 30 updates requests the autospin table.
			if (curButton == "spinautostop_block.spin")
			{
				if (this.world.buttonDown == curButton)
				{
					if (waitTimer > 30)
					{
						showAutoSpinTable = true;
					}
					else
					{
						waitTimer++;
					}
				}
				else
				{
					waitTimer = 0;
				}
			}

			updatePayTable();
			rebuildPaytable();

			// Running autospins or locked controls black out the bet and win areas and disable
			// adding coins.
			if (this.autoSpinCounter > 0 || this.controlsDisabled())
			{
				if (this.autoSpinCounter > 0)
				{
					param["spinautostop_block.autostop"] = true;
				}

				param["bet_blackout"] = true;
				param["winnings_blackout"] = true;
				param["hud.addcoins"] = new i<bool>(false);
			}
			else
			{
				param["spinautostop_block.autostop"] = false;
				param["bet_blackout"] = false;
				param["winnings_blackout"] = false;
				param["hud.addcoins"] = new i<bool>(true);
			}

			if (this.autoSpinTable != null)
			{
				param["autospin_table.item_0.text"] = "" + autoSpinTable[0] + " Spins";
				param["autospin_table.item_1.text"] = "" + autoSpinTable[1] + " Spins";
				param["autospin_table.item_2.text"] = "" + autoSpinTable[2] + " Spins";
				param["autospin_table.item_3.text"] = "" + autoSpinTable[3] + " Spins";
				param["autospin_table.item_4.text"] = "" + autoSpinTable[4] + " Spins";
				param["autospin_table.item_5.text"] = "" + autoSpinTable[5] + " Spins";
				param["autospin_table.item_6.text"] = "" + autoSpinTable[6] + " Spins";
				param["autospin_table.item_7.text"] = "" + autoSpinTable[7] + " Spins";
			}

			// Bet items are shown only up to maxSelectableBetIndex, each labelled with its total
			// for the current line count.
			if (this.contextMenuOpen == "bet_table")
			{
				for (var i = 0; i < 25; i++)
				{
					param["bet_table.item_" + i] = this.maxSelectableBetIndex() >= i;
					if (this.maxSelectableBetIndex() >= i)
					{
						param["bet_table.item_" + i + ".text"] = world.getCoinDisplay(allowedBetPerLines[i] * selectedBetLines, false) +
							" Coins";
					}
				}
			}

			if (this.contextMenuOpen == "betline_table")
			{
				for (var i = 0; i < 25; i++)
				{
					if (i < this.allowedBetLines.Length)
					{
						param["betline_table.item_" + i] = true;
						param["betline_table.item_" + i + ".text"] = this.allowedBetLines[i] + " Lines";
					}
					else
					{
						param["betline_table.item_" + i] = false;
						param["betline_table.item_" + i + ".text"] = "";
					}
				}
			}

			param["betline_table"] = this.contextMenuOpen == "betline_table";
			param["bet_table"] = this.contextMenuOpen == "bet_table";
			param["autospin_table"] = false;

			// The autospin table appears only after the request has stood for half a second of
			// frame time.
			if (this.showAutoSpinTable)
			{
				if (autoSpinTableTimer < 0.5f)
				{
					autoSpinTableTimer += Time.deltaTime;
				}
				else
				{
					param["autospin_table"] = true;
				}
			}

			// Once no button is hovered or held, the long-press state resets.
			if (this.curButton == null && this.world.buttonDown == null)
			{
				showAutoSpinTable = false;
				autoSpinTableTimer = 0;
				curButton = null;
			}
		}

		/// <summary>
		/// Records the hovered button, which updateUI compares with world.buttonDown for the long
		/// press.
		/// </summary>
		public virtual void hoverControls(string buttonName, string windowName)
		{
			log("Hovering over button: " + buttonName);

			if (curButton != buttonName)
			{
				curButton = buttonName;
			}
		}

		public virtual void handleControls(String buttonName, String window)
		{
			// These buttons work even while controls are locked: stopping autospins, turbo, fast
			// stop, the context menu and sound.
			switch (buttonName)
			{
				case "hud.addcoins":
					break;
				case "spinautostop_block.autostop":
					hidePayTable();
					autoSpinCounter = 0;
					break;

				case "fast_on":
				case "context_window.fastmode_on":
					hidePayTable();
					contextMenuOpen = null;
					setTurboMode(false);
					break;

				case "fast_off":
				case "context_window.fastmode_off":
					hidePayTable();
					contextMenuOpen = null;
					setTurboMode(true);
					break;

				case "spinautostop_block.spin":
					if (state == STATE_SPINUP || state == STATE_SPINNING)
					{
						log("fast stop pressed");
						fastStopPressed = true;
					}
					break;

				case "context_window.context":
					contextMenuOpen = "context_window";
					break;

				case "context_window.close":
					contextMenuOpen = null;
					break;

				case "context_window.sound_on":
					world.setSoundPlay(true);
					break;

				case "context_window.sound_off":
					world.setSoundPlay(false);
					break;
			}

			// Everything below needs unlocked controls.
			if (this.controlsDisabled())
			{
				return;
			}

			switch (buttonName)
			{
				case "spinautostop_block.spin":
					this.showAutoSpinTable = false;
					this.startSpin();
					break;

				case "autospin_table.item_0":
				case "autospin_table.item_1":
				case "autospin_table.item_2":
				case "autospin_table.item_3":
				case "autospin_table.item_4":
				case "autospin_table.item_5":
				case "autospin_table.item_6":
				case "autospin_table.item_7":
					this.contextMenuOpen = null;
					this.showAutoSpinTable = false;
					this.hidePayTable();
					{
						// The item number after "autospin_table.item_" indexes autoSpinTable, so
						// item 3 starts 50 spins.
						var choice = buttonName.Substring("autospin_table.item_".Length);
						int idx = Convert.ToInt32(choice);
						this.autoSpinCounter = this.autoSpinTable[idx];

						// The idle state starts each spin, counting it down and checking the balance;
						// a new count just replaces the remaining one.
						if (!getAutoplay()) {
							setAutoplay(!getAutoplay());
						}
					}
					break;

				case "close_paytable":
					hidePayTable();
					break;

				case "previous_paytable":
					currentPayTable--;
					break;

				case "next_paytable":
					currentPayTable++;
					break;

				case "betline_table.item_0":
				case "betline_table.item_1":
				case "betline_table.item_2":
				case "betline_table.item_3":
				case "betline_table.item_4":
				case "betline_table.item_5":
				case "betline_table.item_6":
				case "betline_table.item_7":
				case "betline_table.item_8":
				case "betline_table.item_9":
				case "betline_table.item_10":
				case "betline_table.item_11":
				case "betline_table.item_12":
				case "betline_table.item_13":
				case "betline_table.item_14":
				case "betline_table.item_15":
				case "betline_table.item_16":
				case "betline_table.item_17":
				case "betline_table.item_18":
				case "betline_table.item_19":
				case "betline_table.item_20":
				case "betline_table.item_21":
				case "betline_table.item_22":
				case "betline_table.item_23":
				case "betline_table.item_24":
					this.hidePayTable();
					this.contextMenuOpen = null;
					this.clearWinlines();

					{
					    var choice = buttonName.Substring("betline_table.item_".Length);
					    int idx = Convert.ToInt32(choice);

						this.setBetLineIndex(idx);
						// Shows the new line set for 180 idle ticks.
						this.winlineChangeDisplay = 60 * 3;
					}
					break;

				case "bet_table.item_0":
				case "bet_table.item_1":
				case "bet_table.item_2":
				case "bet_table.item_3":
				case "bet_table.item_4":
				case "bet_table.item_5":
				case "bet_table.item_6":
				case "bet_table.item_7":
				case "bet_table.item_8":
				case "bet_table.item_9":
				case "bet_table.item_10":
				case "bet_table.item_11":
				case "bet_table.item_12":
				case "bet_table.item_13":
				case "bet_table.item_14":
				case "bet_table.item_15":
				case "bet_table.item_16":
				case "bet_table.item_17":
				case "bet_table.item_18":
				case "bet_table.item_19":
				case "bet_table.item_20":
				case "bet_table.item_21":
				case "bet_table.item_22":
				case "bet_table.item_23":
				case "bet_table.item_24":
				case "bet_table.item_25":
					this.hidePayTable();
					this.contextMenuOpen = null;
					{
						// The item number becomes the per-line bet index.
						var choice = buttonName.Substring("bet_table.item_".Length);
						int idx = Convert.ToInt32(choice);

						this.setBetAmountIndex(idx);
					}
					break;

				case "bet":
					this.showBetHighlight = false;

					this.hidePayTable();
					if (this.contextMenuOpen == "bet_table")
					{
						this.contextMenuOpen = null;
					}
					else
					{
						this.contextMenuOpen = "bet_table";
					}
					break;

				case "spinautostop_block.auto":
					this.hidePayTable();

					if (this.contextMenuOpen == "autospin_table")
					{
						this.contextMenuOpen = null;
					}
					else
					{
						this.contextMenuOpen = "autospin_table";
					}

					if (!getAutoplay()) {
						setAutoplay(!getAutoplay());
					}
					break;

				case "winlines":
					this.hidePayTable();
					if (this.contextMenuOpen == "betline_table")
					{
						this.contextMenuOpen = null;
					}
					else
					{
						this.contextMenuOpen = "betline_table";
					}
					break;

				case "maxbet":
					this.showBetHighlight = false;

					this.hidePayTable();
					this.contextMenuOpen = null;
					// Picks the largest affordable bet through calculateMaxBet; when nothing fits,
					// the selection stays unchanged.
					this.calculateMaxBet();
					break;

				case "context_window.context":
					this.contextMenuOpen = "context_window";
					break;

				case "context_window.close":
					this.contextMenuOpen = null;
					break;

				case "context_window.fastmode_off":
					this.hidePayTable();
					this.contextMenuOpen = null;
					this.setTurboMode(true);
					break;

				case "context_window.fastmode_on":
					this.hidePayTable();
					this.contextMenuOpen = null;
					this.setTurboMode(false);
					break;

				case "context_window.paytable":
					this.contextMenuOpen = null;

					// Toggles the paytable: page 0 means hidden.
					if (this.currentPayTable == 0)
					{
						this.showPayTable();
					}
					else
					{
						this.hidePayTable();
					}
					break;
			}
		}

		// bleh, shadow copy
		protected void displaySpagetti(int[] displayList, float alpha = 1)
		{
			// Same as the list overload, but takes an array of line indexes.
			this.clearWinlines();

			for (int i = 0; i < displayList.Length; i++)
			{
				var winline = displayList[i];
				this.displayWinline(winline, 0, alpha);
			}
		}

		/// <summary>
		/// Rebuilds only while the paytable is visible. It refreshes pages 1 to 9, resetting the
		/// symbol clips and rewriting each payout text.
		/// </summary>
		protected void rebuildPaytable()
		{
			// rebuild the paytable graphics
			if (payTable == null)
			{
				return;
			}
			if (!payTable.visible)
			{
				return;
			}

			for (var i = 1; i < 10; i++)
			{
				var page = (MovieClip)payTable.getChildByName("paytable" + i);
				if (page != null)
				{
					for (var z = 0; z < this.cardValues.Length; z++)
					{
						var symbol = (MovieClip)page.getChildByName("symbol_" + z);
						if (symbol != null)
						{
							symbol.gotoAndStop(1);
						}
					}

					var cards = this.cardValues;
					for (var z = 0; z < cards.Length; z++)
					{
						var matching_symbol = page.getChildByName("winnings_symbol_" + z);
						if (matching_symbol != null)
						{
							var card = cards[z];
							for (var j = 0; j < card.Length; j++)
							{
								var matching = (TextField)matching_symbol.getChildByName("match_" + j);
								if (matching != null)
								{
									int amount = card[j];

									// The payout text is the base value times the bet per line: 50
									// × 20 shows 1000.
									amount = amount * selectedBetPerLine;
									matching.text = world.getCoinDisplay(amount, false);
								}
							}
						}
					}
				}
			}
		}

		/// <summary>
		/// An event listener that quits the application whenever it handles any event.
		/// </summary>
		private class ForceQuit : IEventListener{

			public bool handleEvent(string name, string data) {
				UnityEngine.Application.Quit ();
				return true;
			}
		}
	}
}
