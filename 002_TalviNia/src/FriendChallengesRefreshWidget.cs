/*
 * While online, refetches challenges and friend win/loss data and reports success to the cooldown
 * base only once both have arrived. OnInvoke clears two flags, RetrieveChallengesCallback and the
 * FriendListUpdated handler each set one, and AttemptSuccessfulInvoke completes once both are set,
 * in either order.
 */
using UnityEngine;

public class FriendChallengesRefreshWidget : CooldownWidget
{
	private bool m_challengesRetrieved = false;
	private bool m_friendDataRetrieved = false;

	public override void Awake()
	{
		// When the server is not connected the widget is hidden before base.Awake and before
		// subscribing to FriendListUpdated.
		if(Singleton<OnlineManager>.Instance.ServerConnected() == false)
		{
			gameObject.SetActive(false);
			return;
		}
		
		base.Awake();
		Singleton<OnlineManager>.Instance.FriendListUpdated += OnFriendsDataUpdatedCallback;
	}
	
	private void OnDestroy()
	{
		// Removing a handler that was never added is a no-op for C# events, so this also holds
		// when Awake returned early.
		Singleton<OnlineManager>.Instance.FriendListUpdated -= OnFriendsDataUpdatedCallback;
	}
	
	protected override void OnInvoke()
	{
		// When not ONLINE the invoke is dropped without calling base.OnInvoke.
		if(Singleton<OnlineManager>.Instance.State == SocialWrapper.OnlineState.ONLINE)
		{
			base.OnInvoke();

			m_challengesRetrieved = false;
			m_friendDataRetrieved = false;
			FRSOnlineManager.FRSInstance.GetChallenges(RetrieveChallengesCallback);
			FRSOnlineManager.FRSInstance.UpdateFriendWinLoss();
		}
	}
	
	private void OnFriendsDataUpdatedCallback()
	{
		// Update Friend data only
		m_friendDataRetrieved = true;
		AttemptSuccessfulInvoke();
	}

	private void RetrieveChallengesCallback(object r, int error)
	{
		// A failed or empty response fails the refresh and leaves the challenges flag unset.
		if(error != 0 || r == null)
		{
			Debug.LogError("There was an error in the response : RetrieveChallengesCallback");
			OnInvokeFailed();
			return;
		}
		
		FRSOnlineManager.FRSInstance.UpdateChallengeData(r);
		m_challengesRetrieved = true;
		AttemptSuccessfulInvoke();
	}

	private void AttemptSuccessfulInvoke()
	{
		if(m_challengesRetrieved && m_friendDataRetrieved)
		{
			// Cleared once used, so a later unrequested friend update cannot complete a refresh again.
			m_challengesRetrieved = false;
			m_friendDataRetrieved = false;
			OnInvokeSuccessful();
		}
	}
}
