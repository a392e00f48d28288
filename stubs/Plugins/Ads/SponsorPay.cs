// Stand-in for the SponsorPay ad SDK (SponsorPayPlugin and its MonoBehaviour holder).
// Plain: no ad is ever ready. Calls are recorded and printed; a test raises the events itself.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace SponsorPay
{
	public class SponsorPayPlugin
	{
		/* every call made on the plugin, in order, e.g. "RequestInterstitialAds()" */
		public static List<string> calls = new List<string>();

		public event Action<string> OnNativeExceptionReceived;
		public event Action<bool> OnInterstitialRequestResponseReceived;
		public event Action<string> OnInterstitialRequestErrorReceived;
		public event Action<string> OnInterstitialStatusCloseReceived;
		public event Action<string> OnInterstitialStatusErrorReceived;
		public event Action<bool> OnBrandEngageRequestResponseReceived;
		public event Action<string> OnBrandEngageRequestErrorReceived;
		public event Action<string> OnBrandEngageResultReceived;

		protected static void record(string call)
		{
			calls.Add(call);
			Debug.Log("SponsorPay: " + call);
		}

		public void Start(string appId, string userId, string securityToken)
		{
			record("Start(" + appId + ", " + userId + ", " + securityToken + ")");
		}

		public void EnableLogging(bool enable)
		{
			record("EnableLogging(" + enable + ")");
		}

		public void RequestInterstitialAds()
		{
			record("RequestInterstitialAds()");
		}

		public void ShowInterstitialAd()
		{
			record("ShowInterstitialAd()");
		}

		public void RequestBrandEngageOffers(string currencyName, bool queryVCS)
		{
			record("RequestBrandEngageOffers(" + currencyName + ", " + queryVCS + ")");
		}

		public void StartBrandEngage()
		{
			record("StartBrandEngage()");
		}

		/* test-facing: raise the result event on the one plugin instance */
		protected static SponsorPayPlugin plugin
		{
			get { return SponsorPayPluginMonoBehaviour.PluginInstance; }
		}

		public static void raiseBrandEngageResult(string message)
		{
			if (plugin.OnBrandEngageResultReceived != null)
			{
				plugin.OnBrandEngageResultReceived(message);
			}
		}
	}

	public class SponsorPayPluginMonoBehaviour : MonoBehaviour
	{
		private static SponsorPayPlugin pluginInstance;

		public static SponsorPayPlugin PluginInstance
		{
			get
			{
				if (pluginInstance == null)
				{
					pluginInstance = new SponsorPayPlugin();
				}
				return pluginInstance;
			}
		}
	}
}
