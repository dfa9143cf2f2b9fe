/*
 * Coordinates sign-in across a list of social network objects and a game server reached through
 * form posts sent by a WWWCallHelper component. Initialize must run first, since it creates the
 * user object and the helper that every server call goes through. A typical path: networks report
 * back to NetworkTestedHandler, their IDs go to the server, AnalyzeIDs decides whether the player
 * is known, socialNetworkSessionOpenedEvent starts the server login, and LoginHandler stores the
 * token, player, shard and friend data. CreateWWWForm then attaches those values to later
 * commands. The shared state field gates these steps and is exposed through State, ServerConnected
 * and NeedToLogin.
 */
using System;
using System.Collections.Generic;
using SocialWrapper;
using UnityEngine;

public class OnlineManager  : Singleton<OnlineManager>
{
	public enum ServerType
	{
		MacMini,
		Debug,
		QA,
		Production
	}
	
	public enum SocialNetwork
	{
		None,
		Facebook,
		Kongregate	
	}

	// Various events for people to connect to  
    public event Action<string> ServerConnectionFailure;
	/// <summary>
	/// Raised from LoginHandler with the raw server response once the login succeeds; AnalyzeIDs
	/// may attach LinkSubAccounts here, and it detaches itself on its first call.
	/// </summary>
	public event WWWCallHelper.CallResponse loginSucceededEvent;
	public event Action<string> loginFailedEvent;

	/// <summary>
	/// Raised by socialNetworkSessionOpenedEvent with the network's Identifier and a success flag;
	/// a failure is raised only when the failing network is not the primary one.
	/// </summary>
	public event Action<string, bool> socialNetworkLogin;
	public event Action<string, bool> socialNetworkLogout;

	public event Action FriendListUpdated;

    /// <summary>
    /// Raised at the end of every AnalyzeIDs call, whether the server request failed or not,
    /// carrying the state current at that moment.
    /// </summary>
    public event Action<OnlineState> AnalysisComplete;

	// Online user and their friends
	protected Dictionary<string,OnlineUser> mFriends;	
	public OnlineUser User { get {return mUser;} }
    public Dictionary<string, OnlineUser> Friends { get { return mFriends; } }
    /// <summary>
    /// Raw user record from the last successful login response; LoginHandler sets it and
    /// OnPrimaryLogout sets it back to null.
    /// </summary>
    public Dictionary<string, object> mUserRawData;
    /// <summary>
    /// Raw friend records; LoginHandler and HandleUpdateFriendsData replace the whole array rather
    /// than merging, and an empty server list becomes an empty array rather than null.
    /// </summary>
    public Dictionary<string, object>[] mFriendRawData;
	
	// Server response variables
	protected OnlineState state;
	/// <summary>
	/// Session values sent with every command built by CreateWWWForm; they stay empty strings until
	/// CallLoginCommand sets the social ID and LoginHandler sets player and shard.
	/// </summary>
	protected string mPlayerSID = string.Empty;
	protected string mPlayerID  = string.Empty;
	protected string mShardID = string.Empty;
	protected WWWCallHelper mWWWHelper;
	/// <summary>
	/// Server token read from the login response; it is zero before the first successful login and
	/// is sent as the uat field by CreateWWWForm.
	/// </summary>
	protected int mToken;
	
	/// <summary>
	/// Outstanding network test answers; NetworkTestedHandler decrements it and acts only on the
	/// call that brings it to exactly zero.
	/// </summary>
	private int mNumNetworksAnswered;
	/// <summary>
	/// Count of networks holding an access token when the last test answered; AnalyzeIDs compares
	/// it with the list size to tell full, partial and no sign-in apart.
	/// </summary>
	private int mNumNetworksLoggedIn;
	protected bool mVerbose;
	
	protected OnlineUser mUser;
    protected OnlineUser.OnlineUserFactory mUserFactory = OnlineUser.Factory; // client subclass to provide their own online user

	public SocialNetwork m_SocialNetwork = SocialNetwork.Facebook;	// Specified in the scene so you can change between PHP, Kongregate, etc... to test

	// This is only temporary code to test logging in without having to finish the states - I also didn't want the platform to be selected in the scene
	// as I think that's wrong, but for this test side it makes it a lot easier to do.
	public string m_SocialNetworkAccessToken;
    public ServerType m_Server;
	protected string mPHPServer;

