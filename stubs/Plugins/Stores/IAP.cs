// Stand-in for the Google Play / App Store purchase plug-in (IAP, IAPProduct, GoogleSkuInfo).
// Plain: the catalogue is empty and purchases are not paid unless a test's own call sets them.
// Callbacks are made at once, inside the call.
using System;
using System.Collections.Generic;
using UnityEngine;

public class GoogleSkuInfo
{
	public string title;
	public string price;
	public string description;
	public string productId;
	public string priceCurrencyCode;

	public GoogleSkuInfo(Dictionary<string, object> dict)
	{
		title = read(dict, "title");
		price = read(dict, "price");
		description = read(dict, "description");
		productId = read(dict, "productId");
		priceCurrencyCode = read(dict, "priceCurrencyCode");
	}

	private static string read(Dictionary<string, object> dict, string key)
	{
		if (dict != null && dict.ContainsKey(key) && dict[key] != null)
		{
			return dict[key].ToString();
		}
		return null;
	}
}

public class IAPProduct
{
	public string productId;
	public string title;
	public string price;
	public string currencyCode;
	public string description;

	public IAPProduct(GoogleSkuInfo info)
	{
		productId = info.productId;
		title = info.title;
		price = info.price;
		currencyCode = info.priceCurrencyCode;
		description = info.description;
	}

	/* test-facing: a catalogue entry */
	public IAPProduct(string productId, string title, string price, string currencyCode)
	{
		this.productId = productId;
		this.title = title;
		this.price = price;
		this.currencyCode = currencyCode;
	}
}

public static class IAP
{
	private static List<IAPProduct> catalogue = new List<IAPProduct>();
	private static bool paid = false;

	public static void init(string androidPublicKey)
	{
		// This stub only logs the key, whereas the real plug-in gives it to Google Play billing to
		// check purchase signatures on Android.
		Debug.Log("IAP: init(" + androidPublicKey + ")");
	}

	/* the iOS ids are used on an iPhone, the Android ids everywhere else */
	public static void requestProductData(string[] iosProductIdentifiers, string[] androidSkus, Action<List<IAPProduct>> completionHandler)
	{
		string[] ids = Application.platform == RuntimePlatform.IPhonePlayer ? iosProductIdentifiers : androidSkus;
		List<IAPProduct> found = new List<IAPProduct>();
		if (ids != null)
		{
			foreach (IAPProduct product in catalogue)
			{
				if (Array.IndexOf(ids, product.productId) >= 0)
				{
					found.Add(product);
				}
			}
		}
		Debug.Log("IAP: requestProductData found " + found.Count + " products");
		if (completionHandler != null)
		{
			completionHandler(found);
		}
	}

	public static void purchaseConsumableProduct(string productId, Action<bool, string> completionHandler)
	{
		Debug.Log("IAP: purchaseConsumableProduct(" + productId + ") paid: " + paid);
		if (completionHandler == null)
		{
			return;
		}
		if (paid)
		{
			completionHandler(true, "Purchase paid: " + productId);
		}
		else
		{
			completionHandler(false, "Purchase not paid");
		}
	}

	/* test-facing */
	public static void setCatalogue(List<IAPProduct> products)
	{
		catalogue = products == null ? new List<IAPProduct>() : new List<IAPProduct>(products);
	}

	public static void setPaid(bool isPaid)
	{
		paid = isPaid;
	}

	public static void reset()
	{
		catalogue = new List<IAPProduct>();
		paid = false;
	}
}
