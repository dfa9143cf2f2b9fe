/*
 * Adapts Kongregate's public user_info JSON endpoint to the SocialWrapper.ISocialNetwork
 * interface, using the user id as both UserID and AccessToken. CheckLoggedInAndPermitted and
 * DoLogin take the id from debugAccessToken while none is stored. DoLogin then fetches the profile
 * in GetBasicUserInfo, which fills the OnlineUser and fires LoggedIn. RetrieveFriends calls the
 * same endpoint with friends=true through the shared call helper, and handleFriendList builds an
 * OnlineUser for every friend returned.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using JsonFx.Json;

/// <summary>
/// Social network wrapper for Kongregate network integration
/// </summary>
public class KongregateSN : SocialWrapper.ISocialNetwork 
{
	#region Variables

    private SocialWrapper.OnlineUserFactory		mOnlineUserFactory									= null;
	private WWWCallHelper						mParentCallHelper									= null;
	private int									mIndex												= 0;
	private SocialWrapper.SocialNetworkStatus	mStatus												= SocialWrapper.SocialNetworkStatus.LOGGED_OUT;
	/// <summary>
	/// Starts with the id taken from debugAccessToken; after a profile fetch that returns user_id
	/// it holds the "k:"-prefixed socialID.
	/// </summary>
	private string								mUserID												= string.Empty;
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
        mParentCallHelper = callHelper;
	}
	
	public void Destroy()
	{
	}
	
	/// <summary>
	/// Accessor for the specified social network's network identifier character
	/// </summary>
	public string	Identifier	{ get { return "k"; } }
	public string	UserID		{ get { return mUserID; } }
	/// <summary>
	/// There is no separate token here, so the user id serves as the access token.
	/// </summary>
	public string	AccessToken { get { return mUserID; } }
	
	public int Index 
	{
		get { return mIndex; }
		set { mIndex = value; }
	}

	public SocialWrapper.SocialNetworkStatus Status 
	{
		get { return mStatus; }
	}
	
	public bool HasAuthentication() { return false; }
	public bool HasAchievements() 	{ return false; }
	public bool HasFriends() 		{ return true; }
    public bool HasLeaderboards()   { return false; }
	
	#region Useful Plugin Functions
	public void ReportAchievementProgress(Achievement.AchievementInstance achievement) { return; }
	
	public void ReportLeaderboardScore(string id, string value) { return; }
	
	public void ShowAchievementUI() { return; }

	public void ShowLoaderboardUI() { return; }
	
	#endregion
	#endregion
	
	#region Log In
	public IEnumerator CheckLoggedInAndPermitted(MonoBehaviour parent, OnlineUser user, string debugAccessToken="")
    {
        // Only the first non-empty id is kept; later debug values are ignored.
        if (mUserID.Length == 0)
        {
            mUserID = debugAccessToken;
        }
        
        // Reports success without contacting Kongregate.
        NetworkTested.Invoke(this, true);
        yield return true;
    }
	
	public IEnumerator DoLogin(MonoBehaviour parent, OnlineUser user, string debugAccessToken="")
    {
        if (mUserID.Length == 0)
        {
            mUserID = debugAccessToken;
        }
		
		// Runs on the parent's StartCoroutine because this class is not a MonoBehaviour, and waits
		// for the profile fetch to finish.
		yield return parent.StartCoroutine(GetBasicUserInfo(user));

        yield return true;
    }
	
	public void DoLogout()
	{
	}
	
	private IEnumerator GetBasicUserInfo(OnlineUser user)
	{
		string url = "https://www.kongregate.com/api/user_info.json?user_id=" + WWW.EscapeURL(mUserID);

		WWW www = new WWW(url);
		
		// Yielding the WWW object suspends the coroutine until the request completes or fails.
		yield return www;

		
		if (www.error != null)
		{
	        LoggedIn.Invoke(this, false);
		}
		else
		{
            Debug.Log(www.text);
			
			JsonReader reader					= new JsonReader(new System.IO.StringReader(www.text));
			
			Dictionary<string, object> json =  (Dictionary<string, object>)reader.Deserialize();

			// If user_id is absent, the user and mUserID are left unchanged, but LoggedIn(true)
			// still fires below.
			if (json.ContainsKey("user_id"))
			{
                PackFriendIntoOnlineUser(user, json);
				mUserID	= user.socialID;
			}
			
			LoggedIn.Invoke(this, true);
		}
	}
	#endregion
	#region Basic Friend Retrieval
	public void RetrieveFriends(SocialWrapper.OnlineUserFactory onlineUserFactory)
    {
        mOnlineUserFactory = onlineUserFactory;
		
		mParentCallHelper.Call("https://www.kongregate.com/api/user_info.json?friends=true&user_id=" + WWW.EscapeURL(mUserID), handleFriendList, null);
    }
	
	/// <summary>
	/// Both maps are keyed by "k:" plus the user id, and unlike Facebook every friend is added with
	/// no installed filter. After an error or a reply with no "friend_ids", listeners get an empty
	/// userList and a null friendList.
	/// </summary>
	private void handleFriendList(object r, int error)
	{
		Dictionary<string, OnlineUser> userList	= new Dictionary<string, OnlineUser>();
		Dictionary<string, object> friendList   = null;

        if (error == (int)WWWCallHelper.NetworkCallError.NO_ERROR)
		{	
			Dictionary<string, object> responseObject = (Dictionary<string, object>)r;

            if (responseObject.ContainsKey("friend_ids") == true)
			{
                Dictionary<string, object>[] friends    = (Dictionary<string, object>[])responseObject["friend_ids"];
                friendList                              = new Dictionary<string, object>(friends.GetLength(0));

                userList                                = new Dictionary<string, OnlineUser>(friends.GetLength(0));
                foreach (Dictionary<string, object> friend in friends)
                {
                    friendList["k:" + (string)friend["user_id"]] = friend;

                    OnlineUser newUser          = mOnlineUserFactory();

                    PackFriendIntoOnlineUser(newUser, friend);

                    userList[newUser.socialID]  = newUser;

                    newUser.GetPicture(null);
                }
			}
		}
		FriendListReady.Invoke(this, userList, friendList);
	}

    /// <summary>
    /// Reads user_id, username and avatar_url from the nested "user_vars" object; a missing key
    /// throws KeyNotFoundException.
    /// </summary>
    public void PackFriendIntoOnlineUser(OnlineUser user, object userInfo)
    {
        Dictionary<string, object> dictFriend   = (Dictionary<string, object>)userInfo;

        dictFriend                              = (Dictionary<string, object>)dictFriend["user_vars"];

        user.socialID                           = "k:" + (string)dictFriend["user_id"];
        user.username                           = (string)dictFriend["username"];
        user.PictureURL                         = (string)dictFriend["avatar_url"];
    }
	#endregion
	
	#region Extra Functions
	public void PostMessage(string title, string contents, string imageURL, OnlineUser user = null)
	{
	}
	#endregion
}
