/*
 * Cooldown widget that requests fresh friend progress when invoked. It counts the invocation as
 * successful only when the online manager reports a friend list update. Its cooldown timestamp is
 * loaded from session data and written back on destroy.
 */
using UnityEngine;

public class CampaignRefreshWidget : CooldownWidget
{
    public override void Awake()
    {
        SetCooldownTimeStamp(GameManager.Instance.SessionData.cooldowns.campaignRefreshCooldown);
        base.Awake();

        //if there is no server connection to retrieve friend data, then least refreshing viable
        if(!Singleton<OnlineManager>.Instance.ServerConnected())
        {
            // Deactivating here skips the subscription, so the unsubscribe in OnDestroy removes
            // nothing for this handler.
            gameObject.SetActive(false);
            return;
        }

        Singleton<OnlineManager>.Instance.FriendListUpdated += OnFriendsDataUpdated;
    }

    protected override void OnInvoke()
    {
        base.OnInvoke();
        FRSOnlineManager.FRSInstance.UpdateFriendProgress();
    }

    private void OnFriendsDataUpdated()
    {
        OnInvokeSuccessful();
    }

    private void OnDestroy()
    {
        GameManager.Instance.SessionData.cooldowns.campaignRefreshCooldown = m_cooldownTimeStamp;
        Singleton<OnlineManager>.Instance.FriendListUpdated -= OnFriendsDataUpdated;
    }
}
