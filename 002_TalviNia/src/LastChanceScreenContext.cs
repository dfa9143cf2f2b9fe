/*
 * Drives the friend-challenge summary screen in one of four modes (Sent, Accepted, Created,
 * Results), read from the session's friendChallengeData.screenContext. Start caches that data,
 * puts a Challenge race setup in the session, fills both player panels and rolls the track's loot
 * for the prize. It then hides every mode's object group and shows the group for the current mode,
 * along with that mode's side effects. The action handlers later fill the same race setup and
 * either load the race scene or return to the challenge list, while Update polls the session for a
 * failed send.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Security.Cryptography;
using JsonFx.Json;
using Utilities;
using TalviNia;
using Rules;

public class LastChanceScreenContext : ScreenContext
{
	/// <summary>
	/// Screen modes; None reaches the default branch in Start, which logs an error and leaves every
	/// mode group hidden.
	/// </summary>
	public enum Context
	{
		None,
		Sent,
		Accepted,
		Created,
		Results
	}
	

	public PrizeModule					m_prizeModule								= null;

	public GameObject					m_winnerGameObject							= null;
	public UILabel						m_winnerLabel								= null;
	public UILabel						m_titleScreenLabel							= null;
	public LastChancePlayerProfileModule
										m_player1Profile							= null;
	public LastChancePlayerProfileModule
										m_player2Profile							= null;
	public LocaliseLabel				m_trackTitleLabel							= null;
	
	public LastChanceRatingsModule		m_ratingsModule								= null;
	
	/// <summary>
	/// Objects shown per mode; Start hides all four groups before enabling one, so an object listed
	/// in several groups is active whenever any of those is the current mode.
	/// </summary>
	public GameObject[]					m_sentContext								= new GameObject[]{};
	public GameObject[]					m_acceptedContext							= new GameObject[]{};
	public GameObject[]					m_createdContext							= new GameObject[]{};
	public GameObject[]					m_resultsContext							= new GameObject[]{};
	
	/// <summary>
	/// Reference to the session's friendChallengeData taken in Start; the handlers read the mode
	/// and both users from it.
	/// </summary>
	private SessionData.FriendChallengeData
										m_cachedData								= null;
	
	private SessionData.RaceSetupData m_raceSetupData;
	private GameObject					m_user1Model								=null;
	private GameObject					m_user2Model								=null;
	
	public ModuleContext				m_rematchButton								= null;
	public UIToggleButton				m_waxButton									= null;
	
	public override void Start()
	{
		base.Start();
		
		m_cachedData = m_gameManager.SessionData.friendChallengeData;
		
		//Setup Data to be able to launch into a race/race against your friend.
		m_raceSetupData = new SessionData.RaceSetupData();
		m_raceSetupData.type = SessionData.RaceSetupData.RaceType.Challenge;
		
		// Placed in the session before any handler runs; ActionButtonPressed, AcceptRace and
		// CreateRace fill in m_raceSetupData later.
		Singleton<GameManager>.Instance.SessionData.raceSetupData = m_raceSetupData;
		
		//User 1
		
		BaseUserModuleSetup(m_player1Profile, m_gameManager.SessionData.friendChallengeData.user1.rating, m_gameManager.SessionData.friendChallengeData.user2.user.Wins, m_gameManager.SessionData.friendChallengeData.user1, m_user1Model);
		
		//User 2
		
		BaseUserModuleSetup(m_player2Profile, m_gameManager.SessionData.friendChallengeData.user2.rating, m_gameManager.SessionData.friendChallengeData.user2.user.Losses, m_gameManager.SessionData.friendChallengeData.user2, m_user2Model);
		
		// Once user2 has reached the invite limit, the rematch button shows as locked and opens
		// the max-invites popup instead.
		EnableRematchButton(!GameLogicFunctions.HasReachedMaxInvites( m_gameManager.SessionData.friendChallengeData.user2.user ) );
		
		m_trackTitleLabel.locID = m_cachedData.trackSelected.locNameID;
		m_trackTitleLabel.DoLocaliseLabel();
		
		
		m_winnerGameObject.SetActive(false);
		
		// Rolls the track's loot rule once; the first reward of the first result sets the prize
		// icon and amount, and the Results branch grants that same reward list.
		Rules.Loot lootCampaignNew = Rules.RulesManager.Instance().GetByName<Rules.Loot>(m_cachedData.trackSelected.lootID, true);
		List<string> lootItems;
		List<ComplexLootResult> res;
		lootCampaignNew.Execute(0, null, out lootItems, out res);
		
		KeyValue res0 = res[0].rewards[0];
		
		m_prizeModule.ChangeSprite(res0.key);
		m_prizeModule.SetValue( Convert.ToInt32(res0.value) );

		// Loaded while the module is still unlocked, so the stored matchGear is applied; it is
		// then locked, and only the Created mode unlocks it.
		m_ratingsModule.SetMatchRatings( m_cachedData.matchGear );
		m_ratingsModule.EnableToggle(false);
		
		foreach(GameObject obj in m_acceptedContext)
		{
			obj.SetActive( false );
		}
		
		foreach(GameObject obj in m_createdContext)
		{
			obj.SetActive( false );
		}
		
		foreach(GameObject obj in m_resultsContext)
		{
			obj.SetActive( false );
		}
		
		foreach(GameObject obj in m_sentContext)
		{
			obj.SetActive( false );
		}
		
		switch( m_cachedData.screenContext )
		{
			case Context.Sent:
				FireScreenEvent("challenged_friend");
				// When user2's Wins and Losses sum to 0 (e.g. 0 and 0), a second event follows the
				// general one.
				if(m_cachedData.user2.user.Wins + m_cachedData.user2.user.Losses == 0)
				{
					FireScreenEvent("challenged_unique_friend");
				}
				
				NGUIHelperFunctions.SetLabelLocID(m_titleScreenLabel, 	"challenge_sent_id", NGUIHelper.TextCaseFormat.Normal);
				
				foreach(GameObject obj in m_sentContext)
				{
					obj.SetActive( true );
				}
				
				break;
				
			case Context.Accepted:
				NGUIHelperFunctions.SetLabelLocID(m_titleScreenLabel, 	"challenge_accepted_id", NGUIHelper.TextCaseFormat.Normal);
				
				foreach(GameObject obj in m_acceptedContext)
				{
					obj.SetActive( true );
				}
				
				// With matched gear, the player's equipment is replaced by the ghost's; ghostData
				// must be a JSON object holding saveObject.GhostGear as a string array.
				if( m_cachedData.matchGear )
				{
					try
					{
						string ghostObj = m_cachedData.ghostData;
						
						var readr = new JsonReader( new StringReader( ghostObj ) );
						
						Dictionary<string, object> rJson = readr.Deserialize() as Dictionary<string, object>;
						// A non-object root skips the swap silently; bad JSON or a missing key
						// throws before ClearEquipment, so it is only logged and the current gear
						// stays.
						if( rJson != null )
						{
							
							Dictionary<string, object> saveObject 	= rJson["saveObject"] as Dictionary<string, object>;
							
							string[] 				ghostGear 		= saveObject["GhostGear"] as string[];
							
				    		WargearManager manager = Singleton<GameManager>.Instance.SessionData.InventoryPlayerObject.GetComponent<WargearManager>();
				    		manager.ClearEquipment();
							manager.EquipWargear(ghostGear);
						}
					}
					catch (Exception e)
					{
						Debug.LogError( "There was a problem deserializing ghost " + e.ToString() );
					}
				}
				
				break;
			
			case Context.Created:
				NGUIHelperFunctions.SetLabelLocID(m_titleScreenLabel, 	"challenge_created_id", NGUIHelper.TextCaseFormat.Normal);
				
				foreach(GameObject obj in m_createdContext)
				{
					obj.SetActive( true );
				}
				
				// This runs while the module is still locked from Start, so m_matchRatings keeps
				// the loaded matchGear and only the check mark is redrawn; EnableToggle(true) then
				// lets the player change it.
				m_ratingsModule.TurnOffMatchRatings();
				m_ratingsModule.EnableToggle( true );
			
				break;
			
			case Context.Results:
				NGUIHelperFunctions.SetLabelLocID(m_titleScreenLabel, 	"challenge_results_id", NGUIHelper.TextCaseFormat.Normal);
				
				foreach(GameObject obj in m_resultsContext)
				{
					obj.SetActive( true );
				}
				
				// Null means no winner is known: the panel stays hidden, but the winner data and
				// ghost data are still cleared below.
				FRSOnlineUser onlineUser = m_cachedData.winnerResults;
				
				if( onlineUser != null )
				{
					m_winnerGameObject.SetActive(true);
					m_winnerLabel.text = onlineUser.username;
				
	                // The claimReward flag is set before the server request, so a later Start with
	                // the flag still true skips the claim; the branch also needs the logged-in
	                // user to be the winner. Currency is granted locally right away, not in
	                // ClaimRewardResponseCallback.
	                if( m_gameManager.SessionData.friendChallengeData.claimReward == false && Singleton<OnlineManager>.Instance.User == onlineUser)
	                {
	                	Singleton<GameManager>.Instance.SessionData.friendChallengeData.claimReward = true;
			                
		                FRSOnlineManager.FRSInstance.ClaimReward(m_gameManager.SessionData.friendChallengeData.challengeID, ClaimRewardResponseCallback);
	
		                GameLogicFunctions.GiveCurrency(res[0].rewards);
		                ModuleContext.GetModule< PlayerBarModule >("PlayerBar").RefreshPlayerStats();
						FireScreenEvent("won_challenge");
	                }
                }
                
                // Both are cleared after use, so later reads of the session find no winner and no
                // ghost data.
                m_cachedData.winnerResults = null;
				
				Singleton<GameManager>.Instance.SessionData.friendChallengeData.ghostData = string.Empty;
				break;
			
			default:
				Debug.LogError("<!> Context for this screen was not set!");
				break;
		}
		
		
        ModuleContext.GetModule<BoostButtonModule>("BoostButton").RefreshButton();
        
        // Wax is turned off when the boost count under key "w" is 0 or below; the OnEnable handler
        // reapplies this check each time the toggle is switched on.
        if (m_waxButton.gameObject.activeInHierarchy && m_gameManager.SavedData.PersistentPlayerData.boosts["w"].Num <= 0)
        {
        	m_waxButton.SetEnabled(false);
        }
        
        m_waxButton.OnEnable += SetWaxOnCallback;
	}
	
	private void ClaimRewardResponseCallback(object response, int error)
	{
        // Only error code 1 is logged; any other code passes silently, and the reward was already
        // granted in Start.
        if(error == 1)
        {
        	Debug.Log("There was an error while claiming reward");
        }
	}
	
	public void Update()
	{
		// Polled every frame; clearing the flag first makes the challengeSentFailed popup appear
		// once per reported error.
		if( m_gameManager.SessionData.friendChallengeData.errorSending == true ) //Detect a error sending the challenge
		{
			m_gameManager.SessionData.friendChallengeData.errorSending = false;
			
			Debug.Log("There was an error sending challenge");
			Rules.Popup popup = Rules.RulesManager.Instance().GetByName<Rules.Popup>("challengeSentFailed", true);
			popup.Execute();
		}
	}
	
	private void ChallengeResponseCallback(object response, int error)
	{
        if(error == 1)
        {
        	Debug.Log("There was an error while challenging friend");
        }
	}

	/// <summary>
	/// Fills one profile panel by element name (WINS, TIME, AVATAR, USER_NAME, WAX). When a
	/// character model is given, it is placed at the panel's MODEL_TRANSFORM and shown only if the
	/// user has gear.
	/// </summary>
	private void BaseUserModuleSetup( LastChancePlayerProfileModule module, int rating, int wins, SessionData.FriendChallengeData.UserData userData, GameObject characterModel )
	{
		module.GetElement< UILabel >("WINS").text = wins.ToString();
		
		string time = "???";
		
		// Time shows ??? when absent, the localized dnf_id text when it equals MAX_FLOAT_VALUE
		// exactly, and otherwise the string TimeHelper formats from the value.
		if( userData.time != null )
		{
			if( float.Equals(userData.time.Value, GameConst.FriendChallenge.MAX_FLOAT_VALUE ) )
			{
				time = LocManager.Instance.GetLocString("dnf_id");
			}
			else
			{
				int days, hours, minutes;
				int seconds = 0;
			    
				TimeHelper.GetTimeFormat( userData.time.Value, out days, out hours, out minutes, out seconds, out time, new System.Text.StringBuilder(12) );
			}
		}
		
		module.GetElement< UILabel >("TIME").text = time;
		
		userData.user.GetPicture( module.GetElement< UITexture >("AVATAR") );
		
		module.GetElement< UILabel >("USER_NAME").text = userData.user.username;
		
		module.GetElement( "WAX" ).SetActive( userData.usedWax );
		
		if( characterModel != null )
		{
			GameObject modelPosition = module.GetElement("MODEL_TRANSFORM");
			
			characterModel.SetActive( false );
			characterModel.transform.position	= modelPosition.transform.position;
			characterModel.transform.rotation	= modelPosition.transform.rotation;
			
			if( userData.gear != null )
			{
				characterModel.SetActive( true );
				GameLogicFunctions.EquipPlayerObject( characterModel, userData.gear, true );
			}
		}
	}
	
	public void RematchButtonPressed()
	{
		if( FRSOnlineManager.FRSInstance.Friends.Count == 0 )
		{
			Debug.Log("<!> YOU HAVE NO FRIENDS");
		}
		else
		{
        	m_gameManager.TransitionScene("create_challenge_screen");
        }
	}
	
	public void ActionButtonPressed()
	{
		// The mode decides the action: Accepted races against user2's time with the ghost, Created
		// races alone and sets sendChallenge, Results and Sent go back to friend_challenges, and
		// None does nothing.
		switch(m_cachedData.screenContext)
		{
			case Context.Accepted:
			
				m_raceSetupData.targetGoal.mission = null;
				m_raceSetupData.targetGoal.opponent = m_cachedData.user2.user;
				m_raceSetupData.targetGoal.goalValue = m_cachedData.user2.time.GetValueOrDefault();
				// Wax is used when the toggle is on; Start turns the toggle off when no wax boosts
				// remain. A missing opponent time gives a goal of 0.
				m_raceSetupData.usingWax = m_waxButton.IsEnabled();
				m_raceSetupData.enableGhost = true;
				m_raceSetupData.ghostID = null;
				
				m_gameManager.SessionData.SetCharacterData("main_player", "userCharacter");
				Singleton<GameManager>.Instance.SessionData.SetCharacterData("ghost", "ghostCharacter");
				
				m_gameManager.SessionData.sceneDefinitionName 		= m_gameManager.SessionData.friendChallengeData.trackSelected.scene;
				
				// Both race paths switch the transition to a manual enter trigger before loading
				// prototype_level; AcceptRace and CreateRace do not.
				m_gameManager.TransitionWipe.GetComponent< TransitionMonitor >().UseManualStartEnterTrigger();
				m_gameManager.TransitionScene("prototype_level");
			
				break;
			
			case Context.Created:
				
				// Unlike Accepted, no opponent or goal value is set, and any ghost character entry
				// is removed.
				m_raceSetupData.targetGoal.mission = null;
				m_raceSetupData.usingWax = m_waxButton.IsEnabled();
				m_raceSetupData.enableGhost = false;
				m_raceSetupData.ghostID = null;
				
				m_gameManager.SessionData.SetCharacterData("main_player", "userCharacter");
				m_gameManager.SessionData.characterData.Remove("ghost" );
				
				m_gameManager.SessionData.friendChallengeData.sendChallenge = true;
				
				m_gameManager.SessionData.sceneDefinitionName 		= m_gameManager.SessionData.friendChallengeData.trackSelected.scene;
				
				m_gameManager.TransitionWipe.GetComponent< TransitionMonitor >().UseManualStartEnterTrigger();
				m_gameManager.TransitionScene("prototype_level");
			
				break;
			
			case Context.Results:
			
				m_gameManager.TransitionScene("friend_challenges");
			
				break;
				
			case Context.Sent:
			
				m_gameManager.TransitionScene("friend_challenges");
			
				break;
		}
	}
	
	/// <summary>
	/// Same setup as the Accepted branch of ActionButtonPressed, except that it sets missionType to
	/// Other instead of clearing mission, sends a Swrve event named after the track scene with the
	/// matchGear flag, and skips the manual enter trigger.
	/// </summary>
	private void AcceptRace()
	{
		m_raceSetupData.targetGoal.missionType = GameConst.Enums.MissionTypes.Other;
        m_raceSetupData.targetGoal.opponent = m_gameManager.SessionData.friendChallengeData.user2.user;

        m_raceSetupData.targetGoal.goalValue = m_gameManager.SessionData.friendChallengeData.user2.time.GetValueOrDefault();
        m_raceSetupData.usingWax = m_waxButton.IsEnabled();
        m_raceSetupData.enableGhost = true;
        m_raceSetupData.ghostID = null;
        
        m_gameManager.SessionData.SetCharacterData("main_player", "userCharacter");
        Singleton<GameManager>.Instance.SessionData.SetCharacterData("ghost", "ghostCharacter");
        
        m_gameManager.SessionData.sceneDefinitionName = m_gameManager.SessionData.friendChallengeData.trackSelected.scene;
        
        Dictionary<string, string> payload = new Dictionary<string, string>();
		payload.Add("matchGear", m_gameManager.SessionData.friendChallengeData.matchGear.ToString());
		// E.g. a track scene "slope1" sends Challange.slope1.Accepted, with matchGear set to
		// "True" or "False".
		Singleton<SwrveAnalyticsWrapper>.Instance.NamedEvent("Challange." + m_gameManager.SessionData.friendChallengeData.trackSelected.scene + ".Accepted", payload);
        
        m_gameManager.TransitionScene("prototype_level");
	}
	
	/// <summary>
	/// Mirrors the Created branch of ActionButtonPressed plus a Swrve Created event, and likewise
	/// leaves the manual enter trigger unset.
	/// </summary>
	private void CreateRace()
	{
		m_raceSetupData.targetGoal.mission = null;
        m_raceSetupData.usingWax = m_waxButton.IsEnabled();
        m_raceSetupData.enableGhost = false;
        m_raceSetupData.ghostID = null;
        
        m_gameManager.SessionData.SetCharacterData("main_player", "userCharacter");
        m_gameManager.SessionData.characterData.Remove("ghost" );
        
        m_gameManager.SessionData.friendChallengeData.sendChallenge = true;
		
		m_gameManager.SessionData.sceneDefinitionName 		= m_gameManager.SessionData.friendChallengeData.trackSelected.scene;
		
        Dictionary<string, string> payload = new Dictionary<string, string>();
		payload.Add("matchGear", m_gameManager.SessionData.friendChallengeData.matchGear.ToString());
		Singleton<SwrveAnalyticsWrapper>.Instance.NamedEvent("Challange." + m_gameManager.SessionData.friendChallengeData.trackSelected.scene + ".Created", payload);
		
		m_gameManager.TransitionScene("prototype_level");

	}
	
	private void Next()
	{
		m_gameManager.TransitionScene("friend_challenges");
	}
	
	private void ToggleMatchRating(GameObject sender)
	{
		m_ratingsModule.ToggleMatchRatings();
	}
	
	/// <summary>
	/// The image swap happens only while the button is active in the hierarchy, but the
	/// UIButtonMessage function name is always switched, so a locked button calls
	/// ShowMaxInvitesPopup instead of RematchButtonPressed.
	/// </summary>
	private void EnableRematchButton( bool enable )
	{
		if( m_rematchButton.gameObject.activeInHierarchy )
		{
			m_rematchButton.GetElement("IMAGE").SetActive(enable);
			m_rematchButton.GetElement("LOCKED_IMAGE").SetActive(!enable);
		}
		
		m_rematchButton.gameObject.GetComponent< UIButtonMessage >().functionName = enable ? "RematchButtonPressed" : "ShowMaxInvitesPopup";
	}
	
	private void ShowMaxInvitesPopup()
	{
		PopupManager.PopupInfo message = new PopupManager.PopupInfo("maxed_challenges");
		
		PopupManager.Instance.RequestPopup( message );
	}

	/// <summary>
	/// Runs on each OnEnable of the wax toggle and turns it back off while no "w" boosts remain.
	/// </summary>
	private void SetWaxOnCallback(UIToggleButton button)
	{
		if( m_gameManager.SavedData.PersistentPlayerData.boosts["w"].Num <= 0)
		{
			m_waxButton.SetEnabled(false);
		}
	}
}
