/*
 * Scenario tests that drive a whole reel game through GameRun with scripted spin outcomes, then
 * check game states, on-stage display objects, balances, challenge counters, logged events and
 * saved player text. Each test starts a run, enters a game by number, presses jump to spin and
 * steps frames until a state or display object appears. In these runs the starting balance is
 * 100000, a spin costs 25, and win amounts display as hundredths, so 260 shows as 2.6. Challenge
 * counters are read straight from TrackingStore under the key challenge_val_, type, underscore,
 * game number.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using game.reels;
using library.data;
using pumpkin.display;
using pumpkin.text;
using UnityEngine;
using Xunit;

namespace tests
{
	/* wins, modes, messages, challenges and saving, against scripted spin outcomes */
	public class WinsTests
	{
		/// <summary>
		/// Inventory item ids. The saved text stores them as item_ plus the id, so level 1 appears
		/// as "item_4":1.
		/// </summary>
		private const int COINS = 1;
		private const int EXPERIENCE = 3;
		private const int LEVEL = 4;

		private static int challenge(string type, int game = 1)
		{
			return TrackingStore.getCounter("challenge_val_" + type + "_" + game);
		}

		/// <summary>
		/// Keeps only stage names where a digit follows "winline_", leaving out other objects whose
		/// names share that prefix.
		/// </summary>
		private static List<string> winlines(GameRun run)
		{
			return GameRun.names(Stage.instance).FindAll(n => n != null && n.StartsWith("winline_") && char.IsDigit(n[8]));
		}

		[Fact]
		public void bigWinPlaysTheJackpotThenTheLinesOverviewThenEachLineLargestFirst()
		{
			using (GameRun run = new GameRun("[{\"winnings\":[0,60,200],\"matches\":[0,3,3]}]"))
			{
				run.start();
				BaseReelGame game = run.enter(1);
				run.pressJump();
				run.until(() => game.getState() == BaseReelGame.STATE_DISPLAY_JACKPOT);
				Assert.True(run.visible("jackpot"));
				Assert.Equal(1, challenge("jackpot"));
				// After 200 frames the jackpot counter has reached the total win: 60 plus 200 is
				// 260, shown as 2.6.
				run.frames(200);
				Assert.Equal("2.6", run.text("jackpot.value"));
				run.until(() => game.getState() == BaseReelGame.STATE_DISPLAY_SPAGETTI);
				Assert.Equal("jackpot", run.world.messageQueue.Last()["type"]);
				run.frame();
				Assert.Equal(new List<string> { "winline_2", "winline_3" }, winlines(run));
				run.until(() => game.getState() == BaseReelGame.STATE_DISPLAY_WINLINES);
				run.frames(2);
				Assert.Equal(new List<string> { "winline_3" }, winlines(run));
				Assert.Equal("2", run.text("small_win_amount.value"));
				Assert.Equal("2.6", run.text("controls.win_amount"));
				run.frames(120);
				Assert.Equal(new List<string> { "winline_2" }, winlines(run));
				Assert.Equal("0.6", run.text("small_win_amount.value"));
				// Only the cost of the spin, 25, was paid, and the 260 won was added.
				Assert.Equal(100000 - 25 + 260, run.world.getBalance());
			}
		}

		[Fact]
		public void scatterWinTakesItsTurnAfterTheLines()
		{
			using (GameRun run = new GameRun("[{\"winnings\":[20],\"matches\":[3],\"scatterWin\":4}]"))
			{
				run.start();
				BaseReelGame game = run.enter(1);
				run.pressJump();
				run.until(() => game.getState() == BaseReelGame.STATE_DISPLAY_WINLINES);
				run.frames(2);
				Assert.Equal(new List<string> { "winline_1" }, winlines(run));
				run.frames(120);
				Assert.Empty(winlines(run));
				run.frames(120);
				Assert.Equal(new List<string> { "winline_1" }, winlines(run));
			}
		}

		[Fact]
		public void winGradesAndTheJackpotThreshold()
		{
			// Totals of 24, 60, 124, 125 and 450 are displayed as 0.24, 0.6, 1.24, 1.25 and 4.5.
			// The logged amounts keep one decimal digit, so both 124 and 125 log as 1.2.
			string outcomes = "[{\"winnings\":[24]},{\"winnings\":[60]},{\"winnings\":[124]},{\"winnings\":[125]},{\"winnings\":[450]}]";
			using (GameRun run = new GameRun(outcomes))
			{
				run.start();
				BaseReelGame game = run.enter(1);
				List<int> seen = new List<int>();
				for (int i = 0; i < 5; i++)
				{
					run.pressJump();
					// Each spin reaches either the jackpot screen or the lines overview, and the
					// state seen is recorded before waiting for the spin to settle.
					run.until(() => game.getState() == BaseReelGame.STATE_DISPLAY_JACKPOT || game.getState() == BaseReelGame.STATE_DISPLAY_SPAGETTI);
					seen.Add(game.getState());
					run.until(() => game.getState() == BaseReelGame.STATE_DISPLAY_WINLINES || game.getState() == BaseReelGame.STATE_IDLE);
				}
				string events = run.events();
				Assert.DoesNotContain("win=0.2 ", events);
				Assert.Contains("game1_jackpot_small win=0.6 ", events);
				Assert.Equal(2, events.Split("game1_jackpot_medium win=1.2 ").Length - 1);
				Assert.Contains("game1_jackpot_epic win=4.5 ", events);
				int spagetti = BaseReelGame.STATE_DISPLAY_SPAGETTI;
				int jackpot = BaseReelGame.STATE_DISPLAY_JACKPOT;
				// 24 logs no jackpot event at all. 60 and 124 log small and medium jackpot events
				// but still go to the lines overview, and only 125 and above open the jackpot
				// screen.
				Assert.Equal(new List<int> { spagetti, spagetti, spagetti, jackpot, jackpot }, seen);
			}
		}

		[Fact]
		public void freeSpinsSwitchTheScreenSpinByThemselvesAndEndWithTheTotal()
		{
			string outcomes = "[{\"nextMode\":1,\"freeSpinsLeft\":2},"
				+ "{\"mode\":1,\"nextMode\":1,\"freeSpinsLeft\":1,\"winnings\":[50],\"freeSpinWin\":50},"
				+ "{\"mode\":1,\"nextMode\":0,\"freeSpinsLeft\":0,\"winnings\":[30],\"freeSpinWin\":80}]";
			using (GameRun run = new GameRun(outcomes))
			{
				run.start();
				BaseReelGame game = run.enter(1);
				run.pressJump();
				run.until(() => game.getState() == BaseReelGame.STATE_ENTER_FREESPIN);
				Assert.True(run.visible("freespin_start"));
				// After the 70-frame intro the free-spin background replaces the normal one, and
				// the control shows the 2 spins left from the triggering outcome.
				run.frames(70);
				Assert.True(run.visible("freespin_background"));
				Assert.False(run.visible("background"));
				Assert.Equal("2", run.text("controls.freespin_block.fs_amount"));
				run.until(() => game.getState() == BaseReelGame.STATE_EXIT_FREESPIN);
				Assert.True(run.visible("freespin_end"));
				run.until(() => game.getState() == BaseReelGame.STATE_IDLE);
				// The end screen shows freeSpinWin from the last free spin, 80, as 0.8, not the
				// sum of the per-spin winnings.
				Assert.Equal("WON: 0.8", run.text("freespin_end.value"));
				Assert.True(run.visible("background"));
				Assert.Equal(1, challenge("freespin"));
				// only the triggering spin was paid for
				Assert.Equal(100000 - 25 + 80, run.world.getBalance());
				Assert.Contains("game1_freespin_end win=0.8 ", run.events());
			}
		}

		[Fact]
		public void bonusRoundOpensTheBonusWindowWaitsForThePickAndClosesIt()
		{
			using (GameRun run = new GameRun("[{\"bonusTriggered\":true,\"bonusWin\":500}]"))
			{
				run.start();
				// The bonus round is tested in game 2, so its challenge and event keys use game 2.
				BaseReelGame game = run.enter(2);
				run.pressJump();
				run.until(() => game.getState() == BaseReelGame.STATE_ENTER_BONUS);
				Assert.True(run.visible("bonus_start"));
				run.until(() => run.find("bonus_window") != null);
				run.until(() => game.getState() == BaseReelGame.STATE_BONUS_REVEAL);
				// until the pick, the round goes back to picking
				run.until(() => game.getState() == BaseReelGame.STATE_BONUS_PICK);
				run.frames(30);
				Assert.Contains(game.getState(), new[] { BaseReelGame.STATE_BONUS_PICK, BaseReelGame.STATE_BONUS_REVEAL });
				// Clicking a pick ends the reveal and pick loop. The bonus win of 500 shows as 5.
				run.click("bonus_window.pick_2");
				run.until(() => game.getState() == BaseReelGame.STATE_EXIT_BONUS);
				Assert.True(run.visible("bonus_end"));
				run.until(() => game.getState() == BaseReelGame.STATE_IDLE);
				Assert.Null(run.find("bonus_window"));
				Assert.Contains("game2_bonus_end win=5 ", run.events());
				Assert.Equal(1, challenge("pickme", 2));
				Assert.Equal("5", run.text("controls.win_amount"));
				// picked, so the controls answer again
				run.pressJump();
				// Pressing jump immediately starts a spin, so no bonus state is holding the
				// controls.
				Assert.Equal(BaseReelGame.STATE_SPINNING, game.getState());
			}
		}

		[Fact]
		public void bonusModeEndsThroughTheExitBonusState()
		{
			using (GameRun run = new GameRun("[{\"mode\":2,\"nextMode\":0}]"))
			{
				run.start();
				// Game 4 runs at scaleY 1. An outcome already in mode 2 that returns to mode 0
				// must pass through the bonus exit state before idle.
				BaseReelGame game = run.enter(4);
				Assert.Equal(1, Stage.instance.scaleY);
				run.pressJump();
				run.until(() => game.getState() == BaseReelGame.STATE_EXIT_BONUS);
				run.until(() => game.getState() == BaseReelGame.STATE_IDLE);
			}
		}

		[Fact]
		public void messagesShowOneAtATimeAndLevelUpPaysOnClose()
		{
			using (GameRun run = new GameRun("[{\"winnings\":[200],\"matches\":[3]}]"))
			{
				run.start();
				BaseReelGame game = run.enter(1);
				// Nine experience points plus this spin's winnings trigger a level up, and both
				// the level up and the jackpot message are queued.
				Inventory.setItemCount(EXPERIENCE, 9);
				run.pressJump();
				run.until(() => run.find("popup_levelup") != null);
				Assert.Equal("1", run.text("popup_levelup.level"));
				Assert.Equal(2, run.world.messageQueue.Count);
				int balance = run.world.getBalance();
				run.frames(10);
				// While the level-up popup is open, no later message appears.
				Assert.Null(run.find("popup_challenge"));
				run.click("popup_levelup.close");
				Assert.Null(run.find("popup_levelup"));
				// The level-up reward of 5000 is paid when the popup is closed, not when it opens.
				Assert.Equal(balance + 5000, run.world.getBalance());
				run.until(() => run.find("popup_challenge") != null);
				Assert.Equal("jackpot", run.text("popup_challenge.type"));
				run.click("popup_challenge.close");
				run.until(() => run.find("popup_jackpot") != null);
				Assert.Equal("200", run.text("popup_jackpot.won"));
				run.click("popup_jackpot.close");
				run.frames(10);
				Assert.Empty(run.world.messageQueue);
			}
		}

		[Fact]
		public void spinUpdatesEachChallengeRule()
		{
			using (GameRun run = new GameRun("[{\"winnings\":[0,200,100,100],\"matches\":[0,5,4,3],\"scatterWin\":300}]"))
			{
				run.start();
				BaseReelGame game = run.enter(1);
				// Selects bet table item 3 and turns off fast mode before spinning, which the
				// wager and fastspin counters then reflect.
				run.click("controls.bet");
				run.click("controls.bet_table.item_3");
				run.click("controls.context_window.fastmode_off");
				run.pressJump();
				run.until(() => game.getState() == BaseReelGame.STATE_DISPLAY_WINLINES);
				Assert.Equal(2, challenge("wager"));
				Assert.Equal(1, challenge("spins"));
				Assert.Equal(1, challenge("fastspin"));
				Assert.Equal(1, challenge("3xmatch"));
				Assert.Equal(1, challenge("4xmatch"));
				Assert.Equal(1, challenge("5xmatch"));
				Assert.Equal(3, challenge("scatter"));
				// Three lines won 200, 100 and 100 plus a scatter of 300, 700 in all, which the
				// won counter records as 7. The scatter counter records 300 as 3, and the three
				// winning lines give matched 3.
				Assert.Equal(7, challenge("won"));
				Assert.Equal(3, challenge("matched"));
			}
		}

		[Fact]
		public void challengeRanksAndProgress()
		{
			using (GameRun run = new GameRun())
			{
				run.start();
				// spins thresholds are 10, 50, 200, 1000
				TrackingStore.setCounter("challenge_val_spins_1", 16);
				Assert.Equal(1, run.world.getChallengeRank("spins", 1));
				// 16 sits between thresholds 10 and 50, so progress is (16 - 10) / (50 - 10) =
				// 0.15.
				Assert.Equal(0.15f, run.world.getChallengeProgress("spins", 1), 3);
				Assert.Equal(0, run.world.getChallengeThreshold("spins", 1, 0));
				// 16 + 33 = 49 stays below 50, so the rank is unchanged and false is returned. One
				// more reaches 50 and rank 2.
				Assert.False(run.world.updateChallenge("spins", 1, 33));
				Assert.True(run.world.updateChallenge("spins", 1, 1));
				Assert.Equal(2, run.world.getChallengeRank("spins", 1));
				Assert.Equal(0, run.world.getChallengeRank("nothing", 1));
				// rank 2 is worth 15, every other challenge of game 1 is at rank 0
				Assert.Equal(15, run.world.getChallengePoints(1));
			}
		}

		[Fact]
		public void progressPopupFadesInStaysAndIsRemoved()
		{
			using (GameRun run = new GameRun())
			{
				run.start();
				run.enter(1);
				// The spin raises the counter to 3, which the popup shows against the first
				// threshold, 10.
				TrackingStore.setCounter("challenge_val_spins_1", 2);
				run.pressJump();
				Assert.Equal("rank 1 - 3 / 10", run.text("popup_progress.progress"));
				Assert.True(run.find("popup_progress").alpha < 0.1f);
				// The popup fades in within 40 frames, is still there 240 frames later and is gone
				// after 60 more.
				run.frames(40);
				Assert.Equal(1, run.find("popup_progress").alpha);
				run.frames(240);
				Assert.NotNull(run.find("popup_progress"));
				run.frames(60);
				Assert.Null(run.find("popup_progress"));
			}
		}

		[Fact]
		public void outOfCoinsOpensThePopupAndLeavesTheBalance()
		{
			using (GameRun run = new GameRun())
			{
				run.start();
				BaseReelGame game = run.enter(1);
				// 10 is below the 25 a spin costs, so the spin is refused, the game stays idle and
				// nothing is charged.
				run.world.setBalance(10, "test");
				run.pressJump();
				Assert.NotNull(run.find("popup_outofcoins"));
				Assert.Equal(BaseReelGame.STATE_IDLE, game.getState());
				Assert.Equal(10, run.world.getBalance());
				run.click("popup_outofcoins.close");
				Assert.Null(run.find("popup_outofcoins"));
			}
		}

		[Fact]
		public void levelUpSavesAndTheNextStartResumes()
		{
			string saved;
			int balance;
			using (GameRun run = new GameRun())
			{
				run.start();
				BaseReelGame game = run.enter(1);
				Inventory.setItemCount(EXPERIENCE, 9);
				run.pressJump();
				// Waits until the saved player text records level 1, then hands that text to a new
				// run.
				run.until(() => run.readPlayer().Contains("\"item_4\":1"));
				balance = run.world.getBalance();
				saved = run.readPlayer();
			}
			using (GameRun run = new GameRun(null, saved))
			{
				run.start();
				Assert.Equal(1, run.world.getLevel());
				Assert.Equal(balance, run.world.getBalance());
				// The resumed run keeps the level, balance and challenge counters, and its start
				// adds a second play session.
				Assert.Equal(1, challenge("spins"));
				Assert.Equal(2, TrackingStore.getCounter("playsessions"));
			}
		}

		[Fact]
		public void addXpRaisesTheLevelOneStepPerCall()
		{
			using (GameRun run = new GameRun())
			{
				run.start();
				// Each call raises the level by exactly one, whatever the amount, even 0. The
				// public_level counter stays 0.
				Assert.True(run.world.addXp(100));
				Assert.Equal(1, run.world.getLevel());
				Assert.Equal(0, TrackingStore.getCounter("public_level"));
				Assert.True(run.world.addXp(0));
				Assert.Equal(2, run.world.getLevel());
			}
		}

		[Fact]
		public void addXpSavesAfterMoreThanTenCalls()
		{
			using (GameRun run = new GameRun())
			{
				run.start();
				for (int i = 0; i < 10; i++)
				{
					run.world.addXp(0);
				}
				run.frames(30);
				// Ten calls save nothing, even after 30 frames. The eleventh call triggers a save
				// whose game_0_spins count is 11.
				Assert.DoesNotContain("game_0_spins", run.readPlayer());
				run.world.addXp(0);
				run.until(() => run.readPlayer().Contains("\"game_0_spins\":11"));
			}
		}

		[Fact]
		public void hourlyBonusIsCollectedOncePerHour()
		{
			using (GameRun run = new GameRun())
			{
				run.start();
				run.click("lobby.bonus");
				// The first click adds 25000. A second click in the same run adds nothing.
				Assert.Equal(100000 + 25000, run.world.getBalance());
				run.click("lobby.bonus");
				Assert.Equal(100000 + 25000, run.world.getBalance());
			}
		}

		[Fact]
		public void wakingInTheLobbyReloadsTheLastLoadReply()
		{
			long now = DateTimeOffset.UtcNow.ToUnixTimeSeconds();
			// Player text with a coin balance (item 1) of 5000, timestamps of the current time and
			// one earlier play session.
			string player = "{\"tracking\":{\"playsessions\":1,\"item_1\":5000},\"data\":{},\"created\":" + now + ",\"active\":" + now + ",\"progressive\":1000000}";
			using (GameRun run = new GameRun(null, player))
			{
				run.start();
				BaseReelGame game = run.enter(1);
				run.pressJump();
				run.until(() => game.getState() == BaseReelGame.STATE_IDLE);
				// One paid spin with no win leaves 5000 - 25.
				Assert.Equal(4975, run.world.getBalance());
				run.click("controls.hud.lobby");
				run.until(() => !run.world.commsWorking());
				// Back in the lobby, with comms idle, setting the app not awake and stepping one
				// frame reloads the last load reply. The balance returns to 5000 and the play
				// session count goes up to 2.
				run.world.setAppAwake(false);
				run.frame();
				Assert.Equal(5000, run.world.getBalance());
				Assert.Equal(2, TrackingStore.getCounter("playsessions"));
			}
		}
	}
}
