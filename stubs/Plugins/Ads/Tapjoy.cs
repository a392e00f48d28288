// Stand-in for the Tapjoy SDK (TapjoyPlugin, TapjoyEvent, TapjoyViewType).
// Plain: it never connects and no ad is ever fetched. Calls are recorded and printed; a test
// raises the events.
using System;
using System.Collections.Generic;
using UnityEngine;

/* only held by the caller, never used */
public class TapjoyEvent
{
}

public enum TapjoyViewType
{
	Offerwall,
	FullScreenAd,
	DisplayAd,
	VideoAd
}

public static class TapjoyPlugin
{
	/* every call made on the SDK, in order, e.g. "ShowDisplayAd()" */
	public static List<string> calls = new List<string>();

	public static event Action connectCallSucceeded;
	public static event Action connectCallFailed;
	public static event Action<int> getTapPointsSucceeded;
	public static event Action getTapPointsFailed;
	public static event Action<int> spendTapPointsSucceeded;
	public static event Action spendTapPointsFailed;
	public static event Action awardTapPointsSucceeded;
	public static event Action awardTapPointsFailed;
	public static event Action<int> tapPointsEarned;
	public static event Action getFullScreenAdSucceeded;
	public static event Action getFullScreenAdFailed;
	public static event Action getDisplayAdSucceeded;
	public static event Action getDisplayAdFailed;
	public static event Action videoAdStarted;
	public static event Action videoAdFailed;
	public static event Action videoAdCompleted;
	public static event Action<TapjoyViewType> viewOpened;
	public static event Action<TapjoyViewType> viewClosed;
	public static event Action showOffersFailed;

	private static void record(string call)
	{
		calls.Add(call);
		Debug.Log("Tapjoy: " + call);
	}

	public static void RequestTapjoyConnect(string appId, string secretKey, Dictionary<string, object> flags)
	{
		List<string> flagList = new List<string>();
		if (flags != null)
		{
			foreach (KeyValuePair<string, object> flag in flags)
			{
				flagList.Add(flag.Key + "=" + flag.Value);
			}
		}
		record("RequestTapjoyConnect(" + appId + ", " + secretKey + ", {" + string.Join(", ", flagList) + "})");
	}

	public static void GetDisplayAd()
	{
		record("GetDisplayAd()");
	}

	public static void ShowDisplayAd()
	{
		record("ShowDisplayAd()");
	}

	public static void ShowDefaultEarnedCurrencyAlert()
	{
		record("ShowDefaultEarnedCurrencyAlert()");
	}

	/* test-facing: raise each event */
	private static void fire(Action handlers)
	{
		if (handlers != null)
		{
			handlers();
		}
	}

	private static void fire<T>(Action<T> handlers, T value)
	{
		if (handlers != null)
		{
			handlers(value);
		}
	}

	public static void raiseConnectCallSucceeded() { fire(connectCallSucceeded); }
	public static void raiseConnectCallFailed() { fire(connectCallFailed); }
	public static void raiseGetTapPointsSucceeded(int points) { fire(getTapPointsSucceeded, points); }
	public static void raiseGetTapPointsFailed() { fire(getTapPointsFailed); }
	public static void raiseSpendTapPointsSucceeded(int points) { fire(spendTapPointsSucceeded, points); }
	public static void raiseSpendTapPointsFailed() { fire(spendTapPointsFailed); }
	public static void raiseAwardTapPointsSucceeded() { fire(awardTapPointsSucceeded); }
	public static void raiseAwardTapPointsFailed() { fire(awardTapPointsFailed); }
	public static void raiseTapPointsEarned(int points) { fire(tapPointsEarned, points); }
	public static void raiseGetFullScreenAdSucceeded() { fire(getFullScreenAdSucceeded); }
	public static void raiseGetFullScreenAdFailed() { fire(getFullScreenAdFailed); }
	public static void raiseGetDisplayAdSucceeded() { fire(getDisplayAdSucceeded); }
	public static void raiseGetDisplayAdFailed() { fire(getDisplayAdFailed); }
	public static void raiseVideoAdStarted() { fire(videoAdStarted); }
	public static void raiseVideoAdFailed() { fire(videoAdFailed); }
	public static void raiseVideoAdCompleted() { fire(videoAdCompleted); }
	public static void raiseViewOpened(TapjoyViewType viewType) { fire(viewOpened, viewType); }
	public static void raiseViewClosed(TapjoyViewType viewType) { fire(viewClosed, viewType); }
	public static void raiseShowOffersFailed() { fire(showOffersFailed); }
}
