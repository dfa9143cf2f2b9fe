/*
 * Builds the friend-challenges screen as a scrolling list of challenge rows and per-friend record
 * rows, and starts the scene change for whichever row button the player presses. If no social
 * network is connected at Start, a login prompt is shown instead. Otherwise the list is rebuilt
 * whenever the friend list updates or a refresh finishes. While the list is built, each row button
 * is stored in one of two maps that link the button object to its challenge or friend. Click
 * handlers look the sender up in those maps, fill `SessionData.friendChallengeData` and then move
 * to the last-chance or create-challenge scene.
 */
using System;
using System.IO;
using System.Collections.Generic;
using JsonFx.Json;
using Achievement;

public class FriendChallengesScreenContext : ScreenContext
{
	public enum ChallengeState
	{
		NewChallengeWaiting,
		Accepted,
		YouWon,
		YouDrew,
		YouLost,
		YouRejected
	}

	public enum ActionType
	{
		Challenge,
		View,
		Results,
		Rematch
	}

	public UnityEngine.GameObject	m_loginToFacebook				= null; 
	public UnityEngine.GameObject	m_loadingWidget					= null;

	public ScrollViewModule			m_informationContainer			= null;
	
	public UnityEngine.GameObject	m_challengeLabel				= null;
	public UnityEngine.GameObject	m_challengeInfoPrefab			= null;
	
	public UnityEngine.GameObject	m_recordsLabel					= null;
	public UnityEngine.GameObject	m_totalRecordInfoPrefab			= null;
	public UnityEngine.GameObject	m_recordInfoPrefab				= null;
	
	public UnityEngine.GameObject	m_noChallengesPrefab			= null;
	public UnityEngine.GameObject	m_inviteFriendsPrefab			= null;
	public UnityEngine.GameObject 	m_noRecordsPrefab				= null;
	
	public CooldownWidget			m_refreshButton					= null;

	/// <summary>
	/// Links each registered challenge-row button object to its challenge. `OnAcceptChallenge`,
	/// `OnRequestResults`, `OnReviewSent` and `OnRemoveChallenge` read it using the sender as the
	/// key.
	/// </summary>
	private Dictionary<UnityEngine.GameObject, ChallengeData>	m_challengeButtonToUserData		= new Dictionary<UnityEngine.GameObject, ChallengeData>();
	/// <summary>
	/// Links each record-row challenge button to its friend, so `OnRequestRematch` can find the
	/// friend to fill in as the opponent.
	/// </summary>
	private Dictionary<UnityEngine.GameObject, FRSOnlineUser>		m_recordButtonToUserData		= new Dictionary<UnityEngine.GameObject, FRSOnlineUser>();

	/// <summary>
	/// The refresh-button handlers are attached before the connection check, so a login from this
	/// screen's prompt leaves refresh working for this visit.
	/// </summary>
	public override void Start()
	{
		base.Start();

		// This flag is written on every Start, before the connection check, so it is set even when
		// the login prompt is shown.
		UnityEngine.PlayerPrefs.SetInt("dontUseDisplayGear", 1);

		m_refreshButton.OnAttemptInvoke 	+= OnRefreshAttempt;
		// A successful refresh, a failure, a cooldown failure and an expired pending refresh all
		// rebuild the list and hide the loading widget.
		m_refreshButton.OnSuccess			+= OnRefreshComplete;
		m_refreshButton.OnFail				+= OnRefreshComplete;
		m_refreshButton.OnFailCooldown		+= OnRefreshComplete;
		m_refreshButton.OnPendingExpired	+= OnRefreshComplete;

		// While no network is connected, the screen stops here and shows only the login prompt.
		// The list is then built later by `UpdateFriends` once the friend list arrives.
		if ( !Singleton<OnlineManager>.Instance.SocialNetworkConnected() )
		{
			m_loginToFacebook.SetActive(true);
			m_loadingWidget.SetActive(false);
			return;
		}
		else
		{
			m_loginToFacebook.SetActive(false);
		}

		if (Singleton<SwrveAnalyticsWrapper>.Exists)
		{
			Dictionary<string, string> payload = new Dictionary<string, string>();
			// The campaign progress is zero-padded to four digits, so progress 7 sends the event
			// name ending "Entry0007".
			Singleton<SwrveAnalyticsWrapper>.Instance.NamedEvent("Screen.Challenge.Entry" + Singleton<GameManager>.Instance.SavedData.CampaignData.myCampaignProgress.ToString("D4"), payload);
		}
	}