    public string GoogleStorePublicKey
    {
        get { return mGoogleStorePublicKey; }
        set { mGoogleStorePublicKey = value; }
    }
    /// <summary>
    /// Stays -1 until VersionCallback stores the number returned by the checkversion command.
    /// </summary>
    public float m_clientVersion = -1;
    protected string mGoogleStorePublicKey;

    // Testing with multi social networks:
	protected ISocialNetwork mPrimarySocialNetwork;
	/// <summary>
	/// The type lookups in Login, Logout and SocialNetworkConnected walk this list from the end, so
	/// a later duplicate wins there, while SelectSocialNetwork and both ShowAchievementsUI
	/// overloads take the first match from the front.
	/// </summary>
	protected List<ISocialNetwork> mSocialNetworkList = new List<ISocialNetwork>(3);

    /// <summary>
    /// Resets to OFFLINE and ensures a user object exists; the WWWCallHelper added here carries
    /// every server request, so no server command works before this runs.
    /// </summary>
    public virtual void Initialize()
    {
        state = OnlineState.OFFLINE;
        CreatePrimaryUser();

        mWWWHelper = gameObject.AddComponent<WWWCallHelper>();

    }
    /// <summary>
    /// Sends checkversion with the current session fields; the answer arrives asynchronously in
    /// VersionCallback.
    /// </summary>
    public virtual void GetVersion()
    {
        WWWForm form = CreateWWWForm("checkversion");
        mWWWHelper.Call(mPHPServer, VersionCallback, form);
    }
     
    /// <summary>
    /// Expects an array of dictionaries and reads ClientVersion from the first one only; on a
    /// transport error or null reply it logs and keeps the previous value. Example: a ClientVersion
    /// of "12" converts to 12 and is stored as 12.0.
    /// </summary>
    private void VersionCallback(System.Object r, int error)
    {
        if (error != (int)WWWCallHelper.ErrorType.NONE || r == null)
        {
            Debug.LogError("There was an error in the response : VersionCallback");
            return;
        }

        Dictionary<string, object>[] dataList = r as Dictionary<string, object>[];
        if (dataList != null && dataList[0].ContainsKey("ClientVersion"))
        {
            m_clientVersion = System.Convert.ToInt32(dataList[0]["ClientVersion"]);
        }
    }

	/// <summary>
	/// Builds a user through the factory only when none exists, so repeated calls keep the same
	/// object unless clearOldUser forces a fresh one, as OnPrimaryLogout does.
	/// </summary>
	protected virtual void CreatePrimaryUser(bool clearOldUser = false)
	{
		if (mUser == null || clearOldUser )
		{
			mUser = mUserFactory();
            Debug.Log("there must be here");
		}
	}

    /// <summary>
    /// In this class it only logs and puts the manager in OFFLINE.
    /// </summary>
    public virtual void AnalyzeSocialNetworks()
    {
        if (mVerbose)
            Debug.Log("AnalyzeSocialNetworks");

        state = OnlineState.OFFLINE;
    }

	/// <summary>
	/// Builds its own form instead of using CreateWWWForm, so it sends a literal "0" token and none
	/// of the player, shard or social ID fields; the caller's handler receives the server reply
	/// directly.
	/// </summary>
	public virtual void ConfirmGooglePurchase(GooglePurchase purchase, WWWCallHelper.CallResponse handler)
	{
		WWWForm form = new WWWForm();
		form.AddField("c", "checkpurchase");
		form.AddField("uat", "0");
		form.AddField("pi",purchase.productId);
		form.AddField("pt",purchase.purchaseToken);
		
		mWWWHelper.Call(mPHPServer, handler, form);

	}
    #region callbacks

