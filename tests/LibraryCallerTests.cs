/*
 * Exercises the library as a caller would, one xUnit class per area: the encoded player file,
 * purchases on each store platform, and ad providers picked from a priority list. It also covers
 * friends loaded from JSON, sprite animations and fonts built on engine steps, and native alerts
 * with the handler's callbacks. Much of what the library touches is static (Application settings,
 * TrackingStore, plugin call lists, the analytics hook, EngineLoop), so classes reset or restore
 * it in constructors and Dispose, which xUnit runs around every test. Plugin raise methods fire
 * the events a provider would send.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.CompilerServices;
using System.Text;
using library.data;
using library.game;
using library.render;
using library.social;
using library.sys;
using SponsorPay;
using UnityEngine;
using Xunit;

namespace tests
{
	/* the library's own features, used the way a caller of the library uses them */
	public class LocalFileTests : IDisposable
	{
		/// <summary>
		/// xUnit builds the class anew for each test, so each test gets a fresh folder and no
		/// player file is carried over.
		/// </summary>
		private string folder = Path.Combine(Path.GetTempPath(), "library-" + Guid.NewGuid().ToString("N"));

		public LocalFileTests()
		{
			// DataStorer reads the folder once, the first time it is used
			Application.persistentDataPath = folder;
			Directory.CreateDirectory(folder);
		}

		public void Dispose()
		{
			Directory.Delete(folder, true);
		}

		[Fact]
		public void playerFileIsSavedAsEncodedXmlAndLoadedBack()
		{
			// Before any save the folder holds no player file, and loading gives an empty
			// dictionary.
			Assert.Empty(DataStorer.LoadEncodedXML());
			Dictionary<string, object> player = new Dictionary<string, object>();
			player["name"] = "Ann";
			player["coins"] = 1500L;
			DataStorer.SaveCounter = 0;
			// Each save counts SaveCounter up from 0, so after two saves the file holds 2 along
			// with the data.
			Assert.True(DataStorer.SaveEncodedXML(player));
			Assert.True(DataStorer.SaveEncodedXML(player));
			// The expected file body is the player as compact JSON, UTF-8 encoded, then Base64,
			// inside encodedData.
			string encoded = Convert.ToBase64String(Encoding.UTF8.GetBytes("{\"name\":\"Ann\",\"coins\":1500}"));
			Assert.Contains("<encodedData>" + encoded + "</encodedData>", File.ReadAllText(Path.Combine(folder, "playerInfo.dat")));
			DataStorer.SaveCounter = 0;
			// Resetting the counter before loading shows that the load brings the saved 2 back;
			// coins come back as the long 1500.
			Dictionary<string, object> loaded = DataStorer.LoadEncodedXML();
			Assert.Equal("Ann", loaded["name"]);
			Assert.Equal(1500L, loaded["coins"]);
			Assert.Equal(2, DataStorer.SaveCounter);
		}
	}

	public class PurchaseTests : IDisposable
	{
		/* a caller's purchase manager: platform, product ids and default prices in cents */
		private class Store : PurchaseManager
		{
			public List<string> answers = new List<string>();

			/// <summary>
			/// Fills the protected fields PurchaseManager reads: the platform, the product ids,
			/// default prices in cents (499 shows as $4.99), the Android key, and no products yet.
			/// </summary>
			public Store(IAPPlatform on)
			{
				platform = on;
				productIdentifiers = new string[] { "coins_small", "coins_big" };
				productPrices = new Dictionary<string, int>();
				productPrices["coins_small"] = 499;
				productPrices["coins_big"] = 199;
				droidPublicKey = "public-key";
				productsRetrieved = false;
				productData = null;
				// Each answer is kept as sku, complete and message, plus the payload when there is
				// one, so whole sequences can be compared.
				setCallback(delegate(string sku, bool complete, string message, object payload)
				{
					answers.Add(sku + " " + complete + " " + message + (payload == null ? "" : " " + payload));
				});
			}

			public void start()
			{
				initIAP();
			}
		}

		public void Dispose()
		{
			// IAP and AmazonIAP keep their catalogue and paid flag statically, and resetting them
			// keeps one test's setup from reaching the next.
			IAP.reset();
			AmazonIAP.reset();
			Application.platform = RuntimePlatform.LinuxPlayer;
		}

		private static List<IAPProduct> catalogue(string small, string big, string currency)
		{
			// Both products share one currency and carry prices written as the store gives them.
			return new List<IAPProduct> { new IAPProduct("coins_small", "Small", small, currency), new IAPProduct("coins_big", "Big", big, currency) };
		}

		[Fact]
		public void storeFillsTheCatalogueAndAnswersPurchases()
		{
			// On Android, prices come from the catalogue as given, and the value parses to 0.79
			// once the £ sign is dropped.
			Application.platform = RuntimePlatform.Android;
			IAP.setCatalogue(catalogue("£0.79", "£1.59", "GBP"));
			Store store = new Store(PurchaseManager.IAPPlatform.ANDROID);
			store.start();
			Assert.Equal(new string[] { "£0.79", "£1.59" }, store.getAllPriceStrings());
			Assert.Equal("GBP", store.getCurrencyCode());
			Assert.Equal(0.79f, PurchaseManager.getPriceValueUsingSKU("coins_small"));
			// The first purchase comes before setPaid, so only the second is reported paid, with
			// its sku as payload.
			store.purchase("coins_big");
			IAP.setPaid(true);
			store.purchase("coins_small");
			Assert.Equal(new string[] { "coins_big False Purchase not paid", "coins_small True Purchase paid: coins_small" }, store.answers);
		}

		[Fact]
		public void purchasesAreRefusedBeforeTheCatalogueAndForUnknownSkus()
		{
			Store store = new Store(PurchaseManager.IAPPlatform.ANDROID);
			// Before start the default cents give $4.99, and an id outside productIdentifiers has
			// no price, giving an empty string.
			Assert.Equal("$4.99", store.getPriceString("coins_small"));
			Assert.Equal("", store.getPriceString("gems"));
			// The purchase is refused twice, before start and after a start that found no
			// catalogue; once the catalogue is set and start runs again, only the unknown sku is
			// refused.
			store.purchase("coins_small");
			store.start();
			store.purchase("coins_small");
			IAP.setCatalogue(catalogue("$0.99", "$1.99", "USD"));
			store.start();
			store.purchase("gems");
			Assert.Equal(new string[] { "coins_small False Products not retrived.", "coins_small False Products not retrived.", "gems False Not valid SKU" }, store.answers);
		}

		[Fact]
		public void iosPricesTakeTheCurrencySymbol()
		{
			// On iOS the catalogue gives bare numbers, and the price strings gain the currency's
			// symbol, € for EUR.
			Application.platform = RuntimePlatform.IPhonePlayer;
			IAP.setCatalogue(catalogue("0.99", "1.99", "EUR"));
			Store store = new Store(PurchaseManager.IAPPlatform.IOS);
			store.start();
			Assert.Equal(new string[] { "€0.99", "€1.99" }, store.getAllPriceStrings());
			Assert.Equal(1.99f, PurchaseManager.getPriceValueUsingSKU("coins_big"));
			Assert.Equal("EUR", PurchaseManager.getCurrencyCodeUsingSKU("coins_big"));
		}

		[Fact]
		public void amazonKeepsTheDefaultPricesAndAnswersThroughItsEvents()
		{
			// Amazon's catalogue holds only coins_small, and its $5.00 goes unused: prices stay
			// the defaults, in USD.
			AmazonItem small = new AmazonItem();
			small.sku = "coins_small";
			small.price = "$5.00";
			AmazonIAP.setCatalogue(new List<AmazonItem> { small });
			Store store = new Store(PurchaseManager.IAPPlatform.AMAZON);
			store.start();
			Assert.Equal("$4.99", store.getPriceString("coins_small"));
			Assert.Equal("USD", store.getCurrencyCode());
			Assert.Equal(4.99f, PurchaseManager.getPriceValueUsingSKU("coins_small"));
			// coins_big is a product id but is absent from Amazon's catalogue, so it is refused as
			// not valid; the paid answer carries a token as payload.
			store.purchase("coins_big");
			store.purchase("coins_small");
			AmazonIAP.setPaid(true);
			store.purchase("coins_small");
			Assert.Equal(new string[] { "coins_big False Not valid SKU", "coins_small False Purchase not paid", "coins_small True success token-1" }, store.answers);
		}
	}

	public class AdTests : IDisposable
	{
		/* a caller's ad manager: every provider's settings, the priority list from test data */
		private class Ads : AdProviderManager
		{
			public static string reward;

			/// <summary>
			/// Sets every provider's keys so initAdProviders can run; the priority list is read
			/// from a file URL in the test data, so no network is used.
			/// </summary>
			public Ads(string list)
			{
				priorityListUrl = new Uri(Wait.data("library/" + list)).AbsoluteUri;
				sponsorPayAppId = "sp-app";
				sponsorPayUserId = "player";
				sponsorPaySecurityToken = "sp-token";
				sponsorPayCustomCurrency = "coins";
				unityAdsRewardKey = "life";
				unityLifeRewardAd = "rewardZone";
				unityInterstitialVideoAd = "videoZone";
				unityInterstitialImageAd = "imageZone";
				chartBoostAppID = "cb-app";
				chartBoostAppSIG = "cb-sig";
				tapJoyAppID = "tj-app";
				tapJoySecretKey = "tj-key";
				facebookAdsInterstitialAdId = "fb-ad";
				// nothing ready but Chartboost, as at start-up; no list read yet
				spInterstitialAvailable = spRewardVideoAvailable = false;
				unityInterstitialAvailable = unityRewardVideoAvailable = false;
				tapJoyInterstitialAvailable = facebookAdsInterstitialAvailable = false;
				chartBoostInterstitialAvailable = true;
				prio = null;
				// The reward callback writes into the static reward, which the reward helper below
				// clears and reads.
				setCallback(delegate(bool success, string message, object payload)
				{
					reward = success + " " + message;
				});
				initAdProviders();
			}

			/* waits for the request, then polls once as the game does; gives the provider order */
			public string readList()
			{
				// Fails the test if the list request never completes; one retrievePriorityList
				// call then applies the list and gives the providers in order.
				Assert.True(Wait.until(() => prioWWW.isDone));
				retrievePriorityList();
				return string.Join(",", providers);
			}
		}

		/// <summary>
		/// Each test gets a new analytics component, and its loggedEvents show which provider each
		/// showAd used.
		/// </summary>
		private GoogleAnalyticsV3 analytics = new GameObject("analytics").AddComponent<GoogleAnalyticsV3>();

		public AdTests()
		{
			EventManager.getInstance().setGoogleAnalytics(analytics);
		}

		/// <summary>
		/// Platform, reachability and the analytics hook are static, so they are put back for the
		/// next test.
		/// </summary>
		public void Dispose()
		{
			EventManager.getInstance().setGoogleAnalytics(null);
			Application.platform = RuntimePlatform.LinuxPlayer;
			Application.internetReachability = NetworkReachability.ReachableViaLocalAreaNetwork;
		}

		/// <summary>
		/// Null means raising the event never reached the callback, as with a pending SponsorPay
		/// result.
		/// </summary>
		private static string reward(Action raise)
		{
			Ads.reward = null;
			raise();
			return Ads.reward;
		}

		[Fact]
		public void priorityListOrdersTheProvidersAndTheFirstReadyOneShows()
		{
			Application.platform = RuntimePlatform.Android;
			Ads ads = new Ads("ads.json");
			// On Android, ads.json gives this order, with ChartBoost last but the only provider
			// ready at first.
			Assert.Equal("FacebookAds,TapJoy,UnityAds,ChartBoost", ads.readList());
			// Each show goes to the first ready provider in the list: ChartBoost first, then
			// TapJoy once its connect and display ad succeed, then UnityAds for the reward video
			// once campaigns are available.
			ads.showAd(AdProviderManager.AdType.Interstitial);
			TapjoyPlugin.raiseConnectCallSucceeded();
			TapjoyPlugin.raiseGetDisplayAdSucceeded();
			ads.showAd(AdProviderManager.AdType.Interstitial);
			UnityAds.raiseCampaignsAvailable();
			ads.showAd(AdProviderManager.AdType.RewardVideo);
			// A completed, unskipped video under the reward key life pays the reward.
			Assert.Equal("True CLOSED_COMPLETE", reward(() => UnityAds.raiseVideoCompleted("life", false)));
			Assert.Equal(new string[] { "ads,interstitial started,chartboost,1", "ads,interstitial started,tapjoy,1", "ads,rewardvideo started,unityads,1", "ads,rewardvideo finished,unityads,1" }, analytics.loggedEvents);
			// The reward video is shown with the zone set as unityLifeRewardAd.
			Assert.Equal("show(rewardZone)", UnityAds.calls[UnityAds.calls.Count - 1]);
		}

		[Fact]
		public void aFailedLoadTakesAProviderOutAndALoadedOneShows()
		{
			Application.platform = RuntimePlatform.Android;
			Ads ads = new Ads("ads.json");
			ads.readList();
			// ChartBoost failing to load takes it out, and with FacebookAds not loaded yet no
			// provider is ready, so nothing is logged.
			Chartboost.CBManager.raiseDidFailToLoadInterstitialEvent("main", Chartboost.CBManager.CBImpressionError.NoAdFound);
			ads.showAd(AdProviderManager.AdType.Interstitial);
			Assert.Empty(analytics.loggedEvents);
			FacebookAdsPlugin.raiseInterstitialLoaded("ok");
			ads.showAd(AdProviderManager.AdType.Interstitial);
			Assert.Equal(new string[] { "ads,interstitial started,facebookads,1" }, analytics.loggedEvents);
		}

		[Fact]
		public void rewardEventsReachTheGameAsEachProviderSays()
		{
			// No list is read, since reward events only need the callbacks wired at construction.
			new Ads("ads.json");
			// Skipped videos and videos under a key other than life both report SKIPPED with no
			// reward, and a PENDING SponsorPay result reaches no callback.
			Assert.Equal("False SKIPPED", reward(() => UnityAds.raiseVideoCompleted("life", true)));
			Assert.Equal("False SKIPPED", reward(() => UnityAds.raiseVideoCompleted("coins", false)));
			Assert.Equal("True CLOSE_FINISHED", reward(() => SponsorPayPlugin.raiseBrandEngageResult("CLOSE_FINISHED")));
			Assert.Equal("False ERROR", reward(() => SponsorPayPlugin.raiseBrandEngageResult("ERROR")));
			Assert.Null(reward(() => SponsorPayPlugin.raiseBrandEngageResult("PENDING")));
			Assert.Equal("True TapJoy Complete", reward(() => TapjoyPlugin.raiseVideoAdCompleted()));
		}

		[Fact]
		public void eachPlatformReadsItsListAndAMissingListKeepsTheDefault()
		{
			Application.platform = RuntimePlatform.IPhonePlayer;
			// The iOS list names ChartBoost twice, and the duplicate is kept; Linux, like a
			// missing file, ends with the default order.
			Assert.Equal("ChartBoost,ChartBoost", new Ads("ads.json").readList());
			Application.platform = RuntimePlatform.LinuxPlayer;
			Assert.Equal("UnityAds,ChartBoost,SponsorPay,TapJoy", new Ads("ads.json").readList());
			Assert.Equal("UnityAds,ChartBoost,SponsorPay,TapJoy", new Ads("missing.json").readList());
		}

		[Fact]
		public void fallbackChanceFirstTriesAProviderPickedAtRandom()
		{
			Application.platform = RuntimePlatform.Android;
			Ads ads = new Ads("ads-random.json");
			// ads-random.json gives a fallback chance, so a provider drawn at random is tried
			// before the list order.
			Assert.Equal("ChartBoost,TapJoy", ads.readList());
			TapjoyPlugin.raiseGetDisplayAdSucceeded();
			// Seed 7 makes the 20 draws repeat from run to run; with both providers ready, both
			// must appear among the shows.
			UnityEngine.Random.InitState(7);
			for (int i = 0; i < 20; i++)
			{
				ads.showAd(AdProviderManager.AdType.Interstitial);
			}
			Assert.Contains("ads,interstitial started,tapjoy,1", analytics.loggedEvents);
			Assert.Contains("ads,interstitial started,chartboost,1", analytics.loggedEvents);
		}

		[Fact]
		public void offlineNothingIsShownOrRequested()
		{
			Ads ads = new Ads("ads.json");
			Application.internetReachability = NetworkReachability.NotReachable;
			// Calls made during construction are cleared, so only those from the offline show and
			// request count.
			SponsorPayPlugin.calls.Clear();
			ads.showAd(AdProviderManager.AdType.Interstitial);
			ads.requestAds();
			Assert.Empty(analytics.loggedEvents);
			Assert.Empty(SponsorPayPlugin.calls);
		}
	}

	public class FriendTests
	{
		/// <summary>
		/// isMe marks the local player and isGamer a friend who plays; the JSON may wrap the fields
		/// in message or give them at the top level.
		/// </summary>
		private static Friend friend(string json, bool isMe = false, bool isGamer = true)
		{
			Friend f = new Friend();
			f.load(new JsonSerialiser().deserialise(json), isMe, isGamer);
			return f;
		}

		[Fact]
		public void loadGivesKeysNamesTypeAndTracking()
		{
			TrackingStore.reset();
			TrackingStore.setCounter("level", 12);
			Friend ann = friend("{\"message\":{\"name\":\"Ann Marie Lee\",\"url\":\"http://x/a.jpg\",\"uid\":\"u1\",\"fbuid\":1234,\"userData\":{\"gender\":\"female\"}},\"tracking\":{\"level\":7}}");
			Friend me = friend("{\"uid\":\"u0\",\"name\":\"Bo\",\"tracking\":{\"level\":3}}", true);
			Friend cy = friend("{\"id\":\"99\",\"name\":\"Cy\"}", false, false);
			Assert.Equal("u1 1234 female", ann.zenrilioId() + " " + ann.facebookId() + " " + ann.getGender());
			// The name's first word becomes the forename and the rest the surname, and the short
			// name is the forename with the surname's initial.
			Assert.Equal("Ann/Marie Lee/Ann M", ann.getForeName() + "/" + ann.getSurName() + "/" + ann.shortName());
			Assert.Equal("http://graph.facebook.com/1234/picture", ann.graphicUrl());
			// Types follow the flags: a gamer is a friend, me is the player, and a non-gamer is a
			// non-player.
			Assert.Equal(new int[] { Friend.TYPE_FRIEND, Friend.TYPE_PLAYER, Friend.TYPE_NONPLAYER }, new int[] { ann.getType(), me.getType(), cy.getType() });
			Assert.Equal(7, ann.getTrackingValue("level"));
			Assert.Equal(0, ann.getTrackingValue("xp"));
			// A key absent from the tracking gives 0, and the local player reads TrackingStore, so
			// it gets 12 rather than the 3 in its JSON.
			Assert.Equal(12, me.getTrackingValue("level"));
		}

		[Fact]
		public void giftRequestAndInviteWaitOutTheirCooldowns()
		{
			TrackingStore.reset();
			// setLoadTime fixes the wall clock the cooldowns are measured on, here 1000000 s.
			GameHandler.setLoadTime(1000000, false);
			Friend ann = friend("{\"fbuid\":\"42\"}");
			Friend cy = friend("{\"id\":\"43\"}", false, false);
			Assert.True(ann.canGift() && ann.canRequest() && cy.canInvite());
			// A gamer can be gifted and asked but not invited; only a non-gamer can be invited.
			Assert.False(ann.canInvite());
			ann.markGifted();
			cy.markInvited();
			Assert.True(ann.hasGifted() && cy.hasInvited() && ann.canRequest());
			Assert.False(ann.canGift() || cy.canInvite());
			// 86000 s later the gift is still blocked; at 86400 s, one day, gift and invite open
			// again, while gifting never blocked requests.
			GameHandler.setLoadTime(1000000 + 86000, false);
			Assert.False(ann.canGift());
			GameHandler.setLoadTime(1000000 + 86400, false);
			Assert.True(ann.canGift() && cy.canInvite());
		}

		[Fact]
		public void exchangeRatesFollowTheUserData()
		{
			Friend usd = friend("{\"uid\":\"a\"}");
			Friend eur = friend("{\"userData\":{\"currency\":\"EUR\",\"usd_exchange\":\"0.8\"}}");
			Friend gbp = friend("{\"userData\":{\"currency\":\"GBP\",\"currency_exchange\":\"8\"}}");
			// Without userData the rate is 1. usd_exchange 0.8 inverts to 1.25, and the credits
			// rate 0.125 is a tenth of that; GBP's currency_exchange 8 gives the same 1.25 as 10 /
			// 8.
			Assert.Equal(1f, usd.getUSDExchangeRate());
			Assert.Equal(1.25, eur.getUSDExchangeRate(), 5);
			Assert.Equal(0.125, eur.getCreditsExchangeRate(), 5);
			Assert.Equal(1.25, gbp.getUSDExchangeRate(), 5);
			Assert.Equal("USD", friend("{\"userData\":{\"gender\":\"male\"}}").getCurrency());
			// German culture writes decimals with a comma, yet 0.8 must still read as eight
			// tenths.
			Culture.run("de-DE", () => Assert.Equal(1.25, eur.getUSDExchangeRate(), 5));
		}

		[Fact]
		public void profilePictureArrivesFromItsAddress()
		{
			// The URL points to a 4 × 3 PNG in the test data; the picture loads in the background,
			// so the test polls until it arrives.
			string url = new Uri(Wait.data("library/face.png")).AbsoluteUri;
			Friend dee = friend("{\"name\":\"Dee\",\"url\":\"" + url + "\"}");
			GameObject panel = new GameObject("panel");
			Assert.True(Wait.until(() => dee.getProfilePicture(panel.transform) != null));
			Sprite picture = dee.getProfilePicture(panel.transform);
			// The request asks for a 50 × 50 picture in its query, and the sprite is named after
			// that address.
			Assert.Equal(url + "?width=50&height=50", picture.name);
			Assert.Equal(new int[] { 4, 3 }, new int[] { picture.texture.width, picture.texture.height });
			// Loading adds one child, named after the friend, to the given parent.
			Assert.Equal(1, panel.transform.childCount);
			Assert.Equal("Dee Image", panel.transform.GetChild(0).gameObject.name);
		}
	}

	public class SpriteTests
	{
		private List<string> completed = new List<string>();

		public SpriteTests()
		{
			// EngineLoop is static, so it is reset here, and Resources load from the test data
			// folder.
			EngineLoop.reset();
			Resources.root = Wait.data("");
		}

		private AnimationSequence sequence(string name, AnimationSequence.PlayMode mode, int repeats)
		{
			AnimationSequence seq = new GameObject(name).AddComponent<AnimationSequence>();
			seq.animData = (TextAsset)Resources.Load("library/anim");
			seq.sprites = new SpriteCollection("library/sheet");
			// At 1 frame per second, each EngineLoop.step(1f) moves one frame.
			seq.fps = 1;
			seq.repeats = repeats;
			seq.play(mode);
			// Completion callbacks record the sequence's name.
			seq.AddCallback(delegate(string n) { completed.Add(n); });
			return seq;
		}

		private static Mesh mesh(AnimationSequence seq)
		{
			// Each sequence renders through exactly one child, which holds the mesh.
			Assert.Equal(1, seq.transform.childCount);
			return seq.transform.GetChild(0).GetComponent<MeshFilter>().mesh;
		}

		[Fact]
		public void eachUpdateBuildsTheFramesMesh()
		{
			AnimationSequence seq = sequence("spark", AnimationSequence.PlayMode.LOOP, -1);
			EngineLoop.step(1f);
			// The first frame shown has two parts (8 vertices) and the next a single part (4).
			// Reaching the end once reports even an endless loop as complete.
			Assert.Equal(8, mesh(seq).vertices.Length);
			Assert.Equal(new Vector3(-6, -21, 0), mesh(seq).vertices[4]);
			Assert.Empty(completed);
			EngineLoop.step(1f);
			Assert.Equal(4, mesh(seq).vertices.Length);
			Assert.Equal(128, seq.transform.GetChild(0).gameObject.renderer.material.mainTexture.width);
			Assert.Equal(new string[] { "spark" }, completed);
		}

		[Fact]
		public void dataWithoutTheIdBlockNamesItsPartsInTheRows()
		{
			AnimationSequence seq = sequence("plain", AnimationSequence.PlayMode.LOOP, -1);
			// These rows name the part ring directly instead of an id from an instance block, and
			// the vertex comes out as with the sheet's own data.
			seq.animData = new TextAsset("frame,instanceId,a,b,c,d,tx,ty,sx,sy,rotation,z,alpha\n1,ring,1,0,0,1,10,5,1,1,0,0,1\n");
			EngineLoop.step(1f);
			Assert.Equal(new Vector3(-6, -21, 0), mesh(seq).vertices[0]);
		}

		[Fact]
		public void dotDecimalDataReadsTheSameInACommaCulture()
		{
			AnimationSequence seq = sequence("comma", AnimationSequence.PlayMode.LOOP, -1);
			// tx is 10.5 where the plain data has 10, so the first vertex moves half a unit, from
			// -6 to -5.5; the step runs in a comma-decimal culture to check that the dot still
			// reads as a decimal point.
			seq.animData = new TextAsset("instance,instanceId\nring,2\nframe,instanceId,a,b,c,d,tx,ty,sx,sy,rotation,z,alpha\n1,2,1,0,0,1,10.5,5,1,1,0,0,1\n");
			Culture.run("de-DE", () => EngineLoop.step(1f));
			Assert.Equal(new Vector3(-5.5f, -21, 0), mesh(seq).vertices[0]);
		}

		[Fact]
		public void aScaledSequenceLeavesItsFrameAtScaleOne()
		{
			AnimationSequence seq = sequence("big", AnimationSequence.PlayMode.LOOP, -1);
			seq.transform.localScale = new Vector3(2, 2, 2);
			EngineLoop.step(1f);
			// The child frame keeps scale 1, so the parent's 2 reaches it only through the
			// hierarchy.
			Assert.Equal(new Vector3(1, 1, 1), seq.transform.GetChild(0).localScale);
		}

		[Fact]
		public void aRestoredCollectionLoadsItsSheetToAnswer()
		{
			// as the engine restores a saved collection: no constructor, only the saved sheet name
			SpriteCollection restored = (SpriteCollection)RuntimeHelpers.GetUninitializedObject(typeof(SpriteCollection));
			restored._sheetName = "library/sheet";
			// containsSprite has to load the sheet from _sheetName itself, since no constructor
			// ran.
			Assert.True(restored.containsSprite("star::1"));
		}

		[Fact]
		public void playAtFixedRateTakesALabelThatIsNoNumber()
		{
			// A label that is not a number gives 0.
			Assert.Equal(0, AnimUtils.playAtFixedRate("intro"));
		}

		[Fact]
		public void repeatsAreCountedAsEachPlayModeSays()
		{
			// One frame is read after each step of a three-frame animation that starts at 1, so
			// the first reading is 2. LOOP with 2 repeats ends on frame 1, -1 loops on,
			// SINGLE_SHOT stays on 3, and PING_PONG with 1 runs back to 1 and stops.
			AnimationSequence[] seqs = {
				sequence("loop", AnimationSequence.PlayMode.LOOP, 2),
				sequence("forever", AnimationSequence.PlayMode.LOOP, -1),
				sequence("shot", AnimationSequence.PlayMode.SINGLE_SHOT, -1),
				sequence("pong", AnimationSequence.PlayMode.PING_PONG, 1) };
			string[] frames = new string[seqs.Length];
			string[] modes = new string[seqs.Length];
			for (int step = 0; step < 7; step++)
			{
				EngineLoop.step(1f);
				for (int i = 0; i < seqs.Length; i++)
				{
					frames[i] += seqs[i].frame;
					modes[i] = seqs[i].currentMode().ToString();
				}
			}
			Assert.Equal(new string[] { "2312311", "2312312", "2333333", "2332111" }, frames);
			Assert.Equal(new string[] { "STOPPED", "LOOP", "STOPPED", "STOPPED" }, modes);
			Assert.Equal(new string[] { "loop", "forever", "shot", "pong" }, completed);
			// Resetting the endless loop and stepping 3 frames runs one more full pass, giving a
			// fifth completion.
			seqs[1].resetAnimation();
			for (int step = 0; step < 3; step++)
			{
				EngineLoop.step(1f);
			}
			Assert.Equal("forever", completed[completed.Count - 1]);
			Assert.Equal(5, completed.Count);
		}

		[Fact]
		public void spriteFontPlacesDigitsWithACommaAndCentresThem()
		{
			SpriteFont font = new SpriteFont(new SpriteCollection("library/sheet"));
			Transform score = new GameObject("score").transform;
			// 12345 is drawn as 1 2 3 , 4 5, with the comma as a glyph of its own before the last
			// three digits.
			font.buildScoreText(score, 12345);
			string names = "";
			float[] x = new float[score.childCount];
			for (int i = 0; i < score.childCount; i++)
			{
				names += score.GetChild(i).gameObject.name + " ";
				x[i] = score.GetChild(i).localPosition.x;
			}
			Assert.Equal("value_1 value_2 value_3 value_, value_4 value_5 ", names);
			Assert.Equal("score_1::1", score.GetChild(0).GetComponent<SpriteRenderer>().sprite.name);
			// advance 0.06 a digit (3/4 of a 0.1 wide digit, scaled 0.8); half the scaled 0.3 taken off
			float[] expected = { -0.21f, -0.15f, -0.09f, -0.1f, -0.03f, 0.03f };
			for (int i = 0; i < expected.Length; i++)
			{
				Assert.Equal(expected[i], x[i], 4);
			}
			Assert.Equal(0.08f, score.GetChild(0).localPosition.y, 4);
			Transform level = new GameObject("level").transform;
			font.buildTextFromInt(7, level, Vector3.zero, SpriteFont.TextType.level);
			// The text type picks the glyph set: score digits use score_ sprites and level text
			// uses level_ ones.
			Assert.Equal("level_7::1", level.GetChild(0).GetComponent<SpriteRenderer>().sprite.name);
		}
	}

	public class AlertTests
	{
		/// <summary>
		/// Records each event as name:data and reports it as handled.
		/// </summary>
		private class Listener : IEventListener
		{
			public List<string> heard = new List<string>();

			public bool handleEvent(string name, string data)
			{
				heard.Add(name + ":" + data);
				return true;
			}
		}

		private static bool alertMade(string texts)
		{
			// Looks among the recorded Android calls for the native alert's construction, ending
			// with its texts in order.
			return AndroidJavaObject.calls.Exists(c => c.StartsWith("new com.zenrilio.android.ui.SimpleAlert(") && c.EndsWith(", " + texts + ")"));
		}

		[Fact]
		public void alertIsMadeNativelyAndItsListenersHearNativeMessages()
		{
			AndroidJavaObject.calls.Clear();
			Alert alert = new Alert("Bonus", "You won", "Collect", "Later");
			Listener shown = new Listener();
			Listener hidden = new Listener();
			alert.addShowListener(shown);
			alert.addHideListener(hidden);
			alert.show();
			Assert.True(alertMade("Bonus, You won, Collect, Later"));
			Assert.Equal("com.zenrilio.android.ui.SimpleAlert.show()", AndroidJavaObject.calls[AndroidJavaObject.calls.Count - 1]);
			GameHandler handler = new GameObject("handler").AddComponent<GameHandler>();
			// A native message is split at its first colon into event name and data. Without a
			// colon the data is empty, and an unknown name reaches neither listener.
			handler.nativeCallback("alert_show:main:menu");
			handler.nativeCallback("alert_hide");
			handler.nativeCallback("other:x");
			Assert.Equal(new string[] { "alert_show:main:menu" }, shown.heard);
			Assert.Equal(new string[] { "alert_hide:" }, hidden.heard);
		}

		[Fact]
		public void offerAndVideoCallbacksAndWallTimeFollowTheHandler()
		{
			GameHandler handler = new GameObject("handler").AddComponent<GameHandler>();
			AndroidJavaObject.calls.Clear();
			// A finished offer result shows an alert with an empty title and cancel, the result as
			// message and Ok as its button.
			handler.OnMBEResultReceived("CLOSE_FINISHED");
			Assert.True(alertMade(", CLOSE_FINISHED, Ok, "));
			Assert.False(handler.inOffer());
			Assert.False(handler.canCollectCurrency());
			Assert.Equal(-1, handler.collectOfferCurrency());
			float now = Time.realtimeSinceStartup;
			// realtimeSinceStartup is static, so it is set for the two readings and put back
			// afterwards; 7 and 7500 are one wall time, in seconds and in milliseconds.
			Time.realtimeSinceStartup = 2.5f;
			GameHandler.setLoadTime(5999);
			uint seconds = GameHandler.getWallTime(false);
			uint millis = GameHandler.getWallTime();
			Time.realtimeSinceStartup = now;
			Assert.Equal(7u, seconds);
			Assert.Equal(7500u, millis);
		}

		[Fact]
		public void releaseBuildFollowsTheEngineSetting()
		{
			bool debug = Debug.isDebugBuild;
			Debug.isDebugBuild = false;
			try
			{
				// With isDebugBuild off the handler reports a release build, and the flag is
				// restored in finally for the other tests.
				Assert.True(GameHandler.isReleaseBuild());
			}
			finally
			{
				Debug.isDebugBuild = debug;
			}
		}
	}
}
