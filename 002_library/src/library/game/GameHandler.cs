using System;
using library.util;
using library.render;
using library.sys;
using library.game;
using UnityEngine;

namespace library.game
{
	public class GameHandler : MonoBehaviour
	{ 
		/// <summary>
		/// Key flags are separate bits so several can be combined in keyCode with bitwise OR.
		/// </summary>
		public const uint K_LEFT	= 0x1U;
		public const uint K_RIGHT   = 0x2U;
		public const uint K_UP      = 0x4U;
		public const uint K_DOWN	= 0x8U;
		public const uint K_FIRE_A = 0x10u;
		public const uint K_FIRE_B= 0x20u;
		public const uint K_WHEEL_UP = 0x40u;
		public const uint K_WHEEL_DOWN = 0x80u;

		public uint keyCode;

		public bool over;
		
		public bool mouseClicked = false;
		public static bool mouseDown = false;
		public static bool mouseInWindow = false;
		
		public static GameHandler instance;
		
		/* app status */
		protected int appState;
		protected int oldState;
		
		/* speed */
		protected int tickCount; 
		protected int stateTick;
		
		protected int qual;
		
		private static bool isDebugFlag = false;
		private static bool debugChecked = false;
		
		public Assets assets;
		
		public void setState(int state)
		{
			// The transition hook runs before the fields change, so it still sees the outgoing
			// state as appState.
			transitionState(appState, state);
			
			// stateTick restarts at zero on every call, even when the new state equals the current
			// one.
			stateTick = 0;
			
			// The previous state is kept in oldState so one step of history is available after the
			// switch.
			oldState = appState;
			appState = state;
		}
		
		protected void transitionState(int stateFrom, int stateTo)
		{
		}
		
		protected uint decodeKey(uint keyCode, uint charCode)
		{
			return 0;
		}
		
		public static bool isDebugBuild()
		{
			// This reads the Unity build setting on every call, as isDebug does.
			isDebugFlag = Debug.isDebugBuild;
			return isDebugFlag;
		}
		
		
		public static bool isDebug()
		{
			return Debug.isDebugBuild;
		}
		
		//SponsorPay
		protected void setSponsorpayDetails(string appid, string appToken, string currencyName, string userId)
		{
		}
		
		public void launchOfferWall()
		{
		}
		//end of SponsorPay

		public void launchBrandEngage()
		{
		}
		
		private int slowDownTimer = 0;
		public static String errorLocation;
		private static uint loadTime = 0;

		private bool offerWallStarted = false;

		public bool inOffer(){
			return offerWallStarted;
		}

		public bool canCollectCurrency(){
			// -1 means nothing is waiting, so a credited amount of zero still counts as
			// collectable.
			return offerCurrencyEarned > -1;
		}
		
		/// <summary>
		/// Reading the amount resets it to -1, so a second call before another credit returns -1.
		/// </summary>
		public int collectOfferCurrency(){
			int earned = offerCurrencyEarned;
			offerCurrencyEarned = -1;
			return earned;
		}
		
		public void OnNativeExceptionReceivedFromSDK(string message) 
		{
			// Native service errors are shown to the player as a plain alert with the raw message.
			Alert a = new Alert("Oops!", message, "Ok", null);
			a.show();
		}
		
		public void OnOFWResultReceived(string message) 
		{
			requestCurrencyEarned();
		}
		
		public void OnMBEResultReceived(string message) 
		{
			// A video-ad result ends the offer session and clears the flag that inOffer reports.
			offerWallStarted = false;
			Alert a = new Alert("", message, "Ok", null);
			a.show();
		}
		
		private void requestCurrencyEarned()
		{
		}
		
		private void showVCSNotification(bool shownNotification) 
		{
		}
		
		private void reportActionCompletion(string actionId) 
		{
		}
		
		public void OnSPDeltaOfCoinsReceived(double deltaOfCoins, string lastTransactionId) 
		{
			
		}

