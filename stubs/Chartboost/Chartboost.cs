// Stand-in for the Chartboost SDK: interstitials and events are recorded, nothing is shown.
using System.Collections.Generic;

public static class Chartboost
{
	// What was asked of Chartboost, "method(arg,...)" each, in order.
	public static List<string> calls = new List<string>();

	public static void init(string androidAppId, string androidAppSignature, string iosAppId, string iosAppSignature, bool shouldRequestInterstitialsInFirstSession)
	{
		calls.Add("init(" + androidAppId + ")");
	}

	public static void cacheInterstitial(string location)
	{
		calls.Add("cacheInterstitial(" + location + ")");
	}

	public static void showInterstitial(string location)
	{
		calls.Add("showInterstitial(" + location + ")");
	}

	public static void trackEvent(string eventName, double value, Dictionary<string, object> metaData)
	{
		calls.Add("trackEvent(" + eventName + "," + value + ")");
	}
}
