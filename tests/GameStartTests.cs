/*
 * Checks what a GameRun does at start-up and on a first spin: a new player's inventory and session
 * count, a returning player's retention spins and hourly lobby bonus, the bet taken and the server
 * outcome paid, play without network, and the server error window. Returning players are built
 * from player JSON with times relative to now. One test runs a whole session as a separate Player
 * process driven by a script.
 */
using System;
using System.Collections.Generic;
using game.reels;
using library.data;
using pumpkin.text;
using UnityEngine;
using Xunit;

namespace tests
{
	public class GameStartTests
	{
		/// <summary>
		/// These are inventory item ids; player JSON keeps the same items in its tracking as item_1
		/// and item_11.
		/// </summary>
		private const int COINS = 1;
		private const int LIVES = 2;
		private const int BONUSSPINS = 11;

		/// <summary>
		/// Returns Unix seconds, so the created, active and bonus_time stamps written into player
		/// JSON sit a fixed span before the test runs.
		/// </summary>
		private static long now()
		{
			return DateTimeOffset.UtcNow.ToUnixTimeSeconds();
		}

		[Fact]
		public void newPlayerStartsWithCoinsLivesAndBonusSpins()
		{
			using (GameRun run = new GameRun())
			{
				run.start();
				Assert.Equal(100000, Inventory.getCount(COINS));
				Assert.Equal(5, Inventory.getCount(LIVES));
				Assert.Equal(10, Inventory.getCount(BONUSSPINS));
				Assert.Equal(1, TrackingStore.getCounter("playsessions"));
				Assert.Equal("Candy Coins", run.text("lobby.game_2.text"));
			}
		}

		[Theory]
		[InlineData(4, 7)]
		[InlineData(9, 10)]
		public void returningPlayerGetsABonusSpinPerThreeHoursAway(int held, int expected)
		{
			long t = now();
			// The player was created three days and a minute ago and last active ten hours ago.
			// Ten hours give three spins at one per three hours, so 4 becomes 7, while 9 + 3 stops
			// at 10. Retention counts the three days.
			string player = "{\"tracking\":{\"playsessions\":2,\"item_11\":" + held + ",\"item_1\":5000},\"data\":{},\"created\":" + (t - 3 * 86400 - 60) + ",\"active\":" + (t - 10 * 3600) + ",\"progressive\":1000000}";
			using (GameRun run = new GameRun(null, player))
			{
				run.start();
				Assert.Equal(expected, Inventory.getCount(BONUSSPINS));
				Assert.Equal(5000, Inventory.getCount(COINS));
				Assert.Equal(3, TrackingStore.getCounter("retention"));
				// the retention reward grew, so the world saved it
				run.until(() => run.readPlayer().Contains("\"retention\":3"));
			}
		}

		[Theory]
		[InlineData(3610, 5000 + 25000)]
		[InlineData(3500, 5000)]
		public void lobbyBonusPaysAnHourAfterTheLastOne(int ago, int coins)
		{
			long t = now();
			// With bonus_time 3610 s ago the hour is past and the click pays 25000; at 3500 s it
			// is not, and the balance stays 5000.
			string player = "{\"tracking\":{\"playsessions\":2,\"item_1\":5000,\"bonus_time\":" + (t - ago) + "},\"data\":{},\"created\":" + (t - 60) + ",\"active\":" + (t - 60) + ",\"progressive\":1000000}";
			using (GameRun run = new GameRun(null, player))
			{
				run.start();
				run.click("lobby.bonus");
				Assert.Equal(coins, Inventory.getCount(COINS));
			}
		}

