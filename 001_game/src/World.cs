/*
 * Runs the top level of a reel-game app as a state machine driven by tick(): it creates the server
 * link, loads saved player data, shows a lobby window and then runs the chosen reel game,
 * forwarding ticks, paints and clicks to it. Player data lives in the shared Inventory and
 * TrackingStore counters. loadGame fills them from the server response, seeds new players and
 * grants return and retention rewards, and saveGame sends the tracking counters back when the link
 * is idle. Balance, experience, level rewards and challenge ranks are read and written through
 * those counters, with money held as integer display points. Windows are clips registered by name,
 * and stage mouse events are resolved to a window name plus a dotted button path, then routed by
 * handleClick. init() must run before the first tick, and the game object is created in the
 * STATE_GAMELOAD tick and cleared on return to the lobby.
 */
using System;
using System.Collections.Generic;
using library;
using library.data;
using library.game;
using library.render;
using library.sys;
using library.util;
using game.reels;
using pumpkin.display;
using pumpkin.events;
using pumpkin.text;
using UnityEngine;

namespace game
{
	/**
	 * main framework class, stores all the global data and functions for the game
	 */
	public class World
	{
		// ----------------------- CONSTANTS ----------------------- //

		/*
		 * financial stuff
		 */
		public const int BALANCE_CONVERSION = 100; // number of display points equal to 1 currency point


		/*
		 * inventory items
		 */
		protected const int ITEM_NULL = 0;
		/// <summary>
		/// These ids are the keys passed to Inventory, and a level reward's trinket column is used
		/// directly as one of them.
		/// </summary>
		protected const int ITEM_COINS = 1;
		protected const int ITEM_LIVES = 2;
		protected const int ITEM_EXPERIENCE = 3;
		protected const int ITEM_LEVEL = 4;
		protected const int ITEM_PENNY = 5;
		protected const int ITEM_PENDANT = 6;
		protected const int ITEM_MASCOT = 7;
		protected const int ITEM_MAGICDICE = 8;
		protected const int ITEM_SEVEN = 9;
		protected const int ITEM_ACE = 10;
		protected const int ITEM_BONUSSPINS = 11;

		/*
		 * diplay types
		 */
		public const int DISPLAY_DETAILED = 0;
		public const int DISPLAY_DEFAULT = 1;
		public const int DISPLAY_NODECIMAL = 2;

		/*
		 * game states
		 */
		public const int STATE_INIT = 0;
		public const int STATE_LOAD = 1;
		public const int STATE_MENU = 2;
		public const int STATE_GAMELOAD = 3;
		public const int STATE_PLAY = 4;
		public const int STATE_ERROR = 5;
		public const int STATE_RETURNING = 6;

		/// <summary>
		/// Compared with the wall-clock time stored in the bonus_time counter; timeToCollectBonus
		/// returns how much of this interval is left.
		/// </summary>
		protected const int COINBONUS_TIME = 3600; // time between collection of regular payout

		/// <summary>
		/// Same scheme for converting lives, measured from the convert_time counter.
		/// </summary>
		protected const int CONVERT_TIME = 14400; // time between conversion of 1 life

		/*
		 * game modes
		 */
		public const int MODE_PLAYFORFUN = 0;
		public const int MODE_PLAYFORREAL = 1;
		public const int MODE_TOURNAMENT = 2;
		public const int MODE_DEMO = 3;
		public const int MODE_TRIGGER_FREESPINS = 4;
		public const int MODE_TRIGGER_BONUS = 5;
		public const int MODE_PLAYFORFUN_BETTERRETURN = 6;

		/*
		 * challenges
		 */
		public const string CHALLENGE_WAGER = "wager";
		public const string CHALLENGE_WIN = "won";
		public const string CHALLENGE_MATCHED = "matched";
		public const string CHALLENGE_SPINS = "spins";
		public const string CHALLENGE_FREESPIN = "freespin";
		public const string CHALLENGE_PICKME = "pickme";
		public const string CHALLENGE_AUTO = "auto";
		public const string CHALLENGE_JACKPOT = "jackpot";
		public const string CHALLENGE_3XMATCH = "3xmatch";
		public const string CHALLENGE_4XMATCH = "4xmatch";
		public const string CHALLENGE_5XMATCH = "5xmatch";
		public const string CHALLENGE_FAST = "fastspin";
		public const string CHALLENGE_SCATTER = "scatter";



		// ----------------------- PROPERTIES ----------------------- //
		protected MontezumaPurchaseManager purchaseManager;

		/*
		 * logging function
		 */
		private Action<object> log;
		/// <summary>
		/// wtf reports a condition without stopping, and its callers carry on after calling it.
		/// </summary>
		private Action<object> wtf;

		/*
		 * memory for arbitrary game-level savegame data
		 */
		private Dictionary<string, object> gameStates;

		/*
		 * universal progressive progressive awarded to players
		 * changes everytime a server communication occurs
		 */
		protected int progressive;
		/// <summary>
		/// Value shown for the progressive, derived from progressive in loadGame.
		/// </summary>
		protected int progressiveDisplay;

		/// <summary>
		/// Index i is level i. loadGame fills it from the xp column of the levels CSV, and it stays
		/// null until then, which is why addXp checks for null.
		/// </summary>
		protected List<int> LEVEL_TABLE; // how much xp is needed to reach each progressive level
		/// <summary>
		/// Same indexing as LEVEL_TABLE; each entry holds the coins, maxbet and trinket columns as
		/// raw CSV strings, parsed to int when used.
		/// </summary>
		protected List<Dictionary<string, object>> LEVEL_REWARD; // goes into effect on level up

