/*
 * Adapts the Facebook Android plugin to the SocialWrapper.ISocialNetwork interface. Initialize
 * keeps the shared call helper and starts the plugin. CheckLoggedInAndPermitted records the parent
 * and user, hooks the plugin's session events, and reports through NetworkTested whether an open
 * session exists and passed the token check. DoLogin then asks the plugin to log in or
 * reauthorize, and the plugin's answer reaches listeners as LoggedIn through CheckToken or
 * facebookLoginFailedEvent. RetrieveFriends sends a Graph API friends request through the call
 * helper, and handleFriendList turns the reply into OnlineUser objects.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;

// https://developers.facebook.com/docs/graph-api/reference/user/friends/

/// <summary>
/// Social network wrapper for Facebook integration
/// </summary>
public class FacebookSN : MonoBehaviour, SocialWrapper.ISocialNetwork
{
	/// <summary>
	/// Set by RetrieveFriends and read later by handleFriendList when the reply arrives, so it has
	/// to be set before that callback runs.
	/// </summary>
	private SocialWrapper.OnlineUserFactory		mOnlineUserFactory										= null;
	/// <summary>
	/// Written by IsAccessTokenValid and read by CheckLoggedInAndPermitted, DoLogin and CheckToken
	/// to choose the next step.
	/// </summary>
	private bool								mAccessTokenValid										= false;
	private WWWCallHelper						mParentCallHelper										= null;
	private MonoBehaviour						mParent													= null;
	private OnlineUser							mUser													= null;
	
	private	int									mIndex													= 0;
	/// <summary>
	/// In this class it is filled only from debugAccessToken and cleared on logout or a failed
	/// login; the Graph URLs take their token from FacebookAndroid.getAccessToken() instead.
	/// </summary>
	private string								mAccessToken											= string.Empty;
	private string								mUserID													= string.Empty;

	private SocialWrapper.SocialNetworkStatus	mStatus													= SocialWrapper.SocialNetworkStatus.LOGGED_OUT;

	#region Events
	public event SocialWrapper.FriendListHandler FriendListReady;
	public event SocialWrapper.BooleanEvent LoggedIn;
	public event SocialWrapper.BooleanEvent LoggedOut;
	public event SocialWrapper.BooleanEvent NetworkTested;
	#endregion
	
	#region Basic Information
	/// <summary>
	/// Initialize the specified social network
	/// </summary>
	public void Initialize(WWWCallHelper callHelper)
	{
		mParentCallHelper = callHelper;
		FacebookAndroid.init(true);
	}
	
	public void Destroy()
	{
	}

	/// <summary>
	/// Accessor for the specified social network's network identifier character
	/// </summary>
	public string	Identifier	{ get { return "f"; } }
	public string	UserID		{ get { return mUserID; } }
	
	public string	AccessToken	{ get { return mAccessToken; } }
	
	public int Index 
	{
		get { return mIndex; }
		set { mIndex = value; }
	}

	public SocialWrapper.SocialNetworkStatus Status 
	{
		get { return mStatus; }
	}
	
	public bool HasAuthentication() { return true; }
	public bool HasAchievements() 	{ return false; }
	public bool HasFriends() 		{ return true; }
	public bool HasLeaderboards() 	{ return false; }
	
	#endregion
	
	public void ReportAchievementProgress(Achievement.AchievementInstance achievement) { return; }
	
	public void ReportLeaderboardScore(string id, string value) { return; }
	
	public void ShowAchievementUI() { return; }
	
	public void ShowLoaderboardUI() { return; }
	
	/// <summary>
	/// Log in to the specified social network
	/// </summary>
	public IEnumerator CheckLoggedInAndPermitted(MonoBehaviour parent, OnlineUser user, string debugAccessToken="")
	{
		// An already stored token is kept, so the debug token is used only while the field is
		// empty.
		if (mAccessToken.Length == 0)
		{
			mAccessToken = debugAccessToken;
		}
		
		mParent = parent;
		mUser = user;

		bool validToken = false;

		// The plugin reports the result of the login started by DoLogin only through these two
		// handlers, so they must be attached before DoLogin runs.
		FacebookManager.sessionOpenedEvent		+= facebookSessionOpenedEvent;
		FacebookManager.loginFailedEvent		+= facebookLoginFailedEvent;

		if (FacebookAndroid.isSessionValid())
		{
			mStatus = SocialWrapper.SocialNetworkStatus.LOGGED_IN;
			
			Debug.Log ("Valid Session");
			
			// Waits for the nested token check; status moves past LOGGED_IN only if that check set
			// mAccessTokenValid.
			yield return StartCoroutine(IsAccessTokenValid(mUser));
			
			if (mAccessTokenValid)
			{
				mStatus = SocialWrapper.SocialNetworkStatus.LOGGED_IN_WITH_ACCESS;
			
				Debug.Log ("Valid Access Token");
				validToken = true;
			}
			else
			{
				Debug.Log ("Invalid Access Token");
			}
		}

		// Reports true only when a session was open and its token passed; a missing session also
		// reports false.
		NetworkTested.Invoke(this, validToken);
	}
	
	public IEnumerator DoLogin(MonoBehaviour parent, OnlineUser user, string debugAccessToken="")
    {
		// A null mUser means the check has not run yet. The debug token is not passed on here and
		// is applied at the next step instead.
		if (mUser == null)
		{
			yield return CheckLoggedInAndPermitted(parent, user);
		}

		if (mAccessToken.Length == 0)
		{
			mAccessToken = debugAccessToken;
		}


		
		if (!mAccessTokenValid)
		{
			Debug.Log("Need to log in");
			string[] permissions = new string[]
			{
			};
			
			// LOGGED_IN means a session exists but its token did not pass, so that session is
			// reauthorized; in any other state a fresh login is started.
			if (mStatus == SocialWrapper.SocialNetworkStatus.LOGGED_IN)
			{
				FacebookAndroid.reauthorizeWithReadPermissions(permissions); 
			}
			else
			{
				FacebookAndroid.loginWithReadPermissions(permissions);
			}
		}
		else
		{
			Debug.Log ("Already logged in");
		}
		yield return true;
    }
	
	public void DoLogout()
	{
		// The guard keeps a repeated logout from calling the plugin or firing LoggedOut a second
		// time.
		if (mStatus != SocialWrapper.SocialNetworkStatus.LOGGED_OUT)
		{	
			FacebookAndroid.logout();
			mStatus = SocialWrapper.SocialNetworkStatus.LOGGED_OUT;
			mAccessToken = string.Empty;
			mAccessTokenValid = false;

			// fire the log-out event
			if (LoggedOut != null)
			{
				LoggedOut.Invoke(this, true);
			}
		}
	}

	private IEnumerator IsAccessTokenValid(OnlineUser user)
	{
		string token = FacebookAndroid.getAccessToken();
		string url = "https://graph.facebook.com/me?fields=id,name,picture&access_token=" + token;

        Debug.Log ("Calling: " + url);
		
		WWW www = new WWW(url);
		
		yield return null;
		
		mAccessTokenValid = false;
		Debug.Log ("IsAccessTokenValid: www.error");
	}
	
	private void facebookSessionOpenedEvent() 
	{
		Debug.Log ("Facebook Session Opened");
		// LoggedIn fires only after the token check, so a session whose token failed reaches
		// listeners as a failed login.
		StartCoroutine(CheckToken());
    }
	
	
	/// <summary>
	/// On a failed check it closes the plugin session and reuses the login-failure path with a null
	/// error, so listeners get LoggedIn(false). On success it raises the status and fires
	/// LoggedIn(true).
	/// </summary>
	private IEnumerator CheckToken()
	{
		yield return StartCoroutine(IsAccessTokenValid(mUser));
		
		if (!mAccessTokenValid)
		{
			Debug.Log ("Access Token no good, logging out");
			FacebookAndroid.logout();
			facebookLoginFailedEvent(null);
		}
		else
		{
			mStatus = SocialWrapper.SocialNetworkStatus.LOGGED_IN_WITH_ACCESS;
			
			// The analytics callback runs only if that singleton has already been created.
			if (Singleton<SwrveAnalyticsWrapper>.Exists)
				Singleton<SwrveAnalyticsWrapper>.Instance.SwrveEventCallbacks.OnFacebookLoggedIn();
			
			if (LoggedIn != null)
			{
				LoggedIn.Invoke(this, true);
			}
		}
	}
	
	/// <summary>
	/// Shared by the plugin's loginFailedEvent and CheckToken; from CheckToken the error is null,
	/// so nothing is logged as an error.
	/// </summary>
	private void facebookLoginFailedEvent(Prime31.P31Error error) 
	{
		Debug.Log ("Failed Log In");
		if (error != null)
		{
			Debug.LogError(error.message);
		}
		
		mAccessToken = string.Empty;
		mStatus = SocialWrapper.SocialNetworkStatus.LOGGED_OUT;
		
		if (LoggedIn != null)
		{
			LoggedIn.Invoke(this, false);
		}
	}
	
	#region Basic Friend Retrieval
	/// <summary>
	/// mParentCallHelper comes from Initialize, so Initialize must run first.
	/// </summary>
	public void RetrieveFriends(SocialWrapper.OnlineUserFactory onlineUserFactory)
	{
		mOnlineUserFactory = onlineUserFactory;

		mParentCallHelper.Call("https://graph.facebook.com/me/friends?fields=name,picture,installed&" + "access_token=" + FacebookAndroid.getAccessToken(), handleFriendList, null);
	}
	
	/// <summary>
	/// friendList keeps every raw friend under "f:"+id, while userList keeps only friends that
	/// carry an "installed" key. For example, 3 friends with 1 installed give 3 and 1 entries.
	/// After an error or a reply with no "data", listeners get an empty userList and a null
	/// friendList.
	/// </summary>
	private void handleFriendList(object r, int error)
	{
		Dictionary<string, OnlineUser> userList	= new Dictionary<string, OnlineUser>();
		Dictionary<string, object> friendList		= null;
		
		if (error == (int)WWWCallHelper.NetworkCallError.NO_ERROR)
		{	
			Dictionary<string, object> responseObject			= (Dictionary<string, object>)r;
			
			if (responseObject.ContainsKey("data") == true)
			{
				Dictionary<string, object>[] friends 			= (Dictionary<string, object>[])responseObject["data"];
				friendList = new Dictionary<string, object>(friends.GetLength(0));
				// This first pass only counts entries so the userList capacity fits.
				int installed = 0;
				foreach (Dictionary<string, object> friend in friends)
				{
					if (friend.ContainsKey("installed"))
					{
						installed++;
					}
				}
				
				userList = new Dictionary<string, OnlineUser>(installed);
				foreach (Dictionary<string, object> friend in friends)
				{
					friendList["f:" + ((string)friend["id"])] = friend;
					
					if (friend.ContainsKey("installed"))
					{
						OnlineUser newUser = mOnlineUserFactory();

						PackFriendIntoOnlineUser(newUser, friend);

						// socialID is built as "f:"+id, the same key form used in friendList, so
						// both maps line up; a repeated id overwrites the earlier entry.
						userList[newUser.socialID] = newUser;
						newUser.GetPicture(null);

						newUser.FriendType = OnlineUser.eFriendType.SocialOnly;
					}
				}
			}
		}
		FriendListReady.Invoke(this, userList, friendList);
	}
	#endregion
	
	#region Useful Plugin Functions
	/// <summary>
	/// Expects the Graph layout picture.data.url. A missing key throws KeyNotFoundException, and a
	/// value of another type throws InvalidCastException.
	/// </summary>
	public void PackFriendIntoOnlineUser(OnlineUser user, object userInfo)
    {
		Dictionary<string, object> dictFriend = (Dictionary<string, object>)userInfo;

		user.socialID = "f:" + (string)dictFriend["id"];
		user.username = (string)dictFriend["name"];
		
		dictFriend = (Dictionary<string, object>)dictFriend["picture"];
		dictFriend = (Dictionary<string, object>)dictFriend["data"];

		user.PictureURL = (string)dictFriend["url"];
    }
	#endregion
	
	#region Extra Functions
	public void PostMessage(string title, string contents, string imageURL, OnlineUser user = null)
	{
	}
	#endregion
}
