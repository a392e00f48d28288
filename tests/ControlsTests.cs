/*
 * Drives reel game 1, and game 3 once, through a GameRun. Each test starts the run, enters a game
 * from the lobby, then clicks, hovers or holds display objects named by dotted paths and steps
 * frames. It then checks what is visible, the texts shown, the game's state and TrackingStore
 * counters. start must come before enter, and the using block disposes the run after each test.
 */
using System;
using System.Collections.Generic;
using game.reels;
using library.data;
using pumpkin.display;
using pumpkin.events;
using UnityEngine;
using Xunit;

namespace tests
{
	/* the reel game's controls, clicked in the controls window */
	public class ControlsTests
	{
		/// <summary>
		/// Counts stage objects named winline_ followed by a digit, as a drawn line such as
		/// winline_5 is; names that share the prefix but go on with a non-digit are left out.
		/// </summary>
		private static int winlinesShown(GameRun run)
		{
			return GameRun.names(Stage.instance).FindAll(n => n != null && n.StartsWith("winline_") && char.IsDigit(n[8])).Count;
		}

		[Fact]
		public void betTableOffersBetsUpToTheLevelsMaximum()
		{
			using (GameRun run = new GameRun())
			{
				run.start();
				run.enter(1);
				run.click("controls.bet");
				Assert.True(run.visible("controls.bet_table"));
				// level 0 allows bet indices 0..3
				Assert.True(run.visible("controls.bet_table.item_3"));
				Assert.False(run.visible("controls.bet_table.item_4"));
				// Items label the bet with a Coins suffix, while bet_amount shows the bare number,
				// here 2.5.
				Assert.Equal("2.5 Coins", run.text("controls.bet_table.item_3.text"));
				run.click("controls.bet_table.item_3");
				Assert.False(run.visible("controls.bet_table"));
				Assert.Equal("2.5", run.text("controls.bet_amount"));
			}
		}

		[Fact]
		public void linesTableSetsTheLinesAndShowsThemFor180Ticks()
		{
			using (GameRun run = new GameRun())
			{
				run.start();
				run.enter(1);
				run.click("controls.winlines");
				Assert.True(run.visible("controls.betline_table"));
				Assert.Equal("10 Lines", run.text("controls.betline_table.item_2.text"));
				run.click("controls.betline_table.item_2");
				Assert.Equal(10, TrackingStore.getCounter("game1_selectedlines"));
				Assert.Equal("0.1", run.text("controls.bet_amount"));
				// Choosing lines draws every selected winline at once, ten here, and they stay
				// only for the 180 frames that follow.
				Assert.Equal(10, winlinesShown(run));
				run.frames(180);
				Assert.Equal(0, winlinesShown(run));
			}
		}

		[Fact]
		public void maxBetPicksTheLargestAffordableBet()
		{
			using (GameRun run = new GameRun())
			{
				run.start();
				run.enter(1);
				run.click("controls.maxbet");
				// With a new player's 100000 coins nothing limits the bet, so max bet lands on
				// 2.5, the level's top bet-table item.
				Assert.Equal("2.5", run.text("controls.bet_amount"));
				// lines first gives 25 x 2; bet per line first gives 10 x 10, the larger
				run.world.setBalance(110, "test");
				run.click("controls.maxbet");
				Assert.Equal("1", run.text("controls.bet_amount"));
				// nothing affordable leaves the bet alone
				run.world.setBalance(0, "test");
				run.click("controls.maxbet");
				Assert.Equal("1", run.text("controls.bet_amount"));
			}
		}

		[Fact]
		public void holdingSpinOpensTheAutospinTableAndAutostopEndsTheSpins()
		{
			using (GameRun run = new GameRun())
			{
				run.start();
				BaseReelGame game = run.enter(1);
				run.mouse(MouseEvent.MOUSE_OVER, "controls.spinautostop_block.spin");
				run.mouse(MouseEvent.MOUSE_DOWN, "controls.spinautostop_block.spin");
				// Holding opens the autospin table after 31 frames and by 63: 31 frames leave it
				// closed, and 32 more show it.
				run.frames(31);
				Assert.False(run.visible("controls.autospin_table"));
				run.frames(32);
				Assert.True(run.visible("controls.autospin_table"));
				run.mouse(MouseEvent.MOUSE_UP, "controls.spinautostop_block.spin");
				// item_1 starts ten autospins, and the count shown is what remains once the first
				// has begun.
				run.click("controls.autospin_table.item_1");
				Assert.False(run.visible("controls.autospin_table"));
				// the first of the ten spins has started and counts down
				Assert.Equal("9 Spins", run.text("controls.spinautostop_block.ac_block.auto_count"));
				Assert.Equal(BaseReelGame.STATE_SPINUP, game.getState());
				// The test waits for the second spin so that autostop meets a running series.
				run.until(() => run.text("controls.spinautostop_block.ac_block.auto_count") == "8 Spins");
				run.click("controls.spinautostop_block.autostop");
				Assert.Equal("", run.text("controls.spinautostop_block.ac_block.auto_count"));
				run.until(() => game.getState() == BaseReelGame.STATE_IDLE);
				// Once the game is idle, 60 more frames must not add to game_1_spins, which shows
				// that autostop cancelled the remaining spins and did more than clear the count.
				int spins = TrackingStore.getCounter("game_1_spins");
				run.frames(60);
				Assert.Equal(spins, TrackingStore.getCounter("game_1_spins"));
			}
		}