		/// <summary>
		/// loadGame overwrites this with 250, and collectBonus multiplies it by BALANCE_CONVERSION.
		/// </summary>
		protected int COINBONUS_AMOUNT = 500; // amount of coins player accrues from bonus accrual

		/*
		 * the points you get when you complete 1 level on a challenge
		 */
		protected int[] CHALLENGE_RANK_POINTS = new int[]
		{
			0,
			5, 10, 25, 50, 100
		};

		/*
		 * current game state
		 */
		protected int state;

		/*
		 * this MonoBehavior is required to run the game
		 */
		protected MonoBehaviour behaviour;

		/*
		 * communication engine
		 */
		protected Comms comms;

		/*
		 * asset loader/manager
		 */
		protected Assets assets;

		/*
		 * main application audio player
		 */
		protected AudioSource audio;

		/*
		 * the currently loaed game ID
		 */
		protected int selectedGame;

		/*
		 * if this is the player's first time playing
		 */
		protected bool firstTimePlay;

		/*
		 * challenge data
		 */
		protected List<Dictionary<string, object>> challengeData;

		/*
		 * if the player is a noob (new to the game)
		 */
		protected bool isNoob;

		/*
		 * what mode the player is in (demo, real, fun, etc)
		 */
		protected int gameMode = -1;

		/*
		 * game names, put in arrays for ease of string manipulation
		 */
		protected string[] GAME_NAME =
		{
			null,
			"'Montezumas Millions", //montezumas millionsTM
			"Candy Coins",	//candy coinsTM
			"Casino Slots", //casino slotsTM
			"Summer of Love"
		};

		/*
		 * challenge types
		 */
		protected string[][] CHALLENGE_OBJECTIVES = new string[][] {
			new string[] { CHALLENGE_WAGER, "Total Coins Wagered" },
			new string[] { CHALLENGE_WIN, "Total Coins Won" },
			new string[] { CHALLENGE_MATCHED, "Total Winlines Matched" },
			new string[] { CHALLENGE_SPINS, "Number of Spins Executed" },
			new string[] { CHALLENGE_FREESPIN, "Times Freespin Mode Started" },
			new string[] { CHALLENGE_PICKME, "Times Pickme Bonus Started" },
			new string[] { CHALLENGE_AUTO, "Number of Auto Spins" },
			new string[] { CHALLENGE_JACKPOT, "Times Jackpot Triggered" },
			new string[] { CHALLENGE_3XMATCH, "Number of 3 Symbol Winline Matches" },
			new string[] { CHALLENGE_4XMATCH, "Number of 4 Symbol Winline Matches" },
			new string[] { CHALLENGE_5XMATCH, "Number of 5 Symbol Winline Matches" },
			new string[] { CHALLENGE_FAST, "Number of Fast Spins Executed" },
			new string[] { CHALLENGE_SCATTER, "Total Won From Scatter Symbols" }
		};

		protected List<int[]> COIN_PRICING = new List<int[]> {
			new int[] { 10000, 299 },
			new int[] { 25000, 999 },
			new int[] { 50000, 1199 },
			new int[] { 100000, 1499 },
			new int[] { 500000, 4499 }
		};

		protected List<int[]> OLD_COIN_PRICING = new List<int[]> {
			new int[] { 7500, 499 },
			new int[] { 20000, 1199 },
			new int[] { 45000, 2499 },
			new int[] { 75000, 4999 },
			new int[] { 420000, 9999 },
			new int[] { 750000, 14999 }
		};


		// ----------------------- METHODS ----------------------- //

		public World()
		{
			// Logging is bound here so it works before init(); everything that needs the Unity
			// scene waits for init.
			log = library.util.Logger.debug;
			wtf = library.util.Logger.wtf;
		}

		/// <summary>
		/// Needs a running scene: Camera.main must carry an AudioSource and Stage.instance must
		/// exist. Call it before the first tick().
		/// </summary>
		public void init()
		{
			this.eventManger = EventManager.getInstance();
			this.eventManger.setGoogleAnalytics(GameObject.FindObjectOfType<GoogleAnalyticsV3>());
			this.eventManger.setGameId(EventManager.GameID.LorlabexMergedShadow);

            audio = Camera.main.GetComponent<AudioSource>();
			stage = Stage.instance;
			// Each listed mouse event goes to onMouseEvent, which resolves it to a window and a
			// button path.
			foreach (string type in new string[] { MouseEvent.CLICK, MouseEvent.MOUSE_DOWN, MouseEvent.MOUSE_UP, MouseEvent.MOUSE_OVER, MouseEvent.MOUSE_OUT })
			{
				stage.addEventListener(type, onMouseEvent);
			}
			// Entering STATE_INIT creates the Comms object that the first tick then loads.
			setState(STATE_INIT);
		}



		public int getGameSpins()
		{
			// Reads the per-game spin counter that addXp increments, keyed by the selected game
			// id.
			return TrackingStore.getCounter("game_" + selectedGame + "_spins");
		}

		public virtual void onBillingResult(string sku, bool complete, string message, object payload = null)
		{

		}


		public void rebuildGame()
		{
			// Going back to STATE_INIT replaces comms with a new instance, and the following ticks
			// reload player data from it.
			setState(STATE_INIT);
		}

