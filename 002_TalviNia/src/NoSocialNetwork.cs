/*
 * Fills the SocialWrapper.ISocialNetwork interface for play without a social account. The device's
 * unique identifier, read in Initialize, serves as both UserID and AccessToken. Network checks and
 * login report success at once, friend retrieval returns null collections, and Status stays
 * LOGGED_OUT even after DoLogin.
 */
using System.Collections.Generic;

/// <summary>
/// Social network wrapper for device based network integration
/// </summary>
public class NoSocialNetwork : SocialWrapper.ISocialNetwork 
{
	#region Variables
	private int									mIndex      = 0;
	private SocialWrapper.SocialNetworkStatus	mStatus	    = SocialWrapper.SocialNetworkStatus.LOGGED_OUT;
	
	#endregion
	
	#region Events
	public event SocialWrapper.FriendListHandler FriendListReady;
	public event SocialWrapper.BooleanEvent LoggedIn;
	public event SocialWrapper.BooleanEvent LoggedOut;
	public event SocialWrapper.BooleanEvent NetworkTested;
	#endregion
	
	#region Basic Information
	public void Initialize(WWWCallHelper callHelper)
	{
        // Set only here, so UserID and AccessToken return an empty string until Initialize runs.
        mAccessToken        = UnityEngine.SystemInfo.deviceUniqueIdentifier;
	}
	
	public void Destroy()
	{
	}
	
	/// <summary>
	/// Accessor for the specified social network's network identifier character
	/// </summary>
	public string	Identifier	{ get { return "d"; } }
	public string	UserID		{ get { return mAccessToken; } }
	public string	AccessToken { get { return mAccessToken; } }
	public int Index 
	{
		get { return mIndex; }
		set { mIndex = value; }
	}
	
	public SocialWrapper.SocialNetworkStatus Status 
	{
		// Returns LOGGED_OUT every time and never reads mStatus.
		get { return SocialWrapper.SocialNetworkStatus.LOGGED_OUT; }
	}
	
	public bool HasAuthentication() { return true; }
	public bool HasAchievements() 	{ return false; }
	public bool HasFriends() 		{ return false; }
    public bool HasLeaderboards()   { return false; }
	
	#region Extra Functionality Functions

	public void ReportAchievementProgress(Achievement.AchievementInstance achievement) { return; }
	
	public void ReportLeaderboardScore(string id, string value) { return; }
	
	public void ShowAchievementUI() { return; }

	public void ShowLoaderboardUI() { return; }
	
	#endregion
	#endregion
	
	private string mAccessToken = string.Empty;

	#region Log In
	public System.Collections.IEnumerator CheckLoggedInAndPermitted(UnityEngine.MonoBehaviour parent, OnlineUser user, string debugAccessToken="")
    {
        // Fires before the first yield, so listeners run as soon as the coroutine is first
        // advanced.
        NetworkTested.Invoke(this, true);
        yield return true;
    }
	
	public System.Collections.IEnumerator DoLogin(UnityEngine.MonoBehaviour parent, OnlineUser user, string debugAccessToken="")
    {
        // Login always succeeds because no account is involved.
        LoggedIn.Invoke(this, true);
        yield return true;
    }
	
	public void DoLogout()
	{
	}
	
	private System.Collections.IEnumerator IsAccessTokenValid()
	{
		yield return true;
	}
	#endregion
	
	#region Extended Social Network Functionality
	public void RetrieveFriends(SocialWrapper.OnlineUserFactory nothing)
    {
        // Both collections are null, so listeners must handle null rather than empty dictionaries.
        FriendListReady.Invoke(this, null, null);
    }

    public void PackFriendIntoOnlineUser(OnlineUser user, object userInfo)
    {
    }

	public void PostMessage(string title, string contents, string imageURL, OnlineUser user = null)
	{
	}
	#endregion
}