	/// <summary>
	/// Collects answers from network tests: each call counts one answer down, and the work below
	/// happens only when the count reaches zero. The network argument is used only to be passed on
	/// when the primary lacks access.
	/// </summary>
	private void NetworkTestedHandler(ISocialNetwork ignore, bool result)
	{
        if (mVerbose)
		    Debug.Log("NetworkTestedHandler - Answered:" + mNumNetworksAnswered);

		mNumNetworksAnswered--;
		
		if (mNumNetworksAnswered == 0)
		{
            if (mVerbose)
			    Debug.Log("NetworkTestedHandler - Done");
			// Example: with two networks whose UserIDs are "a1" and "b2", both holding access
			// tokens, validIDs becomes "a1,b2" and the logged-in count becomes 2; a network that
			// is merely LOGGED_IN is left out of both.
			string validIDs = string.Empty;
			string separator = string.Empty;
			mNumNetworksLoggedIn = 0;
			
			// Generate a CSV of all the IDs
			foreach(ISocialNetwork network in mSocialNetworkList)
			{
				if (network.Status == SocialNetworkStatus.LOGGED_IN_WITH_ACCESS)
				{
					validIDs += separator + network.UserID;
					separator = ",";
					mNumNetworksLoggedIn++;
				}
			}
			
			// Check with the Server if there are any user accounts associated with the IDs
			// ( === NEED PRIMARY NETWORK TO BE VALID === ) 
			if (mPrimarySocialNetwork != null &&
                mPrimarySocialNetwork.Status == SocialNetworkStatus.LOGGED_IN_WITH_ACCESS)
			{
                if (mVerbose)
				    Debug.Log("NetworkTestedHandler - checkids call - " + validIDs);
				WWWForm form = new WWWForm();
				form.AddField("c", "checkids2");
				form.AddField("l", validIDs);
				form.AddField("uat", mPrimarySocialNetwork.AccessToken);
				
				// The reply is handled by AnalyzeIDs.
				mWWWHelper.Call(mPHPServer, AnalyzeIDs, form);
			}
			else
			{
                // Going OFFLINE first means the failure report below cannot start a server login;
                // it either stays offline or, for a non-primary network with listeners, raises
                // socialNetworkLogin with false.
                Offline();
			    socialNetworkSessionOpenedEvent(ignore, false);
			}
		}
	}
	
	// Can be in three states - 
	// Existing user, with connection to social ID
	// New User
	// Login error
	
	// How to return what you are doing to people? either via sending the SocialNetwork and if not null then login was okay
	// or pass back an enum
	protected virtual void AnalyzeIDs(object r, int error)
	{
	    // Handles the checkids2 reply, a dictionary with accounts and aliases arrays. A transport
	    // error notifies ServerConnectionFailure and goes OFFLINE; a null reply with no error
	    // changes nothing. Otherwise a non-empty accounts array means a known player, and the
	    // branch taken depends on how many networks NetworkTestedHandler counted as holding
	    // access.
	    if (mVerbose)
	        Debug.Log("AnalyzeIDs");

		// Issue with the network connection
		if (error != (int) WWWCallHelper.ErrorType.NONE)
		{
			if (ServerConnectionFailure != null)
				ServerConnectionFailure( "Failed to connect to " + mPHPServer);
			
			if (mVerbose)
				Debug.Log ("Failed to connect to " + mPHPServer);
			
			Offline ();
		}
		else if (r != null)
		{
			// The reply must be a dictionary containing both keys, since the direct cast and the
			// indexer throw otherwise; either array can still come out null if its value has
			// another type.
			Dictionary<string, object> dic = (Dictionary<string, object>)r;
			Dictionary<string, object>[] accounts = dic["accounts"] as Dictionary<string, object>[];
			Dictionary<string, object>[] aliases = dic["aliases"] as Dictionary<string, object>[];
			int i;
			
			if ( accounts != null && accounts.Length > 0)
			{
                if (mVerbose)
				    Debug.Log("AnalyzeIDs - Existing User ");
				// Existing user
				bool hasPreviousAliases = false;
				
				ISocialNetwork network;
				// The first account's SocialID decides which registered network is chosen below.
				string mSocialIDLogged = (string)(accounts[0]["SocialID"]);
				
				// Check to see if this has been added to aliases meaning it was previously logged in.
				if (aliases != null)
				{
					for (i = aliases.Length - 1; i >= 0 ; --i  )
					{
						if ( (string)aliases[i]["SocialID"] != mSocialIDLogged )
						{
							hasPreviousAliases = true;
						}
					}
				}
				
				// Now we're checking to see if you've logged in with all the networks you owned
				// ... by checking it against the count returned.
				if (mNumNetworksLoggedIn == mSocialNetworkList.Count)
				{
                    if (mVerbose)
					    Debug.Log("AnalyzeIDs - All networks logged in");
					// Normal processing of a login!!!
					network = SelectSocialNetwork((string)(accounts[0]["SocialID"]));
					socialNetworkSessionOpenedEvent(network, true);
				}
				else if ( mNumNetworksLoggedIn > 0 )
				{
                    if (mVerbose)
					    Debug.Log ("AnalyzeIDs - Some logged in");
                    if (mVerbose)
                    {
                        foreach (ISocialNetwork sn in mSocialNetworkList)
                        {
                            Debug.Log("AnalyzeIDs - " + sn.Identifier + " " + (sn.Status == SocialNetworkStatus.LOGGED_OUT ? "offline" : "online"));
                        }
                    }
					network = SelectSocialNetwork((string)(accounts[0]["SocialID"]));
					// With only some networks holding access, the matched network is reported only
					// if it is at least LOGGED_IN; otherwise this branch reports nothing.
					if ( network.Status == SocialNetworkStatus.LOGGED_IN_WITH_ACCESS ||
						network.Status == SocialNetworkStatus.LOGGED_IN)
					{
						socialNetworkSessionOpenedEvent(network, true);
					}
				}
				else
				{
                    if (mVerbose)
					    Debug.Log ("AnalyzeIDs - Future case ");
					// A failure is reported with a null network; socialNetworkSessionOpenedEvent
					// turns that into OFFLINE when there is no primary or no listener, and
					// otherwise raises socialNetworkLogin with an empty identifier and false.
					socialNetworkSessionOpenedEvent(null, false);
				}
				
			}
			else
			{
				// New player
                if (mVerbose)
				    Debug.Log ("AnalyzeIDs - new players ");

				if (aliases != null && aliases.Length > 1)
				{
					for (i = aliases.Length - 1; i >= 0; --i)
					{
					}
				}
				
				if ( mNumNetworksLoggedIn > 0 )
				{
                    if (mVerbose)
					    Debug.Log ("AnalyzeIDs - " + mNumNetworksLoggedIn.ToString() + " networks logged in");
					// A new player is signed in through the primary only; LinkSubAccounts is
					// hooked first so that once LoginHandler reports success the other logged-in
					// networks are sent to the server with linkaccount.
					if (mPrimarySocialNetwork.Status == SocialNetworkStatus.LOGGED_IN_WITH_ACCESS)
					{
                        if (mVerbose)
						    Debug.Log ("AnalyzeIDs - Primary Logged In - Logging you into primary");
						loginSucceededEvent += LinkSubAccounts;
						socialNetworkSessionOpenedEvent(mPrimarySocialNetwork, true);
					}
					else
					{
						socialNetworkSessionOpenedEvent(null, false);
					}
					
				}
				else
				{
                    if (mVerbose)
					    Debug.Log ("AnalyzeIDs - Future case ");
					// New player, no networks logged in
					socialNetworkSessionOpenedEvent(null, false);
				}
				
			}
			
		}
        if (AnalysisComplete != null)
            AnalysisComplete(State);
	}

