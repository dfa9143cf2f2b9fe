// Stand-in for the Swrve SDK: SwrveSDK and SwrveConfig; events are recorded and logged, nothing is sent, no user resources come.
using System;
using System.Collections.Generic;
using UnityEngine;

public class SwrveConfig
{
	public string UserId;
}

public class SwrveSDK
{
	// What was asked of Swrve, "method(arg,...)" each, in order.
	public static List<string> calls = new List<string>();

	static void Record(string call)
	{
		calls.Add(call);
		Debug.Log("Swrve: " + call);
	}

	static string Join(Dictionary<string, string> values)
	{
		List<string> parts = new List<string>();
		if (values != null) foreach (KeyValuePair<string, string> kv in values) parts.Add(kv.Key + "=" + kv.Value);
		return string.Join(",", parts.ToArray());
	}

	public virtual void Init(MonoBehaviour container, int appId, string apiKey, SwrveConfig config = null)
	{
		Record("Init(" + appId + "," + (config != null ? config.UserId : null) + ")");
	}

	public virtual void NamedEvent(string name, Dictionary<string, string> payload = null)
	{
		Record("NamedEvent(" + name + "," + Join(payload) + ")");
	}

	public virtual void UserUpdate(Dictionary<string, string> attributes)
	{
		Record("UserUpdate(" + Join(attributes) + ")");
	}

	public virtual void Purchase(string item, string currency, int cost, int quantity)
	{
		Record("Purchase(" + item + "," + currency + "," + cost + "," + quantity + ")");
	}

	public virtual void CurrencyGiven(string givenCurrency, double amount)
	{
		Record("CurrencyGiven(" + givenCurrency + "," + amount + ")");
	}

	public virtual void SendQueuedEvents()
	{
		Record("SendQueuedEvents()");
	}

	// Offline: no resources were ever received, so the error callback answers.
	public virtual void GetUserResources(Action<Dictionary<string, Dictionary<string, string>>, string> onResult, Action<Exception> onError)
	{
		Record("GetUserResources()");
		if (onError != null) onError(new Exception("no user resources (offline)"));
	}
}