	protected override void transitionSceneEvent_OnPostTransitionScene()
	{
		base.transitionSceneEvent_OnPostTransitionScene();

		// These handlers are added on the post-transition event and removed on the pre-transition
		// event. Keeping the two in step stops the singleton from calling back into a screen that
		// has already been left.
		Singleton<OnlineManager>.Instance.socialNetworkLogin += OnSocialNetworkLogin;
		Singleton<OnlineManager>.Instance.loginSucceededEvent += ReadyToLoad;
		Singleton<OnlineManager>.Instance.FriendListUpdated += UpdateFriends;
	}

	protected override void transitionSceneEvent_OnPreTransitionScene()
	{
		base.transitionSceneEvent_OnPreTransitionScene();

		Singleton<OnlineManager>.Instance.socialNetworkLogin -= OnSocialNetworkLogin;
		Singleton<OnlineManager>.Instance.loginSucceededEvent -= ReadyToLoad;
		Singleton<OnlineManager>.Instance.FriendListUpdated -= UpdateFriends;
	}

	void OnRefreshAttempt()
	{
		// Clears the rows as soon as a refresh is attempted. This leaves only the loading widget
		// until `OnRefreshComplete` rebuilds the list.
		m_informationContainer.RemoveAll();
		m_loadingWidget.SetActive(true);
	}

	void OnRefreshComplete()
	{
		PopulateUIWithData();
		m_loadingWidget.SetActive(false);
	}

