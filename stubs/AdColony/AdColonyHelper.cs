// Stand-in for the AdColony plug-in helper: no ad service is reachable, so every video request is recorded and fails.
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
		if (OnAdFailed != null)
		{
			AdFailEvent fail = new AdFailEvent();
			fail.zoneKey = zoneKey;
			fail.reason = "stand-in: no ad service";
			OnAdFailed(fail);
		}
	}
}
