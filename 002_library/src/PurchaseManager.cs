/*
 * Wraps in-app purchasing over several store back ends, chosen by the static platform value.
 * initIAP registers store callbacks and requests product data. Replies arrive asynchronously and
 * all funnel into requestIAPProductData, which fills productData and unlocks purchase. purchase
 * checks the SKU against that data, logs an analytics event and hands off to the store; the
 * store's completion callbacks report back through the single delegate given to setCallback, using
 * lastPurchasedSku to name the item. Prices come from store data when present and otherwise from
 * productPrices, held in cents, and all of this state is static, so every instance shares it.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using library.sys;
using library.data;
using library.render;
using library.util;
using library.io;
	
public class PurchaseManager
	{
		public enum IAPPlatform
		{
			NULL = 0,
			ANDROID,
			IOS,
			AMAZON,
			WP8
		}
		
		/// <summary>
		/// platform, productIdentifiers and droidPublicKey are read by initIAP and its helpers, so
		/// they have to be set before initIAP runs. Being protected static, they are shared by
		/// every instance and any subclass.
		/// </summary>
		protected static IAPPlatform platform;
		
		protected static string [] productIdentifiers;
		
		protected static string droidPublicKey;
		
		/// <summary>
		/// Becomes true only once a non-empty product list has arrived; until then purchase refuses
		/// every SKU.
		/// </summary>
		protected static bool productsRetrieved = false;
		protected static List<IAPProduct> productData;
    	/// <summary>
    	/// Fallback prices keyed by SKU, in cents (199 means 1.99). Used when store data is missing
    	/// or has no match, and always for the AMAZON platform.
    	/// </summary>
    	protected static Dictionary<string, int> productPrices;
    /// <summary>
    /// Remembers the SKU of the latest purchase call, because the Android, iOS and failed-Amazon
    /// callbacks do not pass the SKU back.
    /// </summary>
    protected static string lastPurchasedSku = string.Empty;

    		// Setup Callback Function Handler
		public delegate void PurchaseCompleteCallbackFctn(string sku, bool complete, string message, object payload = null);
		
		protected static PurchaseCompleteCallbackFctn purchaseCompleteCallback;
		
		public PurchaseManager()
		{

		}
		
		/// <summary>
		/// A null argument is ignored and keeps any earlier callback. Several paths below call the
		/// delegate without a null check, so it must be set before purchase is called or Amazon
		/// events arrive.
		/// </summary>
		public void setCallback(PurchaseCompleteCallbackFctn completeCallback)
		{
			if(completeCallback != null)
				purchaseCompleteCallback = completeCallback;
		}
		
		public void purchase(string productSKU)
		{
        lastPurchasedSku = productSKU;
			if( productsRetrieved == true )
			{
				// Check for valid SKU
				bool skuValid = false;
				
				// Scans the whole list; a match anywhere makes the SKU valid.
				for(int i = 0; i < productData.Count; i++)
				{
					if( productData[i].productId == productSKU )
					{
						skuValid = true;	
					}
				}
				
				if(skuValid == false)
				{
					Debug.Log("Not valid SKU");
				
					purchaseCompleteCallback(lastPurchasedSku,false,"Not valid SKU");
				
					return;
				}
				
				EventManager.getInstance().logEvent("purchase","start", productSKU, 1);
				
				// WP8 matches no case, so for it nothing is started and no callback fires. The
				// NULL platform reports success at once with the message "Buy", without contacting
				// any store.
				switch(platform)
				{
				case IAPPlatform.AMAZON:
					{
						purchaseAmazon(productSKU);	
					}
					break;
				case IAPPlatform.ANDROID:
				case IAPPlatform.IOS:
					{
				
					purchasePrime31(productSKU);
					}
					break;
				case IAPPlatform.NULL:
					{
						purchaseCompleteCallback(productSKU,true,"Buy");
					
					}
					break;	
				}
				
			}else{
				Debug.Log("Products not retrived.");

				purchaseCompleteCallback(lastPurchasedSku, false, "Products not retrived.");
			}
			
			
				

		}
	
		public static void purchaseAmazon( string productSKU )
		{
			AmazonIAP.initiatePurchaseRequest(productSKU);
		}
		
		public static void purchasePrime31( string productSKU )
		{
			// The completion handler is the static purchaseCompleteRequestEvent, which maps the
			// plugin's (complete, message) pair onto the shared delegate.
			Action<bool, string> purchaseCompleteRequestEvent = new Action<bool,string>(PurchaseManager.purchaseCompleteRequestEvent);
			
			IAP.purchaseConsumableProduct(productSKU, purchaseCompleteRequestEvent); 
		}
		
		/// <summary>
		/// Returns prices in cents, in the same order as productIdentifiers. A SKU missing from
		/// productPrices throws KeyNotFoundException, and a null productIdentifiers or
		/// productPrices also throws.
		/// </summary>
		public int[] getAllPriceInts()
		{
			int[] p = new int[productIdentifiers.Length];
			
			for(int i = 0; i < productIdentifiers.Length; i++)
			{
				p[i] = productPrices[productIdentifiers[i]];
			}
			
			return p;
		}
		
		/// <summary>
		/// Returns display prices in the same order as productIdentifiers, or null when the
		/// identifiers are unset.
		/// </summary>
		public string[] getAllPriceStrings()
		{
			if(productIdentifiers != null)
			{
				string [] p = new string[productIdentifiers.Length];
				for(int i = 0; i < productIdentifiers.Length; i++)
				{
					p[i] = getPriceString(productIdentifiers[i]);	
				}
				
				return p;
			}
			
			Debug.Log("Product Identifiers are not set");
			
			return null;
		}
		
		public string getPriceString(string sku)
		{
			
			// Any non-null productData, even the empty list left by a failed request, goes through
			// buildPriceString, which falls back to the default price when nothing matches.
			if(productData != null)
			{		
				return buildPriceString(sku);		
			}
			
			return getDefaultPriceString(sku);
		}
		
		/// <summary>
		/// Only the first product's code is read, so all products are treated as sharing one
		/// currency. Returns "USD" when there is no data or no code.
		/// </summary>
		public string getCurrencyCode()
		{
			string currencyCode = "USD";
			
			if(productData != null &&
				productData.Count > 0 &&
				productData[0].currencyCode != null)
			{
				currencyCode = productData[0].currencyCode;
			}
			
			
			return currencyCode;
		}
			
		
		
		
		/// <summary>
		/// Acts on the first product whose id matches. AMAZON uses the cents table, ANDROID returns
		/// the store's price text unchanged, and IOS prefixes the symbol from
		/// TextUtils.getCurrencySymbol to the store price. Platforms with no case fall through the
		/// switch and the scan continues; if nothing matches, the default price is returned.
		/// </summary>
		protected static string buildPriceString(string sku)
		{
			string formattedCurrency = string.Empty;
			
			for( int i = 0; i < productData.Count; i++)
			{
				
				if(productData[i].productId == sku)
				{
					
					if(productData[i].currencyCode != null)
					{
						Debug.Log("PASS CURRENCY CODE" + productData[i].currencyCode);
						formattedCurrency = TextUtils.getCurrencySymbol(productData[i].currencyCode);
						
						Debug.Log("SYMBOL: " + formattedCurrency);
					}
						
					switch(platform)
					{
						case IAPPlatform.AMAZON:
						{
							return getDefaultPriceString(sku);
						}
						case IAPPlatform.ANDROID:
						{
							return productData[i].price;
						}
						case IAPPlatform.IOS:
						{
							Debug.LogWarning("IOS SKU to Price string: " + formattedCurrency + productData[i].price);

							return formattedCurrency + productData[i].price;
						}
					}
				}
			}
			
			return getDefaultPriceString(sku);
		}
		
		/// <summary>
		/// Turns cents into a dollar string: 199 becomes 1.99, which is formatted to two places
		/// with a "$" prefix. Returns an empty string when the table or the SKU is absent.
		/// </summary>
		protected static string getDefaultPriceString( string sku)
		{
			if(productPrices != null)
			{
				if(productPrices.ContainsKey(sku))
				{
					int cents = productPrices[sku];
					
					return "$" + TextUtils.formatNumber(cents/100.0,2);
				}
				
				Debug.Log("Default Prices does not include this SKU: " + sku);
				
				return string.Empty;
			}
			
			Debug.Log("Default Prices Not Set");
			
			return string.Empty;
		}
		
		
		/// <summary>
		/// Must run after platform and productIdentifiers are set. Product data comes back later
		/// through the registered callbacks, not from this call.
		/// </summary>
		protected static void initIAP()
		{
			switch(platform)
			{	
			case IAPPlatform.AMAZON:
				{
					initAmazonIAP();			
				}
				break;
			case IAPPlatform.ANDROID:
			case IAPPlatform.IOS:
				{

					initPrime31IAP();
				}
				break;
			case IAPPlatform.NULL:
				{
					Debug.Log("Platform not set");
				}
				break;
				
				
			}
			
		}
		
			private static void initAmazonIAP()
			{
				Debug.Log("Starting Amazon IAP");

				// Handlers are added with +=, so running initIAP twice on AMAZON subscribes them
				// twice and each event is then handled twice.
				AmazonIAPManager.itemDataRequestFinishedEvent += itemDataRequestFinishedEvent;
				AmazonIAPManager.itemDataRequestFailedEvent += itemDataRequestFailedEvent;
				AmazonIAPManager.purchaseSuccessfulEvent += purchaseSuccessfulEvent;
				AmazonIAPManager.purchaseFailedEvent += purchaseFailedEvent;
				
				AmazonIAP.initiateItemDataRequest(productIdentifiers);
			}

			private static void initPrime31IAP()
			{
				// Init IAP
			  	IAP.init( droidPublicKey );
			  	
			  	// Setup Event Listener
			  	Action<List<IAPProduct>> productDataRequestEvent = new Action<List<IAPProduct>>(PurchaseManager.productDataRequestEvent);
			  	
			  	// Request Product Data
			  	IAP.requestProductData( productIdentifiers, productIdentifiers, productDataRequestEvent);
			}
		
		
		/// <summary>
		/// Replaces productData even with an empty list, but sets productsRetrieved only when the
		/// list has items; a null list changes nothing. Once productsRetrieved is true, a later
		/// empty list does not reset it.
		/// </summary>
		protected static void requestIAPProductData(List<IAPProduct> products)
		{
			if(products != null)
			{
				for (int i= 0; i < products.Count; i++)
			  	{
					Debug.Log("Title: " + products[i].title + ", CurrencyCode: " + products[i].currencyCode + ", Price: " + products[i].price);
			  	}
				
				productData = products;
				
				if(products.Count > 0)
				{	
					// Check products have been retrieved
					productsRetrieved = true;
					
					Debug.Log("Products Added : " + products.Count);
				}else{
					Debug.Log("Product list is empty.");
				}
			}else{
				Debug.Log("Failed to get product list.");
			}		
		}
		
		
		// Callbacks
		
		// - ANDROID IAP CALLBACKS -
		protected static void productDataRequestEvent(List<IAPProduct> products)
		{			
			requestIAPProductData(products);
			
		}
		
		protected static void purchaseCompleteRequestEvent(bool complete, string message)
		{
			if(purchaseCompleteCallback != null)
			{
				if(complete == true)
				{
					EventManager.getInstance().logEvent("purchase","complete",  lastPurchasedSku, 1);
				}else{
					EventManager.getInstance().logEvent("purchase" , "failed", lastPurchasedSku, 1);
				}
				
				purchaseCompleteCallback(lastPurchasedSku, complete, message);
			}else{
				Debug.Log("No Callback Set");
			}
			
		}
		
		// - AMAZON IAP CALLBACKS - 
		protected static void itemDataRequestFailedEvent()
		{
			Debug.Log("itemDataRequestFailedEvent");
			
			// A failed request is reported as an empty product list so that the same path runs:
			// productData becomes empty, and purchases stay locked unless products arrived
			// earlier.
			List<IAPProduct> productData = new List<IAPProduct>();
			requestIAPProductData(productData);
		}
		
		protected static void itemDataRequestFinishedEvent(List<string> unavailableSkus, List<AmazonItem> availableItems)
		{
			Debug.Log("itemDataRequestFinishedEvent. unavailable skus: " + unavailableSkus.Count + ", avaiable items: " + availableItems.Count );
			
			// Each Amazon item is copied into a dictionary with the keys title, price, description
			// and productId, then wrapped in GoogleSkuInfo and IAPProduct, so both store paths
			// store the same product type.
			List<IAPProduct> productData = new List<IAPProduct>();
						
			for(int i = 0; i < availableItems.Count; i++)
			{
				Dictionary<string,object> details = new Dictionary<string, object>();
			
				details.Add("title",availableItems[i].title);
				details.Add("price",availableItems[i].price);
				details.Add("description",availableItems[i].description);
				details.Add("productId",availableItems[i].sku);
					
				GoogleSkuInfo skuInfo = new GoogleSkuInfo(details);
					
				IAPProduct iapProduct = new IAPProduct(skuInfo);
					
				productData.Add(iapProduct);
					
					
			}
				
			requestIAPProductData(productData);
			
						
		}
		
		protected static void purchaseFailedEvent(string reason)
		{
			Debug.Log("purchaseFailedEvent: " + reason);
			
			// Reports lastPurchasedSku, since the reason string carries no SKU.
			purchaseCompleteCallback(lastPurchasedSku,false,reason);
			
			EventManager.getInstance().logEvent("purchase","failed",  lastPurchasedSku, 1);
		}
		
		protected static void purchaseSuccessfulEvent(AmazonReceipt receipt)
		{
			Debug.Log("purchaseSuccessfulEvent: "  + receipt);
			
			// Success uses the receipt's own SKU and passes the receipt token as the payload,
			// while the analytics event still logs lastPurchasedSku.
			purchaseCompleteCallback(receipt.sku,true,"success", receipt.token);
			
			EventManager.getInstance().logEvent("purchase","complete",  lastPurchasedSku, 1);
		}
		
		
		
		/// <summary>
		/// Returns the currency code of the last matching product, or an empty string when nothing
		/// matches or no data is loaded.
		/// </summary>
		public static string getCurrencyCodeUsingSKU(string sku)
		{
			string result = string.Empty;
			if(productData != null && productData.Count > 0)
			{
				for(int i = 0; i < productData.Count; i++)
				{
					if(productData[i].productId == sku)
					{
						result = productData[i].currencyCode;
					}
				}
			}
			return result;
				
		}
		
		/// <summary>
		/// Returns 1.0 when there is no data, no matching SKU, or price text that fails to parse.
		/// AMAZON reads cents from productPrices (99 gives 0.99) and throws if the SKU is missing
		/// there. ANDROID trims leading and trailing $, £, € or ¥ before parsing, so "$0.99" gives
		/// 0.99. IOS parses the price text as it is.
		/// </summary>
		public static float getPriceValueUsingSKU(string sku)
		{
			float result = 1.0f;
			if(productData != null && productData.Count > 0)
			{
				for(int i = 0; i < productData.Count; i++)
				{
					if(productData[i].productId != sku)
					{
						continue;
					}
					switch(platform)
					{
						case IAPPlatform.AMAZON:
						{
							result = productPrices[sku]/100.0f;
						}
						break;
						case IAPPlatform.ANDROID:
						{
							try
							{
								result = float.Parse(productData[i].price.Trim (new char[] {'$','£','€','¥'}));
							}
							catch(Exception e)
							{
								Debug.Log("ERROR: " + e);
							}
						}
						break;
						case IAPPlatform.IOS:
						{
							try
							{
								result = float.Parse(productData[i].price);
							}
							catch(Exception e)
							{
								Debug.Log("ERROR: " + e);
							}
						}														
						break;					
							
					}
				}
			}
			
			return result;
		}
		
	}