	/// <summary>
	/// Rebuilds the whole list from the cached friends and challenges. The order is: challenges
	/// label, then an invite prompt if there are no friends, then a row for each challenge or a "no
	/// challenges" placeholder. After that come the records label, then either a "no records"
	/// placeholder or a totals row followed by one row per rated friend.
	/// </summary>
	void PopulateUIWithData()
	{
		m_loadingWidget.SetActive(false);
		m_loginToFacebook.SetActive(false);

		bool hasFriends = FRSOnlineManager.FRSInstance.Friends.Count > 0;

		m_informationContainer.RemoveAll();
		
		if ( m_challengeLabel != null)
			m_informationContainer.AddItem( m_challengeLabel.gameObject );

		if ( !hasFriends )
		{
		    UnityEngine.GameObject invitePrompt = m_informationContainer.AddItem( m_inviteFriendsPrefab );
			ModuleContext module = invitePrompt.GetComponent<ModuleContext>();
			UIButtonMessage button = module.GetElement("BUTTON").GetComponent<UIButtonMessage>();
			// Points the invite prompt's button at this screen, so its message is handled here.
			button.target = gameObject;
		}
		
		if ( FRSOnlineManager.FRSInstance.FriendChallenges.Count > 0 )
		{
			foreach ( ChallengeData cd in FRSOnlineManager.FRSInstance.FriendChallenges )
			{
				ChallengeData.ChallengeState challengeState = cd.status;
				
				string otherSocialID = cd.otherSocialID;
				if (string.IsNullOrEmpty (otherSocialID)) {
					UnityEngine.Debug.Log ("There was a friend returned with NULL as a socialID");
					continue;
				}
				
				// The friend is looked up by the challenge's other social ID. Challenges whose
				// friend has a rating of zero or less are skipped and get no row.
				FRSOnlineUser user = (FRSOnlineUser)FRSOnlineManager.FRSInstance.Friends[otherSocialID];
				int gearRating = user.Rating;
				
				if ( gearRating <= 0 )
					continue;
				
				bool iMadeIt = System.Convert.ToBoolean(cd.madeByMe);
				FriendChallengesScreenContext.ActionType worldAction = iMadeIt ? FriendChallengesScreenContext.ActionType.View : FriendChallengesScreenContext.ActionType.Challenge;
				if ( challengeState == ChallengeData.ChallengeState.YouWon || 
				    	challengeState == ChallengeData.ChallengeState.YouLost ||
				    	challengeState == ChallengeData.ChallengeState.YouDrew )
				{
					worldAction = FriendChallengesScreenContext.ActionType.Results;
				}
				
				UnityEngine.GameObject toSet = AddChallengeEntry( user, challengeState, worldAction, gearRating, false );
				ModuleContext module = toSet.GetComponent<ModuleContext>();
				// All four button IDs are tried. Any that the row does not contain is logged and
				// skipped by `RegisterChallengeButton`.
				RegisterChallengeButton(module, "ACCEPT_BUTTON", 	cd);
				RegisterChallengeButton(module, "VIEW_BUTTON", 		cd);
				RegisterChallengeButton(module, "RESULTS_BUTTON", 	cd);
				RegisterChallengeButton(module, "REMOVE_BUTTON", 	cd);
			}
		}
		else
		{
		    m_informationContainer.AddItem( m_noChallengesPrefab );
		}
		
		if ( m_recordsLabel != null)
			m_informationContainer.AddItem( m_recordsLabel.gameObject );
		
		if ( !hasFriends )
		{
		    m_informationContainer.AddItem( m_noRecordsPrefab );
		}
		else
		{
			int totalWins		= 0;
			int totalLoses		= 0;
			int totalRaces		= 0;
			
			// The totals include every friend, even those with a rating of zero or less whose
			// record rows are skipped below. For example, friends at 3W/1L and 2W/4L give 5 wins,
			// 5 losses and 10 races.
			foreach( KeyValuePair<string,OnlineUser> kv in FRSOnlineManager.FRSInstance.Friends )
			{
				FRSOnlineUser user = (FRSOnlineUser)kv.Value;
				totalWins	= totalWins+user.Wins;
				totalLoses	= totalLoses+user.Losses;
				// This is recomputed on every pass, so after the loop it equals total wins plus
				// total losses.
				totalRaces	= totalLoses+totalWins;
			}
			
			AddTotalRecordInfo(totalWins, totalLoses, totalRaces);
			
			foreach( KeyValuePair<string,OnlineUser> kv in FRSOnlineManager.FRSInstance.Friends )
			{
				FRSOnlineUser user = (FRSOnlineUser)kv.Value;
				if ( user.Rating <= 0 )
					continue;
					
				// Friends for whom `HasReachedMaxInvites` is true get a locked row whose button
				// opens the max-invites popup.
				bool recordLocked = GameLogicFunctions.HasReachedMaxInvites(user);
				UnityEngine.GameObject record = AddRecordInfo(user, user.Wins, user.Losses, user.History, recordLocked);
				ModuleContext module = record.GetComponent<ModuleContext>();
				RegisterRecordButton(module, "CHALLENGE_BUTTON", user);
			}

			//Check for achievements updates
			int index = 1;
			// Checks `completedChallenges1`, `completedChallenges2` and so on until a lookup
			// returns null. Any instance whose count is below the total race count is granted the
			// shortfall; for example, a count of 7 against 10 races grants 3.
			Achievement.AchievementInstance instance = Singleton<AchievementManager>.Instance.GetAchievementInstance("completedChallenges" + index);
			while(instance!= null)
			{
				if(instance.instanceData.count < totalRaces)
				{
					Singleton<AchievementManager>.Instance.GrantAchievement(instance.description.name, totalRaces - instance.instanceData.count);
				}
				index++;
				instance = Singleton<AchievementManager>.Instance.GetAchievementInstance("completedChallenges" + index);
			}

		}

		// After layout, the container object is turned off and back on again.
		m_informationContainer.Reposition();
		m_informationContainer.gameObject.SetActive(false);
		m_informationContainer.gameObject.SetActive(true);
	}
	
