#region RELEVANT_USINGS

using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Xml;

#endregion RELEVANT_USINGS

/// <summary>
/// Social network wrapper for Google Play Games integration
/// </summary>
public class GooglePlayGameSocialNetwork : SocialWrapper.ISocialNetwork
{
	#region Variables
	// Properties
	private string      						mAccessToken            = null;
	private int         						mIndex                  = 0;
	private GPGPlayerInfo						mPlayerInfo		        = null;
	private SocialWrapper.SocialNetworkStatus 	mStatus 	            = SocialWrapper.SocialNetworkStatus.LOGGED_OUT;

    private OnlineUser                          mUser                   = null;
    private string                              mUserID                 = null;
    private List<GPGAchievementMetadata>        mCachedAchievementMetadata      = null;

    private Dictionary<string, string>          uniqueIDToGoogleID      = null;

	private bool								mVerbose				= true;
	#endregion
	
	#region Events
	public event SocialWrapper.FriendListHandler FriendListReady;
	public event SocialWrapper.BooleanEvent LoggedIn;
	public event SocialWrapper.BooleanEvent LoggedOut;
	public event SocialWrapper.BooleanEvent NetworkTested;
	
	#endregion
	
	#region Life Cycle
	/// <summary>
	/// Initialize the specified social network
	/// </summary>
	public void Initialize(WWWCallHelper callHelper)
	{
		#region IMPLEMENTATION

        // Register for the events, sorry for the vomit
        GPGManager.authenticationSucceededEvent += authenticationSucceeded;
        GPGManager.authenticationFailedEvent    += authenticationFailed;
        
        GPGManager.unlockAchievementSucceededEvent  += unlockAchievementSucceeded;
        GPGManager.unlockAchievementFailedEvent     += unlockAchievementFailed;
        
        GPGManager.incrementAchievementSucceededEvent   += incrementAchievementSucceeded;
        GPGManager.incrementAchievementFailedEvent      += incrementAchievementFailed;

        GPGManager.userSignedOutEvent               += userSignedOut;
        string resourceDictionaryName = "Social/";

		#if DEVELOPMENT_BUILD || UNITY_EDITOR
		resourceDictionaryName += "GooglePlayGameAchievementMapping_Dev";
		#else
		resourceDictionaryName += "GooglePlayGameAchievementMapping";
		#endif

        uniqueIDToGoogleID = new Dictionary<string, string>();
        
        TextAsset mappingFile = Resources.Load(resourceDictionaryName, typeof(TextAsset)) as TextAsset;

        if (mappingFile == null)
        {
            if (mVerbose)
            {
                Debug.LogWarning ("You need to add a " + resourceDictionaryName + " file under a resources folder if you want GooglePlaySocialNetwork to find achievement information\n" +
                                  " You can generate one of these files using the Google Play Dashboard by way of Game Services>[YourGooglePlayService]>3. Achievements>Get Resources");
            }

            return;
        }
        
        XmlDocument xmlDocument = new XmlDocument();
        xmlDocument.LoadXml(mappingFile.text);
        
        XmlNodeList nodeList    = xmlDocument.GetElementsByTagName("string");        
        
        for (int nodeIndex = nodeList.Count - 1; nodeIndex > -1; nodeIndex--)
        {
            XmlNode currentNode = nodeList.Item(nodeIndex);
            
            string nodeName     = currentNode.Attributes["name"].Value;

            if (nodeName.StartsWith("achievement_"))
            {
                nodeName        = nodeName.Substring(12);
       
                uniqueIDToGoogleID.Add(nodeName, currentNode.InnerText);

                Debug.Log("Achievement Mapping- " + nodeName + ":" + currentNode.InnerText);
            }
        }
        #endregion // IMPLEMENTATION
    }