		[Fact]
		public void autospinStopsWhenTheBalanceRunsShort()
		{
			using (GameRun run = new GameRun())
			{
				run.start();
				BaseReelGame game = run.enter(1);
				// 60 coins pay for two spins at the default bet of 25 (60 − 25 − 25 = 10) but not
				// a third, so the out-of-coins popup opens and the count is cleared.
				run.world.setBalance(60, "test");
				// the auto button only opens the table
				run.click("controls.spinautostop_block.auto");
				Assert.Equal(BaseReelGame.STATE_IDLE, game.getState());
				run.click("controls.autospin_table.item_0");
				run.until(() => run.find("popup_outofcoins") != null);
				Assert.Equal(10, run.world.getBalance());
				Assert.Equal("", run.text("controls.spinautostop_block.ac_block.auto_count"));
				// each spin of the count is an autospin, checked against the balance
				Assert.Equal(2, TrackingStore.getCounter("challenge_val_auto_1"));
			}
		}

		[Fact]
		public void turboSoundAndContextWindow()
		{
			using (GameRun run = new GameRun())
			{
				run.start();
				run.enter(1);
				// The window's x is read after 20 frames because it moves over frames; the turbo
				// click moves it again, to between 170 and 171.
				run.click("controls.context_window.context");
				Assert.True(run.visible("controls.context_window.close"));
				Assert.False(run.visible("controls.context_window.context"));
				run.frames(20);
				Assert.Equal(10, run.find("controls.context_window").x);
				run.click("controls.context_window.fastmode_off");
				Assert.True(run.visible("controls.context_window.fastmode_on"));
				Assert.True(TrackingStore.getBool("game1_turbo"));
				run.frames(20);
				Assert.InRange(run.find("controls.context_window").x, 170, 171);
				run.click("controls.context_window.sound_on");
				Assert.True(run.visible("controls.context_window.sound_off"));
				run.pressJump();
				Assert.True(Camera.main.GetComponent<AudioSource>().mute);
			}
		}

		[Fact]
		public void payTablePagesShowPayoutsForTheBetPerLine()
		{
			using (GameRun run = new GameRun())
			{
				run.start();
				run.enter(1);
				run.click("controls.context_window.paytable");
				Assert.True(run.visible("paytable"));
				Assert.True(run.visible("paytable.paytable1"));
				Assert.False(run.visible("paytable.previous_paytable"));
				// symbol 9 pays 5000 for five, times 1 per line
				Assert.Equal("50", run.text("paytable.paytable1.winnings_symbol_9.match_5"));
				run.click("paytable.next_paytable");
				Assert.True(run.visible("paytable.paytable2"));
				Assert.False(run.visible("paytable.paytable1"));
				run.click("paytable.close_paytable");
				Assert.False(run.visible("paytable"));
			}
		}

		[Fact]
		public void game3KeepsItsPayTableShown()
		{
			using (GameRun run = new GameRun())
			{
				run.start();
				run.enter(3);
				// Game 3 shows its pay table on entry, and a control click does not hide it.
				Assert.True(run.visible("paytable"));
				run.click("controls.maxbet");
				Assert.True(run.visible("paytable"));
			}
		}

		[Fact]
		public void hoveringAMarkerShowsItsWinline()
		{
			using (GameRun run = new GameRun())
			{
				run.start();
				run.enter(1);
				// Hovering marker wl_5 draws winline_5 alone, and leaving the marker removes it
				// again.
				run.mouse(MouseEvent.MOUSE_OVER, "controls.markers.wl_5");
				Assert.NotNull(run.find("winline_5"));
				Assert.Equal(1, winlinesShown(run));
				run.mouse(MouseEvent.MOUSE_OUT, "controls.markers.wl_5");
				Assert.Equal(0, winlinesShown(run));
			}
		}

		[Fact]
		public void controlsAreRefusedWhileSpinningButSoundStillAnswers()
		{
			using (GameRun run = new GameRun())
			{
				run.start();
				BaseReelGame game = run.enter(1);
				// pressJump starts a spin at once, so the controls are tried while the reels turn:
				// the bet table stays shut, yet the sound toggle still switches.
				run.pressJump();
				Assert.Equal(BaseReelGame.STATE_SPINNING, game.getState());
				run.click("controls.bet");
				Assert.False(run.visible("controls.bet_table"));
				run.click("controls.context_window.sound_on");
				Assert.True(run.visible("controls.context_window.sound_off"));
			}
		}

		[Fact]
		public void lobbyButtonGoesBackToTheLobby()
		{
			using (GameRun run = new GameRun())
			{
				run.start();
				run.enter(1);
				// Leaving through the HUD removes the controls and clears the world's game.
				run.click("controls.hud.lobby");
				Assert.NotNull(run.find("lobby"));
				Assert.Null(run.find("controls"));
				Assert.Null(run.world.getGame());
			}
		}
	}
}