		[Fact]
		public void spinTakesTheBetAndSetsTheServersBalance()
		{
			// This is the server answer for the spin: the 300 in winnings is what gets paid, and
			// the 4 in the fourth reel shows up as symbol_4_static.
			string outcome = "[{\"reels\":[[1,2,3],[1,2,3],[1,2,3],[4,5,6],[7,8,9]],\"winnings\":[0,300],\"matches\":[0,3]}]";
			using (GameRun run = new GameRun(outcome))
			{
				run.start();
				BaseReelGame game = run.enter(1);
				Assert.NotNull(run.find("controls.spinautostop_block.spin"));
				run.pressJump();
				// The 25 bet leaves the balance as soon as the spin starts, before any win is
				// shown.
				Assert.Equal(100000 - 25, run.world.getBalance());
				run.until(() => game.getState() == BaseReelGame.STATE_DISPLAY_WINLINES);
				Assert.Equal(100000 - 25 + 300, run.world.getBalance());
				Assert.Contains("\"game1\"", run.readPlayer());
				Assert.Contains("symbol_4_static", GameRun.names(pumpkin.display.Stage.instance));
			}
		}

		[Fact]
		public void offlineStartPlaysWithoutTheLoadedTables()
		{
			using (GameRun run = new GameRun("[{\"winnings\":[200],\"matches\":[3]}]"))
			{
				// Reachability is a static shared by all tests, so it is put back in finally even
				// when an assertion fails.
				Application.internetReachability = NetworkReachability.NotReachable;
				try
				{
					run.start();
					// Without the loaded tables the bet table offers only item_0, yet the spin
					// still costs 25 and pays the scripted 200.
					run.world.setBalance(100000, "test");
					BaseReelGame game = run.enter(1);
					run.pressJump();
					run.until(() => game.getState() == BaseReelGame.STATE_DISPLAY_WINLINES);
					Assert.Equal(100000 - 25 + 200, run.world.getBalance());
					run.click("controls.bet");
					Assert.True(run.visible("controls.bet_table.item_0"));
					Assert.False(run.visible("controls.bet_table.item_1"));
				}
				finally
				{
					Application.internetReachability = NetworkReachability.ReachableViaLocalAreaNetwork;
				}
			}
		}

		[Fact]
		public void serverErrorOpensTheErrorWindow()
		{
			using (GameRun run = new GameRun("[{\"err\":3,\"message\":\"Server busy\"}]"))
			{
				run.start();
				run.enter(1);
				run.pressJump();
				// Server error 3 shows the fixed error text, not the server's message, and the
				// window's button requests a quit.
				run.until(() => run.find("popup_message") != null);
				Assert.Equal("The Application has hit an Error and must close!", run.text("popup_message.text"));
				run.click("popup_message.button");
				Assert.True(Application.quitRequested);
			}
		}

		[Fact]
		public void playerStartsTheGameAndSpins()
		{
			using (GameRun run = new GameRun())
			{
				string input = System.IO.Path.Combine(run.dir, "input.txt");
				// The script waits, enters game 1, spins with the Jump key, prints the display
				// list with show and quits; 99975 in the output is 100000 less the 25 bet.
				System.IO.File.WriteAllText(input, "wait 2\nclick lobby.game_1\nwait 5\nkey Jump\nwait 3\nshow\nquit\n");
				System.Diagnostics.ProcessStartInfo info = new System.Diagnostics.ProcessStartInfo("dotnet", "exec " + System.IO.Path.Combine(AppContext.BaseDirectory, "Player.dll") + " " + input + " --resources " + Resources.root + " --data " + run.dir);
				info.RedirectStandardOutput = true;
				System.Diagnostics.Process player = System.Diagnostics.Process.Start(info);
				// All output is read before WaitForExit, so a full output pipe cannot stall the
				// child while the test waits for it.
				string output = player.StandardOutput.ReadToEnd();
				player.WaitForExit();
				Assert.Contains("inventory: Coins = 100000 (New Player)", output);
				Assert.Contains("changing state from STATE_SPINUP to STATE_SPINNING", output);
				Assert.Contains("inventory: Coins = 99975 (reel spinning)", output);
				Assert.Contains("  controls", output);
			}
		}
	}
}
