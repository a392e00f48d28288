/*
 * Picks one of several third-party ad SDKs to show an interstitial or reward video, based on
 * availability flags that those SDKs' own callbacks set. Almost all state is static, so every
 * AdProviderManager instance shares the same provider order, flags, settings and reward callback.
 * initAdProviders starts the priority-list download, builds a default provider order and wires
 * each SDK whose required settings are all non-null. retrievePriorityList is then polled until the
 * download completes and the server's order replaces the default. showAd walks that order and
 * hands the request to the first provider whose flag reports an ad. Reward outcomes flow back
 * through the callback stored by setCallback.
 */
using UnityEngine;
using SponsorPay;
using System;
using System.Collections.Generic;

/// <summary>
/// The public instance methods are thin entry points. All the work happens on static fields and
/// static handlers, so the settings fields must be assigned before initAdProviders runs.
/// </summary>
public class AdProviderManager
{
    /// <summary>
    /// Only Interstitial and RewardVideo have availability flags, so isProviderAdAvailable reports
    /// false for Banner with every provider.
    /// </summary>
    public enum AdType{
        Interstitial,
        RewardVideo,
        Banner
    }

    /// <summary>
    /// Receives the outcome of a reward video. This class invokes it with two arguments only, so
    /// payload arrives as its default null.
    /// </summary>
    public delegate void RewardAdShownCallbackFctn(bool success, string message, object payload = null);

    /// <summary>
    /// NULL tags log lines that belong to no provider. isProviderAdAvailable always reports it as
    /// unavailable. The other members are produced from lowercase names in buildProvidersList.
    /// </summary>
    public enum AdProvider{
        NULL,
        SponsorPay,
        UnityAds,
        ChartBoost,
        TapJoy,
        FacebookAds
    }

    /// <summary>
    /// A null argument is ignored, so the previous callback stays in place. A non-null one replaces
    /// the single stored callback rather than adding to it, and because the field is static it
    /// applies to every instance.
    /// </summary>
    public void setCallback(RewardAdShownCallbackFctn callback){
        if(callback != null){
            rewardAdCompleteCallback = callback;
        }
    }

    /// <summary>
    /// Does nothing while offline. Otherwise it returns on the first provider that accepts the
    /// request, and shows nothing if none reports an ad of this type. The caller gets no result
    /// either way.
    /// </summary>
    public void showAd(AdType adType){
        if(!new library.data.SystemParameters().isOnline()){
            return;
        }

        if(providers != null){
            // The float overload of Random.Range includes both ends, so randChance lies in 0..1.
            // With the default fallbackChance of 0.1, about one call in ten tries a random
            // provider first.
            float randChance = UnityEngine.Random.Range(0f,1f);
            if(randChance < fallbackChance && providers.Count > 0){
                // The int overload excludes its upper bound, so with 4 providers the index is 0..3
                // and always valid. If that provider has no ad, the loop below starts again from
                // index 0 and may ask it a second time, which just returns false again.
                int fallback = UnityEngine.Random.Range(0,providers.Count);
                if(showAdIfAvailable(providers[fallback],adType)) return;
            }
            // Priority order: the first provider in the list with the ad available wins.
            for(int x=0;x<providers.Count;x++){
                if(showAdIfAvailable(providers[x],adType)) return;
            }
        } else {
            UnityEngine.Debug.Log("No Providers - ERROR");
        }
    }

    /// <summary>
    /// Only SponsorPay has an explicit request here. The other providers' flags change solely
    /// through their SDK callbacks.
    /// </summary>
    public void requestAds(){
        if(!new library.data.SystemParameters().isOnline()){
            return;
        }
        //additional request can be made if adprovider has methods for requesting ads.
        RequestSponsorPayAds();
    }

    /// <summary>
    /// Meant to be called repeatedly, for example once per frame, after initAdProviders. It returns
    /// at once when nothing was requested, when a failed download has cleared prioWWW, or when a
    /// list has already been stored in prio.
    /// </summary>
    public void retrievePriorityList(){
        if(prio != null || prioWWW == null){
            return;
        }
        if(prioWWW.isDone){
            if(prioWWW.error == null){
                library.data.JsonSerialiser jss = new library.data.JsonSerialiser();
                // Expected shape: an "adverts" object holding "android" and/or "ios" arrays of
                // provider names, plus an optional "fallback_chance" number. For example
                // {"adverts":{"android":["unityads","tapjoy"],"fallback_chance":0.2}}.
                Dictionary<string,object> jsonData = jss.deserialise (prioWWW.text);
                if(jsonData.ContainsKey("adverts")){
                    Dictionary<string,object> advert = (Dictionary<string,object>)jsonData["adverts"];
                    // The Windows editor reads the android list, so editor runs follow the Android
                    // order. Other platforms set no prio and keep the default order.
                    if(UnityEngine.Application.platform == RuntimePlatform.Android || UnityEngine.Application.platform == RuntimePlatform.WindowsEditor){
                        if(advert.ContainsKey("android")){
                            List<object> priolist = (List<object>)advert["android"];
                            prio = new List<string>();
                            for(int x=0;x<priolist.Count;x++){
                                // Entries are stored as strings because buildProvidersList matches
                                // them by exact text.
                                prio.Add(priolist[x].ToString());
                            }
                        }
                    } else if(UnityEngine.Application.platform == RuntimePlatform.IPhonePlayer){
                        if(advert.ContainsKey("ios")){
                            List<object> priolist = (List<object>)advert["ios"];
                            prio = new List<string>();
                            for(int x=0;x<priolist.Count;x++){
                                prio.Add(priolist[x].ToString());
                            }
                        }
                    }
                    // Read regardless of platform. float.Parse throws FormatException on
                    // non-numeric text, and that exception escapes this method.
                    if(advert.ContainsKey("fallback_chance")){
                        fallbackChance = float.Parse(advert["fallback_chance"].ToString());
                    }
                }
            } else {
                logAdProviderMessage(AdProvider.NULL, "Prio Retrieve Failed: "+prioWWW.error);
                prioWWW = null;     //Don't retry since there is propably no network or if there is it doesn't matter...
            }
        }
        // Also runs while the download is still pending, so providers holds the default order
        // until prio arrives. After that it holds the server order.
        buildProvidersList();
    }

