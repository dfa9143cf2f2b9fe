// Stand-in for the Chartboost SDK: interstitials and events are recorded and logged, nothing is shown.
using System.Collections.Generic;
using UnityEngine;

public static class Chartboost
{
	// What was asked of Chartboost, "method(arg,...)" each, in order.
	public static List<string> calls = new List<string>();

	static void Record(string call)
	{
		calls.Add(call);
		Debug.Log("Chartboost: " + call);
	}

	public static void init(string androidAppId, string androidAppSignature, string iosAppId, string iosAppSignature, bool shouldRequestInterstitialsInFirstSession)
	{
		Record("init(" + androidAppId + ")");
	}

	public static void cacheInterstitial(string location)
	{
		Record("cacheInterstitial(" + location + ")");
	}

	public static void showInterstitial(string location)
	{
		Record("showInterstitial(" + location + ")");
	}

	public static void trackEvent(string eventName, double value, Dictionary<string, object> metaData)
	{
		Record("trackEvent(" + eventName + "," + value + ")");
	}
}
