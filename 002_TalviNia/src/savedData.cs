/*
 * Loads and saves the player's local progress files through the persistence manager, then, after
 * an online login event, merges them with the server's copies. Initialize must run first: it
 * subscribes to login success and loads the master file, player data, the selected campaign's
 * level results, campaign progress and transactions. On login, per-level time, skill and rating
 * are merged with server scores, and differing levels are uploaded or have their ghost downloaded.
 * Server player data replaces local data when its save number is higher. Ghost requests share one
 * cached object and callback pair, so a second online RetrieveGhost before the reply overwrites
 * the first request's target.
 */
using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using TalviNia;
using JsonFx.Json;

public class SavedData
{
	/// <summary>
	/// Receives the object the ghost was requested for and the loaded GhostCreator, which is null
	/// when the online fetch or its parse fails.
	/// </summary>
	public delegate void GhostResponse( GameObject playerObject, GhostCreator gc );
	
	private TalviNia.PersistenceManager m_persistenceManager;
	
	/// <summary>
	/// Keyed by campaign node ID, with one entry per node of the selected campaign; reconciliation
	/// writes merged bests into these objects in place.
	/// </summary>
	public Dictionary< int, LevelResultsStats > LevelResults = new Dictionary<int, LevelResultsStats>();
	
	/// <summary>
	/// PlayerDataCallback replaces this object outright when the server copy is newer, so any
	/// reference taken earlier keeps pointing at the old data.
	/// </summary>
	public PlayerData PersistentPlayerData;
	
	public CampaignData CampaignData = null;
	
	MasterLocalData m_masterLocalData;
	
	public Tutorial.TutorialPersistentData TutorialData;
	
	public TransactionData StoredTransactionData;
	
	
	FRSOnlineManager m_onlineManager;
	/// <summary>
	/// Set by the online branch of RetrieveGhost and read by RetrieveGhostCallback when the server
	/// replies.
	/// </summary>
	GameObject m_cachedGhostObject;
	GhostResponse m_cachedGhostResponseCallback;
	
	public SavedData()
	{

	}
	
	/// <summary>
	/// m_persistenceManager must be assigned before any Initialize* call, since each one loads
	/// through it; InitializeLevelResults also needs GameManager's SessionData for the campaign
	/// name.
	/// </summary>
	public void Initialize()
	{
		m_persistenceManager = TalviNia.PersistenceManager.Instance;
		
		// Each Initialize call adds another handler, so repeated calls would run
		// OnlineManagerInitialize once per subscription on every login.
		Singleton<OnlineManager>.Instance.loginSucceededEvent += OnOnlineLoginSucceeded;
		
		m_masterLocalData = new MasterLocalData();
		
		bool succeed = m_persistenceManager.LoadObject( TalviNia.PersistenceManager.Instance.GetPath() + "MasterLocalData.dat", m_masterLocalData);
		// A failed master-file load deletes every file in the persistent data folder, so the loads
		// below start from defaults.
		if(!succeed)
		{
			ClearPlayerSavedData();
		}
		
		//Save to update version number on file system.
		m_persistenceManager.SaveObject( TalviNia.PersistenceManager.Instance.GetPath() + "MasterLocalData.dat", m_masterLocalData );
		
		InitializePlayerData();
		InitializeLevelResults();
		InitializeCampaignData();
		InitializeTransactionData();
		
		SavePlayerRating();
	}
	
	/// <summary>
	/// The response and error code are ignored; any success event starts reconciliation.
	/// </summary>
	private void OnOnlineLoginSucceeded(object response, int error)
	{
		OnlineManagerInitialize();
	}
	
	private void OnSocialNetworkLogin(string identifier, bool success)
	{
	}
	
	private void OnSocialNetworkLogout(string identifier, bool success)
	{
	}
	
