// Stand-in for the AdColony plug-in helper: a video request is recorded and plays a video without a picture (started, then
// finished a moment later); a request without a zone key fails.
using System;
using System.Collections.Generic;
using UnityEngine;

public class AdColonyHelper : MonoBehaviour
{
	public class AdFailEvent
	{
		public string zoneKey;
		public string reason;

		public override string ToString()
		{
			return zoneKey + ": " + reason;
		}
	}

	private static AdColonyHelper s_instance;

	// Zones asked to play, in order.
	public static List<string> requestedZones = new List<string>();

	public event Action OnAdStarted;
	public event Action OnAdFinished;
	public event Action<AdFailEvent> OnAdFailed;

	public static AdColonyHelper Instance
	{
		get
		{
			if (s_instance == null)
			{
				GameObject go = new GameObject("AdColonyHelper");
				DontDestroyOnLoad(go);
				s_instance = go.AddComponent<AdColonyHelper>();
			}
			return s_instance;
		}
	}

	public void PlayVideoAd(string zoneKey)
	{
		requestedZones.Add(zoneKey);
		bool fails = string.IsNullOrEmpty(zoneKey);
		Debug.Log("AdColony stand-in: video for zone " + zoneKey + (fails ? " failed: no zone key" : " started, finishes in a second"));
		if (fails)
		{
			if (OnAdFailed != null)
			{
				AdFailEvent fail = new AdFailEvent();
				fail.zoneKey = zoneKey;
				fail.reason = "no zone key";
				OnAdFailed(fail);
			}
			return;
		}
		if (OnAdStarted != null)
		{
			OnAdStarted();
		}
		Invoke("FinishVideo", 1f);
	}

	void FinishVideo()
	{
		if (OnAdFinished != null)
		{
			OnAdFinished();
		}
	}
}
