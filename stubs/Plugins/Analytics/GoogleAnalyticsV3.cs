// Stand-in for the Google Analytics V3 component (GoogleAnalyticsV3).
// Plain: each event is printed and kept in loggedEvents; nothing is sent.
using System;
using System.Collections.Generic;
using UnityEngine;

public class GoogleAnalyticsV3 : MonoBehaviour
{
	/* every event logged, in order, as "category,action,label,value" */
	public List<string> loggedEvents = new List<string>();

	public void LogEvent(string category, string action, string label, long value)
	{
		string entry = category + "," + action + "," + label + "," + value;
		loggedEvents.Add(entry);
		Debug.Log("GoogleAnalytics event: " + entry);
	}
}