    /// <summary>
    /// Replaces the list rather than appending to it, so calling it repeatedly never piles up
    /// entries. With prio set, the result follows prio's order. Unknown names are skipped, and a
    /// repeated name yields a repeated entry; ["tapjoy","foo","tapjoy"] gives [TapJoy, TapJoy],
    /// logged at positions 1 and 3.
    /// </summary>
    protected static void buildProvidersList(){
        providers = new List<AdProvider>();
        // Without prio the order is UnityAds, ChartBoost, SponsorPay, TapJoy. FacebookAds is
        // reachable only through the server list.
        if(prio != null){
            logAdProviderMessage(AdProvider.NULL, "Building Provider List");
            for(int x=0;x<prio.Count;x++){
                // Matching is case-sensitive, so "UnityAds" in the JSON would be ignored.
                switch(prio[x]){
                case "sponsorpay":
                    providers.Add(AdProvider.SponsorPay);
                    logAdProviderMessage(AdProvider.SponsorPay,"Added to Provider List: "+(x+1));
                    break;
                case "unityads":
                    providers.Add(AdProvider.UnityAds);
                    logAdProviderMessage(AdProvider.UnityAds,"Added to Provider List: "+(x+1));
                    break;
                case "chartboost":
                    providers.Add(AdProvider.ChartBoost);
                    logAdProviderMessage(AdProvider.ChartBoost,"Added to Provider List: "+(x+1));
                    break;
                case "tapjoy":
                    providers.Add(AdProvider.TapJoy);
                    logAdProviderMessage(AdProvider.TapJoy,"Added to Provider List: "+(x+1));
                    break;
                case "facebookads":
                    providers.Add(AdProvider.FacebookAds);
                    logAdProviderMessage(AdProvider.FacebookAds,"Added to Provider List: "+(x+1));
                    break;
                }
            }
        } else {
            //Default Provider List
            providers.Add(AdProvider.UnityAds);
            providers.Add(AdProvider.ChartBoost);
            providers.Add(AdProvider.SponsorPay);
            providers.Add(AdProvider.TapJoy);
        }
    }

    /// <summary>
    /// The default provider list is built immediately so showAd works before the download finishes.
    /// Each SDK is set up only when all of its required settings are non-null; an empty string
    /// still counts as set.
    /// </summary>
    protected static void initAdProviders(){
        // The WWW request starts here and runs asynchronously. retrievePriorityList checks isDone
        // and reads the result.
        prioWWW = new UnityEngine.WWW(priorityListUrl);
        buildProvidersList();
        if(sponsorPayAppId != null&&sponsorPayUserId != null&&sponsorPaySecurityToken != null&&sponsorPayCustomCurrency != null){
            logAdProviderMessage(AdProvider.SponsorPay,"Starting....");
            initSponsorPay();
        } else {
            UnityEngine.Debug.Log("Missing some sponsorPay Settings.");
        }
        if(unityAdsRewardKey != null&&unityInterstitialImageAd != null&&unityLifeRewardAd != null&&unityInterstitialVideoAd != null){
            logAdProviderMessage(AdProvider.UnityAds,"Starting....");
            initUnityAds();
        } else {
            UnityEngine.Debug.Log("Unity RewardKey is not set");
        }
        if(chartBoostAppID != null&&chartBoostAppSIG != null){
            logAdProviderMessage(AdProvider.ChartBoost,"Starting....");
            initChartBoost();
        } else {
            UnityEngine.Debug.Log("ChartBoost settings are missing");
        }
        if(tapJoyAppID != null && tapJoySecretKey != null){
            logAdProviderMessage(AdProvider.TapJoy,"Starting....");
            initTapJoy();
        } else {
            UnityEngine.Debug.Log("TapJoy settings are missing");
        }
        // Only the interstitial id is required. The banner and test-device ids are passed on even
        // when null, and no log is written when Facebook is skipped.
        if(facebookAdsInterstitialAdId != null){
            logAdProviderMessage(AdProvider.FacebookAds,"Starting....");
            initFacebookAds();
        }
    }

