/*
 * Unit tests for the library's networking, text formatting, tracking and asset code. A Requester
 * subclass of CommHandler sends a request to a ReplyServer that returns a fixed reply, then blocks
 * until the handler is idle. TrackingStore, TextUtils locale and Resources.root are set through
 * static calls, so each test sets the state its assertions depend on.
 */
using System;
using System.Collections.Generic;
using library.data;
using library.io;
using library.render;
using library.sys;
using UnityEngine;
using Xunit;

namespace tests
{
	public class CommHandlerTests
	{
		/// <summary>
		/// Sends one request and blocks until working() turns false. The result is null whenever
		/// getError() reports a failure.
		/// </summary>
		private class Requester : CommHandler
		{
			public Requester(string url)
			{
				connectUrl = url;
			}

			public Dictionary<string, object> request(Dictionary<string, object> param)
			{
				send(param);
				Assert.True(Wait.until(() => !working()));
				return getResponse();
			}
		}

		private static Dictionary<string, object> load()
		{
			Dictionary<string, object> param = new Dictionary<string, object>();
			param["action"] = "load";
			return param;
		}

		/// <summary>
		/// Numbers in a parsed reply come back as long, so the coin count is compared with 5L.
		/// </summary>
		[Fact]
		public void signedReplyIsAcceptedAndRequestIsSent()
		{
			using (ReplyServer server = new ReplyServer(ReplyServer.sign("{\"err\":0,\"message\":{\"tracking\":{\"coins\":5}}}")))
			{
				Requester comms = new Requester(server.url);
				Dictionary<string, object> reply = comms.request(load());
				Assert.Null(comms.getError());
				Dictionary<string, object> tracking = (Dictionary<string, object>)((Dictionary<string, object>)reply["message"])["tracking"];
				Assert.Equal(5L, tracking["coins"]);
				Assert.Equal("{\"action\":\"load\"}", server.requests[0]);
			}
		}

		[Fact]
		public void tamperedReplyIsRefused()
		{
			string signed = ReplyServer.sign("{\"err\":0,\"message\":{\"coins\":5}}");
			// Replace changes every "5" in the signed text, so the body no longer matches what was
			// signed and the reply is refused as a parse error.
			using (ReplyServer server = new ReplyServer(signed.Replace("5", "9")))
			{
				Requester comms = new Requester(server.url);
				Assert.Null(comms.request(load()));
				Assert.Equal("Parser Error", comms.getError().Message);
			}
		}

		[Fact]
		public void serverErrorSurfacesItsMessage()
		{
			// A nonzero err with no signature gives a null response, and the server's message
			// becomes the error message.
			using (ReplyServer server = new ReplyServer("{\"err\":3,\"message\":\"Server busy\"}"))
			{
				Requester comms = new Requester(server.url);
				Assert.Null(comms.request(load()));
				Assert.Equal("Server busy", comms.getError().Message);
			}
		}
	}

	public class TextUtilsTests
	{
		[Fact]
		public void separatorsFollowTheLocale()
		{
			// updateLocale changes all later formatting calls, so each assertion sets the locale
			// it expects.
			TextUtils.updateLocale("fr-CA");
			Assert.Equal("1 234 567", TextUtils.formatInt(1234567));
			TextUtils.updateLocale("it-IT");
			Assert.Equal("-1.234", TextUtils.formatInt(-1234));
			TextUtils.updateLocale("en-US");
			Assert.Equal("123,456", TextUtils.formatInt(123456));
		}

		[Fact]
		public void countdowns()
		{
			// 3725 seconds is 1 h 2 min 5 s. Negative input clamps to zero, the short form drops
			// the hour to leave 2:05, and 61500 ms is 1 min 1 s 500 ms.
			Assert.Equal("01:02:05", TextUtils.secondsToCountdownTime(3725));
			Assert.Equal("00:00:00", TextUtils.secondsToCountdownTime(-1));
			Assert.Equal("2:05", TextUtils.shortSecondsToCountdownTime(3725, true));
			Assert.Equal("01:01:500", TextUtils.millisecondsToCountdownTime(61500));
		}

		[Fact]
		public void niceText()
		{
			TextUtils.updateLocale("en-US");
			// 150 seconds drops its remaining 30 seconds. With the short flag, 93600 seconds (26
			// hours) becomes 1 day 2 hours.
			Assert.Equal("1 minute, 30 seconds", TextUtils.secondsToNiceText(90));
			Assert.Equal("2 minutes", TextUtils.secondsToNiceText(150));
			Assert.Equal("under 1 second", TextUtils.secondsToNiceText(0));
			Assert.Equal("1d 2h", TextUtils.secondsToNiceText(93600, true));
		}