		/// <summary>
		/// Sets the state and runs its entry work once; the per-frame work for each state is in
		/// tick(). STATE_LOAD, STATE_ERROR and STATE_RETURNING have no entry work here.
		/// </summary>
		protected void setState(int inputstate)
		{
			log("setting state to: " + inputstate);
			state = inputstate;
			switch (state)
			{
				case STATE_INIT:
					log("Starting init state...");
					comms = new Comms();
					assets = Assets.getInstance();
					

					break;
				case STATE_MENU:
					openLobby();
					break;
				case STATE_GAMELOAD:
					stateStartTime = ((int)PDTime.getTime(PDTime.TIME_MILLISECONDS));
					// The loading bar goes on top of the stage and is removed by tick once the
					// game leaves its loading state.
					loadingProgress = assets.getLibraryMc("loading_bar", "ui-mainv2");
					loadingProgress.name = "loading_bar";
					loadingProgress.gotoAndStop(1);
					stage.addChild(loadingProgress);
					break;
				case STATE_PLAY:

					break;
			}


		}

		public void setAppAwake(bool awake)
		{
			// Setting false makes the next STATE_MENU tick reload player data from comms, if
			// online and idle.
			appAwake = awake;
		}

		protected int getState()
		{
			return state;
		}

		protected void initPurchaser()
		{
		}

		protected bool appAwake = true;
		protected EventManager eventManger;
		protected int stateStartTime;
		public bool gameLoaded = false;
		protected int lastSaveCount = 0;


		/**
		 * function to be called by any custom game initialization stuff rather than
		 * jamming it into the init world code
		 */
		public virtual void tick()
		{
			// One step per call: INIT starts the server load, LOAD waits for it, MENU reloads
			// after a wake, GAMELOAD builds the game and PLAY forwards to it.
			switch (state)
			{
				case STATE_INIT:
					comms.load();
					setState(STATE_LOAD);
					break;
				case STATE_LOAD:
					// Online, it waits until comms is no longer busy before reading the response.
					// Offline, it goes straight to the lobby without calling loadGame, so level
					// and challenge data stay unset.
					if (new SystemParameters().isOnline())
					{
						if (!comms.working())
						{
							log("comms working");
							loadGame();
							setState(STATE_MENU);
						}
					}
					else
					{
						setState(STATE_MENU);
					}

					break;
				case STATE_MENU:
					if (appAwake == false)
					{
						if( new SystemParameters().isOnline()&& !comms.working())
						{
							log("comms working");
							loadGame();
						}
						// appAwake is set back whether or not the reload ran.
						appAwake = true;
					}
					break;
				case STATE_GAMELOAD:
					GameHandler.errorLocation = "World.tick.gameload";
					// The game gets the saved state string stored under "game" + id (null for a
					// game never saved), plus the shared comms, stage and audio.
					game = new ReelGame(selectedGame, comms, this, getGameState("game" + selectedGame), stage, audio);
					game.init();
					setState(STATE_PLAY);
					break;
				case STATE_PLAY:
					game.tick();
					// Checked every PLAY tick: the bar is removed on the first tick the game
					// reports a state other than loading.
					if (loadingProgress != null && game.getState() != BaseReelGame.STATE_LOADING)
					{
						stage.removeChild(loadingProgress);
						loadingProgress = null;
					}
					// While a controls window is open, the game fills a fresh parameter map each
					// tick, and that map is applied to the window.
					if (windows.ContainsKey("controls"))
					{
						Dictionary<string, object> param = new Dictionary<string, object>();
						game.updateUI(param, "controls");
						applyParameters(windows["controls"], param);
					}
					break;
				case STATE_ERROR:

					break;
			}
		}

		public void ReCalledLoadOnComms()
		{
			// Starts another server load; its response is read only when a later tick calls
			// loadGame.
			comms.load();
		}