		private Action<object>log = library.util.Logger.debug;
		private String appId = "YOUR_SPONSORPAY_APP_ID";
		private String securityToken = "YOUR_SPONSORPAY_SECURITY_TOKEN";
		private String customCurrencyName = "Coins";
		private int offerCurrencyEarned = -1;
		
		
		private void requestMBEOffers(bool query)
		{
		}
		
		private void showMBERewardNotification(bool showRewardNotification) 
		{
		}

		public void startBrandEngage()
		{
		}
		
		public bool isBrandEngageAvailable()
		{
			return brandEngageAvailable;
		}
		
		/// <summary>
		/// Availability is overwritten by each response, so a later false hides offers reported
		/// earlier.
		/// </summary>
		public void OnSPBrandEngageResponseReceived(bool offersAvailable) 
{
			brandEngageAvailable = offersAvailable;
		}
		
		private bool brandEngageAvailable = false;
		
		public void OnSPBrandEngageErrorReceived(string message) 
		{
		}

		/// <summary>
		/// Sets the app load time in seconds.
		/// 
		/// Set at app initialisation. This allows us to get a relative wall time.
		/// </summary>
		/// <param name='val'>
		/// Time in milliseconds or seconds, depending on the value of "asMillis".
		/// </param>
		/// <param name='asMillis'>
		/// If set to true, assumes time is in milliseconds.
		/// Otherwise, the "val" parameter is assumed to be in seconds.
		/// </param>
		public static void setLoadTime(int val, bool asMillis = true)
		{
			if (asMillis)
			{
				// Integer division drops the remainder, so 2999 ms stores 2 seconds; a negative
				// val wraps to a large uint.
				loadTime = (uint) (val / 1000);
			}
			else
			{
				loadTime = (uint) val;
			}
		}

		/// <summary>
		/// Gets the wall time (time since app load).
		/// </summary>
		/// <returns>
		/// The wall time.
		/// </returns>
		/// <param name='asMillis'>
		/// If set to true, the load time is scaled to milliseconds before the current time is added.
		/// </param>
		public static uint getWallTime(bool asMillis = true)
		{
			if (asMillis)
			{
				return (uint) (loadTime * 1000u + PDTime.getTime (PDTime.TIME_MILLISECONDS));
			}
			return (uint) (loadTime + PDTime.getTime (PDTime.TIME_SECONDS));
		}
		
		
		/// <summary>
		/// Gets the current timestamp.
		/// </summary>
		/// <returns>
		/// The normal time.
		/// </returns>
		public static uint getNormalTime()
		{
			return (uint) PDTime.getTimeStamp ();
		}

		public static bool isReleaseBuild()
		{
			return !isDebugBuild();
		}
		int counter = 0;
		
		/// <summary>
		/// A flag which indicates whether there is an app focus and we should be drawing at the localised rate,
		/// or whether we have lost focus and should only draw at the minimum rate
		/// </summary>
		public static bool inFocus = false;
		
		public void gainedFocus(Event e)
		{
			log ("gained focus");
			inFocus = true;
		}
		
		public void lostFocus(Event e)
		{
			log ("lost focus");
			inFocus = false;
		}
		
		/// <summary>
		/// The frame rate used while the app has focus.
		/// </summary>
		protected int focusRate = 30; //in fps
		
		protected int lostFocusRate = 5; //in fps
		
		protected int FRAMERATE = 60;
		protected int TICKRATE = 10;
		private int tickUnits = 1;
		private int totalTicks = 1;
		protected bool FRAMESKIP = true;
		protected float tickRounding = 0.1f;
		
		private int tickThreshold;
		
		private int startTime = 0;
		
		private bool inError = false;

		public void init()
		{
		}
		
		public void tick()
		{
		}

		public void paint()
		{
		}

		public void pause()
		{
			
		}

		public void resume()
		{
		}

		//java callbacks
		public	void resizeGame(Event e)
		{
		}
		
		/// <summary>
		/// Native messages are forwarded as they arrive to the shared event handler.
		/// </summary>
		public void nativeCallback(string message)
		{
			library.sys.EventHandler.getInstance ().callback (message);
		}	
	}
}
