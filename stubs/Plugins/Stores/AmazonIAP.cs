// Stand-in for the Amazon in-app purchase plug-in (AmazonIAP, AmazonIAPManager, AmazonItem,
// AmazonReceipt). Plain: the catalogue is empty and purchases are not paid unless a test's own
// call sets them. Events are raised at once, inside the call.
using System;
using System.Collections.Generic;
using UnityEngine;

public class AmazonItem
{
	public string sku;
	public string title;
	public string price;
	public string description;
}

public class AmazonReceipt
{
	public string sku;
	public string token;

	public override string ToString()
	{
		return "sku: " + sku + ", token: " + token;
	}
}

public static class AmazonIAPManager
{
	public static event Action<List<string>, List<AmazonItem>> itemDataRequestFinishedEvent;
	public static event Action itemDataRequestFailedEvent;
	public static event Action<AmazonReceipt> purchaseSuccessfulEvent;
	public static event Action<string> purchaseFailedEvent;

	/* raised by AmazonIAP */
	public static void raiseItemDataRequestFinishedEvent(List<string> unavailableSkus, List<AmazonItem> availableItems)
	{
		if (itemDataRequestFinishedEvent != null)
		{
			itemDataRequestFinishedEvent(unavailableSkus, availableItems);
		}
	}

	public static void raisePurchaseSuccessfulEvent(AmazonReceipt receipt)
	{
		if (purchaseSuccessfulEvent != null)
		{
			purchaseSuccessfulEvent(receipt);
		}
	}

	public static void raisePurchaseFailedEvent(string reason)
	{
		if (purchaseFailedEvent != null)
		{
			purchaseFailedEvent(reason);
		}
	}
}

public static class AmazonIAP
{
	private static List<AmazonItem> catalogue = new List<AmazonItem>();
	private static bool paid = false;
	private static int purchaseCount = 0;

	public static void initiateItemDataRequest(string[] skus)
	{
		List<string> unavailableSkus = new List<string>();
		List<AmazonItem> availableItems = new List<AmazonItem>();
		if (skus != null)
		{
			foreach (string sku in skus)
			{
				AmazonItem item = catalogue.Find(delegate(AmazonItem i) { return i.sku == sku; });
				if (item != null)
				{
					availableItems.Add(item);
				}
				else
				{
					unavailableSkus.Add(sku);
				}
			}
		}
		Debug.Log("AmazonIAP: initiateItemDataRequest available: " + availableItems.Count + ", unavailable: " + unavailableSkus.Count);
		AmazonIAPManager.raiseItemDataRequestFinishedEvent(unavailableSkus, availableItems);
	}

	public static void initiatePurchaseRequest(string sku)
	{
		Debug.Log("AmazonIAP: initiatePurchaseRequest(" + sku + ") paid: " + paid);
		if (paid)
		{
			purchaseCount++;
			AmazonReceipt receipt = new AmazonReceipt();
			receipt.sku = sku;
			// The token is a made-up counter value such as token-1, not one issued by Amazon's
			// store as with the real plug-in.
			receipt.token = "token-" + purchaseCount;
			AmazonIAPManager.raisePurchaseSuccessfulEvent(receipt);
		}
		else
		{
			AmazonIAPManager.raisePurchaseFailedEvent("Purchase not paid");
		}
	}

	/* test-facing */
	public static void setCatalogue(List<AmazonItem> items)
	{
		catalogue = items == null ? new List<AmazonItem>() : new List<AmazonItem>(items);
	}

	public static void setPaid(bool isPaid)
	{
		paid = isPaid;
	}

	public static void reset()
	{
		catalogue = new List<AmazonItem>();
		paid = false;
		purchaseCount = 0;
	}
}