		protected void loadGame()
		{
			log("loading game");
			// Expects the last response to hold message.tracking, message.time (now, active,
			// created) and message.data; a missing key or a wrong type throws here. Times are
			// treated as whole seconds, as the day arithmetic below assumes.
			Dictionary<string, object> r = comms.getResponse();
			Dictionary<string, object> message = (Dictionary<string, object>)r["message"];

			//tracking
			Dictionary<string, object> t = (Dictionary<string, object>)message["tracking"];
			Dictionary<string, object> tm = (Dictionary<string, object>)message["time"];
			Dictionary<string, object> gs = (Dictionary<string, object>)message["data"];
			int now = Convert.ToInt32(tm["now"]);
			int active = Convert.ToInt32(tm["active"]);
			int created = Convert.ToInt32(tm["created"]);
			// Tracking must be loaded before the playsessions and progressive counters below are
			// read.
			TrackingStore.load(t);

			//challenge data
			challengeData = Assets.getInstance().getCSVVector("challenges", "challenges", true);

			//levels
			List<Dictionary<string, object>> levels = Assets.getInstance().getCSVVector("levels", "levels", true);
			// Both tables are rebuilt from scratch, so a reload replaces them rather than
			// appending, and index i of each describes level i.
			LEVEL_TABLE = new List<int>();
			LEVEL_REWARD = new List<Dictionary<string, object>>();
			if (levels != null)
			{
				for (int i = 0; i < levels.Count; i++)
				{
					Dictionary<string, object> level = levels[i];
					LEVEL_TABLE.Add(int.Parse((string)level["xp"]));
					Dictionary<string, object> rewards = new Dictionary<string, object>();
					rewards.Add("coins", level["coins"]);
					rewards.Add("maxbet", level["maxbet"]);
					rewards.Add("trinket", level["trinket"]);
					LEVEL_REWARD.Add(rewards);
				}
			}
			log("loaded level data");

			//extra stuff
			isNoob = TrackingStore.getCounter("playsessions") == 0;
			progressive = TrackingStore.getCounter("progressive");

			//inventory
			Inventory.setName(ITEM_COINS, "Coins");
			Inventory.setName(ITEM_LIVES, "Lives");
			Inventory.setName(ITEM_EXPERIENCE, "Experience");
			Inventory.setName(ITEM_LEVEL, "Level");
			Inventory.setName(ITEM_BONUSSPINS, "Bonus Spins");

			// A player with no recorded play sessions gets tracking wiped and the starting stock:
			// level 0, no experience, 5 lives, 10 bonus spins and 100000 coin points (1000 whole
			// coins). playsessions is incremented after this reset, so the next load no longer
			// counts as new.
			if (isNoob)
			{
				firstTimePlay = true;

				//set some stuff
				TrackingStore.reset();
				TrackingStore.load(new Dictionary<string, object>());
				Inventory.setItemCount(ITEM_LEVEL, 0);
				Inventory.setItemCount(ITEM_EXPERIENCE, 0);
				Inventory.addItems(ITEM_LIVES, 5, "New Player");
				Inventory.addItems(ITEM_BONUSSPINS, 10, "New Player");
				Inventory.addItems(ITEM_COINS, 100000, "New Player");

			}

			// Subtracts a fixed offset from progressive. Example: 1,300,000 gives 1,084,000 and
			// stays. Any result under 1,000,000 is replaced by 1,000,000 plus 100 times a random
			// int from 555 to 4999, so between 1,055,500 and 1,499,900.
			progressiveDisplay = progressive - 216000;
			if (progressiveDisplay < 1000000)
			{
				progressiveDisplay = 1000000 + UnityEngine.Random.Range(555, 5000) * 100;
			}

			//set some tracking values
			TrackingStore.incrementCounter("playsessions");

			GameHandler.setLoadTime(now, false);

			//game state stuff
			gameStates = new Dictionary<string, object>();
			// Each value in message.data must be a string; it is stored under its key for
			// getGameState.
			foreach (KeyValuePair<string, object> s in gs)
			{
				setGameState(s.Key, (string)gs[s.Key]);
			}

			if (!isNoob)
			{
				//extra lives
				int consecPlayTime = now - active;
				int totalPlayTime = now - created;

				// One bonus spin per 10800 seconds since last activity, reduced until the total
				// held would not exceed 10. Example: 40000 seconds away gives 3, and holding 9
				// cuts that to 1. Holding 10 or more leaves it at 0 or below, so nothing is added.
				int extrabonus = consecPlayTime / 10800;
				int bCount = Inventory.getCount(ITEM_BONUSSPINS);
				while (bCount + extrabonus > 10)
				{
					extrabonus--;
				}

				if (extrabonus > 0)
				{
					Inventory.addItems(ITEM_BONUSSPINS, extrabonus, "Return to Game");
				}

				//reward retention
				int earnedLevels = TrackingStore.getCounter("retention");
				// Whole days since the account was created, capped at 14, become the retention
				// counter, and nothing changes once the stored value is above 14. A save is sent
				// only when the value rose; for example, stored 3 with 5 days gives 5 and a save.
				int dayDiff = (totalPlayTime) / 86400;
				int maxLevel = 14;
				if (earnedLevels <= maxLevel)
				{
					int rewardLevel = Mathf.Min(dayDiff, maxLevel);

					TrackingStore.setCounter("retention", rewardLevel);

					//save if we earned reward levels
					if (rewardLevel > earnedLevels)
					{
						saveGame();
					}
				}

			}
			// Replaces the field's initial 500; collectBonus pays this amount times
			// BALANCE_CONVERSION.
			this.COINBONUS_AMOUNT = 250;
			// gameLoaded is set only here, at the end of a load.
			gameLoaded = true;
		}

		protected void saveGame()
		{
			// While a request is in flight, the save is skipped and not retried here; the counters
			// go out with a later save.
			if(comms.working())
			{
				return;
			}
			// Only the tracking counters are sent, and only when TrackingStore.save returns a map.
			Dictionary<string, object> tracking = TrackingStore.save(true);
			if (tracking != null)
			{
				Dictionary<string, object> s = new Dictionary<string, object>();
				s["tracking"] = tracking;
				comms.save(s);
			}
		}

		protected int timeToCollectBonus()
		{
			int bonusTime = TrackingStore.getCounter("bonus_time");
			int wallTime = (int)GameHandler.getWallTime(false);
			// Seconds left until the next bonus; zero or negative means it can be collected.
			// Example: bonus_time 1000 and wall time 3000 give 1000 + 3600 - 3000 = 1600.
			return (bonusTime + COINBONUS_TIME) - wallTime;
		}

		protected int timeToConvertLives()
		{
			// Same calculation for lives, from convert_time plus CONVERT_TIME.
			return (TrackingStore.getCounter("convert_time") + CONVERT_TIME) - (int)GameHandler.getWallTime(false);
		}

		protected bool canConvertLives()
		{
			return timeToConvertLives() <= 0;
		}

		protected bool canCollectBonus()
		{
			return timeToCollectBonus() <= 0;
		}

		protected void collectBonus()
		{
			// Pays COINBONUS_AMOUNT whole coins in display points and restarts the interval from
			// now.
			increaseBalance(COINBONUS_AMOUNT * BALANCE_CONVERSION, "Collect Bonus");
			TrackingStore.setCounter("bonus_time", (int)GameHandler.getWallTime(false));
		}