   	/// <summary>
   	/// m_onlineManager must be set before both Resolve calls, because each dereferences it.
   	/// </summary>
   	public void OnlineManagerInitialize()
	{
		m_onlineManager = FRSOnlineManager.FRSInstance;
		ResolveOnlineResultsWithLocalResults();
		
		Debug.Log("User SocialID:" + Singleton<OnlineManager>.Instance.User.socialID);
		
		ResolveOnlinePlayerDataWithLocal();
		
		if( Singleton<OnlineManager>.Instance.State == SocialWrapper.OnlineState.ONLINE )
		{
			foreach( ChallengeData challenge in FRSOnlineManager.FRSInstance.FriendChallenges )
			{
				//if the opponent has accepted the challenge, we need to submit a fake score
				//to force a loss if the user doesn't complete the challenge
				if( challenge.status == ChallengeData.ChallengeState.Accepted )
				{
					Rules.ChallengeTracks.TrackData challengeTrack = Rules.RulesManager.Instance().GetByID<Rules.ChallengeTracks.TrackData>( challenge.challengeTrackID );
					Rules.Scene scene = Rules.RulesManager.Instance().GetByName<Rules.Scene>( challengeTrack.scene, true );
					FRSOnlineManager.FRSInstance.ReportScore( GameConst.FriendChallenge.MAX_FLOAT_VALUE, 0, GameConst.FriendChallenge.MAX_FLOAT_VALUE, scene.id, 0, null, string.Empty, challenge.challengeID );
				}
			}
		}
	}
	
	/// <summary>
	/// A load exception is swallowed, leaving a default CampaignData; unlike player data, nothing
	/// is written back after a failed load.
	/// </summary>
	private void InitializeCampaignData()
	{
		CampaignData = new CampaignData();
		try
		{
			m_persistenceManager.LoadObject( TalviNia.PersistenceManager.Instance.GetPath() + "CampaignProgress.dat", CampaignData );
		}
		catch
		{
			return;
		}
	}
	
	/// <summary>
	/// Directory.GetFiles lists only the folder's top level, so every file there is removed, not
	/// only this class's .dat files, while subfolders stay untouched.
	/// </summary>
	public static void ClearPlayerSavedData()
	{
		string[] files = Directory.GetFiles( Application.persistentDataPath );
		foreach( string file in files )
		{
			File.Delete( file );
		}
	}
	
	public void SaveCampaignData()
	{
		CampaignData.AttemptSave();
	}
	
	public void SetDefaultSavedData()
	{
		
	}
	
	private void InitializePlayerData()
	{
		PersistentPlayerData = new PlayerData();
		bool success = false;
		try
		{
			success = m_persistenceManager.LoadObject( TalviNia.PersistenceManager.Instance.GetPath() + "PersistentPlayerData.dat", PersistentPlayerData );
		}
		catch
		{	
			success = false;
		}
		
		// Defaults are written straight away so the file exists and loads on the next launch.
		if( !success )
		{
			PersistentPlayerData.PopulateWithDefaultData();
			TalviNia.PersistenceManager.Instance.SaveObject( TalviNia.PersistenceManager.Instance.GetPath() + "PersistentPlayerData.dat", PersistentPlayerData );
		}
	}
	
	/// <summary>
	/// saveNumber rises only when skipOnlineSave is false, and PlayerDataCallback compares exactly
	/// this counter with the server's copy: a local 7 against a server 9 adopts the server data and
	/// keeps 9 through a skipped save.
	/// </summary>
	public void SavePlayerData( bool skipOnlineSave = false )
	{
		if (!skipOnlineSave)//our save number is going to increment if we're saving the player back to the server
		{
			PersistentPlayerData.saveNumber ++; 
		}
		
		byte[] uncompressedData = TalviNia.PersistenceManager.Instance.SaveObject( TalviNia.PersistenceManager.Instance.GetPath() + "PersistentPlayerData.dat", PersistentPlayerData);

		//take binary dataarray and convert into a string
		string playerDataInfo = System.Text.Encoding.Default.GetString(  uncompressedData );
				                         
		// The limit counts characters after Encoding.Default decoding, not raw bytes.
		if( playerDataInfo.Length >= 50000 )
		{
			Debug.LogError("The string generated is too big to fit in the player inventory db field " + playerDataInfo.Length );
			playerDataInfo = null;
		}
	}
	
	public void ExportSavedData()
	{
	}
	