    /// <summary>
    /// Maps a provider and ad type to that provider's flag. Combinations without a case fall
    /// through to false: NULL, any Banner request, and FacebookAds RewardVideo.
    /// </summary>
    protected static bool isProviderAdAvailable(AdProvider provider, AdType adType){
        switch(provider){
        case AdProvider.NULL:
            break;
        case AdProvider.SponsorPay:
            switch(adType){
            case AdType.Interstitial:
                return spInterstitialAvailable;
            case AdType.RewardVideo:
                return spRewardVideoAvailable;
            }
            break;
        case AdProvider.UnityAds:
            switch(adType){
            case AdType.Interstitial:
                return unityInterstitialAvailable;
            case AdType.RewardVideo:
                return unityRewardVideoAvailable;
            }
            break;
        case AdProvider.ChartBoost:
            switch(adType){
            case AdType.Interstitial:
                return chartBoostInterstitialAvailable;
            case AdType.RewardVideo:
                return chartBoostRewardVideoAvailable;
            }
            break;
        case AdProvider.TapJoy:
            switch(adType){
            case AdType.Interstitial:
                return tapJoyInterstitialAvailable;
            case AdType.RewardVideo:
                return tapJoyRewardVideoAvailable;
            }
            break;
        case AdProvider.FacebookAds:
            switch(adType){
            case AdType.Interstitial:
                return facebookAdsInterstitialAvailable;
            }
            break;
        }
        return false;
    }

    /// <summary>
    /// True means the show call was handed to the provider. It does not mean the SDK confirmed that
    /// an ad appeared, and showAd stops searching on true.
    /// </summary>
    protected static bool showAdIfAvailable(AdProvider provider, AdType adType){
        if(isProviderAdAvailable(provider,adType)){
            switch(provider){
            case AdProvider.SponsorPay:
                showSponsorPayAd(adType);
                return true;
            case AdProvider.UnityAds:
                showUnityAd(adType);
                return true;
            case AdProvider.ChartBoost:
                showChartBoostAd(adType);
                return true;
            case AdProvider.TapJoy:
                showTapJoyAd(adType);
                return true;
            case AdProvider.FacebookAds:
                showFacebookAd(adType);
                return true;
            }
        } else {
            // Each unavailable provider logs here, so one failed showAd can log once per provider.
            logAdProviderMessage(provider, "Has no "+adType.ToString()+" ads");
        }
        return false;
    }

    /// <summary>
    /// Errors use LogWarning, so provider failures show as warnings in the Unity console.
    /// </summary>
    protected static void logAdProviderMessage(AdProvider provider, string message, bool isError = false){
        if(isError){
            UnityEngine.Debug.LogWarning("### Provider: "+provider.ToString()+" ### Error: "+message+" ###");
        } else {
            UnityEngine.Debug.Log("### Provider: "+provider.ToString()+" ### Message: "+message+" ###");
        }
    }

    /// <summary>
    /// Probability, compared against a 0..1 roll in showAd, that a random provider is tried before
    /// the priority order. Values of 1 or more make that happen on every call, and 0 or less never.
    /// retrievePriorityList overwrites it from fallback_chance.
    /// </summary>
    protected static float fallbackChance = 0.1f;

    private static Dictionary<string,int> cx;
    
    /// <summary>
    /// Forwards a reward outcome only when a callback has been set; otherwise the outcome is
    /// dropped.
    /// </summary>
    protected static void RewardAdCompleted(bool success, string message){
        if(rewardAdCompleteCallback != null){
            rewardAdCompleteCallback(success,message);
        }
    }

    private static Dictionary<string,int> cw;
    
    /// <summary>
    /// Provider names from the server. It stays null until a list for this platform is parsed, and
    /// once set it stops further polling.
    /// </summary>
    protected static List<string> prio;
    /// <summary>
    /// The order in which showAd tries providers. It is null until initAdProviders or
    /// retrievePriorityList builds it.
    /// </summary>
    protected static List<AdProvider> providers;
    protected static RewardAdShownCallbackFctn rewardAdCompleteCallback;

    /// <summary>
    /// Null before initAdProviders and after a failed download; retrievePriorityList returns early
    /// in both cases.
    /// </summary>
    protected static WWW prioWWW;

    /// <summary>
    /// Where initAdProviders requests the priority list; a subclass may point it elsewhere.
    /// </summary>
    protected static string priorityListUrl = "http://ads-settings-live.example/settings.json";

    
    /************************************************
     *       Ad Attributes
     ***********************************************/
    /***
     * SponsorPay
     */
    protected static SponsorPayPlugin sponsorPayPlugin;
    /// <summary>
    /// All four SponsorPay settings must be non-null for initSponsorPay to run. The currency is
    /// also passed to RequestBrandEngageOffers.
    /// </summary>
    protected static string sponsorPayAppId;
    protected static string sponsorPayUserId;
    protected static string sponsorPaySecurityToken;
    protected static string sponsorPayCustomCurrency;
    