		[Fact]
		public void formatNumberTruncates()
		{
			// Digits are cut, not rounded: 7.9 gives 7 and -0.59 gives -0.5. The de-DE run shows
			// the decimal point ignores the thread culture.
			Assert.Equal("3.14", TextUtils.formatNumber(3.14159, 2));
			Assert.Equal("2.00", TextUtils.formatNumber(2, 2));
			Assert.Equal("7", TextUtils.formatNumber(7.9, 0));
			Assert.Equal("-0.5", TextUtils.formatNumber(-0.59, 1));
			Culture.run("de-DE", () => Assert.Equal("3.14", TextUtils.formatNumber(3.14159, 2)));
		}

		[Fact]
		public void noonAndMidnightTakeTwelve()
		{
			Assert.Equal("12pm", TextUtils.hourToString(12));
			Assert.Equal("12am", TextUtils.hourToString(0));
		}

		[Fact]
		public void padNumberSpendsAPlaceOnTheSign()
		{
			// The minus sign takes one of the padded places, and numbers wider than the width are
			// not cut.
			Assert.Equal("-05", TextUtils.padNumber(-5, 3));
			Assert.Equal("007", TextUtils.padNumber(7, 3));
			Assert.Equal("1234", TextUtils.padNumber(1234, 2));
		}
	}

	public class DataTests
	{
		[Fact]
		public void trackingSavesOnlyWhatChanged()
		{
			Dictionary<string, object> loaded = new Dictionary<string, object>();
			loaded["spins"] = 4L;
			TrackingStore.load(loaded);
			// Nothing has changed since load, so save returns null.
			Assert.Null(TrackingStore.save(true));
			Assert.Equal(5, TrackingStore.incrementCounter("spins"));
			// A counter made only by asking for it with a default is not among the two saved keys.
			// Only spins and item_1, written by addItems for item 1, are saved.
			Assert.Equal(7, TrackingStore.getCounter("missing", 7));
			Inventory.addItems(1, 250, "test");
			Dictionary<string, object> saved = TrackingStore.save(true);
			Assert.Equal(2, saved.Count);
			Assert.Equal(5, saved["spins"]);
			Assert.Equal(250, saved["item_1"]);
			// A save clears the changes, so an immediate second save has nothing to return.
			Assert.Null(TrackingStore.save(true));
		}

		[Fact]
		public void counterIsOnlyCreatedWhenAsked()
		{
			TrackingStore.reset();
			// With the false flag the default is returned without creating the counter. The next
			// call creates it at 0, so the later default of 9 is ignored.
			Assert.Equal(3, TrackingStore.getCounter("a", 3, false));
			Assert.Equal(0, TrackingStore.getCounter("a"));
			Assert.Equal(0, TrackingStore.getCounter("a", 9));
		}

		[Fact]
		public void jsonGivesDictionariesAndListsAndRefusesTrailingText()
		{
			JsonSerialiser json = new JsonSerialiser();
			// Integers parse as long and date-like text stays a string.
			Dictionary<string, object> d = json.deserialise("{\"a\":[1,{\"b\":\"2014-01-01\"}],\"c\":true}");
			List<object> a = (List<object>)d["a"];
			Assert.Equal(1L, a[0]);
			Assert.Equal("2014-01-01", ((Dictionary<string, object>)a[1])["b"]);
			Assert.Equal("{\"x\":1}", json.serialise(json.deserialise("{\"x\":1}")));
			Assert.ThrowsAny<Exception>(() => json.deserialise("{\"x\":1}abc"));
			Assert.ThrowsAny<Exception>(() => json.deserialise("{\"x\":"));
		}

		[Fact]
		public void analyticsEventsReachTheComponent()
		{
			EngineLoop.reset();
			GoogleAnalyticsV3 analytics = new GameObject("analytics").AddComponent<GoogleAnalyticsV3>();
			EventManager.getInstance().setGoogleAnalytics(GameObject.FindObjectOfType<GoogleAnalyticsV3>());
			library.game.GameActions.getInstance().publishScore(42, "xp");
			Assert.Contains("score,xp,xp,42", analytics.loggedEvents);
			// Clears the analytics component so later tests don't send events to it.
			EventManager.getInstance().setGoogleAnalytics(null);
		}
	}

	public class AssetsTests
	{
		[Fact]
		public void csvRowsAreKeyedByTheHeader()
		{
			// With the header flag the first CSV row becomes the keys, so two data rows remain.
			// Cell values stay strings, and a missing file gives null.
			Resources.root = Wait.data("res");
			List<Dictionary<string, object>> rows = Assets.getInstance().getCSVVector("prices.csv", "tables", true);
			Assert.Equal(2, rows.Count);
			Assert.Equal("5000", rows[1]["coins"]);
			Assert.Null(Assets.getInstance().getCSVVector("missing", "tables", true));
		}
	}
}