	/// <summary>
	/// With no campaign name, the previous LevelResults stays as it is. Otherwise a node whose file
	/// fails to load still gets a default entry, and a repeated node ID would make Add throw.
	/// </summary>
	public void InitializeLevelResults()
	{
		string campaignName = Singleton<GameManager>.Instance.SessionData.selectedCampaign;
		
		if( string.IsNullOrEmpty( campaignName ) )
		{
			Debug.LogError("CampaignName is null so there is no campaign to load");
			return;
		}
		
		LevelResults = new Dictionary< int, LevelResultsStats >();
		
		Rules.Campaign campaignToCheck = Rules.RulesManager.Instance().GetByName<Rules.Campaign>( campaignName, true );
		
		foreach( Rules.Node campaignNode in campaignToCheck.nodeList )
		{	
			LevelResultsStats levelStats = new LevelResultsStats();
			int nodeID = campaignNode.id;
			try
			{
				TalviNia.PersistenceManager.Instance.LoadObject( TalviNia.PersistenceManager.Instance.GetPath() + nodeID + "_levelResultsStats.dat", levelStats );
			}
			catch
			{
				Debug.Log("No valid data for TalviNia.PersistenceManager.Instance.GetPath() " + nodeID + " GameConst.FileNames.LEVEL_RESULTS_STATS" ); 
			}
			
			LevelResults.Add( nodeID, levelStats );
		}
	}
	
	/// <summary>
	/// Only levels already in LevelResults are written, to GetPath() + level +
	/// "_levelResultsStats.dat", so level 12 goes to the "12_levelResultsStats.dat" file.
	/// skipOnlineSave skips serializing the ghost; a ghost over 15000 characters is discarded.
	/// </summary>
	public void SaveLevelResults( int level, GhostCreator ghostForResult, bool skipOnlineSave = false )
	{	
		LevelResultsStats stats = null;
		if( LevelResults.ContainsKey( level ) )
		{
			stats = LevelResults[ level ];
			TalviNia.PersistenceManager.Instance.SaveObject( TalviNia.PersistenceManager.Instance.GetPath() + level + "_levelResultsStats.dat", stats );
			Debug.Log("DataSave: saving level locally " + level );
		}
		else
		{
			Debug.LogError("Trying to save LevelResults for a bad filename from level: " + level );
			return;
		}
		
		if( !skipOnlineSave )
		{				
			//Save ghost        
			string ghostInfo = null;
			if( ghostForResult != null )
			{
				byte[] ghostData = ghostForResult.SaveGhost();
		
				ghostInfo = System.Text.Encoding.Default.GetString( ghostData );
				if( ghostInfo.Length > 15000 )
				{
					Debug.LogError( "We can't save this ghost as it is too big " + ghostInfo.Length );
					ghostInfo = null;
				}
			}
			
			Debug.Log("DataSave: saving level to server: " + level );
		}
	}
	
	/// <summary>
	/// Online, an ID is kept only if it starts with "f:", so "f:abc" is sent and "abc" becomes
	/// null, and the reply arrives later. Offline, the ghost loads from GetPath() + level ID and
	/// the callback runs before this method returns.
	/// </summary>
	public void RetrieveGhost( string ghostID, int currentLevelID, GhostResponse callback, GameObject ghostObject )
	{	
		if( FRSOnlineManager.FRSInstance.ServerConnected() )
		{
			if( ghostID != null && !ghostID.StartsWith("f:") )
			{
				ghostID = null;
			}
			m_cachedGhostObject = ghostObject;
			m_cachedGhostResponseCallback = callback;
			FRSOnlineManager.FRSInstance.GetGhost( currentLevelID, RetrieveGhostCallback, ghostID );
		}
		else
		{
			GhostCreator gc = new GhostCreator( TalviNia.PersistenceManager.Instance.GetPath() + currentLevelID );
			gc.LoadGhost();
			callback( ghostObject, gc );
		}
	}
	