    public OnlineState State
    {
        get { return state; }
    }


	/// <summary>
	/// Runs once per subscription because it removes itself before anything else. It walks the list
	/// in order and skips the first network that is at least LOGGED_IN; each later network in that
	/// state gets its own linkaccount request with its UserID and no reply handler. The forms carry
	/// the session values LoginHandler has just stored. Example: with three networks logged in, two
	/// requests are sent.
	/// </summary>
	void LinkSubAccounts(object r, int error)
	{
		loginSucceededEvent -= LinkSubAccounts;
        bool skippedPrimary = true;
		foreach(ISocialNetwork network in mSocialNetworkList)
		{
            logSNState(network);
            if (network.Status == SocialNetworkStatus.LOGGED_IN_WITH_ACCESS ||
			 network.Status == SocialNetworkStatus.LOGGED_IN)
            {
                if (skippedPrimary)
                {
                    skippedPrimary = false;
                    continue;
                }
				WWWForm form = CreateWWWForm("linkaccount");
				form.AddField("nid", network.UserID);
				mWWWHelper.Call(mPHPServer, null,form);
                if (mVerbose)
				    Debug.Log("c=linkaccount&echo=1&m=" + mPlayerSID + "&uat=***&nid=" + network.UserID);
			}
		}
	}


	#endregion

	/// <summary>
	/// Matches by prefix: returns the first network in list order whose Identifier starts the given
	/// ID, so a userID of "x42" matches a network identified as "x". Returns null when none
	/// matches.
	/// </summary>
	public virtual ISocialNetwork SelectSocialNetwork(string userID)
	{
		for(int i = 0; i < mSocialNetworkList.Count; ++i)
		{
			if (userID.StartsWith( mSocialNetworkList[i].Identifier ) )
			{
				return mSocialNetworkList[i];
			}
		}
		
		return null;
	}
	
