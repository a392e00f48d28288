// Stand-in for the Chartboost ad SDK (Chartboost.CBBinding and Chartboost.CBManager).
// Plain: nothing is ever cached or shown. Calls are recorded and printed; a test raises the events.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Chartboost
{
	public static class CBBinding
	{
		/* every call made on the SDK, in order, e.g. "showInterstitial(null)" */
		public static List<string> calls = new List<string>();

		private static void record(string call)
		{
			calls.Add(call);
			Debug.Log("Chartboost: " + call);
		}

		public static void init(string appId, string appSignature)
		{
			record("init(" + appId + ", " + appSignature + ")");
		}

		public static void showInterstitial(string location)
		{
			record("showInterstitial(" + (location == null ? "null" : location) + ")");
		}
	}

	public static class CBManager
	{
		public enum CBImpressionError
		{
			Internal,
			InternetUnavailable,
			NoAdFound
		}

		public static event Action<string, CBImpressionError> didFailToLoadInterstitialEvent;
		public static event Action<string> didCloseInterstitialEvent;
		public static event Action<string> didCacheInterstitialEvent;
		public static event Action<string> didShowInterstitialEvent;

		/* test-facing: raise each event */
		public static void raiseDidFailToLoadInterstitialEvent(string location, CBImpressionError error)
		{
			if (didFailToLoadInterstitialEvent != null)
			{
				didFailToLoadInterstitialEvent(location, error);
			}
		}

		public static void raiseDidCloseInterstitialEvent(string location)
		{
			if (didCloseInterstitialEvent != null)
			{
				didCloseInterstitialEvent(location);
			}
		}

		public static void raiseDidCacheInterstitialEvent(string location)
		{
			if (didCacheInterstitialEvent != null)
			{
				didCacheInterstitialEvent(location);
			}
		}

		public static void raiseDidShowInterstitialEvent(string location)
		{
			if (didShowInterstitialEvent != null)
			{
				didShowInterstitialEvent(location);
			}
		}
	}
}