		/*
		 * game states
		 */
		public void setGameState(string name, string state)
		{
			// Created on demand so states can be stored before loadGame runs; loadGame later
			// replaces the map.
			if (gameStates == null)
			{
				gameStates = new Dictionary<string, object>();
			}
			if (gameStates.ContainsKey(name))
			{
				gameStates[name] = state;
			}
			else
			{
				gameStates.Add(name, state);
			}
		}

		public string getGameState(string name)
		{
			// Returns null both for an unknown name and before any state has been set.
			if (gameStates != null && gameStates.ContainsKey(name))
			{
				return (string)gameStates[name];
			}
			return null;
		}

		/*
		 * tracking stuff
		 */
		public void gamePlayEvent(string action, string label, int Value = 0)
		{
			EventManager.getInstance().logEvent("gameplay", action, label, Value);
		}

		/*
		 * balance management
		 */


		public int getBalance()
		{
			// The balance is the coin item count, kept in display points, BALANCE_CONVERSION per
			// whole coin.
			return Inventory.getCount(ITEM_COINS);
		}

		public void increaseBalance(int amt, string reason)
		{
			// A negative amount is only reported; the call still goes on to Inventory.
			if (amt < 0)
			{
				wtf("increase amount must be > 0");
			}
			Inventory.addItems(ITEM_COINS, amt, reason);
		}

		public void decreaseBalance(int amt, string reason)
		{
			if (amt < 0)
			{
				wtf("increase amount must be > 0");
			}
			Inventory.removeItems(ITEM_COINS, amt, reason);
		}

		public void setBalance(int amt, string reason)
		{
			Inventory.setItemCount(ITEM_COINS, amt, reason);
		}

		public void setProgressive(int prog)
		{
			progressive = prog;
		}

		public int getLevel()
		{
			return Inventory.getCount(ITEM_LEVEL);
		}

		public bool addXp(int amt)
		{
			// Counts calls since the last save; more than 10 triggers a save below, so without a
			// level-up every 11th call saves.
			lastSaveCount++;
			//work out xp
			Inventory.addItems(ITEM_EXPERIENCE, amt, "xp");
			int totalXp = Inventory.getCount(ITEM_EXPERIENCE);
			int level = Inventory.getCount(ITEM_LEVEL);

			bool levelUp = false;
			// Moves to the first table index above the current level whose threshold is reached,
			// so one call raises the level by at most one. Example: table 0, 100, 250 at level 0
			// with 300 xp moves to 1, and the next call moves to 2.
			for (int i = 0; LEVEL_TABLE != null && i < LEVEL_TABLE.Count; i++)
			{
				if (level < i && totalXp >= LEVEL_TABLE[i])
				{
					Inventory.setItemCount(ITEM_LEVEL, i);
					levelUp = true;
					break;
				}
			}

			log("totalxp" + totalXp + "level" + level + "levelup" + levelUp);


			//save stats to track server at a later point
			TrackingStore.setCounter("public_xp", totalXp);
			// level holds the value read before the loop, so after a level-up this records the
			// previous level until the next call.
			TrackingStore.setCounter("public_level", level);

			//spins
			int spins = TrackingStore.incrementCounter("game_" + selectedGame + "_spins"); //playCount
			// Every tenth spin of the selected game is reported as an event, with the count padded
			// to three digits.
			if (spins % 10 == 0)
			{
				gamePlayEvent("game_" + selectedGame + "_spins", TextUtils.padNumber(spins, 3, "0"), 10);
			}


			//save if leveled up
			if (levelUp)
			{
				gamePlayEvent("levelup", TextUtils.padNumber(level, 3, "0"));
			}

			if (lastSaveCount > 10 || levelUp)
			{
				// On a save, the total xp is also published as the score.
				GameActions.getInstance().publishScore(totalXp, "xp");

				saveGame();
				lastSaveCount = 0;
			}

			return levelUp;
		}

		protected void giveLevelReward(int level)
		{
			// Reads the reward row for the given level, whose CSV strings must parse as ints.
			// Coins are whole units scaled to display points, and a non-zero trinket is added as
			// an Inventory item id.
			int coins = int.Parse((string)LEVEL_REWARD[level]["coins"]) * BALANCE_CONVERSION;
			int maxbet = int.Parse((string)LEVEL_REWARD[level]["maxbet"]);
			int trinket = int.Parse((string)LEVEL_REWARD[level]["trinket"]);

			increaseBalance(coins, "Level Up");
			if (trinket != 0)
			{
				Inventory.addItems(trinket, 1, "Level Up");
			}

			// Saved right away, without waiting for addXp's counter.
			saveGame();
		}

		public int getMaxBetIndex()
		{
			// Without the level table (an offline start) only the smallest bet is offered.
			if (LEVEL_REWARD == null)
			{
				return 0;
			}
			// The current level indexes LEVEL_REWARD directly, so it must stay below the number of
			// table rows.
			return int.Parse((string)LEVEL_REWARD[Inventory.getCount(ITEM_LEVEL)]["maxbet"]);
		}

		/*
		 * money displays
		 */

