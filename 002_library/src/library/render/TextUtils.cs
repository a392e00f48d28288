/*
 * Static helpers that turn numbers, durations and clock hours into display strings, and also
 * convert byte arrays to and from hex, map currency codes to symbols and map the platform's system
 * language to a locale string. The only shared state is the pair of static separator strings.
 * updateLocale writes them, and formatInt and the spacer in secondsToNiceText read them, so they
 * show English-style commas until updateLocale runs. The three countdown formatters split a count
 * into fields and pass each field through padNumber. getLanguage builds on getLocale.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Text;

namespace library.render
{
	public class TextUtils
	{
		public TextUtils ()
		{
		}

		/// <summary>
		/// Shared by every caller. English-style values hold until updateLocale picks another pair.
		/// </summary>
		private static string thousandSeperator = ",";
		private static string decimalSeperator = ".";
		public static void updateLocale(string locale)
		{
			// Only the first two characters decide the result, so "fr-FR" and "fr-CA" both pick
			// French. The locale needs at least two characters, because Substring(0, 2) throws on
			// anything shorter.
			string lang = locale.Substring(0, 2);
			switch(lang)
			{
			case "fr":
				thousandSeperator = " ";
				decimalSeperator = ",";
				break;
			case "es":
				thousandSeperator = ".";
				decimalSeperator = ",";
				break;
			case "de":
				thousandSeperator = " ";
				decimalSeperator = ",";
				break;
			case "it":
				thousandSeperator = ".";
				decimalSeperator = ",";
				break;
			// Every other language, "en" included, resets both separators, so a later call undoes
			// an earlier French or German setting.
			default:
				thousandSeperator = ",";
				decimalSeperator = ".";
				break;
			}
		}

		/// <summary>
		/// Formats as HH:MM:SS. For example, 3725 gives 62 minutes and 5 seconds, then 1 hour and 2
		/// minutes, so the result is "01:02:05". Hours are never capped and padNumber never
		/// truncates, so 360000 gives "100:00:00".
		/// </summary>
		public static string secondsToCountdownTime(int sec)
		{
			if (sec < 0) {
				return "00:00:00";
			}

			int minutes = (int)Mathf.Floor(sec / 60);
			int seconds = (int)Mathf.Round(sec % 60);
 
			int hours = 0;
			// Hours are split off only once the minutes pass 59. Below that, hours stays 0.
			if (minutes > 59) {
				hours = (int)Mathf.Floor(minutes / 60);
				minutes = (int)Mathf.Round(minutes % 60);
			}
			string newHours = padNumber(hours, 2, "0");
			string newMinutes = padNumber(minutes, 2, "0");
			string newSeconds = padNumber(seconds, 2, "0");
			
			return newHours + ':' + newMinutes + ':' + newSeconds;
		}
		
		/// <summary>
		/// Formats as MM:SS with whole hours dropped. For example, 3725 gives 62 minutes, which
		/// wraps to 2, so the result is "02:05", or "2:05" when extraShort leaves the minutes
		/// unpadded.
		/// </summary>
		public static string shortSecondsToCountdownTime(int sec, bool extraShort = false)
		{
			if (sec < 0) {
				if (extraShort) {
					return "0:00";
				} else {
					return "00:00";
				}
			}
			
			int minutes = (int)Mathf.Floor(sec / 60);
			int seconds = (int)Mathf.Round(sec % 60);
			
			if (minutes > 59) {
				minutes = (int)Mathf.Round(minutes % 60);
			}

			string newMinutes;

			if (extraShort)
			{
				newMinutes = "" + minutes;
			} else {
				newMinutes = padNumber(minutes, 2, "0");
			}

			string newSeconds = padNumber(seconds, 2, "0");
			
			return newMinutes + ':' + newSeconds;
		}

		/// <summary>
		/// Formats as MM:SS:mmm with a three-digit millisecond field. For example, 61500 gives 61 s
		/// and 500 ms, then 1 min and 1 s, so the result is "01:01:500". Minutes are not wrapped at
		/// 60.
		/// </summary>
		public static string millisecondsToCountdownTime(int ms)
		{
			if (ms < 0) {
				return "00:00:000";
			}

			int seconds = (int)Mathf.Floor(ms / 1000);
			int milliseconds = (int)Mathf.Floor(ms % 1000);
			
			int minutes = 0;
			if (seconds > 59) {
				minutes = (int)Mathf.Floor(seconds / 60);
				seconds = (int)Mathf.Floor(seconds % 60);
			}
			string newMinutes = padNumber(minutes, 2, "0");
			string newSeconds = padNumber(seconds, 2, "0");
			string newMilliseconds = padNumber(milliseconds, 3, "0");
			return newMinutes + ':' + newSeconds + ':' + newMilliseconds;
		}

		/// <summary>
		/// Picks the largest unit under the thresholds of 60 s, 60 min, 24 h and 30 days. It adds
		/// the next smaller unit only when the leading count is 1 and a remainder exists. For
		/// example, 90 gives "1 minute, 30 seconds" (or "1m 30s" in short form), while 150 gives "2
		/// minutes" and drops the remainder.
		/// </summary>
		public static string secondsToNiceText(int sec, bool shortS = false)
		{
			string secondString = " seconds";
			string minuteString = " minutes";
			string hourString = " hours";
			string dayString = " days";
			
			string secondStringSingle = " second";
			string minuteStringSingle = " minute";
			string hourStringSingle = " hour";
			string dayStringSingle = " day";
			
			// The spacer reuses the thousand separator, so after updateLocale("fr") it becomes two
			// spaces instead of ", ".
			string spacer = thousandSeperator + " ";
			
			if (shortS) {
				secondString = "s";
				minuteString = "m";
				hourString = "h";
				dayString = "d";
				
				secondStringSingle = "s";
				minuteStringSingle = "m";
				hourStringSingle = "h";
				dayStringSingle = "d";
				
				spacer = " ";
			}
			
			// A value of 0 gives "under 1 second". Negative values also land here and come out as,
			// for example, "-5 seconds".
			if (sec < 60) {
				if (sec == 1) {
					return 1 + "" + secondStringSingle;
				} else if (sec == 0) {
					return "under 1" + secondStringSingle;
				}

				return sec + secondString;
			}
			
			int minutes = (int)Mathf.Floor(sec / 60);
			if (minutes < 60) {
				// Here minutes is at least 1, so "< 2" means exactly one minute, which is when the
				// singular unit is used.
				if (minutes < 2 && sec%60 != 0) {
					return minutes + minuteStringSingle + spacer + sec%60 + secondString;
				}

				return minutes + minuteString;
			}
			
			int hours = (int)Mathf.Floor(sec / 60 / 60);
			if (hours < 24) {
				if (hours < 2 && minutes%60 != 0) {
					return hours + hourStringSingle + spacer + minutes%60 + minuteString;
				}
			
				return hours + hourString;
			}
			
			int days = (int)Mathf.Floor(sec / 60 / 60 / 24);
			if (days < 30) {
				if (days < 2 && hours%24 != 0) {
					return days + dayStringSingle + spacer + hours%24 + hourString;
				}

				return days + dayString;
			}
			
			return "A long time";
		}

		/// <summary>
		/// Truncates toward zero rather than rounding, always uses "." as the decimal point and
		/// adds no thousand separators. For example, 3.14159 gives "3.14", 5 gives "5.00" and 2.5
		/// gives "2.50". With places 0, 7.9 becomes "7." and then "7".
		/// </summary>
		public static string formatNumber(double num, int places = 2)
		{
			// Stripping the sign first makes the truncation work on the magnitude, so -2.567 gives
			// "-2.56".
			bool neg = num < 0;
			if (neg) {
				num = -num;	
			}
			
			// The number goes through the invariant double-to-string conversion. Very
			// large or very small values may come out in exponent form, and cutting characters
			// then yields digits without meaning.
			string number = num.ToString(System.Globalization.CultureInfo.InvariantCulture);
			
			int decimalPlace = number.LastIndexOf(".");
			if (decimalPlace == -1) {
				number += ".";
				for (int p = places; p > 0; p--) {
					number += "0";
				}
			} else if (number.Length > decimalPlace + places + 1) {
				number = number.Substring(0, decimalPlace + places + 1);
			} else {
				while (number.Length - decimalPlace < places + 1) {
					number += "0";
				}
			}
			
			if (places == 0) {
				number = number.Substring(0, number.Length - 1);
			}
			
			if (neg) {
				number = "-" + number;
			}
			return number;
		}
		
		/// <summary>
		/// Prepends pad until the length reaches padLen and never shortens a longer number. For a
		/// negative value the minus sign takes one place of the width, so -5 with padLen 3 gives
		/// "-05".
		/// </summary>
		public static string padNumber(int number, int padLen, string pad = "0")
		{
			StringBuilder s = new StringBuilder();
			StringBuilder s2 = new StringBuilder();
			
			bool neg = number < 0;
			if (neg) {
				number = -number;
				padLen--;
			}
			s.Append(number);
			
			while (s.Length < padLen) {
				s.Insert(0, pad);
			}
			
			if (neg) {
				s2.Append("-");
			}
			s2.Append(s);
			return s2.ToString();
		}
		
		/// <summary>
		/// Writes digits left to right. Before each digit whose count of remaining digits is a
		/// multiple of three, it adds the locale thousand separator. For example, 1234567 gives
		/// "1,234,567".
		/// </summary>
		public static string formatInt(int num)
		{
			StringBuilder sb = new StringBuilder();
			StringBuilder final = new StringBuilder();
			
			bool neg = num < 0;
			if (neg) {
				num = -num;	
			}
			
			sb.Append(num);
			int i;
			for (i = 0; i < sb.Length; i++) {
				string n = sb.ToString().Substring(i, 1);
				int d = sb.Length - i;
				// The d != sb.Length check stops a leading separator when the digit count is
				// itself a multiple of three, so 123456 gives "123,456" and not ",123,456".
				if (d % 3 == 0 && d != sb.Length) {
					final.Append(thousandSeperator);
				}
				
				final.Append(n);
			}
			
			if (neg) {
				final.Insert(0, "-");
			}
			return final.ToString();
		}
		/// <summary>
		/// 12 (noon) shows as "12pm" and 0 (midnight) as "12am".
		/// </summary>
		public static string hourToString(int hour)
		{
			string finalTime = string.Empty;
			// Hours 13 to 23 map to 1pm to 11pm. No range check is made, so 25 comes out as
			// "13pm".
			if(hour >= 12)
			{
				finalTime = (hour > 12 ? hour-12 : hour) + "pm";
			}
			else
			{
				finalTime = (hour == 0 ? 12 : hour) + "am";
			}
                
			return finalTime;
		}
		public static void getReferencedKeys(string val, List<string> container, int testOffset = 0)
		{
		}

		public static string urlEncode(string input)
		{	
			return string.Empty;
		}

		public static string fullUrlEncode(string input)
		{				
			return string.Empty;
		}

		public static string urlDecode(string encodedString)
		{
			return string.Empty;
		}

		public static double strToDate(string inp)
		{
			return 0;
		}

		/// <summary>
		/// Removes only spaces and tabs from both ends, so newlines stay. A null input returns
		/// null, and an all-blank string becomes empty.
		/// </summary>
		public static string trim(string inp)
		{
			if (inp == null) {
				return null;
			}

			while (inp.Length > 0 && (inp.Substring(0, 1) == " " || inp.Substring(0, 1) == "\t")) {
				inp = inp.Substring(1);
			}
			
			while (inp.Length > 0 && (inp.Substring(inp.Length - 1, 1) == " " || inp.Substring(inp.Length - 1, 1) == "\t")) {
				inp = inp.Substring(0, inp.Length - 1);
			}
			
			return inp;
		}

		public static string createRank(int num) 
		{
			return "#" + num;
		}

		/*
		 * Graph URLs are structured as
		 * 	http://graph.facebook.com/ID/picture
		 */
		public static string getFbIdFromUrl(string graphUrl) 
		{
			graphUrl = graphUrl.Replace("https://", "http://");
			graphUrl = graphUrl.Substring("http://graph.facebook.com/".Length);
			graphUrl = graphUrl.Substring(0, graphUrl.IndexOf("/"));
			return graphUrl;
		}
		
		/*
		 * Convert byte[] to hex string
		 */
		public static string byteArrayToHexString(byte[] contents)
		{	
			if (contents == null) {
				return null;
			}
			
			// BitConverter yields uppercase pairs joined by dashes, such as "0A-FF". Removing the
			// dashes gives "0AFF".
			string str = System.BitConverter.ToString(contents);
			str = str.Replace("-", string.Empty);
			return str;
		}
		
		/*
		 * Convert hex string to byte []
		 */
		public static byte[] hexStringToByteArray(string hex)
		{
		    // Reads two characters per byte, and base-16 parsing accepts either letter case, so
		    // "0aFF" gives {0x0A, 0xFF}. The string must have an even length, because the final
		    // Substring(i, 2) throws on a lone trailing character.
		    int numberChars = hex.Length;
		    byte[] bytes = new byte[numberChars / 2];
		    for (int i = 0; i < numberChars; i += 2)
			{
		        bytes[i / 2] = System.Convert.ToByte(hex.Substring(i, 2), 16);
			}
		    return bytes;
		}
		
		/*
		 * Convert a 3-char currency code to symbol
		 */
		public static string getCurrencySymbol(string code)
		{
			// Matching is case-sensitive, and unknown codes fall through to "$". So "eur" and
			// unrecognized codes also return "$", and a "$" result does not prove a dollar
			// currency.
			switch (code)
			{
				case "ARS":	
				case "AUD":	
				case "BSD":	
				case "BBD":	
				case "BMD":	
				case "CAD":	
				case "KYD":	
				case "CLP":	
				case "COP":	
				case "XCD":	
				case "SVC":	
				case "FJD":	
				case "GYD":	
				case "HKD":	
				case "LRD":	
				case "MXN":	
				case "NAD":	
				case "NZD":	
				case "SGD":	
				case "SBD":	
				case "SOS":	
				case "SRD":	
				case "TVD":	
				case "USD":
					return "$";
				
				case "EGP":
				case "FKP":	
				case "GIP":	
				case "GGP":	
				case "IMP":	
				case "JEP":	
				case "LBP":	
				case "SHP":	
				case "SYP":	
				case "TRL":
				case "GBP":
					return "£";
				
				case "EUR":
					return "€";
				
				case "CNY":
				case "JPY":
					return "¥";
				
				default:
					return "$";
			}
		}
		
		/*
		 * Gets current language
		 */
		public static string getLanguage()
		{
			// Returns the part before the first dash, so "fr-FR" gives "fr". Arabic maps to an
			// empty locale and so gives "".
			string[] parts = getLocale().Split('-');
			return parts[0];
		}
		
		/*
		 * Gets default locale string for langauge
		 */
		public static string getDefaultLocale(string language)
		{
			// Apart from English, the language code is repeated in uppercase, so "fr" gives
			// "fr-FR". A null language reaches the default branch and throws on ToUpper.
			switch (language)
			{
				case "en":
					return "en-US";

				default:
					return language + "-" + language.ToUpper();
			}
		}
		
		/*
		 * Gets current locale string
		 */
		public static string getLocale()
		{
			// Switches on the name of Unity's SystemLanguage value. Any language not listed falls
			// back to "en-US", and Arabic alone returns an empty string.
			SystemLanguage l = Application.systemLanguage;
			switch(l.ToString()){
			case "English":
				return "en-US";
			case "Arabic":
				return string.Empty;
			case "Czech":
				return "cs-CS";
			case "Danish":
				return "da-DA";
			case "Dutch":
				return "nl-NL";
			case "Finnish":
				return "fi-FI";
			case "French":
				return "fr-FR";
			case "German":
				return "de-DE";
			case "Greek":
				return "el-EL";
			case "Hebrew":
				return "iw-IW";
			case "Indonesian":
				return "in-IN";
			case "Italian":
				return "it-IT";
			case "Japanese":
				return "ja-JA";
			case "Korean":
				return "ko-KO";
			case "Norwegian":
				return "no-NO";
			case "Polish":
				return "pl-PL";
			case "Portuguese":
				return "pt-PT";
			case "Romanian":
				return "ro-RO";
			case "Russian":
				return "ru-RU";
			case "SerboCroatian":
				return "sr-SR";
			case "Spanish":
				return "es-ES";
			case "Swedish":
				return "sv-SE";
			case "Turkish":
				return "tr-TR";
			case "Ukrainian":
				return "uk-UK";
			case "Vietnamese":
				return "vi-VI";
			default:
				return "en-US";
			}

		}
	}
}
