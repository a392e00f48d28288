/*
 * Represents one social contact built from a loaded dictionary. It offers name splitting, a type
 * classification and cooldown checks for invites, gifts and requests. Tracking counters for the
 * local player ("me") go to the global TrackingStore, while other friends use a dictionary taken
 * from the load data. Gift and request times are stored in TrackingStore under keys built from the
 * action and the Facebook ID, and they are compared against GameHandler's wall time. load should
 * run first, because until then the name and picture URL are placeholders and the Facebook ID is
 * null.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using UnityEngine;

using library.data;
using library.game;
using library.render;

namespace library.social
{
	public class Friend
	{
		private string uid;
		private string fbID;
		private string gender;
		
		private Dictionary<string, object> tracking;
		
		/// <summary>
		/// The four type values are distinct bits. getType returns exactly one of them, and
		/// tieBreaker shifts it into the high bits.
		/// </summary>
		public static int TYPE_PLAYER = 1;
		public static int TYPE_FRIEND = 2;
		public static int TYPE_VIRTUAL = 4;
		public static int TYPE_NONPLAYER = 8;

		private string name = "Player Name";
		
		private string url = "http://profile.example/default_profile_t.jpg";
		
		private bool _isMe = false;
		private bool _isGamer = false;
		
		private bool selected = false;

		/**
	 	* 
	 	* breaks the friend's fbname int forename and surname
	 	* 
	 	*/
		public string getForeName()
		{
			// Splits at the first space only, so "Ann Marie Lee" gives "Ann" here and "Marie Lee"
			// from getSurName. A name with no space is returned as is, without trimming.
			int space = name.IndexOf(" ");
			if (space != -1) {
				return TextUtils.trim(name.Substring(0, space));
			}
			return name;
		}
		public string getSurName()
		{
			int space = name.IndexOf(" ");
			if (space != -1) {
				return TextUtils.trim(name.Substring(space + 1));
			}
			
			return string.Empty;
		}
		public string fullName()
		{
			return TextUtils.trim(name);
		}
		/// <summary>
		/// Comparing with name finds the no-space case, because getForeName returns the name
		/// unchanged then. "Ann Marie Lee" gives "Ann M".
		/// </summary>
		public string shortName()
		{
			string foreName = getForeName();
			if (foreName == name) {
				return foreName;
			} else {
				string surName = getSurName();
				if (surName.Length > 0) {
					return foreName + ' ' + surName.Substring(0, 1);
				} else {
					return foreName;
				}
			}
		}
		
		public string facebookId()
		{
			return fbID;
		}
	
		/*
		 * 
		 * object takes care of saving if they are selected
		 * 
		 */
		public void markSelected()
		{ 
			selected = true;
		}

		public void clearSelected()
		{
			selected = false;
		}
		
		public bool toggleSelected()
		{
			selected = !selected;
			return selected;
		}
		
		public bool isSelected()
		{ 
			return selected; 
		}
		
		/*
		 * 
		 * player type object used to save player type if is a game player
		 * 
		 */
		public int getType()
		{
			// The order of checks matters: a friend loaded as me reports TYPE_PLAYER even when it
			// is also flagged as a gamer.
			if (isMe()) {
				return TYPE_PLAYER;
			} else if (isGameplayer()) {
				return TYPE_FRIEND;
			} else if (isFake()) {
				return TYPE_VIRTUAL;
			} else {
				return TYPE_NONPLAYER;
			}
		}

		/**
		 * 
		 * generates identification used for the game
		 * 
		 */
		public string zenrilioId()
		{
			return uid;
		}

		/**
		 * 
		 * generates identification used for the game
		 * 
		 */
		public string thirdpartyId()
		{
			return null;
		}
		
		/**
		 * 
		 * generates url for user picture
		 * 
		 */
		private ExternalSprite exSprite;
		public String graphicUrl(bool large = true)
		{
			return url;
		}
	
		/// <summary>
		/// The child sprite object is created only on the first call and then cached. Later calls
		/// ignore the new parent and size. For example, 50 by 50 appends "?width=50&amp;height=50",
		/// and 0 by 0 appends nothing.
		/// </summary>
		public Sprite getProfilePicture(Transform parentTrans, int width = 50, int height = 50)
		{
			if (exSprite == null) {
				string urlTemp = url;
				if (width != 0 && height != 0) {
					urlTemp += "?width=" + width + "&height=" + height;
				} else if (width != 0) {
					urlTemp += "?width=" + width;
				} else if (height != 0) {
					urlTemp += "?height=" + height;
				}				

				GameObject temp = new GameObject();
				temp.transform.parent = parentTrans;
				temp.name = name + " Image";
				exSprite = temp.AddComponent<ExternalSprite>();
				exSprite.Width = width;
				exSprite.Height = height;
				exSprite.URL = urlTemp;
				temp.transform.localPosition = new Vector3(0.01f, 0f, -0.1f);
				temp.transform.localScale = new Vector3(0.55f, 0.55f, 0.55f);
			}

			return exSprite.SpriteImage;
		}

		public bool isGameplayer()
		{
			return _isGamer;
		}

		public bool isFake()
		{
			return false;
		}
		
		public bool isMe()
		{
			return _isMe;
		}

		public string getGender()
		{
			return gender;
		}

		public bool isOnline()
		{
			return false;
		}		
		
		/// <summary>
		/// For me, the value comes from TrackingStore. For others, it comes from the loaded
		/// tracking dictionary, and a missing key logs a warning and gives 0. Converting to a
		/// string before int.Parse means both 3 and "3" parse, while non-integer text throws
		/// FormatException.
		/// </summary>
		public int getTrackingValue(string key)
		{
			if (isMe()) {
				return TrackingStore.getCounter(key, 0, false);
			} else {
				if (this.tracking == null) {
					return 0;
				}
				if (!this.tracking.ContainsKey(key)) {
					Debug.LogWarning("Missing from tracking: " + key);
					return 0;
				}
				return int.Parse(Convert.ToString(this.tracking[key]));
			}
		}
		
		/// <summary>
		/// Assigns num rather than adding it, so the default of 1 sets the counter to 1 each time.
		/// </summary>
		public void changeTrackingValue(string key, int num = 1)
		{
			if (this.tracking == null) {
				tracking = new Dictionary<string, object>();
			}

			if (isMe()) {
				TrackingStore.setCounter(key, num);
			} else {
				tracking[key] = num;
			}
		}
		
		/// <summary>
		/// Returns null when no userData was loaded and empty when the key is missing. Callers use
		/// IsNullOrEmpty, so both count as absent.
		/// </summary>
		public string getDataValue(string key)
		{
			if (this.userData == null) {
				return null;
			}
			if (this.userData.ContainsKey(key)) {
				return Convert.ToString(this.userData[key], CultureInfo.InvariantCulture);
			}
			
			return string.Empty;
		}
		
		public string getCurrency()
		{
			if (string.IsNullOrEmpty(getDataValue("currency"))) {
				return "USD";
			}
			
			return getDataValue("currency");
		}
		
		/// <summary>
		/// usd_exchange is taken as units per dollar, so 0.8 gives 1.25. currency_exchange is
		/// divided into 10, so 8 gives 1.25 as well. An empty value counts as absent.
		/// </summary>
		public float getUSDExchangeRate()
		{
			// Rate text that is not a valid number makes float.Parse throw FormatException.
			if (getCurrency() == "USD") {
				return 1.0f;
			} else {
				string rateString = null;
				if (string.IsNullOrEmpty(getDataValue("usd_exchange")))
				{
					if (string.IsNullOrEmpty(getDataValue("currency_exchange")))
					{ 
						return 1.0f;
					} else
					{
						rateString = getDataValue("currency_exchange");
						return 10.0f / float.Parse(rateString, CultureInfo.InvariantCulture);
					}
				}
				rateString = getDataValue("usd_exchange");
				return 1.0f / float.Parse(rateString, CultureInfo.InvariantCulture);
			}
		}
		
		/// <summary>
		/// Gives one tenth of the USD rate, so 1.25 becomes 0.125.
		/// </summary>
		public float getCreditsExchangeRate()
		{
			return getUSDExchangeRate() * 0.1f;
		}

		private Dictionary<string, object> userData;
		
		private int tie = 0;
		public void resetTieBreaker()
		{
			tie = 0;
		}

		/// <summary>
		/// Range(0, 255) returns 0 to 254 and caches it. A roll of 0 leaves tie at 0, so the next
		/// call rolls again. Putting the type in bits 16 and up makes ordering by this value group
		/// friends by type first, so a TYPE_FRIEND with roll 7 gives 131079.
		/// </summary>
		public int tieBreaker()
		{
			if (tie == 0) {
				tie = UnityEngine.Random.Range(0, 255);
			}
			return tie + (getType() << 16);
		}

		/// <summary>
		/// Only non-players can be invited. The cooldown uses the same units as
		/// GameHandler.getWallTime, and a friend never invited counts as invited at time 0.
		/// </summary>
		public bool canInvite(int cooldown = 86400)
		{
			if (getType() != TYPE_NONPLAYER) {
				return false;
			}
			long spanSinceInvited = GameHandler.getWallTime(false) - timeInvited();
			if (spanSinceInvited < cooldown) {
				return false;
			}
			return true;
		}

		private bool inBloomFilter(string name)
		{
			return false;
		}
		
		private void addToBloomFilter(string name)
		{
		}

		/// <summary>
		/// -1 marks never invited, and timeInvited reports every value at or below 0 as 0. The
		/// invite time is kept only in this object, not in TrackingStore.
		/// </summary>
		private int timeInvitedVal = -1;

		public int timeInvited()
		{
			if (timeInvitedVal > 0) {
				return timeInvitedVal;
			}
			return 0;
		}

		/**
		 * 
		 * Marks that a player has been invited
		 * 
		 */
		public void markInvited()
		{
			// The long wall time is narrowed to int. The "last_invite" counter is global and not
			// tied to this friend.
			timeInvitedVal = (int)GameHandler.getWallTime(false);
			TrackingStore.setCounter("last_invite", (int)GameHandler.getWallTime(false));
		}
		
		public bool hasInvited()
		{
			return timeInvited() > 0;
		}

		public bool canGift(int cooldown = 86400)
		{
			return canPerformAction("gift", cooldown);
		}
		
		public int timeGifted()
		{
			return getActionTime("gift");
		}
		
		public void markGifted()
		{
			markAction("gift");
		}
		
		public bool hasGifted()
		{
			return hasPerformedAction("gift");
		}

		/*
		 * keeps count if a friend or a player has requested information
		 */
		public bool canRequest(int cooldown = 86400)
		{
			return canPerformAction("request", cooldown);
		}
		
		public int timeRequested()
		{
			return getActionTime("request");
		}
		
		public void markRequested()
		{
			markAction("request");
		}
		
		public bool hasRequested()
		{
			return hasPerformedAction("request");
		}

		/*
		 * keeps track of how many times actions have taken place
		 */
		public void markAction(string action)
		{
			// The key looks like "friend_action_gift_12345". A null Facebook ID concatenates as
			// empty, so all such friends share one key per action.
			TrackingStore.setCounter("friend_action_" + action + '_' + facebookId(), (int)GameHandler.getWallTime(false));
		}
		
		public int getActionTime(string action)
		{
			return TrackingStore.getCounter("friend_action_" + action + '_' + facebookId(), 0, false);
		}
		
		/// <summary>
		/// An action never performed reads as time 0, so it is allowed once the wall time reaches
		/// the cooldown. Unlike canInvite, there is no type check.
		/// </summary>
		public bool canPerformAction(string action, int cooldown = 86400)
		{
			return (GameHandler.getWallTime(false) - getActionTime(action)) >= cooldown;
		}
	
		public bool hasPerformedAction(string action)
		{
			return getActionTime(action) > 0;
		}

		/** 
		 *	
		 * sets up the friend data usually after a load 
		 * 
		 */
		public void load(Dictionary<string, object> data, bool isMe = false, bool isGamer = true)
		{
			// Nested "message" fields are read first and top-level keys afterwards, so top-level
			// values override them. Inside "message", the keys name, url and uid must exist, or
			// the indexer throws. Values of the wrong type throw InvalidCastException.
			if (!isMe && data.ContainsKey("tracking")) {
				this.tracking = (Dictionary<string, object>)data["tracking"];
			}
			if (data.ContainsKey("message")) {
				Dictionary<string, object> friendDetails = (Dictionary<string, object>)data["message"];
				if (friendDetails != null) {
					name = (string)friendDetails["name"];
					url = (string)friendDetails["url"];
					uid = (string)friendDetails["uid"];
				
					if (friendDetails.ContainsKey("fbuid")) {
						// Going through Convert.ToString accepts numeric IDs, while the "id"
						// branch needs an actual string.
						fbID = Convert.ToString(friendDetails["fbuid"]);
					} else if (friendDetails.ContainsKey("id")) {
						fbID = (string)friendDetails["id"];
					}
				
					if (friendDetails.ContainsKey("userData")) {
						userData = (Dictionary<string, object>)friendDetails["userData"];
						// The first gender seen is kept, while a name in userData replaces any
						// earlier name.
						if (gender == null && userData.ContainsKey("gender")) {
							gender = (string)userData["gender"];
						}
						if (userData.ContainsKey("name")) {
							name = (string)userData["name"];
						}
						if (fbID == null && userData.ContainsKey("fb_id")) {
							fbID = (string)userData["fb_id"];
						}
					}
				}
			}
			_isGamer = isGamer;
			_isMe = isMe;
			
			if (data.ContainsKey("name")) {
				name = (string)data["name"];
			}
			if (data.ContainsKey("url")) {
				url = (string)data["url"];
			}
			
			if (data.ContainsKey("uid")) {
				uid = (string)data["uid"];
			}
			
			if (data.ContainsKey("fbuid")) {
				fbID = Convert.ToString(data["fbuid"]);
			} else if (data.ContainsKey("id")) {
				fbID = (string)data["id"];
			}
			
			if (data.ContainsKey("userData")) {
				userData = (Dictionary<string, object>)data["userData"];
				if (gender == null && userData.ContainsKey("gender")) {
					gender = (string)userData["gender"];
				}
				if (userData.ContainsKey("name")) {
					name = (string)userData["name"];
				}
				if (fbID == null && userData.ContainsKey("fb_id")) {
					fbID = (string)userData["fb_id"];
				}
			}
			// A known Facebook ID replaces any supplied URL with the graph picture URL. An ID from
			// an earlier load call persists, because fbID is never cleared.
			if (fbID != null) {
				url = "http://graph.facebook.com/" + fbID + "/picture";
			}
			
			if (!isMe)
				Debug.Log("FRIEND: " + name + ", url: " + url + ", fbID: " + fbID);

		}
	}
}