	/// <summary>
	/// Prints the current state by name, only in verbose mode.
	/// </summary>
	public void logState()
	{
        if (!mVerbose)
            return;

		switch (state)
		{
		case OnlineState.ANALYZING_NETWORKS:
            Debug.Log("ANALYZING_NETWORKS");
			break;
		case OnlineState.LOGGING_INTO_ZALBENIA:
            Debug.Log("LOGGING_INTO_ZALBENIA");
			break;
		case OnlineState.LOGGING_INTO_SOCIALNETWORK:
            Debug.Log("LOGGING_INTO_SOCIALNETWORK");
			break;
		case OnlineState.NEW_USER:
            Debug.Log("NEW_USER");
			break;
		case OnlineState.MISSING_NETWORKS:
            Debug.Log("MISSING_NETWORKS");
			break;
		case OnlineState.NONE:
            Debug.Log("NONE");
			break;
		case OnlineState.OFFLINE:
            Debug.Log("OFFLINE");
			break;
		case OnlineState.ONLINE:
            Debug.Log("ONLINE");
			break;
		}		
	}
	
	/// <summary>
	/// Verbose-only log of one network's status.
	/// </summary>
	public void logSNState(ISocialNetwork sn)
	{
        if (!mVerbose)
            return;

		switch(sn.Status)
		{
		case SocialNetworkStatus.LOGGED_OUT:
			Debug.Log (sn.Identifier + ":LOGGED_OUT");
			break;
		case SocialNetworkStatus.LOGGED_IN:
			Debug.Log (sn.Identifier + ":LOGGED_IN");
			break;
		case SocialNetworkStatus.LOGGED_IN_WITH_ACCESS:
			Debug.Log (sn.Identifier + ":LOGGED_IN_WITH_ACCESS");
			break;
		}
	}
	
	// The primary login when a player is told to login - using all of the network details
	// (they havent tried a manual network login)
	public virtual void Login()
	{
        // Asks every registered network to sign in, walking from the last to the first.
        // NeedToLogin looks only at the manager's state, so once the first pass sets
        // LOGGING_INTO_SOCIALNETWORK the check stays true and each network gets a DoLogin
        // coroutine; if the state was already ONLINE, none do.
        if (mVerbose)
		    Debug.Log("Login");
		
		ISocialNetwork network;
		
        // log debug info
		logState();
		
		for(int i = mSocialNetworkList.Count - 1; i > -1 ; --i )
		{
			network = mSocialNetworkList[i];
			
			if (NeedToLogin())
			{
                if (mVerbose)
					Debug.Log("Login - " + network.Identifier);
				state = OnlineState.LOGGING_INTO_SOCIALNETWORK;
				// The preset access token is passed only when running in the editor; otherwise an
				// empty string is passed.
				StartCoroutine( network.DoLogin(this, mUser, Application.isEditor ? m_SocialNetworkAccessToken : string.Empty ));
			}
		}	
	}

	// This allows a user to login to a secondardy network
	public virtual void Login(Type socialNetworkType)
	{
		// Matches the exact runtime type, so a subclass of socialNetworkType does not match. Only
		// the first match from the end is considered: a network that is not LOGGED_OUT gets a
		// warning instead of a second login, and the method returns either way.
		for(int i = mSocialNetworkList.Count - 1; i > -1 ; --i )
		{
			if (mSocialNetworkList[i].GetType() == socialNetworkType)
			{
				if (mSocialNetworkList[i].Status == SocialNetworkStatus.LOGGED_OUT)
				{
					if (mVerbose)
						Debug.Log("Login - " + mSocialNetworkList[i].Identifier);

					StartCoroutine( mSocialNetworkList[i].DoLogin(this, mUser, Application.isEditor ? m_SocialNetworkAccessToken : string.Empty ));
				}
				else
				{
                    if (mVerbose)
					    Debug.LogWarning("Attempted to Login to " + socialNetworkType.ToString() + 
						             " but that Social Network is already logged in.");
					
				}
				return;
			}
		}
		
        if (mVerbose)
		    Debug.LogWarning ("Attempted to Login to " + socialNetworkType.ToString() + " but that Social Network is not set.");
	}
    