	void RegisterChallengeButton(ModuleContext module, string buttonID, ChallengeData associatedData)
	{
		// A row without this element is logged and skipped, so rows that lack some of the buttons
		// still work.
		UnityEngine.GameObject buttonObject = module.GetElement(buttonID);
		if ( buttonObject == null )
		{
			UnityEngine.Debug.Log("There was no element found with the ID : " + buttonID);
			return;
		}
		
		// `Dictionary.Add` throws when the key is already present, so each button object can be
		// registered only once.
		m_challengeButtonToUserData.Add( buttonObject, associatedData );
		
		UIButtonMessage uiBM = buttonObject.GetComponent<UIButtonMessage>();
		// Sends the button's message to this screen. The handler then uses the sender to find the
		// challenge in `m_challengeButtonToUserData`.
		uiBM.target = gameObject;
	}
	
	void RegisterRecordButton(ModuleContext module, string buttonID, FRSOnlineUser associatedData)
	{
		UnityEngine.GameObject buttonObject = module.GetElement(buttonID);
		if ( buttonObject == null )
		{
			UnityEngine.Debug.Log("There was no element found with the ID : " + buttonID);
			return;
		}
		
		m_recordButtonToUserData.Add( buttonObject, associatedData );
		
		UIButtonMessage uiBM = buttonObject.GetComponent<UIButtonMessage>();
		uiBM.target = gameObject;
	}
	
	/// <summary>
	/// Adds one challenge row and sets its header, action button and status from the action type.
	/// Challenge becomes New with Accept, View becomes Waiting with View, and Results becomes Won,
	/// Lose or a draw header with Results. The rating is cleared first and then set to the given
	/// gear rating, and the remove button is wired to `OnRemoveChallenge`.
	/// </summary>
	UnityEngine.GameObject AddChallengeEntry( OnlineUser user, 
	                                          ChallengeData.ChallengeState state,
	                                          ActionType actionType, 
	                                          int gearRating,
	                                          bool isNew )
	{
		UnityEngine.GameObject entry = m_informationContainer.AddItem( m_challengeInfoPrefab );
		FriendChallengeModule module = entry.GetComponent<FriendChallengeModule>();
		module.SetAvatarPicture(user);
		module.SetName(user.username);
		module.SetRating(null);
		
		string headerID = string.Empty;
		bool isReadOnly = true;
		
		// These defaults apply to any action type the switch does not handle, such as Rematch:
		// Accept and Waiting, with an empty header.
		FriendChallengeModule.ActionButtonType abt = FriendChallengeModule.ActionButtonType.Accept;
		FriendChallengeModule.StatusType st = FriendChallengeModule.StatusType.Waiting;
		
		switch(actionType)
		{
		case FriendChallengesScreenContext.ActionType.Challenge:
			headerID 	= "new_challenge_id";
			abt 		= FriendChallengeModule.ActionButtonType.Accept;
			st 			= FriendChallengeModule.StatusType.New;
			break;

		case FriendChallengesScreenContext.ActionType.View:
			headerID	= "waiting..._id";
			abt 		= FriendChallengeModule.ActionButtonType.View;
			st 			= FriendChallengeModule.StatusType.Waiting;
			break;

		case FriendChallengesScreenContext.ActionType.Results:
			abt 		= FriendChallengeModule.ActionButtonType.Results;
			if ( state == ChallengeData.ChallengeState.YouWon )
			{
				headerID 	= "you_won_id";
				st 			= FriendChallengeModule.StatusType.Won;
			
			}
			else if ( state == ChallengeData.ChallengeState.YouLost )
			{
				headerID	= "you_lose_id";
				st 			= FriendChallengeModule.StatusType.Lose;
			}
			else 
			{
				// A status other than won or lost under Results shows the draw header, and `st`
				// keeps its default of Waiting.
				headerID	= "you_drew_id";
			
			}
			break;
		}
		
		module.SetHeader(headerID);
		module.SetActionButton(abt);
		module.SetStatus(st);
		module.SetRating(gearRating);
		
		if ( isReadOnly )
		{
			module.SetUpRemoveButton("OnRemoveChallenge", gameObject);
		}
		
		return entry;
	}
	
