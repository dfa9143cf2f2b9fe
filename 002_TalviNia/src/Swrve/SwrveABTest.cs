using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// A/B test values: Swrve user resources (resource -> attribute -> value); a value that did not
/// come answers the caller's default.
/// </summary>
public class SwrveABTest : Singleton<SwrveABTest>
{
	private Dictionary<string, Dictionary<string, string>> m_resources = new Dictionary<string, Dictionary<string, string>>();

	public void RequestABTestData()
	{
		SwrveAnalyticsWrapper.Instance.SDK.GetUserResources(OnUserResources, OnUserResourcesError);
	}

	private void OnUserResources(Dictionary<string, Dictionary<string, string>> resources, string resourcesJson)
	{
		m_resources = resources;
	}

	private void OnUserResourcesError(Exception e)
	{
		Debug.LogWarning("A/B test data not received: " + e.Message);
	}

	public object TryGetData(string key, string field, object defaultValue)
	{
		Dictionary<string, string> resource;
		string value;
		if (m_resources.TryGetValue(key, out resource) && resource.TryGetValue(field, out value))
		{
			return value;
		}
		return defaultValue;
	}
}
