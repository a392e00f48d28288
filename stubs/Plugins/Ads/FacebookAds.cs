// Stand-in for the Facebook Audience Network plug-in (FacebookAdsPlugin, BannerPosition).
// Plain: nothing ever loads. Calls are printed; a test raises the events.
using System;
using UnityEngine;

/* only the position the caller uses */
public enum BannerPosition
{
	TopMiddle
}

public static class FacebookAdsPlugin
{
	public static event Action<string> interstitialLoaded;
	public static event Action<string> interstitialFailed;
	public static event Action<string> interstitialDisplayed;
	public static event Action<string> interstitialDismissed;

	private static void record(string call)
	{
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

	/* test-facing: raise the event a test needs */
	public static void raiseInterstitialLoaded(string message)
	{
		if (interstitialLoaded != null)
		{
			interstitialLoaded(message);
		}
	}
}
