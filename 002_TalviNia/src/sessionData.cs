/*
 * Holds per-session state shared across screens: the chosen campaign, node and mission, race setup
 * and results, per-screen setup objects, friend-challenge data, cooldowns and a hidden
 * inventory-preview character. Initialize spawns that character, which is equipped from
 * GameManager's SavedData, so saved data must be loaded first. InitializeGameSideNotifications
 * registers three callbacks with the notification manager: one builds the local notifications to
 * schedule, one reads stored notification IDs from a pipe-separated string in player data, and one
 * writes them back and saves player data without raising its save number.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Rules;
using Utilities;

public class SessionData
{
	/// <summary>
	/// Filled through SetCharacterData, where a later value for the same key replaces the earlier
	/// one.
	/// </summary>
	public Hashtable characterData = new Hashtable();
	
	//so we can quit back to the scene we were at
	public string currentSceneName = string.Empty;
	
	/// <summary>
	/// SavedData.InitializeLevelResults reads this to pick which campaign's node results to load.
	/// </summary>
	public string selectedCampaign = "ForgeWorld";
	
	public string sceneDefinitionName = null;
	
	public CampaignScrollPosition campaignScrollHelper = new CampaignScrollPosition();
	
	public int currentNodeID = -1;
	
	public bool DEBUG_LoopLevel = false;
	
	public float targetRecord = 0.0f;

	public class Cooldowns
	{
		public DateTime campaignRefreshCooldown;
	}
	
	public Campaign currentCampaign;
	
	public Node currentNode;
	
	public Mission currentMission;
	
	public int swrveLastCampaignLevelSent = 0;
	
	/// <summary>
	/// completedMissions and newCompletedMissions start null, while both ID lists start empty.
	/// </summary>
	public class RaceResultsData
	{		
		public float levelTime;
		
		public float levelBestTime;
		
		public List<int> completedRaceIDs = new List<int>();
		
		public List<int> newCompletedRaceIDs = new List<int>();
		
		public float levelSkillAverage;
		
		public LevelEventStats startStats;
		
		public LevelEventStats jumpStats;
		
		public LevelEventStats turnStats;
		
		public LevelEventStats proJumpStats;
		
		public LevelEventStats allObstacleStats;
		
		public List<Rules.Mission> completedMissions;
		
		public List<Rules.Mission> newCompletedMissions;
		
		public Rules.Mission bonusMission;
		
		public bool defeatedGhost;
		
		public bool win;
		
		public bool newMissionAchieved;
		
		public bool error = false;
		
		public bool setBestTime;
		
		public bool setBestSkill;
		
		public GhostCreator ghostForResult;
	}
	
	public class RaceSetupData
	{
		public enum RaceType
		{
			NoneSelected,
			Campaign,
			Challenge
		}
		//transient data, it does not carry over from vs screen 2 race pages
		
		public RaceType type;
		
		public TargetGoal targetGoal = new TargetGoal();
		
		public string ghostID = null;
		
		public bool enableGhost = true;
		
		public bool usingWax = false;
		
		public bool usingUllr = false;
		
		public bool usingRestart = false;
	
		/// <summary>
		/// Starts with no mission, missionType noneSelected, no opponent and a goal of zero.
		/// </summary>
		public class TargetGoal
		{		
			public Mission mission;		
			public GameConst.Enums.MissionTypes missionType = GameConst.Enums.MissionTypes.noneSelected;
			public OnlineUser opponent = null;
			public float goalValue = 0.0f;
		}
	}
	
	public RaceResultsData raceResultsData = new RaceResultsData();
	
	public RaceSetupData raceSetupData = new RaceSetupData();
	
	/// <summary>
	/// itemShopScreenSetup, inventoryScreenSetup and campaignScreenSetup start null, while preRace,
	/// ad and garbage-collector setups are constructed with the session.
	/// </summary>
	public abstract class PreScreenSetupData
	{
	}
	
	public class PreRaceScreenData : PreScreenSetupData
	{
		public bool displayBoostPopup = false;
	}
	
	public PreRaceScreenData preRaceScreenSetupData = new PreRaceScreenData();
	
	[Serializable]
	public class ItemShopScreenSetup : PreScreenSetupData
	{
		public string category;
		
		public int index;
	}	
	
	public ItemShopScreenSetup itemShopScreenSetup;	
	
	public class InventoryScreenSetup : PreScreenSetupData
	{
		public int campaignLevel;
	}

	public InventoryScreenSetup inventoryScreenSetup;
	
	public class CampaignScreenSetup : PreScreenSetupData
	{
		public bool playUnlockedNewNodeAnimation = false;
	}
	
	public CampaignScreenSetup campaignScreenSetup;
	
	public class FriendChallengeData
	{
		/// <summary>
		/// time is nullable, so a user with no time is told apart from a time of zero.
		/// </summary>
		public class UserData
		{
			public FRSOnlineUser user = null;
			
			public int rating = 0;
			
			public float? time = null;
			
			public List<string> gear = null;
			
			public bool usedWax = false;
		}
		public LastChanceScreenContext.Context screenContext = LastChanceScreenContext.Context.None;
	
		public UserData user1 = new UserData();
		
		public UserData user2 = new UserData();
		
		public Rules.ChallengeTracks.TrackData trackSelected = null;
		
		public int challengeID;
		
		public bool matchGear = false;
		
		public bool sendChallenge = false;
		
		public string ghostData = null;
		
		public FRSOnlineUser winnerResults = null;
		
		public bool claimReward = false;
		
		public bool errorSending = false;		
	}
	
	public FriendChallengeData friendChallengeData = new FriendChallengeData();
	
	public Cooldowns cooldowns = new Cooldowns();
	
	public GameObject InventoryPlayerObject;
	
	/// <summary>
	/// Set true by SavedData when any level differed from the server; nothing in this class clears
	/// it.
	/// </summary>
	public bool onlineCampaignDataDiscrepancy = false;
	
	public AdScreenSetup adScreenSetup = new AdScreenSetup();
	
	public class AdScreenSetup : PreScreenSetupData
	{
		public bool playVideo = false;
		public bool playUnityCloudAd = false;
		public string zoneKey = null;
	}
	
	public class GarbageCollectorSceneSetup : PreScreenSetupData
	{
		public string sceneName = string.Empty;
	}
	
	public GarbageCollectorSceneSetup garbageCollectorSceneSetup = new GarbageCollectorSceneSetup();
	
	public void Initialize()
	{
		CreateInventoryPlayer();	
		// This session's ad breaks, each met once on the way to the inventory screen.
		adScreenSetup.playUnityCloudAd = true;
		adScreenSetup.playVideo = true;
		adScreenSetup.zoneKey = "YOUR_ZONE_KEY";
	}
	
	/// <summary>
	/// Any previous instance is destroyed first. The new one survives scene loads, is equipped from
	/// saved inventory, and only then is deactivated.
	/// </summary>
	public void CreateInventoryPlayer()
	{
		if( InventoryPlayerObject != null )
		{
			UnityEngine.Object.Destroy( InventoryPlayerObject );
		}
		
		Rules.Object wargearObjectRules = RulesManager.Instance().GetByName<Rules.Object>( "userCharacter", true );
       	InventoryPlayerObject = WorldObjectHelpers.SpawnObject( null, "InventoryPlayer", wargearObjectRules, Vector3.zero, Quaternion.identity );
        
		UnityEngine.Object.DontDestroyOnLoad( InventoryPlayerObject );
		Singleton<GameManager>.Instance.SavedData.EquipInventoryPlayerFromPlayerData();
		InventoryPlayerObject.SetActive( false );
	}
	
	/// <summary>
	/// The ContainsKey and Add step only ensures the key exists; the indexer then stores the value
	/// either way.
	/// </summary>
	public void SetCharacterData( string key, object data )
	{
		if( !characterData.ContainsKey( key ) )
		{
			characterData.Add( key, null );
		}
		characterData[ key ] = data;
	}
	
	public void ClearCharacterData()
	{
		characterData.Clear();
	}
	
	/// <summary>
	/// All scheduled notifications are cancelled after the three delegates are registered.
	/// </summary>
	public void InitializeGameSideNotifications()
	{
		//get ready to accept notifications		
		Singleton<TalviNia.NotificationManager>.Instance.RegisterAddNotificationsDelegate( FRSAddNotifications );
		Singleton<TalviNia.NotificationManager>.Instance.RegisterAddNotificationIDsDelegate( FRSAddNotificationIDs );	
		Singleton<TalviNia.NotificationManager>.Instance.RegisterSaveNotificationIDsDelegate( FRSSaveNotificationIDs );
		Singleton<TalviNia.NotificationManager>.Instance.CancellAllNotifications();
	}
	
	/// <summary>
	/// The 7-day and 2-day reminders are always added. Exactly one challenge reminder follows: 8
	/// hours if any inbound challenge exists, else 24 hours. Then come a ticket reminder when
	/// tickets are below maximum, and one per gear item still in delivery.
	/// </summary>
	public void FRSAddNotifications( ref List< TalviNia.LocalNotificationData > NotificationList )
	{
		string appTitle = TalviNia.LocManager.Instance.GetLocString( "FRS_id" );
		string notificationRaceString = TalviNia.LocManager.Instance.GetLocString( "race_id" );
		

		//7 Day notification
		TalviNia.LocalNotificationData sevenDayNotification = new TalviNia.LocalNotificationData();
		// 604800 seconds.
		int sevenDaysSeconds = 7 * 24 * 60 * 60;
		string titleString = TalviNia.LocManager.Instance.GetLocString( "7DayNotificationTitle" );
		string descString = TalviNia.LocManager.Instance.GetLocString( "7DayNotificationDesc" );
		sevenDayNotification.secondsFromNow = sevenDaysSeconds;
		sevenDayNotification.title = appTitle;
        sevenDayNotification.subtitle = titleString;
        sevenDayNotification.tickerText = descString;
		NotificationList.Add( sevenDayNotification );

		//2 Day notification
		TalviNia.LocalNotificationData twoDayNotification = new TalviNia.LocalNotificationData();
		// 172800 seconds.
		int twoDaysSeconds = 2 * 24 * 60 * 60;
		string titleString2 = TalviNia.LocManager.Instance.GetLocString( "2DayNotificationTitle" );
		string descString2 = TalviNia.LocManager.Instance.GetLocString( "2DayNotificationDesc" );
		twoDayNotification.secondsFromNow = twoDaysSeconds;
		twoDayNotification.title = appTitle;
        twoDayNotification.subtitle = titleString2;
        twoDayNotification.tickerText = descString2;
		NotificationList.Add( twoDayNotification );


		bool haveInboundChallenges = false;

		foreach(ChallengeData cd in FRSOnlineManager.FRSInstance.FriendChallenges)
		{
			if(cd.status == ChallengeData.ChallengeState.Inbound)
			{
				haveInboundChallenges = true;
				break;
			}
		}
		if(haveInboundChallenges)
		{
			//Accept Challenge notification
			TalviNia.LocalNotificationData acceptChallengeNotification = new TalviNia.LocalNotificationData();
			// 28800 seconds.
			int eightHoursSeconds = 8 * 60 * 60;
			string titleString3 = TalviNia.LocManager.Instance.GetLocString( "PlayChallengesNotificationTitle" );
			string descString3 = TalviNia.LocManager.Instance.GetLocString( "PlayChallengesNotificationDesc" );
			acceptChallengeNotification.secondsFromNow = eightHoursSeconds;
			acceptChallengeNotification.title = appTitle;
	        acceptChallengeNotification.subtitle = titleString3;
	        acceptChallengeNotification.tickerText = descString3;
			NotificationList.Add( acceptChallengeNotification );
		}
		else
		{
			//create challange notification
			TalviNia.LocalNotificationData sendChallengeNotification = new TalviNia.LocalNotificationData();
			// 86400 seconds.
			int twentyFourHoursSeconds = 24 * 60 * 60;
			string titleString4 = TalviNia.LocManager.Instance.GetLocString( "CreateChallengesNotificationTitle" );
			string descString4 = TalviNia.LocManager.Instance.GetLocString( "CreateChallengesNotificationDesc" );
			sendChallengeNotification.secondsFromNow = twentyFourHoursSeconds;
			sendChallengeNotification.title = appTitle;
	        sendChallengeNotification.subtitle = titleString4;
	        sendChallengeNotification.tickerText = descString4;
			NotificationList.Add( sendChallengeNotification );

		}


		if(Singleton<GameManager>.Instance.SavedData.PersistentPlayerData.ticketCount < Singleton<GameManager>.Instance.SavedData.PersistentPlayerData.maxTicketCount)
		{
			//ticket refilled notification
			TalviNia.LocalNotificationData ticketRefilledNotification = new TalviNia.LocalNotificationData();
			// Needs at least one GameTuningData rule; its ticketRegenerationTick is the fallback
			// when the A/B test has no "ticketRegenTime" value.
			List<GameTuningData> tuningDataList = RulesManager.Instance().GetAllOfType<GameTuningData>();
			int tickerRegenTime = Convert.ToInt32( Singleton<SwrveABTest>.Instance.TryGetData( "ticketRegenTime", "Time", tuningDataList[0].gameplayData.ticketRegenerationTick ) ); 
			// Missing tickets times the regeneration time: with a maximum of 5, 2 held and 600
			// seconds each, the delay is 1800 seconds.
			int numTicketsNeeded = (Singleton<GameManager>.Instance.SavedData.PersistentPlayerData.maxTicketCount -  Singleton<GameManager>.Instance.SavedData.PersistentPlayerData.ticketCount);
			int ticketRegenTimeNeededSeconds = numTicketsNeeded * tickerRegenTime;

			string titleString5 = TalviNia.LocManager.Instance.GetLocString( "TicketsRefilledNotificationTitle" );
			string descString5 = TalviNia.LocManager.Instance.GetLocString( "TicketsRefilledNotificationDesc" );
			ticketRefilledNotification.secondsFromNow = ticketRegenTimeNeededSeconds;
			ticketRefilledNotification.title = appTitle;
	        ticketRefilledNotification.subtitle = titleString5;
	        ticketRefilledNotification.tickerText = descString5;
			NotificationList.Add( ticketRefilledNotification );		

		}


		//GearDelivered

		foreach( TalviNia.CommonInventoryManager.ItemStatus item in Singleton<GameManager>.Instance.SavedData.PersistentPlayerData.inventory )
		{
			if( item.state == (int)TalviNia.CommonInventoryManager.InventoryStates.InDelivery )
			{
				TalviNia.LocalNotificationData gearDeliveredNotification = new TalviNia.LocalNotificationData();
				// Measured against local time and truncated, so a delivery 90.7 seconds away gives
				// 90, scheduled at 120 below; a delivery already due adds nothing.
				int timeTillDelivered = (int)( item.TimeToDeliverEnd - System.DateTime.Now ).TotalSeconds;							
				
				if(timeTillDelivered > 0 )
				{	
					string titleString6 = TalviNia.LocManager.Instance.GetLocString( "GearDeliveredNotificationTitle" );
					string descString6 = TalviNia.LocManager.Instance.GetLocString( "GearDeliveredNotificationDesc" );
					
					gearDeliveredNotification.secondsFromNow = timeTillDelivered + 30; //some issue with online time and user time setting..... need to delay it 30 seconds
					gearDeliveredNotification.title = appTitle;
			        gearDeliveredNotification.subtitle = titleString6;
			        gearDeliveredNotification.tickerText = descString6;
					NotificationList.Add( gearDeliveredNotification );		
				}
					
			}
		}	
	}
	
	/// <summary>
	/// "12|40|7" adds 12, 40 and 7; an empty segment, such as one left by a trailing pipe, makes
	/// Convert.ToInt32 throw a FormatException.
	/// </summary>
	public void FRSAddNotificationIDs( ref List< int > NotificationIDList )
	{
		if( !string.IsNullOrEmpty( Singleton<GameManager>.Instance.SavedData.PersistentPlayerData.localNotifications ) )
		{
			string[] IDStringList = Singleton<GameManager>.Instance.SavedData.PersistentPlayerData.localNotifications.Split( new char[]{'|'} );
			
			foreach( string IDString in IDStringList )
			{	
				int id = Convert.ToInt32( IDString );
				NotificationIDList.Add( id );
			}
		}
	}
	
	/// <summary>
	/// [12, 40, 7] is stored as "12|40|7", and the caller's list loses its first element, becoming
	/// [40, 7]; an empty list stores an empty string. The save passes true, so saveNumber stays the
	/// same.
	/// </summary>
	public void FRSSaveNotificationIDs( List< int > NotificationIDList )
	{	
		Singleton<GameManager>.Instance.SavedData.PersistentPlayerData.localNotifications = string.Empty;
		if( NotificationIDList.Count > 0 )
		{
			Singleton<GameManager>.Instance.SavedData.PersistentPlayerData.localNotifications = NotificationIDList[0].ToString();
			NotificationIDList.RemoveAt(0);
			foreach( int id in NotificationIDList )
			{
				Singleton<GameManager>.Instance.SavedData.PersistentPlayerData.localNotifications = Singleton<GameManager>.Instance.SavedData.PersistentPlayerData.localNotifications + "|" + id.ToString();
			}	
		}		
		
		Singleton<GameManager>.Instance.SavedData.SavePlayerData( true );
	}
}