		public string getDisplayString(int amt, int mode)
		{
			// Splits display points into whole coins and hundredths, then keeps only the tenths
			// digit. Example: 12345 gives 123 and 45, then 4, so DEFAULT appends .4. For 12305 the
			// tenths digit is 0, so DEFAULT shows no decimal.
			int dollars	= amt / BALANCE_CONVERSION;
			string ds = TextUtils.formatInt(dollars);
			int cents	= amt % BALANCE_CONVERSION;

			cents = cents / 10;

			bool showDecimal = false;

			// DETAILED always shows the tenths digit, DEFAULT only when it is non-zero, and
			// NODECIMAL never; an unknown mode is reported and shows none.
			switch (mode)
			{
				case DISPLAY_DETAILED:
					showDecimal = true;
					break;
				case DISPLAY_DEFAULT:
					if (cents != 0)
					{
						showDecimal = true;
					}
					break;
				case DISPLAY_NODECIMAL:
					showDecimal = false;
					break;
				default:
					wtf("unknown coin display mode");
					break;
			}


			if (showDecimal)
			{
				ds += "." + TextUtils.padNumber(cents, 1, "0");
			}

			return ds;
		}

		public string getCoinDisplay(int amt, bool detailed= false, bool disableDecimal= false)
		{
			// disableDecimal wins over detailed when both are set.
			if(disableDecimal)
			{
				return getDisplayString(amt, DISPLAY_NODECIMAL);
			}
			if(detailed)
			{
				return getDisplayString(amt, DISPLAY_DETAILED);
			}
			return getDisplayString(amt, DISPLAY_DEFAULT);
		}

		public string getBalanceDisplay(bool detailed= false, bool disableDecimal= false)
		{
			int amt = getBalance();
			return getCoinDisplay(amt, detailed, disableDecimal);
		}

		public string tweenCoinDisplay(int amt, int currentTime, int animLength, int start=0)
		{
			// Clamps elapsed time to 0..animLength, eases from start to amt, then clamps the
			// result to 0..amt.
			if(currentTime < 0) //no going back in time brah
			{
				currentTime= 0;
			}

			if(currentTime > animLength)
			{
				currentTime = animLength;
			}

			int value = (int)Equations.easeOutSine(currentTime, start, amt - start, animLength);

			if(value > amt)
			{
				value = amt;
			}
			if(value < 0)
			{
				value = 0;
			}

			// The decimal appears only within the last whole coin before the target, and only when
			// the target has a fractional part. Example: with amt 5050, value 4900 shows 49 and
			// value 5000 shows 50.0.
			return getCoinDisplay(value, true, (value < amt - BALANCE_CONVERSION || amt % BALANCE_CONVERSION == 0));
		}

		/*
		 * challenge stuff
		 */

		public Dictionary<string, object> getChallengeInfo(string type, int game)
		{
			// Returns the first row with matching type and game, or null when there is none or
			// before loadGame. A row of the matching type must have a numeric game column.
			for (int i = 0; challengeData != null && i < challengeData.Count; i++)
			{
				if ((string)challengeData[i]["type"] == type && int.Parse((string)challengeData[i]["game"]) == game)
				{
					return challengeData[i];
				}
			}
			return null;
		}

		public int getChallengeValue(string type, int game)
		{
			// Progress lives in the tracking counter challenge_val_<type>_<game>, which
			// updateChallenge increments.
			string countName = "challenge_val_" + type + "_" + game;
			return TrackingStore.getCounter(countName);
		}

		public int getChallengeRank(string type, int game)
		{
			int value = getChallengeValue(type, game);
			Dictionary<string, object> info = getChallengeInfo(type, game);

			if (info == null)
			{
				return 0;
			}

			int rank = 0;
			// Checks value1 to value4 in order, and the last one the counter has reached gives the
			// rank; the columns must be numeric strings. Example: thresholds 100, 300, 600, 1000
			// with value 450 give rank 2.
			for (int i = 1; i < 5; i++)
			{
				string key = "value" + i;
				int t = int.Parse((string)info[key]);

				if (value >= t)
				{
					rank = i;
				}
			}
			return rank;
		}

		public int getChallengeThreshold(string type, int game, int rank=-1)
		{
			// rank -1 means use the current rank, and rank 0 has threshold 0 without reading the
			// table.
			if (rank == -1)
			{
				rank = getChallengeRank(type, game);
			}
			if (rank == 0)
			{
				return 0;
			}
			Dictionary<string, object> info = getChallengeInfo(type, game);

			return int.Parse((string)info["value" + rank]);
		}

		public List<Dictionary<string, object>> getChallengeList(int game)
		{
			List<Dictionary<string, object>> list = new List<Dictionary<string,object>>();
			if (challengeData != null)
			{
				for (int i = 0; i < challengeData.Count; i++)
				{
					object gameId = challengeData[i]["game"];
					object title = challengeData[i]["title"];
					// Rows with no game value are skipped, and rows titled # are left out.
					if (gameId != null)
					{
						if (int.Parse((string)gameId) == game || game == -1) //special case for adding ALL challenges for game -1
						{
							if ((string)title != "#")
							{
								list.Add(challengeData[i]);
							}
						}
					}
				}
			}
			return list;
		}

		public int getChallengePoints(int game)
		{
			List<Dictionary<string, object>> challengeList = getChallengeList(game);
			int levelsCompleted = 0;
			List<int> rewards = new List<int>();
			// Turns per-rank points into running totals 0, 5, 15, 40, 90, 190, so rewards[r] is
			// every point earned up to rank r.
			for (int i = 0; i < CHALLENGE_RANK_POINTS.Length; i++)
			{
				levelsCompleted += CHALLENGE_RANK_POINTS[i];
				rewards.Add(levelsCompleted);
			}

			int points = 0;
			for (int i = 0; i < challengeList.Count; i++)
			{
				string type = (string)challengeList[i]["type"];
				int gameId = int.Parse((string)challengeList[i]["game"]);
				int rank = getChallengeRank(type, gameId);
				// Example: two challenges at ranks 2 and 0 give 15 + 0 = 15 points.
				points += rewards[rank];
			}

			return points;
		}

