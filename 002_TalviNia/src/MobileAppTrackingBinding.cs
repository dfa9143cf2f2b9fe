using UnityEngine;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System;

public class MobileAppTrackingBinding {
#if UNITY_IPHONE
	[DllImport("__Internal")]
#else
	[DllImport ("mobileapptracker")]
#endif
	private static extern void initNativeCode(string advertiserId, string conversionKey);
#if UNITY_IPHONE
	[DllImport("__Internal")]
#else
	[DllImport ("mobileapptracker")]
#endif
	private static extern void setUserId(string userId);
#if UNITY_IPHONE
	[DllImport("__Internal")]
#else
	[DllImport ("mobileapptracker")]
#endif
	private static extern void setDebugMode(bool enable);
#if UNITY_IPHONE
	[DllImport("__Internal")]
#else
	[DllImport ("mobileapptracker")]
#endif
	private static extern void setAllowDuplicateRequests(bool allowDups);
#if UNITY_IPHONE
	[DllImport("__Internal")]
#else
	[DllImport ("mobileapptracker")]
#endif
	private static extern void trackInstall();
#if UNITY_IPHONE
	[DllImport("__Internal")]
#else
	[DllImport ("mobileapptracker")]
#endif
	private static extern void trackUpdate();
#if UNITY_IPHONE
	[DllImport("__Internal")]
#else
	[DllImport ("mobileapptracker")]
#endif
	private static extern void trackAction(string action, bool isId, double revenue, string currencyCode);
	
	[System.Serializable]
	public class MATSettings
	{
		public RuntimePlatform platform;
		public bool production;
		public string advertiserID;
		public string conversionKey;
		public ActionID[] actionIDs = new ActionID[] { };

		[System.Serializable]
		public class ActionID
		{
			public string key;
			public string ID;
		}

		[HideInInspector]
		public Dictionary<string, string> actionIDsByName = new Dictionary<string, string>();
	}

	private static MATSettings selectedSettings = null;
	
	private static bool mIsInitialized = false;
	
	private static void Init() {
		if(selectedSettings != null)
		{
			for (int i = 0, c = selectedSettings.actionIDs.Length; i < c; i++)
			{
				selectedSettings.actionIDsByName.Add(selectedSettings.actionIDs[i].key, selectedSettings.actionIDs[i].ID);
			}

			initNativeCode(selectedSettings.advertiserID, selectedSettings.conversionKey);
			mIsInitialized = true;
		}
	}
	
	public static void Init(MATSettings[] matSettings) {
		bool prod = false;
		
		for(int i = matSettings.Length - 1; i > -1; i--)
		{
			if(matSettings[i].platform == Application.platform && prod == matSettings[i].production)
			{
				selectedSettings = matSettings[i];
				break;
			}
		}
		
		if(selectedSettings != null)
		{
			Init();
		}
	}
	
	public static void SetDebugMode(bool on) {
		if (mIsInitialized) {
			setDebugMode(on);
			setAllowDuplicateRequests(on);
		}
	}
	
	public static void TrackUser(string userID, bool existingUser) {
		if (mIsInitialized) {
			setUserId(userID);
			
			if (existingUser) {
				trackUpdate();
			} else {
				trackInstall();
			}
		}
	}
	
	public static void TrackActionID(string actionIdName)
	{
		if (!mIsInitialized)
		{
			Debug.LogError("MobileAppTracking not initialized!");
			return;
		}
		
		if (selectedSettings == null)
		{
			Debug.LogError("MobileAppTracking has no valid settings!");
			return;
		}

		if (!selectedSettings.actionIDsByName.ContainsKey(actionIdName))
		{
			Debug.LogError("There was no value for or key for : " + actionIdName);
			return;
		}
		
		trackAction(selectedSettings.actionIDsByName[actionIdName], true, 0, "USD");
		Debug.Log("Sending event " + selectedSettings.actionIDsByName[actionIdName] + " to MobileAppTracking");
        TapjoyPlugin.ActionComplete(selectedSettings.actionIDsByName[actionIdName]);
	}



	public static void TrackPurchase(TalviNia.StoreManager.StoreProduct sp) {
		if (mIsInitialized) {
			trackAction("Purchase", false, sp.cost, sp.currencyCode);
		}
	}
}