	void AddTotalRecordInfo(int totalWins, int totalLoses, int totalRaces )
	{
		// The totals row must contain `TOTAL_WINS`, `TOTAL_LOSES` and `TOTAL_RACE_COUNT` labels.
		UnityEngine.GameObject recordPrefab = m_informationContainer.AddItem( m_totalRecordInfoPrefab );
		ModuleContext module = recordPrefab.GetComponent<ModuleContext>();
		
		UILabel totalWinsLabel = module.GetElement<UILabel>("TOTAL_WINS");
		totalWinsLabel.text = totalWins.ToString();
		
		UILabel totalLosesLabel = module.GetElement<UILabel>("TOTAL_LOSES");
		totalLosesLabel.text = totalLoses.ToString();
		
		UILabel totalRacesLabel = module.GetElement<UILabel>("TOTAL_RACE_COUNT");
		totalRacesLabel.text = totalRaces.ToString();
	}
	
	UnityEngine.GameObject AddRecordInfo(FRSOnlineUser user, int wins, int loses, ulong streakValue, bool locked)
	{
		UnityEngine.GameObject record = m_informationContainer.AddItem( m_recordInfoPrefab );
		FriendRecordModule module = record.GetComponent<FriendRecordModule>();
		
        // Bit 0 of the history is the latest race (1 = win). Only the unbroken run of results
        // matching it is counted: 0b1011 gives W 2.
        bool wantWin = (streakValue & 1) == 1;
        int streak = 0;
        
        while (streakValue != 0)
        {
            bool isWin = (streakValue & 1) == 1;
            if (!(wantWin ^ isWin)) 
                ++streak;
            else
                break;
            streakValue >>= 1;

        }

        // A streak of 0, which includes a history of 0, shows "--". Otherwise the text is the
        // localized `w_id` or `l_id` string, a space and the count.
        string streakStr = streak==0 ? "--" : (wantWin?TalviNia.LocManager.Instance.GetLocString("w_id"):TalviNia.LocManager.Instance.GetLocString("l_id")) + " " + streak;
        module.SetName(user.username);
        module.SetAvatarPicture(user);
		module.SetWins(wins);
		module.SetLoses(loses);
		module.SetStreak( streakStr );
		module.SetRating(user.Rating);
		module.SetLocked(locked);
		
        // A locked row's button opens the max-invites popup instead of starting a rematch.
        if (locked)
        {
            module.SetupChallengeButton("ShowMaxInvitesPopup", gameObject);
        }
        else 
        {
            module.SetupChallengeButton("OnRequestRematch", gameObject);
        }
		
		return record;
	}
	
	void ReturnToPreviousScreen()
	{
		m_gameManager.TransitionScene("campaign_screen", false);
	}
	
	/// <summary>
	/// Needs a non-null, non-empty friend list from `OnlineManager`. Both challenge users are
	/// replaced with fresh `UserData` before moving to the create-challenge scene.
	/// </summary>
	void CreateChallenge()
	{
		if ( Singleton<OnlineManager>.Instance.Friends == null || (Singleton<OnlineManager>.Instance.Friends).Count == 0)
		{
			UnityEngine.Debug.Log("<!> You need friends!");
			return;
		}
		
		//Create a new user to challenge
	    m_gameManager.SessionData.friendChallengeData.user1 = new SessionData.FriendChallengeData.UserData();
		m_gameManager.SessionData.friendChallengeData.user2 = new SessionData.FriendChallengeData.UserData();

		m_gameManager.TransitionScene("create_challenge_screen", false);		
	}
	
	void EnterStoreScreen()
	{		
	}
	
