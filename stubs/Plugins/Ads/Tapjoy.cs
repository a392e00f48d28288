// Stand-in for the Tapjoy SDK (TapjoyPlugin, TapjoyEvent, TapjoyViewType).
// Plain: it never connects and no ad is ever fetched. Calls are printed; a test raises the
// events.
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
		Debug.Log("Tapjoy: " + call);
	}

	/// <summary>
	/// This stub only logs the call and raises neither connectCallSucceeded nor connectCallFailed,
	/// whereas the real plugin contacts the Tapjoy service and reports the result through one of
	/// them.
	/// </summary>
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

	/* test-facing: raise the events a test needs */
	private static void fire(Action handlers)
	{
		if (handlers != null)
		{
			handlers();
		}
	}

	public static void raiseConnectCallSucceeded() { fire(connectCallSucceeded); }
	public static void raiseGetDisplayAdSucceeded() { fire(getDisplayAdSucceeded); }
	public static void raiseVideoAdCompleted() { fire(videoAdCompleted); }
}
