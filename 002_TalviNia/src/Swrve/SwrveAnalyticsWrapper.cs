using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The game's wrapper over the Swrve SDK: named events, user attributes, purchases and currency
/// given. Queued events are sent every half minute while both send flags are on (off in a race).
/// </summary>
public class SwrveAnalyticsWrapper : Singleton<SwrveAnalyticsWrapper>
{
	private const int AppId = 0;
	private const string ApiKey = "SWRVE_API_KEY_PLACEHOLDER";
	private const float SendQueuedEventsInterval = 30f;

	public bool bSendSwrveQueuedEvents = true;
	public bool bSendSwrveQueuedEvents2 = true;

	public ICommonSwrveEventCallbacks SwrveEventCallbacks;

	private SwrveSDK m_sdk = new SwrveSDK();
	private float m_sendTimer;

	public SwrveSDK SDK
	{
		get { return m_sdk; }
	}

	public void Initialize(ICommonSwrveEventCallbacks callbacks)
	{
		SwrveEventCallbacks = callbacks;
		SwrveEventCallbacks.OnSessionStart();
	}

	public void InitSwrve(string userId, bool isProduction)
	{
		SwrveConfig config = new SwrveConfig();
		config.UserId = userId;
		Debug.Log("Swrve user " + userId + (isProduction ? " (production)" : " (development)"));
		m_sdk.Init(this, AppId, ApiKey, config);
	}

	public void UserUpdate(Dictionary<string, string> attributes)
	{
		m_sdk.UserUpdate(attributes);
	}

	public void NamedEvent(string name, Dictionary<string, string> payload)
	{
		m_sdk.NamedEvent(name, payload);
	}

	public void Purchase(string item, string currency, int cost, int quantity)
	{
		m_sdk.Purchase(item, currency, cost, quantity);
	}

	public void CurrencyGiven(string givenCurrency, double amount)
	{
		m_sdk.CurrencyGiven(givenCurrency, amount);
	}

	private void Update()
	{
		if (bSendSwrveQueuedEvents && bSendSwrveQueuedEvents2)
		{
			m_sendTimer += Time.deltaTime;
			if (m_sendTimer >= SendQueuedEventsInterval)
			{
				m_sendTimer = 0f;
				m_sdk.SendQueuedEvents();
			}
		}
	}
}