    /**
     * Unity Ads
     */
    protected static string unityAdsRewardKey;
    /// <summary>
    /// These three placement ids, together with unityAdsRewardKey, must all be set for initUnityAds
    /// to run.
    /// </summary>
    protected static string unityLifeRewardAd = null;
    protected static string unityInterstitialVideoAd = null;
    protected static string unityInterstitialImageAd = null;
    
    /**
     * ChartBoost
     */
    protected static string chartBoostAppID;
    protected static string chartBoostAppSIG;
    
    /**
     * TapJoy
     */
    protected static string tapJoyAppID;
    protected static string tapJoySecretKey;

    /// <summary>
    /// Connect-flag keys that initTapJoy uses to enable SDK logging on iOS and Android
    /// respectively.
    /// </summary>
    protected static string ENABLE_LOGGING_IOS = "TJC_OPTION_ENABLE_LOGGING";
    protected static string ENABLE_LOGGING_ANDROID = "enable_logging";

    /**
     * FacebookAds
     */
    protected static string facebookAdsInterstitialAdId;
    /// <summary>
    /// The banner and test-device ids are optional and go straight to
    /// FacebookAdsPlugin.initFacebookAds.
    /// </summary>
    protected static string facebookAdsBannerAdId;
    protected static string facebookAdsTestDeviceId;


    /************************************************
     *       Ad Availability
     ***********************************************/
    /***
     * SponsorPay
     */
    protected static bool spInterstitialAvailable = false;
    /// <summary>
    /// Set from SponsorPay request responses and cleared by showSponsorPayAd as soon as an ad is
    /// shown.
    /// </summary>
    protected static bool spRewardVideoAvailable = false;

    /**
     * Unity Ads
     */
    protected static bool unityInterstitialAvailable = false;
    /// <summary>
    /// Both flags are set and cleared together by the campaign callbacks. Showing an ad does not
    /// clear them.
    /// </summary>
    protected static bool unityRewardVideoAvailable = false;

    /**
     * ChartBoost
     */
    protected static bool chartBoostInterstitialAvailable = true;

    /**
     * TapjoyAds
     */
    protected static bool tapJoyInterstitialAvailable = false;
    protected static bool tapJoyRewardVideoAvailable = false;
    /// <summary>
    /// Set true by HandleViewOpened and false by HandleViewClosed.
    /// </summary>
    protected static bool tapJoyViewIsShowing = false;

    protected static bool chartBoostRewardVideoAvailable = false;

    protected static TapjoyEvent diectPlayEvent;

    /**
     * FacebookAds
     */
    protected static bool facebookAdsInterstitialAvailable = false;


    /************************************************
     *       Sponsor Pay Implementations
     ***********************************************/
    private static void initSponsorPay(){
        // The handlers are attached before Start, so responses raised after Start reach them. No
        // ads are requested here; the first request comes from requestAds.
        sponsorPayPlugin = SponsorPayPluginMonoBehaviour.PluginInstance;
        sponsorPayPlugin.OnNativeExceptionReceived+= OnNativeExceptionReceivedFromSDK;
        sponsorPayPlugin.OnInterstitialRequestResponseReceived += OnSPInterstitialResponseReceived;
        sponsorPayPlugin.OnInterstitialRequestErrorReceived += OnSPInterstitialErrorReceived;
        sponsorPayPlugin.OnInterstitialStatusCloseReceived += OnSPInterstitialStatusCloseReceived;
        sponsorPayPlugin.OnInterstitialStatusErrorReceived += OnSPInterstitialStatusErrorReceived;
        sponsorPayPlugin.OnBrandEngageRequestResponseReceived += OnSPBrandEngageResponseReceived;
        sponsorPayPlugin.OnBrandEngageRequestErrorReceived += OnSPBrandEngageErrorReceived;
        sponsorPayPlugin.OnBrandEngageResultReceived += OnMBEResultReceived;
        sponsorPayPlugin.Start(sponsorPayAppId, sponsorPayUserId, sponsorPaySecurityToken);
        sponsorPayPlugin.EnableLogging(true);
    }
    
    /// <summary>
    /// The flag is cleared right after showing so the same ad is not offered twice. The follow-up
    /// request only goes out when both flags are false. For example, after an interstitial is shown
    /// while a reward video is still held, no new request is made.
    /// </summary>
    protected static void showSponsorPayAd(AdType adType){
        switch(adType){
        case AdType.Interstitial:
            sponsorPayPlugin.ShowInterstitialAd();
            spInterstitialAvailable = false;
            library.data.EventManager.getInstance().logEvent("ads","interstitial started",AdProvider.SponsorPay.ToString().ToLower(),1d);
            break;
        case AdType.RewardVideo:
            sponsorPayPlugin.StartBrandEngage();
            spRewardVideoAvailable = false;
            library.data.EventManager.getInstance().logEvent("ads","rewardvideo started",AdProvider.SponsorPay.ToString().ToLower(),1d);
            break;
        }
        RequestSponsorPayAds();
    }

