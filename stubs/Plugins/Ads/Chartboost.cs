// Stand-in for the Chartboost ad SDK (Chartboost.CBBinding and Chartboost.CBManager).
// Plain: nothing is ever cached or shown. Calls are printed; a test raises the events.
using System;
using UnityEngine;

namespace Chartboost
{
	public static class CBBinding
	{
		private static void record(string call)
		{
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

		/* test-facing: raise the event a test needs */
		public static void raiseDidFailToLoadInterstitialEvent(string location, CBImpressionError error)
		{
			if (didFailToLoadInterstitialEvent != null)
			{
				didFailToLoadInterstitialEvent(location, error);
			}
		}
	}
}
