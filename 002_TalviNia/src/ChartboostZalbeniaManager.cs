/*
 * Wraps the Chartboost calls: Start initializes it with the per-platform ids, interstitials are
 * cached or shown with a real-time rate limit, and events are tracked, with purchases getting
 * currency metadata. A show request stores its location in a field that the delayed Invoke reads
 * later.
 */
using System.Collections.Generic;
using UnityEngine;

public class ChartboostZalbeniaManager : Singleton<ChartboostZalbeniaManager>
{
	// private setting variables (chartboost wrapper)
	string m_queuedLocation;

	float m_lastInterstitialTime;

	// public editor viewables

	public string androidAppId = "YOUR_ANDROID_APP_ID";

	public string androidAppSignature = "YOUR_ANDROID_APP_SIGNATURE";

	public string iOSAppId = "YOUR_IOS_APP_ID";

	public string iOSAppSignature = "YOUR_IOS_APP_SIGNATURE";

	public float minimumTimeBetweenIntersitials = 60f;

	public void Start()
	{
		Chartboost.init(androidAppId, androidAppSignature, iOSAppId, iOSAppSignature, false);
	}
	
	public void CacheInterstitial(string location)
	{
		Chartboost.cacheInterstitial(location);
	}

	public void ShowInterstitial(string location, float delay)
	{
		float realTimeScreen = Time.realtimeSinceStartup;
		float elapsedTime = realTimeScreen - m_lastInterstitialTime;

		// A zero timestamp lets the first request through. After one at 30s, a request at 80s
		// gives 50 ≤ 60 and is dropped. The time is recorded when the ad is scheduled, not when it
		// appears.
		if (m_lastInterstitialTime == 0f || elapsedTime > minimumTimeBetweenIntersitials)
		{
			m_queuedLocation = location;
			// Invoke finds the method by its name string, so renaming ShowInterstitialDelay stops
			// the call.
			Invoke("ShowInterstitialDelay", delay);

			m_lastInterstitialTime = realTimeScreen;
		}
	}

	public void ShowInterstitial(string location)
	{
		ShowInterstitial(location, 0f);
	}

	public void TrackEvent(string eventName, double value, Dictionary<string, object> metaData)
	{
		Chartboost.trackEvent(eventName, value, metaData);
	}

	public void TrackPurchaseEvent(string eventName, TalviNia.StoreManager.StoreProduct sp)
	{
		// track event - create custom metadata with product currency info
		Dictionary<string, object> metaData = new Dictionary<string, object>();
		{
			metaData.Add("CurrencyCode", sp.currencyCode);
			metaData.Add("CurrencyCost", sp.cost);
			
			// send event to chartboost
			this.TrackEvent(eventName, sp.cost, metaData);
		}
	}

	void ShowInterstitialDelay()
	{
		Chartboost.showInterstitial(m_queuedLocation);
	}
}