    /// <summary>
    /// A no-op before initSponsorPay has set the plugin, and while either ad type is still held.
    /// Both offer types are requested together.
    /// </summary>
    public static void RequestSponsorPayAds()
    {
        if(sponsorPayPlugin == null){
            return;
        }
        if(spInterstitialAvailable || spRewardVideoAvailable){
            return;
        }
        logAdProviderMessage(AdProvider.SponsorPay,"REQUESTING ADS");
        if(sponsorPayCustomCurrency != null){
            sponsorPayPlugin.RequestBrandEngageOffers(sponsorPayCustomCurrency,true);
        }
        sponsorPayPlugin.RequestInterstitialAds();
    }

    // Handler functions
    public static void OnNativeExceptionReceivedFromSDK(string message)
    {
        logAdProviderMessage(AdProvider.SponsorPay,message,true);
    }
    
    /// <summary>
    /// Sets the interstitial flag directly from the response, so a false response withdraws a
    /// previously held ad.
    /// </summary>
    public static void OnSPInterstitialResponseReceived(bool availableSPads)
    {
        logAdProviderMessage(AdProvider.SponsorPay,"Is there any ads available?: "+availableSPads);
        if(availableSPads) {
            spInterstitialAvailable = true;
        } else {
            spInterstitialAvailable = false;
        }
    }
    
    public static void OnSPInterstitialErrorReceived(string errorMessage)
    {
        logAdProviderMessage(AdProvider.SponsorPay,errorMessage,true);
    }
    
    public static void OnSPInterstitialStatusCloseReceived(string closeReason)
    {
        library.data.EventManager.getInstance().logEvent("ads","interstitial finished",AdProvider.SponsorPay.ToString().ToLower(),1d);
        logAdProviderMessage(AdProvider.SponsorPay,"Ad closed becuase: "+closeReason);
    }
    
    public static void OnSPInterstitialStatusErrorReceived(string errorMessage)
    {
        logAdProviderMessage(AdProvider.SponsorPay,errorMessage,true);
    }
    
    /// <summary>
    /// Sets the reward-video flag directly from the offers response.
    /// </summary>
    public static void OnSPBrandEngageResponseReceived(bool offersAvailable)
    {
        logAdProviderMessage(AdProvider.SponsorPay,"Offers Avaible: "+offersAvailable);
        if(offersAvailable) {
            spRewardVideoAvailable = true;
        } else {
            spRewardVideoAvailable = false;
        }
    }
    
    public static void OnSPBrandEngageErrorReceived(string message)
    {
        logAdProviderMessage(AdProvider.SponsorPay,message,true);
    }
    
    /// <summary>
    /// Only the three listed result strings reach the reward callback. CLOSE_FINISHED counts as
    /// success, and CLOSE_ABORTED and ERROR count as failure. Any other string is only logged.
    /// </summary>
    public static void OnMBEResultReceived(string message)
    {
        logAdProviderMessage(AdProvider.SponsorPay,message);
        switch(message){
        case "CLOSE_FINISHED":
            library.data.EventManager.getInstance().logEvent("ads","rewardvideo finished",AdProvider.SponsorPay.ToString().ToLower(),1d);
            RewardAdCompleted(true,message);
            break;
        case "CLOSE_ABORTED":
        case "ERROR":
            library.data.EventManager.getInstance().logEvent("ads","rewardvideo cancelled",AdProvider.SponsorPay.ToString().ToLower(),1d);
            RewardAdCompleted(false,message);
            break;
        }
    }

    /************************************************
     *       Unity Ads Implementations
     ***********************************************/
    private static void initUnityAds(){
        // Registers the handlers that drive the two Unity flags and report video results.
        UnityAds.setCampaignsAvailableDelegate(UnityAdsCampaignsAvailable);
        UnityAds.setCampaignsFetchFailedDelegate(UnityAdsCampaignsFetchFailed);
        UnityAds.setShowDelegate(UnityAdsShow);
        UnityAds.setHideDelegate(UnityAdsHide);
        UnityAds.setVideoStartedDelegate(UnityAdsVideoStarted);
        UnityAds.setVideoCompletedDelegate(UnityAdsVideoCompleted);
    }
    
    /// <summary>
    /// If either canShow check fails, nothing is shown. showAdIfAvailable has already returned true
    /// by then, so showAd does not try another provider.
    /// </summary>
    protected static void showUnityAd(AdType adType){
        if(UnityAds.canShow() && UnityAds.canShowAds()){
            switch(adType){
            case AdType.Interstitial:
                library.data.EventManager.getInstance().logEvent("ads","interstitial started",AdProvider.UnityAds.ToString().ToLower(),1d);
                // Range(1,11) yields 1..10, and values 6..10 pick the video placement, so video
                // and image interstitials split evenly.
                int randomAd = UnityEngine.Random.Range(1,11);
                if(randomAd > 5){
                    UnityAds.show(unityInterstitialVideoAd);
                } else {
                    UnityAds.show(unityInterstitialImageAd);
                }
                break;
            case AdType.RewardVideo:
                library.data.EventManager.getInstance().logEvent("ads","rewardvideo started",AdProvider.UnityAds.ToString().ToLower(),1d);
                UnityAds.show(unityLifeRewardAd);
                break;
            }
        }
    }
    