	/// <summary>
	/// Returns null on a nonzero error, a null response, a missing "Ghost" key, a JSON value that
	/// is not an object, or any parse exception, which is logged. The JSON must hold
	/// versionInfo.version and saveObject.
	/// </summary>
	private GhostCreator ProcessRetrievedGhost( object response, int error )
	{
		GhostCreator gc = null;
		
		if( error == 0 && response != null )
		{
			Dictionary<string,object> scores = response as Dictionary<string,object>;
			if( scores.ContainsKey( "Ghost" ) )
			{
				string loadedData = scores[ "Ghost" ] as string;
				
				try
				{
					JsonReader reader = new JsonReader( new StringReader( loadedData ) );
					Dictionary<string, object> jsonObject = reader.Deserialize() as Dictionary<string, object>;
					if( jsonObject != null )
					{					
						gc = new GhostCreator( string.Empty );
						
						//extract version
						Dictionary<string, object> versionInfo = jsonObject[ "versionInfo" ] as Dictionary<string, object>;
						int version = Convert.ToInt32( versionInfo[ "version" ] );
						
						//extract obj
						gc.RestoreGhost( jsonObject[ "saveObject" ], version );
					}

				}
				catch( Exception e )
				{
					Debug.LogError( "There was a problem deserializing ghost " + e.ToString() );
				}
			}
		}
		
		return gc;
	}
	
	private void RetrieveGhostCallback( object response, int error )
	{
		GhostCreator gc = ProcessRetrievedGhost( response, error );
        m_cachedGhostResponseCallback( m_cachedGhostObject, gc );
	}
	
	/// <summary>
	/// Counts levels with a rating above zero; ratings of 0, 2 and 3 give 2.
	/// </summary>
	public int LevelProgress()
	{
		int progress = 0;
		foreach( LevelResultsStats lrs in LevelResults.Values )
		{
			if( lrs.ratingAchieved > 0 )
			{
				progress ++;
			}
		}
		
		return progress;
	}
	
	private enum ResultResolveTypes
	{
		OnlineNeedsUpdating,
		LocalNeedsUpdating
	};
	
	/// <summary>
	/// Locally played levels (bestTime below float.MaxValue) enter with a null server row and so
	/// are uploaded. Server rows fill or override entries. Time, then skill, then rating decides
	/// the direction, with the first metric that differs winning, but all three are merged to their
	/// best. For local time 60 and skill 80 against server 55 and 90, time marks LocalNeedsUpdating
	/// and local becomes 55 and 90.
	/// </summary>
	public void ResolveOnlineResultsWithLocalResults()
	{
		List< Dictionary<string,object> > serverData = m_onlineManager.GetScoresOnLogin();
		
		//skip if we're offline
		if( m_onlineManager.State == SocialWrapper.OnlineState.OFFLINE )
		{
			return;
		}
		Debug.Log("DataSave: ResolveOnlineResultsWithLocalResults" );
		Dictionary<int, ResultResolveTypes> needsSaveResults = new Dictionary<int, ResultResolveTypes>();
		Dictionary<int, object> resultsToCompare = new Dictionary<int, object>();
		foreach( KeyValuePair<int, LevelResultsStats> localResult in LevelResults )
		{
			if( localResult.Value.bestTime < float.MaxValue )
			{
				resultsToCompare.Add( localResult.Key, null );
			}
		}
		
		if( serverData != null )
		{
			foreach( Dictionary<string,object> result in serverData )
			{
				int trackID = Convert.ToInt32( result[ "TrackID" ] );
				if( !resultsToCompare.ContainsKey( trackID ) )
				{
					resultsToCompare.Add( trackID, result );
				}
				else
				{
					resultsToCompare[ trackID ] = result;
				}
			}
		}
		
		foreach( KeyValuePair<int, object> result in resultsToCompare )
		{
			LevelResultsStats localData = null;
			int levelSelectedID = result.Key;
			if( LevelResults.ContainsKey( levelSelectedID ) )
			{
				localData = LevelResults[ levelSelectedID ];
			}
			else
			{
				// A level known only to the server is compared against this fresh object, which is
				// never added to LevelResults.
				localData = new LevelResultsStats();
			}
			
			Dictionary<string,object> onlineResult = result.Value as Dictionary<string,object>;
			
			if( onlineResult == null )
			{
				needsSaveResults.Add( levelSelectedID, ResultResolveTypes.OnlineNeedsUpdating );
			}
			else
			{
				float onlineBestTime = Convert.ToSingle( onlineResult[ "Time" ] );
				float onlineBestSkill = Convert.ToSingle( onlineResult[ "Score" ] );
				int onlineRatingAchieved = Convert.ToInt32( onlineResult[ "Stars" ] );
				
				if( onlineBestTime > localData.bestTime )
				{
					needsSaveResults.Add( levelSelectedID, ResultResolveTypes.OnlineNeedsUpdating );
				}
				else if( onlineBestTime < localData.bestTime )
				{
					needsSaveResults.Add( levelSelectedID, ResultResolveTypes.LocalNeedsUpdating );	
				}
				localData.bestTime = Mathf.Min( onlineBestTime, localData.bestTime);
				
				if( !needsSaveResults.ContainsKey( levelSelectedID ) )
				{
					if( onlineBestSkill < localData.bestSkill ) //higher skill is better
					{
						needsSaveResults.Add( levelSelectedID, ResultResolveTypes.OnlineNeedsUpdating );
					}
					else if( onlineBestSkill > localData.bestSkill )
					{
						needsSaveResults.Add( levelSelectedID, ResultResolveTypes.LocalNeedsUpdating );	
					}
				}
				localData.bestSkill = Mathf.Max( onlineBestSkill, localData.bestSkill );
				
				
				if( !needsSaveResults.ContainsKey( levelSelectedID ) )
				{
					if( onlineRatingAchieved < localData.ratingAchieved ) //higher rating is better
					{
						needsSaveResults.Add( levelSelectedID, ResultResolveTypes.OnlineNeedsUpdating );
					}
					else if( onlineRatingAchieved > localData.ratingAchieved )
					{
						needsSaveResults.Add( levelSelectedID, ResultResolveTypes.LocalNeedsUpdating );	
					}
				}
				localData.ratingAchieved = Mathf.Max( onlineRatingAchieved, localData.ratingAchieved );
			}
		}
		
		//save & download ghosts where needed:
		if( needsSaveResults.Count > 0 )
		{
			Debug.Log("There are " + needsSaveResults.Count + " levels that need saved" );
			Singleton<GameManager>.Instance.SessionData.onlineCampaignDataDiscrepancy = true;
			ProcessResultSaveRequests( needsSaveResults );
		}
	}
	