    // Logs out of a particular Social Network
	public virtual void Logout(Type socialNetworkType)
	{
		// Same lookup as Login(Type); DoLogout is called only when the matched network is not
		// LOGGED_OUT.
		for(int i = mSocialNetworkList.Count - 1; i > -1 ; --i )
		{
			if (mSocialNetworkList[i].GetType() == socialNetworkType)
			{
				if (mSocialNetworkList[i].Status != SocialNetworkStatus.LOGGED_OUT)
				{
                    if (mVerbose)
					    Debug.Log("Logout - " + mSocialNetworkList[i].Identifier);

					mSocialNetworkList[i].DoLogout();
				}
				else
				{
                    if (mVerbose)
					    Debug.LogWarning("Attempted to Logout of " + socialNetworkType.ToString() + " but that Social Network is already logged out.");
					
				}
				
				return;
			}
		}
		
        if (mVerbose)
		    Debug.LogWarning ("Attempted to Logout of " + socialNetworkType.ToString() + " but that Social Network is not set.");
	}
	
	
	// This returns true if you need to login
	public bool NeedToLogin()
	{
		// Any state other than ONLINE, including the intermediate logging states, counts as
		// needing login.
		return !(state == OnlineState.ONLINE);
	}
	
	// This returns true if you're logged in fully
	public bool SocialNetworkConnected()
	{
		// Requires both the server session and an access token on the primary network.
		return state == OnlineState.ONLINE && mPrimarySocialNetwork.Status == SocialNetworkStatus.LOGGED_IN_WITH_ACCESS;
	}
	
	// Returns true if the social network type (and its status is real logged in)
	public bool SocialNetworkConnected(Type socialNetworkType)
	{
		for(int i = mSocialNetworkList.Count - 1; i > -1 ; --i )
		{
			// Status must be LOGGED_IN_WITH_ACCESS, so plain LOGGED_IN gives false; the type match
			// is exact.
			if (mSocialNetworkList[i].GetType() == socialNetworkType &&
				mSocialNetworkList[i].Status == SocialNetworkStatus.LOGGED_IN_WITH_ACCESS)
				return true;
		}
		
		return false;
	}
	
	// Returns true if the social network name (and its status is real logged in)
	public bool SocialNetworkConnected(string identifier)
	{
		for(int i = mSocialNetworkList.Count - 1; i > -1 ; --i )
		{
			if (mSocialNetworkList[i].Identifier == identifier &&
				mSocialNetworkList[i].Status == SocialNetworkStatus.LOGGED_IN_WITH_ACCESS)
				return true;
		}
		
		return false;
	}
	
	// Returns all networks avaliable
	public List<ISocialNetwork> GetAllNetworks()
	{
		// Returns the live list rather than a copy, so a caller's changes alter what every loop
		// here walks.
		return mSocialNetworkList;
	}
	
	public bool ServerConnected()
	{
		return state == OnlineState.ONLINE;
	}
	
	protected void AnnounceFriendListUpdated()
	{
		if (FriendListUpdated != null)
			FriendListUpdated();
	}
	
	public virtual void Offline()
	{
        if (mVerbose)
		    Debug.Log ("Offline");
		// Logged before the assignment, so the log shows the state being left.
		logState();
	    state = OnlineState.OFFLINE;
	}
	
	/// <summary>
	/// Every command built here carries the session values; before a successful login these are
	/// empty strings and token 0. Example: CreateWWWForm("getfriends") yields fields c, p, s, uat
	/// and m in that order.
	/// </summary>
	protected virtual WWWForm CreateWWWForm(string command)
	{
		WWWForm form = new WWWForm();
		form.AddField("c", command);
		form.AddField("p", mPlayerID);
		form.AddField("s", mShardID);
		form.AddField("uat", mToken);

		form.AddField("m", mPlayerSID);
		return form;
	}
	
	public virtual void AddFriends(string friendList)
	{
		// Dropped only in OFFLINE; in the logging states the request is still sent with whatever
		// session fields exist then, and the reply is not handled.
		if (state == OnlineState.OFFLINE)
			return;
		
		WWWForm form = CreateWWWForm("addfriends");

		form.AddField("f", friendList);
        mWWWHelper.Call(mPHPServer, null, form);
	}
	
	public virtual void HideFriends(string friendList)
	{
		// Same gating and unhandled request as AddFriends, under the hidefriends command.
		if ( state == OnlineState.OFFLINE)
			return;
		
		WWWForm form = CreateWWWForm("hidefriends");
		form.AddField("f", friendList);
        mWWWHelper.Call(mPHPServer, null, form);
		
	}

    public OnlineManager()
    {
    }

    #region Callbacks 