	void OnAcceptChallenge(UnityEngine.GameObject sender)
	{
		// The sender must be a button registered in `m_challengeButtonToUserData`, and the
		// challenge ID is converted to int before it is sent.
		int challengeID = Convert.ToInt32( m_challengeButtonToUserData[sender].challengeID );
		FRSOnlineManager.FRSInstance.AcceptChallenge(challengeID, AcceptChallengeCallback);
	}
	
	void AcceptChallengeCallback( object response, int error )
	{
		// On a non-zero error or a null response, the callback logs the problem and stays on this
		// screen.
		if ( error != 0 || response == null )
		{
			UnityEngine.Debug.LogError("There was an error in the response : AcceptChallengeCallback");
			return;
		}

		// The response is read as an object array whose first element is the challenge dictionary.
		// The keys `OtherSocialID`, `ChallengeGear`, `ChallengeTime`, `Ghost`, `ChallengeID`,
		// `ChallengeDetails` and `MatchGear` are read from it.
		object[] retVal = response as object[];
		Dictionary<string, object> dict 		= retVal[0] as Dictionary<string, object>;

		FRSOnlineUser user1 = (FRSOnlineUser)Singleton<OnlineManager>.Instance.User;
		m_gameManager.SessionData.friendChallengeData.user1.user 	= (FRSOnlineUser)Singleton<OnlineManager>.Instance.User;
		m_gameManager.SessionData.friendChallengeData.user1.rating 	= user1.Rating;
		// The accepting player's time is left null because they have not raced yet, while the
		// challenger's time comes from the response.
		m_gameManager.SessionData.friendChallengeData.user1.time 	= null;
		
		FRSOnlineUser user2 = FRSOnlineManager.FRSInstance.Friends[Convert.ToString(dict["OtherSocialID"])] as FRSOnlineUser;
		m_gameManager.SessionData.friendChallengeData.user2.user 	= user2;
		m_gameManager.SessionData.friendChallengeData.user2.rating 	= Convert.ToInt32(dict["ChallengeGear"]);
		m_gameManager.SessionData.friendChallengeData.user2.time 	= Convert.ToSingle(dict["ChallengeTime"]);
		
		m_gameManager.SessionData.friendChallengeData.ghostData		= Convert.ToString(dict["Ghost"]);
		m_gameManager.SessionData.friendChallengeData.challengeID	= Convert.ToInt32(dict["ChallengeID"]);

		string challengeDetailsJson = Convert.ToString(dict["ChallengeDetails"]);
		int trackID = 0;

		try
		{
			JsonFx.Json.JsonReader reader = new JsonFx.Json.JsonReader( new StringReader(challengeDetailsJson) );
			Dictionary<string,object> json = reader.Deserialize() as Dictionary<string,object>;

			// If the details JSON fails to parse or has no `ChallengeTrackID`, the error is logged
			// and the track ID stays 0.
			trackID = Convert.ToInt32( json["ChallengeTrackID"] );
		}
		catch( System.Exception e)
		{
			UnityEngine.Debug.Log("Error while deserializing challenge details json : " + e.ToString() );
		}

		m_gameManager.SessionData.friendChallengeData.trackSelected	= Rules.RulesManager.Instance().GetByID<Rules.ChallengeTracks.TrackData>(trackID);
		// Match gear is true only when `MatchGear` converts to exactly 1.
		m_gameManager.SessionData.friendChallengeData.matchGear		= (Convert.ToInt32(dict["MatchGear"]) == 1);
		m_gameManager.SessionData.friendChallengeData.screenContext = LastChanceScreenContext.Context.Accepted;
		m_gameManager.TransitionScene("last_chance_screen", false);
	}
	