		public int getChallengeTotalPoints(int game)
		{
			List<Dictionary<string, object>> challengeList = getChallengeList(game);
			int levelsCompleted = 0;
			List<int> rewards = new List<int>();
			for (int i = 0; i < CHALLENGE_RANK_POINTS.Length; i++)
			{
				levelsCompleted += CHALLENGE_RANK_POINTS[i];
				rewards.Add(levelsCompleted);
			}
			// The maximum is the last running total, 190, for each listed challenge; three
			// challenges give 570.
			return rewards[rewards.Count - 1] * challengeList.Count;
		}

		public float getChallengeProgress(string type, int gameId)
		{
			// Fraction of the way from the current rank's threshold to the next. Example:
			// thresholds 100 and 300 with value 150 give rank 1 and (150 - 100) / (300 - 100) =
			// 0.25.
			int rank = getChallengeRank(type, gameId);
			int value = getChallengeValue(type, gameId);
			int newThreshold = getChallengeThreshold(type, gameId, rank);
			int nextThreshold = getChallengeThreshold(type, gameId, rank + 1);

			int range = nextThreshold - newThreshold;
			int progress = value - newThreshold;
			return (float)progress / range;
		}

		public bool updateChallenge(string type, int game, int amount)
		{
			int oldRank = getChallengeRank(type, game);
			string countName = "challenge_val_" + type + "_" + game;
			// The rank is read before and after adding amount, so the result is true exactly when
			// this update crossed at least one threshold.
			TrackingStore.incrementCounter(countName, amount);
			int newRank = getChallengeRank(type, game);

			if (newRank > oldRank)
			{
				return true;
			}
			return false;
		}

		public bool hasChallenge(string type, int game)
		{
			return getChallengeInfo(type, game) != null;
		}


		public void paint()
		{
			// Only PLAY has a game to draw.
			if (state == STATE_PLAY)
			{
				game.paint();
			}
		}

		/*
		 * windows
		 */

		/*
		 * messages waiting for the game to show them, one at a time
		 */
		public List<Dictionary<string, object>> messageQueue = new List<Dictionary<string, object>>();

		/*
		 * path of the button held down in a window, null when none
		 */
		public string buttonDown;

		/*
		 * loading bar shown while a game loads, frames 1..101
		 */
		public MovieClip loadingProgress;

		protected Stage stage;
		protected BaseReelGame game;
		/// <summary>
		/// Open windows by name. onMouseEvent uses these clips to tell which window an event
		/// belongs to, and applyParameters adds any clip it is given.
		/// </summary>
		protected Dictionary<string, MovieClip> windows = new Dictionary<string, MovieClip>();
		/// <summary>
		/// Texts set by setPopupMessage, used up by the next createWindow call that is not for
		/// controls.
		/// </summary>
		protected Dictionary<string, object> popupMessage;
		/// <summary>
		/// Name of the window that used the popup message; closing it with its close button clears
		/// the game's last message.
		/// </summary>
		protected string messageWindow;
		protected bool messageQuits;
		protected bool soundPlaying;
		protected string bonusWindow;

		protected void openLobby()
		{
			MovieClip lobby = createWindow("lobby", false, "ui-mainv2", "prefabs/");
			Dictionary<string, object> param = new Dictionary<string, object>();
			// GAME_NAME starts with an empty slot, so numbering starts at 1 and matches the game_i
			// buttons that handleClick turns into selectedGame.
			for (int i = 1; i < GAME_NAME.Length; i++)
			{
				param["game_" + i + ".text"] = GAME_NAME[i];
			}
			applyParameters(lobby, param);
		}

		/*
		 * loads a window from its library and puts it on the stage, replacing one of the same name
		 */
		public MovieClip createWindow(string name, bool modal, string domain, string path)
		{
			// Closing first keeps one window per name and removes any old clip of that name from
			// the stage.
			closeWindow(name);
			MovieClip window = assets.getLibraryMc(name, domain);
			window.name = name;
			stage.addChild(window);
			windows[name] = window;

			Dictionary<string, object> param = new Dictionary<string, object>();
			if (name == "controls")
			{
				// The controls window takes its contents from the running game, so it can only be
				// created while game is set.
				game.createUI(param, name);
			}
			else if (popupMessage != null)
			{
				// The pending message's params must be a Dictionary<string,string>, and the
				// message serves one window only.
				foreach (KeyValuePair<string, string> text in (Dictionary<string, string>)popupMessage["params"])
				{
					param[text.Key] = text.Value;
				}
				messageWindow = name;
				popupMessage = null;
			}
			applyParameters(window, param);
			return window;
		}

		protected void closeWindow(string name)
		{
			if (windows.ContainsKey(name))
			{
				stage.removeChild(windows[name]);
				windows.Remove(name);
			}
		}

		/*
		 * each key is a dot path below the clip: a bool sets visible, a string the text, an int x;
		 * a clip of the game's that gets its parameters here takes input as a window
		 */
		public void applyParameters(MovieClip clip, Dictionary<string, object> param)
		{
			// Registering the clip lets mouse events inside it resolve to this clip as their
			// window.
			if (!windows.ContainsKey(clip.name))
			{
				windows[clip.name] = clip;
			}
			foreach (KeyValuePair<string, object> pair in param)
			{
				DisplayObject target = clip;
				foreach (string part in pair.Key.Split('.'))
				{
					// Each dot-separated name is looked up as a child of the previous one; a
					// missing link makes the whole key do nothing.
					target = target == null ? null : target.getChildByName(part);
				}
				if (target == null)
				{
					continue;
				}
				// Holder values are unwrapped first. Values of other types, and strings on targets
				// that are not text fields, change nothing.
				object value = pair.Value is Holder ? ((Holder)pair.Value).get() : pair.Value;
				if (value is bool)
				{
					target.visible = (bool)value;
				}
				else if (value is string && target is TextField)
				{
					((TextField)target).text = (string)value;
				}
				else if (value is int)
				{
					target.x = (int)value;
				}
			}
		}