    /// <summary>
    /// Central result point for network sessions. A success starts the server login only when it
    /// comes from the primary network and the manager is not OFFLINE; listeners are told about
    /// every success afterwards.
    /// </summary>
    public virtual void socialNetworkSessionOpenedEvent(ISocialNetwork me, bool success)
	{
        if (mVerbose)
		    Debug.Log("socialNetworkSessionOpenedEvent-" + (success ? "success" : "failure"));
		
		// SN login success, everything is wonderful
		if (success)
		{
			if (state != OnlineState.OFFLINE &&  me == mPrimarySocialNetwork)
			{
				state = OnlineState.LOGGING_INTO_ZALBENIA;
                if (mVerbose)
				    Debug.Log ("socialNetworkSessionOpenedEvent - calling login (" + me.UserID + " @ " + mPHPServer + ")");
				WWWForm form = new WWWForm();
                // The reply goes to LoginHandler, which sets ONLINE on success.
                CallLoginCommand();
			}

			// Reads me.Identifier, so a success must always name a network.
			if (socialNetworkLogin != null)
				socialNetworkLogin(me.Identifier, true);
		}
		else
		{
            // The primary login failed
			if (me == mPrimarySocialNetwork || socialNetworkLogin == null )
			{
				// A failed primary, or a failure with nobody listening, leaves the manager
				// OFFLINE; a failed secondary with listeners keeps the current state.
				Offline ();
			}
			else if (socialNetworkLogin != null)
			{
				socialNetworkLogin(me == null ? string.Empty : me.Identifier, false);	
			}
		}
	}

	public virtual void socialNetworkLoggedOut(ISocialNetwork me, bool success)
	{
		// Primary cleanup runs before listeners are told, so they already see OFFLINE and a fresh
		// user object.
		if (me == mPrimarySocialNetwork)
		{			
			OnPrimaryLogout();
		}
		
		if (socialNetworkLogout != null) 
			socialNetworkLogout(me.Identifier, success);
	}
	
	protected virtual void OnPrimaryLogout()
	{
        if (mVerbose)
		    Debug.Log ("Primary Social Network logged out, now Offline");
		state = OnlineState.OFFLINE;			
        // Replaces the user with a new factory instance and discards the friend dictionary
        // contents and raw data.
        CreatePrimaryUser(true);
        mFriends.Clear();
        mUserRawData = null;
        mFriendRawData = null;
	}
	
	public virtual void DeviceSessionLogin()
	{
        if (mVerbose)
		    Debug.Log ("DeviceSessionLogin");
		
		// Signs in with no social account: a NoSocialNetwork becomes the primary and goes straight
		// to the server login, bypassing NetworkTestedHandler and AnalyzeIDs. Each call appends
		// another entry to the network list.
		mPrimarySocialNetwork = new NoSocialNetwork();
		mSocialNetworkList.Add(mPrimarySocialNetwork);
		state = OnlineState.LOGGING_INTO_ZALBENIA;
        CallLoginCommand();
	}
    
    public virtual void CallLoginCommand()
    {
        CallLoginCommand(null);
    }
	/// <summary>
	/// Sends the login command using the primary network's UserID and access token, so a primary
	/// must be set first. Extra fields are appended after the standard ones. The social ID is
	/// stored before the reply, so later commands already carry it.
	/// </summary>
	public virtual void CallLoginCommand( Dictionary<string,string> additionalFields)
	{
		WWWForm form = new WWWForm ();
		mPlayerSID = mPrimarySocialNetwork.UserID;

		form.AddField ("c", "login");
		form.AddField ("m", mPlayerSID);
		form.AddField ("uat", mPrimarySocialNetwork.AccessToken);
		if (additionalFields != null)
		{
			foreach (KeyValuePair<string,string> kvp in additionalFields)
			{
				form.AddField(kvp.Key, kvp.Value);
			}
		}
        // The push token comes from a PushNotificationsAndroid component on the GameManager
        // object; the pu field is added only when that token is neither null nor empty.
        PushNotificationsAndroid push = (PushNotificationsAndroid)GameManager.Instance.gameObject.GetComponent("PushNotificationsAndroid");

        if (mVerbose)
        {
            Debug.Log("Pushnote:" + push.getPushToken());
        }

		string pushRegistrationID = push.getPushToken();
		if (pushRegistrationID != null && pushRegistrationID != String.Empty)
		{
			form.AddField("pu", pushRegistrationID);
		}
        
        mWWWHelper.Call (mPHPServer, LoginHandler, form);
	}
	