	/// <summary>
	/// LocalNeedsUpdating requests the server ghost and saves in FetchGhostCallback;
	/// OnlineNeedsUpdating loads the local ghost and saves with skipOnlineSave false.
	/// </summary>
	private void ProcessResultSaveRequests( Dictionary<int, ResultResolveTypes> results )
	{
		foreach( KeyValuePair<int, ResultResolveTypes> needSave in results )
		{
			if( needSave.Value == ResultResolveTypes.LocalNeedsUpdating )
			{
				FRSOnlineManager.FRSInstance.GetGhost( needSave.Key, FetchGhostCallback, null );
			}
			else //need to update the server
			{		
				GhostCreator ghostToSave = new GhostCreator( TalviNia.PersistenceManager.Instance.GetPath() + needSave.Key );
				ghostToSave.LoadGhost();
				SaveLevelResults( needSave.Key, ghostToSave, false );
			}
		}
	}
	
	/// <summary>
	/// The level comes from the reply's "TrackID", because the callback carries no request context.
	/// Results are saved with skipOnlineSave true, so a download never triggers an upload.
	/// </summary>
	private void FetchGhostCallback( object response, int error )
	{
		GhostCreator gc = ProcessRetrievedGhost( response, error );
		if( gc == null )
		{
			gc = ProcessRetrievedGhost( response, error );
		}

		if( error == 0 && response != null )
		{
			Dictionary<string,object> scores = response as Dictionary<string,object>;
			if( scores.ContainsKey( "TrackID" ) )
			{
				int nodeID = Convert.ToInt32( scores[ "TrackID" ] );
				
				// The downloaded ghost is stored as the level's local ghost, where RetrieveGhost
				// reads it offline.
				if( gc != null )
				{
					GhostCreator localGhost = new GhostCreator( TalviNia.PersistenceManager.Instance.GetPath() + nodeID );
					localGhost.SetInputEvents( gc.GetInputEvents() );
					localGhost.SetGear( gc.GetGear() );
					localGhost.SetBoosts( gc.GetBoosts() );
					localGhost.SaveGhost();
				}
				SaveLevelResults( nodeID, gc, true );
			}
		}
	}
	