    public void Destroy()
    {
        GPGManager.authenticationSucceededEvent -= authenticationSucceeded;
        GPGManager.authenticationFailedEvent    -= authenticationFailed;
        
        GPGManager.unlockAchievementSucceededEvent  -= unlockAchievementSucceeded;
        GPGManager.unlockAchievementFailedEvent     -= unlockAchievementFailed;
        
        GPGManager.incrementAchievementSucceededEvent   -= incrementAchievementSucceeded;
        GPGManager.incrementAchievementFailedEvent      -= incrementAchievementFailed;
        
        GPGManager.userSignedOutEvent               -= userSignedOut;

        uniqueIDToGoogleID.Clear();
        uniqueIDToGoogleID = null;
    }

    #endregion // Life Cycle

    #region ISocialNetwork Support
    /// <summary>
    /// Accessor for the specified social network's network identifier character
    /// </summary>
    public string Identifier 
	{ 
		get 
		{
			return "o";
		} 
	}
	
	public string UserID
	{
		get { return mUserID; }
	}
	
	public string AccessToken 
	{ 
		get { return mAccessToken; }
	}
	
	public int Index 
	{
		get			{ return mIndex; }
		set			{ mIndex = value; }
	}

	public SocialWrapper.SocialNetworkStatus Status 
	{
		get 
		{
			return mStatus; 	
		}
	}
	
	public bool HasAuthentication() { return false; }
	public bool HasAchievements() 	{ return true; }
	public bool HasFriends() 		{ return true; }
	public bool HasLeaderboards() 	{ return true; }
	
	#region User Actions
	public IEnumerator CheckLoggedInAndPermitted(MonoBehaviour parent, OnlineUser user, string debugAccessToken="")
    {
        mUser           = user;
        yield return true;
        
        if (PlayGameServices.isSignedIn())
        {
            postAuthenticate();
            NetworkTested.Invoke(this, true);
        }
        else
        {
            NetworkTested.Invoke(this, false);
        }
    }
	
	public IEnumerator DoLogin(MonoBehaviour parent, OnlineUser user, string debugAccessToken="")
    {
        mUser = user;
        yield return true;
        
        if (mStatus == SocialWrapper.SocialNetworkStatus.LOGGED_OUT)
        {
            PlayGameServices.authenticate();
        }
    }
	
	public void DoLogout()
    {
        if (mStatus != SocialWrapper.SocialNetworkStatus.LOGGED_OUT)
        {
            PlayGameServices.signOut();
        }
    }
	#endregion // User Actions
	
	#region Friend Support
	public void RetrieveFriends(SocialWrapper.OnlineUserFactory onlineUserFactory)
    {        
    }
	
    public void PackFriendIntoOnlineUser(OnlineUser user, object userInfo)
    {
        GPGPlayerInfo playerInfo    = userInfo as GPGPlayerInfo;
        
        user.socialID               = Identifier + ":" + playerInfo.playerId;
        user.username               = playerInfo.name;
        user.PictureURL             = playerInfo.avatarUrl;
    }
	#endregion // Friend Support
	#region Achievement Support
    public void ReportAchievementProgress(Achievement.AchievementInstance achievement)
    {
        if (mStatus != SocialWrapper.SocialNetworkStatus.LOGGED_IN_WITH_ACCESS)
        {
            return;
        }
        
        if (!uniqueIDToGoogleID.ContainsKey(achievement.description.uniqueID))
        {
			if (mVerbose)
			{
            	Debug.LogWarning ("UniqueID: " + achievement.description.uniqueID + " does not map to any GooglePlay AchievementID. You may need to re-export the IDs from https://play.google.com/apps/publish");
			}
            return;
        }
        
        string googleID     = uniqueIDToGoogleID[achievement.description.uniqueID];
        
        GPGAchievementMetadata googleAchievement    = getAchievementMetadata(googleID);
        
        if (googleAchievement == null)
        {
			if (mVerbose)
			{
            	Debug.Log ("Achievement " + googleID + " not found");
			}
            return;
        }
        
        if (googleAchievement.numberOfSteps > 1d)
        {
			int achievementDelta = achievement.instanceData.count - (int) googleAchievement.completedSteps;
			
			if (achievementDelta < 0)
			{
				achievementDelta = 0;
			}
			
			if (achievementDelta > 0)
			{
				googleAchievement.completedSteps += achievementDelta;
				
				if (mVerbose)
				{
					Debug.Log ("Incrementing the achievement by " + achievementDelta + " to " + googleAchievement.completedSteps);
				}
				
				PlayGameServices.incrementAchievement(googleID, achievementDelta);
			}
        }
        else
        {
            googleAchievement.completedSteps = googleAchievement.numberOfSteps;
            
            PlayGameServices.unlockAchievement(googleID, true);
        }
    }
	