	public virtual void LoginHandler(object r, int error)
	{
	    if (mVerbose)
			Debug.Log ("LoginHandler start");
		
		if (error == (int)WWWCallHelper.ErrorType.NONE)
		{
			Dictionary<string, object> dic = (Dictionary<string,object>)r;
			// The reply must hold token as a boxed int, a user array whose first entry is a
			// dictionary with PID and Shard strings, and a friends array; the casts throw
			// otherwise.
			mToken = (int)dic["token"];
			
			object[] users = dic ["user"] as object[];
			mUserRawData = (Dictionary<string, object>)users [0];
			mPlayerID = (string)mUserRawData ["PID"];
			mShardID = (string)mUserRawData ["Shard"];
			users = dic ["friends"] as object[];
			// The direct array cast works only when the parsed array is a dictionary array at
			// runtime; an empty list is replaced by a new empty typed array.
			mFriendRawData = (users.Length > 0) ? 
				(Dictionary<string, object>[])users : new Dictionary<string, object>[0];
			
			// ONLINE is set before loginSucceededEvent fires, so handlers such as LinkSubAccounts
			// build their forms with the new token, player and shard.
			state = OnlineState.ONLINE;
			
			if (loginSucceededEvent != null)
				loginSucceededEvent (r, error);
		}
		else
		{
            if (mVerbose)
			    Debug.Log ("LoginHandler error:" + r);
			// Failure leaves the state untouched; listeners get a fixed message, not the server's
			// reason.
			if (loginFailedEvent != null)
				loginFailedEvent("Uh-oh.");
		}
	}

	/// <summary>
	/// Requests the friend list with the session fields; HandleUpdateFriendsData stores the result.
	/// </summary>
	public virtual void UpdateFriendsData()
	{
		WWWForm form = CreateWWWForm("getfriends");
        mWWWHelper.Call(mPHPServer, HandleUpdateFriendsData, form);
	}
	
	protected virtual void HandleUpdateFriendsData(object r, int error)
	{
        if (mVerbose)
		    Debug.Log ("HandleUpdateFriendsData");
        
		if (error == (int)WWWCallHelper.ErrorType.NONE)
		{
			Dictionary<string, object> dic = (Dictionary<string,object>)r;
			
			// Data is replaced only when the reply has a friends entry that is an object array; an
			// error, a missing key or another type keeps the previous array.
			if (dic.ContainsKey("friends"))
			{
				object[] friends = dic["friends"] as object[];
				
				if (friends != null)
				{
					mFriendRawData = (friends.Length > 0) ? 
						(Dictionary<string, object>[])friends : new Dictionary<string, object>[0];
				}
			}
		}
		else
		{
            if (mVerbose)
			    Debug.Log ("HandleUpdateFriendsData error:" + error.ToString());
		}
	}
	
#endregion

    /// <summary>
    /// Sent to every registered network, whatever its login status.
    /// </summary>
    public virtual void ReportAchievementProgress(Achievement.AchievementInstance achievement)
	{
		foreach(ISocialNetwork network in mSocialNetworkList)
		{
            if (mVerbose)
			    Debug.Log ("ReportAchievementProgress - " + network.Identifier + " " + achievement.description.name);
			network.ReportAchievementProgress(achievement);
		}
	}

    /// <summary>
    /// Scores also go to every registered network regardless of status.
    /// </summary>
    public virtual void ReportLeaderboardScore(string id, string value)
	{
		foreach(ISocialNetwork network in mSocialNetworkList)
		{
			network.ReportLeaderboardScore(id, value);
		}
	}

	public virtual void ShowAchievementsUI(Type socialNetworkType)
	{
		foreach(ISocialNetwork network in mSocialNetworkList)
		{
			// Takes the first network of exactly that type that also has achievements; a type
			// match alone is not enough.
			if (network.GetType() == socialNetworkType && network.HasAchievements())
			{
				network.ShowAchievementUI();	
				return;
			}
		}

        if (mVerbose)
		    Debug.Log ("Social Network " + socialNetworkType.ToString() + " not found");
	}

    public virtual void ShowAchievementsUI()
    {
        foreach (ISocialNetwork network in mSocialNetworkList)
        {
            // Picks the first network in list order that holds an access token and supports
            // achievements.
            if (network.Status == SocialNetworkStatus.LOGGED_IN_WITH_ACCESS && network.HasAchievements())
            {
                network.ShowAchievementUI();
                return;
            }
        }

        if (mVerbose)
            Debug.Log("No Social Network that supports Achievements is logged in");
    }

	
	/// <summary>
	/// Returns true no matter which networks are registered.
	/// </summary>
	public bool HasAchievements()
	{
        return true;
	}


}
