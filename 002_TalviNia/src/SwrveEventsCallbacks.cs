/*
 * Implements the Swrve event callbacks: session start does nothing, and a Facebook login sends a
 * Facebook.FirstLogin event carrying campaign progress and the current scene name.
 */
using UnityEngine;
using Utilities;
using System.Collections.Generic;

public class SwrveEventsCallbacks : ICommonSwrveEventCallbacks
{
	public void OnSessionStart()
	{
	
	}
	
	public void OnFacebookLoggedIn()
	{
		SessionData sessionData = Singleton<GameManager>.Instance.SessionData;

		Dictionary<string, string> payload = new Dictionary<string, string>();
		payload.Add("campaignLevel", Singleton<GameManager>.Instance.SavedData.CampaignData.myCampaignProgress.ToString());
		payload.Add("currentScene", Application.loadedLevelName);
		
		// A PlayerPrefs flag, saved at once, limits the event to the first login on this device.
		if( !PlayerPrefs.HasKey("hasLoggedIntoFacebookPreviously") )
		{
			Singleton<SwrveAnalyticsWrapper>.Instance.NamedEvent("Facebook.FirstLogin", payload);
			
			PlayerPrefs.SetInt("hasLoggedIntoFacebookPreviously", 1);
			PlayerPrefs.Save();
		}
	}
}