	public void ReportLeaderboardScore(string id, string value)
	{
	}
	
	#endregion // Achievement Support
	
	#region UI Hooks
	public void ShowAchievementUI()
	{
        Debug.Log("Show Achievements");
        PlayGameServices.showAchievements();
	}
	
	public void ShowLoaderboardUI()
	{
		 PlayGameServices.showLeaderboards();
	}
	
	public void PostMessage(string title, string contents, string imageURL, OnlineUser user = null)
    {
    }
	
	#endregion // UI Hooks

	#endregion // ISocialNetwork Support

	#region Private Functions

    private void authenticationSucceeded(string userID)
	{
        
		if (mVerbose)
		{
        	Debug.Log("Google Play Authentication Succeeded for " + userID);
		}
        postAuthenticate();
        LoggedIn.Invoke(this, true);
	}
    
    private void postAuthenticate()
    {
        
        GPGPlayerInfo playerInfo            = PlayGameServices.getLocalPlayerInfo();
        
        mUserID                             = playerInfo.playerId;
        
        PackFriendIntoOnlineUser(mUser, playerInfo);
        
        mStatus                             = SocialWrapper.SocialNetworkStatus.LOGGED_IN_WITH_ACCESS;
        
        mCachedAchievementMetadata          = PlayGameServices.getAllAchievementMetadata();
        
		if (mVerbose)
		{
        	Debug.Log("PostAuth - UserID - " + mUserID + " - Achievements - " + mCachedAchievementMetadata.Count);
		}
    }
    
    private void authenticationFailed(string reason)
	{
        
		if (mVerbose)
		{
			Debug.Log("Google Play Authentication Failed:" + reason);
		}
        mStatus = SocialWrapper.SocialNetworkStatus.LOGGED_OUT;
        LoggedIn.Invoke(this, false);
	}
    
    private void userSignedOut()
    {
		if (mVerbose)
		{
       		Debug.Log(Identifier + ": signed out" );
		}
        mStatus = SocialWrapper.SocialNetworkStatus.LOGGED_OUT;
    }
    
    private void unlockAchievementSucceeded(string achievementID, bool newlyUnlocked)
    {
        if (newlyUnlocked && mVerbose)
        {
			Debug.Log ("Achievement " + achievementID.ToString() + " unlocked");
        }
    }
    
    private void unlockAchievementFailed(string achievementID, string reason)
    {
		if (mVerbose)
		{
        	Debug.Log ("Achievement unlock for " + achievementID + " failed because: " + reason);
		}
    }
    
    private void incrementAchievementSucceeded(string achievementID, bool newlyUnlocked)
    {
        if (newlyUnlocked)
        {
			if (mVerbose)
			{
				Debug.Log ("Achievement " + achievementID.ToString() + " incremented and unlocked");
			}
        }
        else if (mVerbose)
        {
			Debug.Log ("Achievement " + achievementID.ToString() + " incremented");
        }
    }
    
    private void incrementAchievementFailed(string achievementID, string reason)
    {
		if (mVerbose)
		{
        	Debug.Log("Achievement increment for " + achievementID + " failed because: " + reason);
		}
    }
    
    private GPGAchievementMetadata getAchievementMetadata(string achievementID)
    {
        for (int achievementIndex = mCachedAchievementMetadata.Count - 1; achievementIndex > -1; achievementIndex--)
        {
            if (mCachedAchievementMetadata[achievementIndex].achievementId == achievementID)
            {
                return mCachedAchievementMetadata[achievementIndex];
            }
        }
        
        return null;
    }
	#endregion // PRIVATE
}