    /// <summary>
    /// A single campaigns event makes both interstitials and reward videos available.
    /// </summary>
    protected static void UnityAdsCampaignsAvailable (){
        logAdProviderMessage(AdProvider.UnityAds,"Ads Available!");
        unityInterstitialAvailable = true;
        unityRewardVideoAvailable = true;
    }
    
    protected static void UnityAdsCampaignsFetchFailed (){
        logAdProviderMessage(AdProvider.UnityAds,"Fetch Failed!",true);
        unityInterstitialAvailable = false;
        unityRewardVideoAvailable = false;
    }
    
    protected static void UnityAdsShow(){
        logAdProviderMessage(AdProvider.UnityAds,"Displaying Ad");
    }
    
    protected static void UnityAdsHide(){
        logAdProviderMessage(AdProvider.UnityAds,"Closed Ad");
        library.data.EventManager.getInstance().logEvent("ads","interstitial finished",AdProvider.UnityAds.ToString().ToLower(),1d);
    }
    
    protected static void UnityAdsVideoStarted(){
        logAdProviderMessage(AdProvider.UnityAds,"Displaying Video Ad");
    }
    
    /// <summary>
    /// Success requires an unskipped video whose reward key equals unityAdsRewardKey. For example,
    /// key "life" with skipped=false and a configured "life" reports CLOSED_COMPLETE. A null key, a
    /// different key or a skip reports SKIPPED as a failure.
    /// </summary>
    protected static void UnityAdsVideoCompleted(string rewardKey, bool skipped){
        logAdProviderMessage(AdProvider.UnityAds,"Closing Video Ad - RewardKey: "+rewardKey+", Skipped: "+skipped);
        if(!skipped && rewardKey != null && unityAdsRewardKey != null && rewardKey == unityAdsRewardKey){
            library.data.EventManager.getInstance().logEvent("ads","rewardvideo finished",AdProvider.UnityAds.ToString().ToLower(),1d);
            RewardAdCompleted(true,"CLOSED_COMPLETE");
        }else{
            library.data.EventManager.getInstance().logEvent("ads","rewardvideo cancelled",AdProvider.UnityAds.ToString().ToLower(),1d);
            RewardAdCompleted(false,"SKIPPED");
        }
    }


    /************************************************
     *       ChartBoost Implementations
     ***********************************************/
    protected static void initChartBoost(){
        // The interstitial flag starts true, so only didFailToLoadInterstitialEvent changes
        // Chartboost's availability in this class.
        Chartboost.CBBinding.init(chartBoostAppID, chartBoostAppSIG);
        Chartboost.CBManager.didFailToLoadInterstitialEvent += cbDidFailToLoadInerstitialEvent;
        Chartboost.CBManager.didCloseInterstitialEvent += cbDidCloseInterstitialEvent;
        Chartboost.CBManager.didCacheInterstitialEvent += cbDidCacheInterstitialEvent;
        Chartboost.CBManager.didShowInterstitialEvent += cbDidShowInterstitialEvent;
    }
    
    /// <summary>
    /// A RewardVideo request is only logged, and nothing is shown.
    /// </summary>
    protected static void showChartBoostAd(AdType adType){
        switch (adType){
        case AdType.Interstitial:
            library.data.EventManager.getInstance().logEvent("ads","interstitial started",AdProvider.ChartBoost.ToString().ToLower(),1d);
            Chartboost.CBBinding.showInterstitial(null);
            break;
        case AdType.RewardVideo:
            logAdProviderMessage(AdProvider.ChartBoost,"doesn't have reward videos.");
            break;
        }
    }
    
    /// <summary>
    /// Clearing the flag removes Chartboost from showAd's interstitial choices.
    /// </summary>
    protected static void cbDidFailToLoadInerstitialEvent(string message, Chartboost.CBManager.CBImpressionError error){
        chartBoostInterstitialAvailable = false;
        logAdProviderMessage(AdProvider.ChartBoost,error.ToString()+" : "+message, true);
    }
    
    protected static void cbDidCloseInterstitialEvent(string message){
        library.data.EventManager.getInstance().logEvent("ads","interstitial finished",AdProvider.ChartBoost.ToString().ToLower(),1d);
        logAdProviderMessage(AdProvider.ChartBoost, "Close Interstitial: "+message);
    }
    
    protected static void cbDidCacheInterstitialEvent(string message){
        logAdProviderMessage(AdProvider.ChartBoost, "Cache Interstitial: "+message);
    }
    
    protected static void cbDidShowInterstitialEvent(string message){
        logAdProviderMessage(AdProvider.ChartBoost, "Show Interstitial: "+message);
    }


