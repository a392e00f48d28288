// Stand-in for the Unity Ads SDK (static class UnityAds).
// Plain: no campaign ever arrives. Calls are recorded and printed; a test raises the callbacks.
using System;
using System.Collections.Generic;
using UnityEngine;

public static class UnityAds
{
	/* every call made on the SDK, in order, e.g. "show(zone)" */
	public static List<string> calls = new List<string>();

	private static bool campaignsAvailable = false;

	private static Action campaignsAvailableDelegate;
	private static Action<string, bool> videoCompletedDelegate;

	private static void record(string call)
	{
		calls.Add(call);
		Debug.Log("UnityAds: " + call);
	}

	public static void setCampaignsAvailableDelegate(Action action)
	{
		campaignsAvailableDelegate = action;
	}

	public static void setCampaignsFetchFailedDelegate(Action action)
	{
	}

	public static void setShowDelegate(Action action)
	{
	}

	public static void setHideDelegate(Action action)
	{
	}

	public static void setVideoStartedDelegate(Action action)
	{
	}

	public static void setVideoCompletedDelegate(Action<string, bool> action)
	{
		videoCompletedDelegate = action;
	}

	public static bool canShow()
	{
		return campaignsAvailable;
	}

	public static bool canShowAds()
	{
		return campaignsAvailable;
	}

	public static void show(string zoneId)
	{
		record("show(" + zoneId + ")");
	}

	/* test-facing: raise the callbacks a test needs */
	public static void raiseCampaignsAvailable()
	{
		campaignsAvailable = true;
		if (campaignsAvailableDelegate != null)
		{
			campaignsAvailableDelegate();
		}
	}

	public static void raiseVideoCompleted(string rewardKey, bool skipped)
	{
		if (videoCompletedDelegate != null)
		{
			videoCompletedDelegate(rewardKey, skipped);
		}
	}
}