		/*
		 * the texts of the next popup
		 */
		public void setPopupMessage(Dictionary<string, object> msg)
		{
			popupMessage = msg;
		}

		public void loadMessageWindow(string text, bool quit, string button)
		{
			// createWindow may already have applied a pending popup message; text and button.text
			// are applied after it and take precedence.
			MovieClip window = createWindow("popup_message", false, "ui-mainv2", "prefabs/");
			Dictionary<string, object> param = new Dictionary<string, object>();
			param["text"] = text;
			param["button.text"] = button;
			applyParameters(window, param);
			// Read when the button is clicked: true quits the application.
			messageQuits = quit;
		}

		public void createBonusWindow(string domain)
		{
			// The name is kept so handleClick can recognise pick_ buttons in it and
			// clearBonusWindow can close it.
			bonusWindow = "bonus_window";
			createWindow(bonusWindow, false, domain, "prefabs/");
		}

		public void clearBonusWindow()
		{
			closeWindow(bonusWindow);
		}

		public void setScreenResolution(int width, int height, bool fullscreen)
		{
			Screen.SetResolution(width, height, fullscreen);
		}

		public bool getSoundPlaying()
		{
			return soundPlaying;
		}

		public void setSoundPlay(bool play)
		{
			soundPlaying = play;
		}

		public int getGameMode()
		{
			return gameMode;
		}

		/*
		 * mouse events from the stage, resolved to the window they land in and the button's dot
		 * path inside it (null on the window itself)
		 */
		protected void onMouseEvent(CEvent e)
		{
			string path = null;
			DisplayObject window = e.target;
			// Walks up the parents until it reaches a registered window, joining names into a
			// dotted path. Example: a click on label inside button bonus in the lobby gives path
			// bonus.label and window lobby. If no window is found, name is null.
			while (window != null && !windows.ContainsValue(window as MovieClip))
			{
				path = path == null ? window.name : window.name + "." + path;
				window = window.parent;
			}
			string name = window == null ? null : window.name;
			switch (e.type)
			{
				case MouseEvent.MOUSE_OVER:
				case MouseEvent.MOUSE_OUT:
					if (name == "controls")
					{
						// Both over and out notify the game; out passes a null path.
						string hovered = e.type == MouseEvent.MOUSE_OVER ? path : null;
						game.hoverControls(hovered, name);
						game.buttonHover(hovered, name);
					}
					break;
				case MouseEvent.MOUSE_DOWN:
					buttonDown = path;
					break;
				case MouseEvent.MOUSE_UP:
					buttonDown = null;
					break;
				case MouseEvent.CLICK:
					handleClick(path, name);
					break;
			}
		}

		/// <summary>
		/// Branches are tried in order and only the first match runs. While a game exists, the
		/// general handleControls branch takes any click with a path in a non-popup window,
		/// including the bonus window's other buttons.
		/// </summary>
		protected void handleClick(string path, string window)
		{
			if (window == "lobby" && path != null && path.StartsWith("game_"))
			{
				closeWindow("lobby");
				// The button name after game_ must be a number; it becomes selectedGame for the
				// GAMELOAD tick.
				selectedGame = int.Parse(path.Substring("game_".Length));
				setState(STATE_GAMELOAD);
			}
			else if (window == "lobby" && path == "bonus" && canCollectBonus())
			{
				collectBonus();
			}
			else if (window == "controls" && path == "hud.lobby")
			{
				// Tears the game down, empties the stage and the window table, starts a new server
				// load if the link is idle, and re-enters the menu, which builds a new lobby.
				game.shutdown();
				game = null;
				stage.removeAllChildren();
				windows.Clear();
				if (!comms.working())
				{
					ReCalledLoadOnComms();
				}
				setState(STATE_MENU);
			}
			else if (window != null && window == bonusWindow && path != null && path.StartsWith("pick_"))
			{
				game.setBonusPicked(true);
			}
			else if (game != null && window != null && !window.StartsWith("popup_") && path != null)
			{
				game.handleControls(path, window);
			}
			else if (window == "popup_message" && path == "button")
			{
				closeWindow(window);
				if (messageQuits)
				{
					Application.Quit();
				}
			}
			else if (window != null && window.StartsWith("popup_") && path == "close")
			{
				closeWindow(window);
				// Only the window that showed the queued popup message clears the game's last
				// message. Closing popup_levelup in that role pays the current level's reward and
				// tells the game the max bet may have changed.
				if (window == messageWindow)
				{
					messageWindow = null;
					game.clearLastMessage();
					if (window == "popup_levelup")
					{
						giveLevelReward(getLevel());
						game.maxBetChanged();
					}
				}
			}
			else if (game != null && (window == null || path == null))
			{
				// Clicks outside any window, or on a window's own background, go to the game.
				game.ClickToHideTables();
			}
		}

		/// <summary>
		/// Accepts every event and ignores its arguments.
		/// </summary>
		private class TempAlert : IEventListener
		{
			public bool handleEvent(string name, string data)
			{
				return true;
			}
		}

	}

}