    /************************************************
     *       TapJoy Implementations
     ***********************************************/
    protected static void initTapJoy(){
        // Android attaches the current thread to the JVM before the plugin makes Java calls
        // through JNI.
        if(UnityEngine.Application.platform == RuntimePlatform.Android){
            UnityEngine.AndroidJNI.AttachCurrentThread();
        }
        Dictionary<string, object> connectFlags = new Dictionary<string, object>();

        // A connect request is sent only on Android or iPhone. On other platforms the handlers
        // below are still attached, but no connect happens.
        if(UnityEngine.Application.platform == RuntimePlatform.Android){
            connectFlags.Add(ENABLE_LOGGING_ANDROID, true);
            TapjoyPlugin.RequestTapjoyConnect(tapJoyAppID, tapJoySecretKey, connectFlags);
        } else if((UnityEngine.Application.platform == RuntimePlatform.IPhonePlayer)) {
            connectFlags.Add(ENABLE_LOGGING_IOS, true);
            connectFlags.Add("TJC_OPTION_COLLECT_MAC_ADDRESS", "1");
            TapjoyPlugin.RequestTapjoyConnect(tapJoyAppID, tapJoySecretKey, connectFlags);
        }

        TapjoyPlugin.connectCallSucceeded += HandleTapjoyConnectSuccess;
        TapjoyPlugin.connectCallFailed += HandleTapjoyConnectFailed;
        TapjoyPlugin.getTapPointsSucceeded += HandleGetTapPointsSucceeded;
        TapjoyPlugin.getTapPointsFailed += HandleGetTapPointsFailed;
        TapjoyPlugin.spendTapPointsSucceeded += HandleSpendTapPointsSucceeded;
        TapjoyPlugin.spendTapPointsFailed += HandleSpendTapPointsFailed;
        
        TapjoyPlugin.awardTapPointsSucceeded += HandleAwardTapPointsSucceeded;
        TapjoyPlugin.awardTapPointsFailed += HandleAwardTapPointsFailed;
        
        TapjoyPlugin.tapPointsEarned += HandleTapPointsEarned;
        
        TapjoyPlugin.getFullScreenAdSucceeded += HandleGetFullScreenAdSucceeded;
        TapjoyPlugin.getFullScreenAdFailed += HandleGetFullScreenAdFailed;
        TapjoyPlugin.getDisplayAdSucceeded += HandleGetDisplayAdSucceeded;
        TapjoyPlugin.getDisplayAdFailed += HandleGetDisplayAdFailed;
        
        TapjoyPlugin.videoAdStarted += HandleVideoAdStarted;
        TapjoyPlugin.videoAdFailed += HandleVideoAdFailed;
        TapjoyPlugin.videoAdCompleted += HandleVideoAdCompleted;

        TapjoyPlugin.viewOpened += HandleViewOpened;
        TapjoyPlugin.viewClosed += HandleViewClosed;
        TapjoyPlugin.showOffersFailed += HandleShowOffersFailed;
    }
    
    /// <summary>
    /// Interstitials use the Tapjoy display ad. A RewardVideo request is only logged.
    /// </summary>
    protected static void showTapJoyAd(AdType adType){
        switch (adType){
        case AdType.Interstitial:
            library.data.EventManager.getInstance().logEvent("ads","interstitial started",AdProvider.TapJoy.ToString().ToLower(),1d);
            TapjoyPlugin.ShowDisplayAd();
            break;
        case AdType.RewardVideo:
            logAdProviderMessage(AdProvider.TapJoy,"Has no Reward Videos");
            break;
        }
    }

    /// <summary>
    /// A successful connect immediately requests a display ad. HandleGetDisplayAdSucceeded then
    /// marks TapJoy interstitials available, so no TapJoy interstitial is offered before this chain
    /// completes.
    /// </summary>
    public static void HandleTapjoyConnectSuccess ()
    {
        logAdProviderMessage(AdProvider.TapJoy,"Tapjoy Connect Success");
        TapjoyPlugin.GetDisplayAd();
    }
    
    public static void HandleTapjoyConnectFailed ()
    {
        logAdProviderMessage(AdProvider.TapJoy,"Tapjoy Connect Failed", true);
    }
    
    public static void HandleGetTapPointsSucceeded (int points)
    {
        logAdProviderMessage(AdProvider.TapJoy,"Get TapPoints Succeeded: "+points);
    }
    
    public static void HandleGetTapPointsFailed ()
    {
        logAdProviderMessage(AdProvider.TapJoy,"Get TapPoints Failed", true);
    }
    
    public static void HandleSpendTapPointsSucceeded (int points)
    {
        logAdProviderMessage(AdProvider.TapJoy,"Spend TapPoints Succeeded");
    }
    
    public static void HandleSpendTapPointsFailed ()
    {
        logAdProviderMessage(AdProvider.TapJoy,"Spend TapPoints Failed", true);
    }
    
    public static void HandleAwardTapPointsSucceeded ()
    {
        logAdProviderMessage(AdProvider.TapJoy,"Award TapPoints Succeeded");
    }
    
