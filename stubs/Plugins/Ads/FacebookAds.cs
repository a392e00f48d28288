// Stand-in for the Facebook Audience Network plug-in (FacebookAdsPlugin, BannerPosition).
// Plain: nothing ever loads. Calls are recorded and printed; a test raises the events.
using System;
using System.Collections.Generic;
using UnityEngine;

/* only the position the caller uses */
public enum BannerPosition
{
	TopMiddle
}

public static class FacebookAdsPlugin
{
	/* every call made on the plug-in, in order, e.g. "showInterstitialAd()" */
	public static List<string> calls = new List<string>();

	public static event Action<string> interstitialLoaded;
	public static event Action<string> interstitialFailed;
	public static event Action<string> interstitialDisplayed;
	public static event Action<string> interstitialDismissed;

	private static void record(string call)
	{
		calls.Add(call);
		Debug.Log("FacebookAds: " + call);
	}

	public static void initFacebookAds(string interstitialAdId, string bannerAdId, string testDeviceId)
	{
		record("initFacebookAds(" + interstitialAdId + ", " + bannerAdId + ", " + testDeviceId + ")");
	}

	public static void showInterstitialAd()
	{
		record("showInterstitialAd()");
	}

	public static void createBannerAd(BannerPosition position)
	{
		record("createBannerAd(" + position + ")");
	}

	/* test-facing: raise each event */
	public static void raiseInterstitialLoaded(string message)
	{
		if (interstitialLoaded != null)
		{
			interstitialLoaded(message);
		}
	}

	public static void raiseInterstitialFailed(string message)
	{
		if (interstitialFailed != null)
		{
			interstitialFailed(message);
		}
	}

	public static void raiseInterstitialDisplayed(string message)
	{
		if (interstitialDisplayed != null)
		{
			interstitialDisplayed(message);
		}
	}

	public static void raiseInterstitialDismissed(string message)
	{
		if (interstitialDismissed != null)
		{
			interstitialDismissed(message);
		}
	}
}