	void OnRequestResults(UnityEngine.GameObject sender)
	{
		ChallengeData challengeData 	= m_challengeButtonToUserData[sender];
		FRSOnlineUser user1 				= (FRSOnlineUser)Singleton<OnlineManager>.Instance.User;
		FRSOnlineUser user2 				= (FRSOnlineUser)FRSOnlineManager.FRSInstance.Friends[challengeData.otherSocialID];
		
		bool		  madeChallenge			= challengeData.madeByMe;
		
		//Set The Challenge Times correctly between user1 and user2
		float user1Time 					= madeChallenge?challengeData.challengeTime:challengeData.raceTime;
		float user2Time 					= madeChallenge?challengeData.raceTime:challengeData.challengeTime;
		
		int user1Gear						= madeChallenge?challengeData.challengeGear:challengeData.raceGear;
		int user2Gear						= madeChallenge?challengeData.raceGear:challengeData.challengeGear;
		
		m_gameManager.SessionData.friendChallengeData.user1.user 			= user1;
		m_gameManager.SessionData.friendChallengeData.user1.rating 			= user1Gear;
		m_gameManager.SessionData.friendChallengeData.user1.time 			= user1Time;
		
		m_gameManager.SessionData.friendChallengeData.user2.user 			= user2;
		m_gameManager.SessionData.friendChallengeData.user2.rating 			= user2Gear;
		m_gameManager.SessionData.friendChallengeData.user2.time 			= user2Time;
		
		m_gameManager.SessionData.friendChallengeData.challengeID			= challengeData.challengeID;
		m_gameManager.SessionData.friendChallengeData.trackSelected			= Rules.RulesManager.Instance().GetByID<Rules.ChallengeTracks.TrackData>(challengeData.challengeTrackID);
		m_gameManager.SessionData.friendChallengeData.matchGear				= challengeData.matchedGear;
		
		// Only a win or a loss sets `winnerResults`. Any other status leaves whatever value was
		// already stored in the session data.
		switch ( challengeData.status )
		{
		case ChallengeData.ChallengeState.YouWon:
			m_gameManager.SessionData.friendChallengeData.winnerResults 	= user1;
			break;
		case ChallengeData.ChallengeState.YouLost:
			m_gameManager.SessionData.friendChallengeData.winnerResults 	= user2;
			break;
		default:
			break;
		}

		m_gameManager.SessionData.friendChallengeData.claimReward			= challengeData.claimed;
		m_gameManager.SessionData.friendChallengeData.screenContext 		= LastChanceScreenContext.Context.Results;
		m_gameManager.TransitionScene("last_chance_screen", false);	
	}
	
	/// <summary>
	/// Opens my own pending challenge in the Sent context. The friend's rating is set to 0 and
	/// their time to null, since only my challenge run exists.
	/// </summary>
	void OnReviewSent(UnityEngine.GameObject sender)
	{
		ChallengeData challengeData = m_challengeButtonToUserData[sender];
		
		m_gameManager.SessionData.friendChallengeData.user1.user 			= (FRSOnlineUser)Singleton<OnlineManager>.Instance.User;
		m_gameManager.SessionData.friendChallengeData.user1.rating 			= challengeData.challengeGear;
		m_gameManager.SessionData.friendChallengeData.user1.time 			= challengeData.challengeTime;
		
		m_gameManager.SessionData.friendChallengeData.user2.user 			= (FRSOnlineUser)FRSOnlineManager.FRSInstance.Friends[challengeData.otherSocialID];
		m_gameManager.SessionData.friendChallengeData.user2.rating 			= 0;
		m_gameManager.SessionData.friendChallengeData.user2.time 			= null;
		
		m_gameManager.SessionData.friendChallengeData.challengeID			= challengeData.challengeID;
		m_gameManager.SessionData.friendChallengeData.trackSelected			= Rules.RulesManager.Instance().GetByID<Rules.ChallengeTracks.TrackData>(challengeData.challengeTrackID);
		m_gameManager.SessionData.friendChallengeData.matchGear				= challengeData.matchedGear;
		m_gameManager.SessionData.friendChallengeData.screenContext 		= LastChanceScreenContext.Context.Sent;
		m_gameManager.TransitionScene("last_chance_screen", false);	
	}
	