    public static void HandleAwardTapPointsFailed ()
    {
        logAdProviderMessage(AdProvider.TapJoy,"Award TapPoints Failed", true);
    }
    
    public static void HandleTapPointsEarned (int points)
    {
        logAdProviderMessage(AdProvider.TapJoy, "CurrencyEarned: "+points);
        TapjoyPlugin.ShowDefaultEarnedCurrencyAlert();
    }
    
    public static void HandleGetFullScreenAdSucceeded ()
    {
        logAdProviderMessage(AdProvider.TapJoy,"Get FullScreen Ad Succeeded");
        tapJoyInterstitialAvailable = true;
    }
    
    public static void HandleGetFullScreenAdFailed ()
    {
        logAdProviderMessage(AdProvider.TapJoy,"Get FullScreen Ad Failed", true);
        tapJoyInterstitialAvailable = false;
    }
    
    /// <summary>
    /// Display-ad results and full-screen-ad results drive the same interstitial flag.
    /// </summary>
    public static void HandleGetDisplayAdSucceeded ()
    {
        logAdProviderMessage(AdProvider.TapJoy,"Get Display Ad Succeeded");
        tapJoyInterstitialAvailable = true;
    }
    
    public static void HandleGetDisplayAdFailed ()
    {
        logAdProviderMessage(AdProvider.TapJoy,"Get Display Ad Failed", true);
        tapJoyInterstitialAvailable = false;
    }
    
    public static void HandleVideoAdStarted ()
    {
        logAdProviderMessage(AdProvider.TapJoy, "Video Ad Started");
    }
    
    public static void HandleVideoAdFailed ()
    {
        logAdProviderMessage(AdProvider.TapJoy,"Video Ad Failed", true);
    }
    
    /// <summary>
    /// Calls the reward callback directly, always with success true, rather than through
    /// RewardAdCompleted.
    /// </summary>
    public static void HandleVideoAdCompleted ()
    {
        logAdProviderMessage(AdProvider.TapJoy,"Video Ad Complete");
        if(rewardAdCompleteCallback != null){
            rewardAdCompleteCallback(true, "TapJoy Complete");
        }
    }
    
    public static void HandleViewOpened (TapjoyViewType viewType)
    {
        logAdProviderMessage(AdProvider.TapJoy, "View Opened");
        tapJoyViewIsShowing = true;
    }
    
    public static void HandleViewClosed (TapjoyViewType viewType)
    {
        logAdProviderMessage(AdProvider.TapJoy, "View Closed");
        tapJoyViewIsShowing = false;
    }
    
    public static void HandleShowOffersFailed ()
    {
        logAdProviderMessage(AdProvider.TapJoy, "Show Offers Failed", true);
    }


    /************************************************
     *       FacebookAd Implementations
     ***********************************************/
    protected static void initFacebookAds(){
        // The handlers are attached before initFacebookAds, so load results raised after
        // initialisation reach them.
        UnityEngine.AndroidJNI.AttachCurrentThread();
        FacebookAdsPlugin.interstitialLoaded += FacebookAdsInterstitialLoaded;
        FacebookAdsPlugin.interstitialFailed += FacebookAdsInterstitialFailed;
        FacebookAdsPlugin.interstitialDisplayed += FacebookAdsInterstitialDisplayed;
        FacebookAdsPlugin.interstitialDismissed += FacebookAdsInterstitialDismissed;
        FacebookAdsPlugin.initFacebookAds(facebookAdsInterstitialAdId,facebookAdsBannerAdId,facebookAdsTestDeviceId);
    }
    
    /// <summary>
    /// The Banner case creates a banner at the top middle of the screen.
    /// </summary>
    protected static void showFacebookAd(AdType adType){
        switch(adType){
        case AdType.Interstitial:
            library.data.EventManager.getInstance().logEvent("ads","interstitial started",AdProvider.FacebookAds.ToString().ToLower(),1d);
            FacebookAdsPlugin.showInterstitialAd();
            break;
        case AdType.Banner:
            FacebookAdsPlugin.createBannerAd(BannerPosition.TopMiddle);
            break;
        }
    }
    
    /// <summary>
    /// A loaded interstitial makes FacebookAds available to showAd.
    /// </summary>
    public static void FacebookAdsInterstitialLoaded(string message){
        facebookAdsInterstitialAvailable = true;
        logAdProviderMessage(AdProvider.FacebookAds, "Interstitial loaded: "+message);
    }
    
    /// <summary>
    /// A failed load withdraws FacebookAds from interstitial selection.
    /// </summary>
    public static void FacebookAdsInterstitialFailed(string message){
        facebookAdsInterstitialAvailable = false;
        logAdProviderMessage(AdProvider.FacebookAds, "Interstitial loaded: "+message);
    }
    
    public static void FacebookAdsInterstitialDisplayed(string message){
        logAdProviderMessage(AdProvider.FacebookAds, "Interstitial loaded: "+message);
    }
    
    public static void FacebookAdsInterstitialDismissed(string message){
        logAdProviderMessage(AdProvider.FacebookAds, "Interstitial loaded: "+message);
    }
    
    
}