	/// <summary>
	/// An exception from SetRating is swallowed, and the local user's Rating is still updated.
	/// </summary>
	public void SavePlayerRating()
	{
		int rating = GameLogicFunctions.DeterminePlayerRating();
		try
		{
			FRSOnlineManager.FRSInstance.SetRating( rating );
		}
		catch
		{
		}
		FRSOnlineUser fromLocalLogin = FRSOnlineManager.FRSInstance.User as FRSOnlineUser;
	
		fromLocalLogin.Rating = rating;
	}
	
	/// <summary>
	/// Reads the GameManager singleton's SavedData, not necessarily this instance, and needs
	/// SessionData.InventoryPlayerObject to exist; equipment is cleared before re-equipping.
	/// </summary>
	public void EquipInventoryPlayerFromPlayerData()
	{
		List<string> equippedGearList = TalviNia.CommonInventoryManager.ExtractListOfEquippedGear( Singleton<GameManager>.Instance.SavedData.PersistentPlayerData.inventory );
		
		WargearManager wargear = Singleton<GameManager>.Instance.SessionData.InventoryPlayerObject.GetComponent<WargearManager>();
		wargear.ClearEquipment();
		
		foreach( string item in equippedGearList )
		{
			wargear.EquipmentModule.Equip( item );
		}
	}
	
	public void ResolveOnlinePlayerDataWithLocal()
	{
		m_onlineManager.GetInventory( m_onlineManager.User.socialID, PlayerDataCallback );
	}
	
	/// <summary>
	/// Server data wins only with a strictly higher saveNumber. Otherwise, including a null JSON
	/// object, local data is saved with an increment, so for a local 7 and a server 7 the local
	/// copy becomes 8. Equipping and the rating save run even when the request failed.
	/// </summary>
	private void PlayerDataCallback( object response, int error )
	{
		if( error == 0 && response != null )
		{	
			try
			{
				Dictionary<string,object> scores = response as Dictionary<string,object>;
				string loadedData = scores[ "Inventory" ] as string;
				JsonReader reader = new JsonReader( new StringReader( loadedData ) );
				Dictionary<string, object> jsonObject = reader.Deserialize() as Dictionary<string, object>;
				
				
				bool localPlayerNeedsUpdate = false;
				
				if( jsonObject != null )
				{	
					Debug.Log("concile: Reconciling player data");
					PlayerData playerDataInServer = new PlayerData();
					
					//extract version
					Dictionary<string, object> versionInfo = jsonObject[ "versionInfo" ] as Dictionary<string, object>;
					int version = Convert.ToInt32( versionInfo[ "version" ] );
					
					playerDataInServer.OnLoadPersistentData( jsonObject[ "saveObject" ], version );
					
					if( playerDataInServer.saveNumber > PersistentPlayerData.saveNumber )
					{
						//this data is newer, use it instead locally and update player preferences:
						Debug.Log("DataSave: Server has newer player data" );
						PersistentPlayerData = playerDataInServer;
						SavePlayerData( true );
						localPlayerNeedsUpdate = true;
					}
				}
				
				if( !localPlayerNeedsUpdate )
				{
					Debug.Log("DataSave: local has newer player data" );
					SavePlayerData( false );
				}
			}
			catch( Exception e )
			{
				Debug.LogError( "There was a problem deserializing player data " + e.ToString() );
			}
		}		
		
		EquipInventoryPlayerFromPlayerData();
		SavePlayerRating();
	} 
	
	/// <summary>
	/// As with campaign data, a load exception leaves a default TransactionData and nothing is
	/// saved.
	/// </summary>
	private void InitializeTransactionData()
	{
		StoredTransactionData = new TransactionData();
		try
		{
			m_persistenceManager.LoadObject( TalviNia.PersistenceManager.Instance.GetPath() + "Transactions.dat", StoredTransactionData );
		}
		catch
		{
			return;
		}
	}
}