	void OnRequestRematch(UnityEngine.GameObject sender)
	{
		// Sets only the `user2` fields and leaves the rest of `friendChallengeData` as it is
		// before moving to the create-challenge scene.
		FRSOnlineUser user			= m_recordButtonToUserData[sender];

		m_gameManager.SessionData.friendChallengeData.user2.user 			= user;
		m_gameManager.SessionData.friendChallengeData.user2.rating 			= 0;
		m_gameManager.SessionData.friendChallengeData.user2.time 			= null;
		
		m_gameManager.TransitionScene("create_challenge_screen", false);
	}
	
	void OnRemoveChallenge(UnityEngine.GameObject sender)
	{
		ChallengeData challengeData = m_challengeButtonToUserData[sender];
		
		int challengeID = Convert.ToInt32(challengeData.challengeID);
		ChallengeData.ChallengeState cState = challengeData.status;
		
		if ( cState == ChallengeData.ChallengeState.NewChallengeWaiting )
		{
			// `Convert.ToInt32` turns true into 1 and false into 0.
			bool meChallenged = Convert.ToInt32(challengeData.madeByMe) == 1;
			if(meChallenged)
			{
				FRSOnlineManager.FRSInstance.WithdrawChallenge(challengeID);
			}
			else
			{
				FRSOnlineManager.FRSInstance.RejectChallenge(challengeID, challengeData.otherSocialID);
			}
		}
		else
		{
			FRSOnlineManager.FRSInstance.ClearChallenge(challengeID);
		}
		
		//sender is the button on the actual prefab
		UnityEngine.GameObject itemToRemove = sender.transform.parent.parent.gameObject;
		m_informationContainer.RemoveItem( itemToRemove );
		UnityEngine.GameObject.DestroyImmediate(itemToRemove);
		m_informationContainer.Reposition();
		m_informationContainer.gameObject.SetActive(false);
		m_informationContainer.gameObject.SetActive(true);
	}
	
	void InviteFriends( UnityEngine.GameObject sender )
	{
		UnityEngine.Debug.Log("TODO : InviteFriends");
	}
	
	void LoginToFacebook()
	{
		m_loadingWidget.SetActive(true);
		m_loginToFacebook.SetActive(false);
		
		// Stores 0 under `Logout` before starting a Facebook login. The loading widget then stays
		// visible until `ReadyToLoad` or a friend-list update changes the screen.
		UnityEngine.PlayerPrefs.SetInt("Logout", 0);
		Singleton<OnlineManager>.Instance.Login(typeof(FacebookSN));
	}

	void OnSocialNetworkLogin(string identifier, bool success)
	{
		if(!success)
		{
			UnityEngine.Debug.LogError("Was not able to login to : " + identifier);
		}

	}
	
	/// <summary>
	/// Runs when the login succeeds. If the service is still not ONLINE, the login prompt comes
	/// back; otherwise the list is left for `UpdateFriends` to build when `FriendListUpdated`
	/// fires.
	/// </summary>
	void ReadyToLoad(object response, int error)
	{
		if ( FRSOnlineManager.FRSInstance.State != SocialWrapper.OnlineState.ONLINE )
		{
			m_loadingWidget.SetActive(false);
			m_loginToFacebook.SetActive(true);
		}
	}
	
	public void UpdateFriends()
	{
		PopulateUIWithData();
	}

	/// <summary>
	/// Wired by `AddRecordInfo` to the challenge button of locked record rows.
	/// </summary>
	void ShowMaxInvitesPopup()
	{
		TalviNia.PopupManager.PopupInfo info = new TalviNia.PopupManager.PopupInfo("maxed_challenges", 
		                                                                             string.Empty, 
		                                                                             string.Empty, 
		                                                                             string.Empty, 
		                                                                             100,	
		                                                                             100, 
		                                                                             false,	
		                                                                             false, 
		                                                                             false, 
		                                                                             -1.0f, 
		                                                                             -1.0f, 
		                                                                             string.Empty, 
		                                                                             "loc_id", 
		                                                                             TalviNia.PopupManager.ButtonsEnabled.CLOSE,
		                                                                             null,
		                                                                             null);
		TalviNia.PopupManager.Instance.RequestPopup(info);
	}

}
