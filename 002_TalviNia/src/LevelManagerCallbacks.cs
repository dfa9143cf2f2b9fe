/*
 * Game-specific callbacks that the level framework invokes around a race: entering the scene,
 * starting the level, completing it, spawning and setting up players, registering event nodes and
 * leaving the scene. Entering the scene chooses player shaders and fog by quality level. On
 * completion, a campaign run is scored against the current node's missions, and a challenge run
 * captures a ghost; both write a RaceResultsData object into the session. OnLeaveGameScene reads
 * that object back, so levelEvent_OnLevelComplete has to run first. Opponent ghosts are restored
 * from friend challenge JSON or from saved data, then replayed through a GhostController.
 */
using UnityEngine;
using System;
using Rules;
using System.IO;
using System.Linq;
using System.Collections.Generic;
using System.Globalization;
using Utilities;
using Game;
using JsonFx.Json;
using TalviNia;
using FRSDataTypes;
using GPGSManager;
using GPGS;

// The LevelManagerCallbacks class is the interface through which TalviNia systems can request and communicate with game systems.  This is the version of the class specific to this game.
public class LevelManagerCallbacks : CommonLevelManagerCallbacks
{
	public LevelManagerCallbacks() : base()
	{
		
	}

	public override void OnEnterGameScene ()
	{
		// The main player must have a SkinnedMeshRenderer somewhere in its hierarchy, because
		// every material loop below uses this reference directly.
		SkinnedMeshRenderer skin = Singleton<LevelManager>.Instance.MainPlayer.GetComponentInChildren(typeof(SkinnedMeshRenderer)) as SkinnedMeshRenderer;
		// Quality level 0 gives both known materials the flat fog shader and sets a 100-unit far
		// clip plane. Any other level gives each material its own toon or sphere-map shader and
		// sets 400 units.
		if(QualitySettings.GetQualityLevel() == 0) //low settings, so use a simplified shader for the player model
		{
			// Materials are matched by a substring of their names. Any other material keeps its
			// current shader, and the loop only logs a warning for it.
			foreach(Material mat in skin.materials)
			{
				if(mat.name.Contains("ski_cloth_mat"))
				{
				 	mat.shader = Shader.Find("GARLETOR/FlatFog");
				}
				else if(mat.name.Contains("ski_shiny_t1_mat"))
				{
				 	mat.shader = Shader.Find("GARLETOR/FlatFog");
				}
				else
				 Debug.Log("warning : which shader should "+mat.name+" use.");
			}
			Singleton<LevelManager>.Instance.GameplayCamera.camera.farClipPlane = 100.0f;
		}
		else // else full shaders
		{
			foreach(Material mat in skin.materials)
			{
				if(mat.name.Contains("ski_cloth_mat"))
				{
					mat.shader = Shader.Find("GARLETOR/OutlineToonFog");
				}
				else if(mat.name.Contains("ski_shiny_t1_mat"))
				{
					mat.shader = Shader.Find("GARLETOR/OutlineSpheremapFog");
				}
				else
				 	Debug.Log("warning : which shader should "+mat.name+" use.");
			}
			Singleton<LevelManager>.Instance.GameplayCamera.camera.farClipPlane = 400.0f;
		}
		
		
		// This loop runs after the shader swap, so HasProperty checks the shader just assigned.
		// Only materials whose new shader has _FogStart receive the scene's fog start, end and
		// colour.
		foreach(Material mat in skin.materials)
		{
			if(mat.HasProperty("_FogStart") == true)
			{
				mat.SetFloat("_FogStart", Singleton<LevelManager>.Instance.SceneDefinition.fogStart);
				mat.SetFloat("_FogEnd", Singleton<LevelManager>.Instance.SceneDefinition.fogEnd);	
				// fogColor is a comma-separated string of four floats, read in r,g,b,a order with
				// the invariant culture so that a '.' decimal point parses on any locale. For
				// example, "0.5,0.6,0.7,1" becomes Color(0.5, 0.6, 0.7, 1). A string with fewer
				// than four parts throws IndexOutOfRangeException.
				string[] colors = Singleton<LevelManager>.Instance.SceneDefinition.fogColor.Split (',');
				Color color = new Color (Convert.ToSingle(colors[0], CultureInfo.InvariantCulture), Convert.ToSingle(colors[1], CultureInfo.InvariantCulture), Convert.ToSingle(colors[2], CultureInfo.InvariantCulture), Convert.ToSingle(colors[3], CultureInfo.InvariantCulture));
				mat.SetColor("_FogColor", color);
			}
		}

        // Swrve analytics - Turn off Swrve event queuing to allow faster gameplay.
        if (Singleton<SwrveAnalyticsWrapper>.Exists == true)
        {
            // Both queuing flags are cleared here and set back to true at the end of
            // OnLeaveGameScene.
            Singleton<SwrveAnalyticsWrapper>.Instance.bSendSwrveQueuedEvents = false;
            Singleton<SwrveAnalyticsWrapper>.Instance.bSendSwrveQueuedEvents2 = false;
        }

    }

	/// <summary>
	/// Activates ghost playback on every player that carries a GhostController, including those
	/// added in RetrieveGhostCallback. It then fires level_start through the scene's rules handle,
	/// with the main player as both source and target. Challenge races also give the main player
	/// the challengeLevel status.
	/// </summary>
	public override void levelEvent_OnLevelStart ()
	{
		foreach(GameObject player in Singleton<LevelManager>.Instance.Players)
		{
			GhostController gc = player.GetComponent<GhostController>();
			if (gc != null)
			{
				gc.Active = true;
			}
		}
		
		Singleton<SceneController>.Instance.GetComponent<RulesHandle>().FireEvent("level_start", Singleton<LevelManager>.Instance.MainPlayer, Singleton<LevelManager>.Instance.MainPlayer);

		if (Singleton<GameManager>.Instance.SessionData.raceSetupData.type == SessionData.RaceSetupData.RaceType.Challenge)
		{
			Status s = RulesManager.Instance().GetByName<Status>("challengeLevel", true);
			GameObject player = Singleton<LevelManager>.Instance.MainPlayer;
			player.GetComponent<RulesHandle>().RulesMixin.AddStatus(s, player, player, -1);
		}
	}

	/// <summary>
	/// Encodes the race's boosts as one-letter codes for the ghost. Wax adds "w" and Ullr adds "u",
	/// so a race using both stores ["w", "u"] and a race using neither stores an empty list.
	/// </summary>
	private static void StoreBoostsForGhost(SessionData.RaceSetupData raceSetupData, GhostCreator gc)
	{
		List<string> liOfBoost = new List<string>();
		if(raceSetupData.usingWax == true)
			liOfBoost.Add ("w");
		if(raceSetupData.usingUllr == true)
			liOfBoost.Add ("u");
		
		gc.SetBoosts (liOfBoost);
	}
	
	
	/// <summary>
	/// Success test passed to GetLevelEventStats. The value is converted to a float and counts as a
	/// success only when it equals exactly 100, so 99.9 is a failure.
	/// </summary>
	bool ObstacleStatsSuccessFunc(object o)
	{
		float actionSuccess = Convert.ToSingle(o);
		
		// Success only occurs if percent is 100%.
		return (actionSuccess == 100f);
	}
	
	/// <summary>
	/// Runs when a campaign scene is left, after CampaignLevelComplete has stored raceResultsData.
	/// It adds obstacle statistics and the rounded skill average to the results, raises the saved
	/// best skill when it is beaten, and prepares a ghost when this run set a new best time.
	/// </summary>
	private void ProcessEndOfLevelInfo()

	{
		SessionData.RaceSetupData raceSetupData = Singleton<GameManager>.Instance.SessionData.raceSetupData;
		
		SessionData.RaceResultsData raceResultsData = Singleton<GameManager>.Instance.SessionData.raceResultsData;
		
		// Level 0 is used unless both a campaign and a mission are set, in which case the current
		// node's id is used. CampaignLevelComplete and SetupNonUserPlayer apply the same rule.
		// This id selects the saved results entry and also names the ghost path below.
		int levelID = 0;
		
			if( (Singleton<GameManager>.Instance.SessionData.currentCampaign != null) && (Singleton<GameManager>.Instance.SessionData.currentMission != null) )
			{
				levelID = Singleton<GameManager>.Instance.SessionData.currentNode.id;
			}
		
		// LevelResults must hold an entry for levelID. The bestSkill update below is made on the
		// object fetched here.
		LevelResultsStats levelResults = Singleton<GameManager>.Instance.SavedData.LevelResults[levelID];
		
		LevelEventTracker eventTracker = Singleton<LevelManager>.Instance.MainPlayer.GetComponent<LevelEventTracker>();
		
		string[] events = new string[]
		{
			"JS", "TAS", "SS", "PJAS"
		};
		
		// The same four event keys drive both the average score and the per-key stats. Each key
		// read below must be present in the returned dictionary.
		float score = eventTracker.RetrieveAverageScoreForLevel(events);
		
		Dictionary<string, LevelEventStats> levelEventStats = eventTracker.GetLevelEventStats(events, new LevelEventStats.SuccessfulEventEvaluator(ObstacleStatsSuccessFunc));
		
		
		raceResultsData.startStats = levelEventStats["SS"];
		
		raceResultsData.jumpStats = levelEventStats["JS"];
		
		raceResultsData.turnStats = levelEventStats["TAS"];

		raceResultsData.proJumpStats = levelEventStats["PJAS"];

		// ALL_KEYS is not in the events array passed above, so this line depends on
		// GetLevelEventStats also returning that key.
		raceResultsData.allObstacleStats = levelEventStats[LevelEventTracker.ALL_KEYS];
		
		// The score is rounded to two decimals before the best-skill comparison, so 87.456 is
		// stored and compared as 87.46.
		raceResultsData.levelSkillAverage = (float) Math.Round(score, 2);
		
		
		// The comparison is strictly greater, so a score that ties the saved best leaves
		// setBestSkill false.
		if (raceResultsData.levelSkillAverage > levelResults.bestSkill)
		{
			levelResults.bestSkill = raceResultsData.levelSkillAverage;
			
			raceResultsData.setBestSkill = true;
		}
						
		// if we don't have a ghost for this level, then create one.
		if ((Singleton<LevelManager>.Instance.MainPlayer.GetComponent<GhostController>() == null)
			&& raceResultsData.setBestTime == true)
		{
			// A ghost is built only when the main player has no GhostController and
			// CampaignLevelComplete set setBestTime. Runs with an invalid time never set
			// setBestTime, so they never produce a ghost here.
			Rules.EquipmentModule equipMod = Singleton<LevelManager>.Instance.MainPlayer.GetComponent<WargearManager>().EquipmentModule;

			string[] equipList = equipMod.GetEquipmentList();
			
			
			// The ghost path is the persistence path followed by the level id; level 7, for
			// example, gives GetPath() + "7". ChallengeLevelComplete uses the fixed name
			// challenge_data instead.
			GhostCreator gc = new GhostCreator(TalviNia.PersistenceManager.Instance.GetPath() + levelID);
			
			
			List<LevelEvent> ghostEvents = RetrieveGhostEvents();
			gc.SetInputEvents(ghostEvents);

			// OfType<string>() copies the equipment array into the List<string> that SetGear
			// takes.
			gc.SetGear(equipList.OfType<string>().ToList<string>());
			
			StoreBoostsForGhost(raceSetupData, gc);
			
			raceResultsData.ghostForResult = gc;
		}
		
		
		
	}	







	/// <summary>
	/// Creates a fresh RaceResultsData, reads the run time, and evaluates each mission on the
	/// current node. From the outcome it picks the winner or loser status and the results banner,
	/// then updates the saved best time and rating. A mission's index doubles as a rating tier:
	/// index i counts as newly completed only when i+1 exceeds the saved ratingAchieved.
	/// </summary>
	private void CampaignLevelComplete()
	{
		SessionData sessionData = Singleton<GameManager>.Instance.SessionData;

		// The results object is assigned to the session first, so ProcessEndOfLevelInfo and the
		// analytics event later read this race's object rather than one left over from an earlier
		// race.
		SessionData.RaceResultsData raceResultsData = (sessionData.raceResultsData = new SessionData.RaceResultsData());


		int levelID = 0;
		
			if( (sessionData.currentCampaign != null) && (sessionData.currentMission != null) )
			{
				levelID = sessionData.currentNode.id;
			}
		
		LevelResultsStats levelResults = Singleton<GameManager>.Instance.SavedData.LevelResults[levelID];


		// The time comes from the GameplayStatTracker that SetupMainPlayer added and reset to
		// zero.
		float levelTime = Singleton<LevelManager>.Instance.MainPlayer.GetComponent<GameplayStatTracker>().GetTimeScore();
		// round the time off to 3 decimal places, so we match what's displayed on the screen.
		levelTime = (float) Math.Round(levelTime, 3);
		
		bool invalidTime = false;
		
		// A time of 5 seconds or less is treated as impossible. It is replaced by 3600, which then
		// goes through the mission checks and into raceResultsData. The saved best time and rating
		// are left unchanged, and the tracked level events are logged.
		if(levelTime <= 5f)
		{
			invalidTime = true;
			levelTime = 3600f;

			string eventList = "There was an unrealistic time being entered for this race \n";

			LevelEventTracker levelTracker = Singleton<LevelManager>.Instance.MainPlayer.GetComponent<LevelEventTracker>();
			// Builds one log line per tracked event, containing its key, ID, progress, index and
			// the names of its metadata keys; metadata values are not included.
			foreach(KeyValuePair<string, LevelEvent> pair in levelTracker.GetCurrentData().m_levelEvents)
			{
				eventList = eventList + " - LevelEvent "+ pair.Key; 
				eventList = eventList +"\t ID : "+ pair.Value.ID;
				eventList = eventList +"\t Progress : "+ pair.Value.Progress;
				eventList = eventList +"\t Index : "+ pair.Value.Index;
				foreach(string metaKey in pair.Value.MetaData.Keys)
				{
					eventList =  eventList +"\t\t MedaData: "+ metaKey;
				}
				eventList +="\n";
			}
			Debug.LogError(eventList);
		}
		
		bool metAMission = false;
		
		bool defeatedGhost = false;
		
		
		List<int> completedMissions = new List<int>();
		
		List<int> newCompletedMissions = new List<int>();
		
		List<Mission> missions = new List<Rules.Mission>();
		
		List<Mission> newMissions = new List<Rules.Mission>();
		
		
		
		// Missions are scored in list order and their positions are recorded. That position is
		// what the rating and gold checks below use.
		for(int i=0; i< sessionData.currentNode.missionList.Count; ++i)
		{
			
			Mission mission = sessionData.currentNode.missionList[i];
			
			// A mission is scored by type only when its conditions pass.
			if(mission.conditions.Evaluate("LevelManagerCallback.OnLevelComplete", mission, mission, null) == true)
			{
				bool missionSuccess = false;
				
				// for now, hardcoding mission types.  This may not be viable for the future, but it seems like a load of work to support dynamic mission requirements.  Unless there's some value in having something so free flow from a design standpoint, we should leave this static as it is.
				switch(mission.type)
				{
				// A Time mission passes when the rounded time is strictly below mission.value:
				// 59.999 against 60 passes, but 60.000 does not. A Time pass does not set
				// metAMission; that is decided after the loop.
				case "Time" :
					if(levelTime < mission.value)
					{
						missionSuccess = true;
					}
					
					break;
					
				// TimeRecord compares against the race's target goal value rather than the
				// mission's own value. A pass immediately counts as a win and as defeating the
				// ghost.
				case "TimeRecord" :
					
					if(levelTime < sessionData.raceSetupData.targetGoal.goalValue)
					{
						missionSuccess = true;
						metAMission = true;
						defeatedGhost = true;
					}
					
					break;

				// A mission of any other type is logged and never succeeds.
				default :
					Debug.LogError("What type of mission have we finished : " + mission.type);
					break;
				}
				
				if(missionSuccess == true)
				{
					completedMissions.Add(i);
					
					missions.Add(mission);
					
					// Example: with a saved ratingAchieved of 1, passing missions 0 and 1 records
					// both as completed, but only index 1 (i+1 = 2 > 1) as new.
					if((i+1) > levelResults.ratingAchieved)
					{
						newCompletedMissions.Add(i);
						
						newMissions.Add(mission);
					}
				}
			}
		}
		
		// When no TimeRecord mission passed, the race is still won if any mission was newly
		// completed, which also sets newMissionAchieved. It is also won if the race's target-goal
		// mission was among those passed. Repeating an already earned mission that is not the
		// target counts as a loss.
		if(metAMission == false)
		{
			if(newMissions.Count > 0)
			{
				metAMission = true;
				raceResultsData.newMissionAchieved = true;
			}

			else if((sessionData.raceSetupData.targetGoal.mission != null) && (missions.Contains(sessionData.raceSetupData.targetGoal.mission) == true))
			{
				metAMission = true;
			}
		}
		
		string playerState = "loser";
		if(metAMission == true)
		{
			// Gold requires the mission at index 2 to be newly completed in this race. Passing it
			// again once already earned gives the plain winner status.
			if(newCompletedMissions.Contains(2) == true)
				playerState = "winner_gold";
			else
				playerState = "winner";
		}
		
		// The status is looked up by name in the rules data and applied to the main player.
		Status s = RulesManager.Instance().GetByName<Status>(playerState, true);
		GameObject player = Singleton<LevelManager>.Instance.MainPlayer;
		player.GetComponent<RulesHandle>().RulesMixin.AddStatus(s, player, player, -1);
		
		PlayerHUD.instance.ShowResultsBanner(metAMission);
		
		Rules.Mission bonusMission = null;
		
		// The first mission tagged bonus, if there is one, is reported whether or not it was
		// completed.
		foreach(Rules.Mission tempMission in sessionData.currentNode.missionList)
		{
			if(tempMission.tags.Contains("bonus"))
			{
				bonusMission = tempMission;
				break;
			}
		}
		
		
		raceResultsData.completedRaceIDs = completedMissions;
		raceResultsData.defeatedGhost = defeatedGhost;
		raceResultsData.win = metAMission;
		raceResultsData.levelTime = levelTime;
		raceResultsData.levelBestTime = levelResults.bestTime;
		raceResultsData.completedMissions = missions;
		raceResultsData.newCompletedMissions = newMissions;
		raceResultsData.newCompletedRaceIDs = newCompletedMissions;
		raceResultsData.bonusMission = bonusMission;
		// When the time was invalid, the saved best time and ratingAchieved stay as they were and
		// setBestTime stays false.
		if(invalidTime == false)
		{
			if(levelTime < levelResults.bestTime)
			{	
				levelResults.bestTime = levelTime;
				raceResultsData.setBestTime = true;
			}
			
			// The rating is the number of missions passed in this race, but it is never lowered:
			// passing 2 missions with a saved rating of 3 keeps 3.
			levelResults.ratingAchieved = Mathf.Max(missions.Count, levelResults.ratingAchieved);
		}
	}



	/// <summary>
	/// Extracts only the tracked events under the SET and IE keys. These form the replay input for
	/// both campaign and challenge ghosts.
	/// </summary>
	private static List<LevelEvent> RetrieveGhostEvents ()
	{
		
		LevelEventTracker levelTracker = Singleton<LevelManager>.Instance.MainPlayer.GetComponent<LevelEventTracker>();

        List<LevelEvent> ghostEvents = levelTracker.ExtractGhostDataEvents(new string[]
                                                                       {"SET","IE"});
		
        return ghostEvents;
	}




	/// <summary>
	/// Unlike a campaign run, a challenge run always records a ghost. It is stored under the fixed
	/// name challenge_data along with the unrounded time. OnLeaveGameScene later formats that time
	/// to three places and serializes this ghost when sending a challenge.
	/// </summary>
	private void ChallengeLevelComplete()
	{
		SessionData.RaceResultsData raceResultsData = new SessionData.RaceResultsData();

		GameplayStatTracker statTracker = Singleton<LevelManager>.Instance.MainPlayer.GetComponent<GameplayStatTracker>();

		raceResultsData.levelTime = statTracker.GetTimeScore();

		EquipmentModule equipMod = Singleton<LevelManager>.Instance.MainPlayer.GetComponent<WargearManager>().EquipmentModule;
		
		string[] equipList = equipMod.GetEquipmentList();
		
		GhostCreator gc = new GhostCreator(TalviNia.PersistenceManager.Instance.GetPath() + "challenge_data");

		List<LevelEvent> ghostEvents = RetrieveGhostEvents();
		gc.SetInputEvents(ghostEvents);
		
		gc.SetGear(equipList.OfType<string>().ToList<string>());

		StoreBoostsForGhost(Singleton<GameManager>.Instance.SessionData.raceSetupData, gc);

		raceResultsData.ghostForResult = gc;

		Singleton<GameManager>.Instance.SessionData.raceResultsData = raceResultsData;
	}



	/// <summary>
	/// Any race type other than Campaign or Challenge leaves the session's raceResultsData
	/// untouched.
	/// </summary>
	public override void levelEvent_OnLevelComplete ()
	{
		switch(Singleton<GameManager>.Instance.SessionData.raceSetupData.type)
		{
		case SessionData.RaceSetupData.RaceType.Campaign :
			CampaignLevelComplete();
			break;
			
		case SessionData.RaceSetupData.RaceType.Challenge :
			ChallengeLevelComplete();
			break;
		}
	}

	private static void StorePersistentRaceResults(GameplayStatTracker gst)
	{
	}

	// spawn the player based on the data passed in.  This method doesn't actually handle the set up of the player, but just simply creates a player and returns the player object.
	public override GameObject SpawnPlayer (Rules.PlayerSpawn playerSpawnData)
	{
		
		// The spawner tag picks the spawn node, and the session's character data maps this player
		// key to a rules object name. The object is spawned at the node's position and rotation
		// and given its listed statuses. An EventTriggerAgent is added only when trigger data
		// exists.
		SpawnNode spawnNode = Singleton<LevelManager>.Instance.GetSceneSpawnNodeWithTag(playerSpawnData.spawner);
		string characterName = (string) Singleton<GameManager>.Instance.SessionData.characterData[playerSpawnData.player];
				Rules.Object obj = RulesManager.Instance().GetByName<Rules.Object>(characterName,true);
				
				// spawn the character
				GameObject player = WorldObjectHelpers.SpawnObject(null, playerSpawnData.player, obj, spawnNode.transform.position, spawnNode.transform.rotation);
				
				// Set up anything specific to the character's set up that needed to wait for data to be loaded.
				GameRulesHandle handle = player.GetComponent<GameRulesHandle>();

				foreach(Status status in playerSpawnData.statusList)
				{
					handle.RulesMixin.AddStatus(status,player,player,-1);
				}
				
				if(playerSpawnData.eventTriggerList != null)
				{
					EventTriggerAgent trigAgent = player.AddComponent<EventTriggerAgent>();
					trigAgent.SetEventTriggers(playerSpawnData.eventTriggerList);
				}
				
				return player;
	}

	/// <summary>
	/// Shared setup for every spawned player: it subscribes to scene-node changes, turns off AI,
	/// and adds the gameplay logic and event-tracking components. SetupNonUserPlayer looks for the
	/// LevelEventTracker added here and deactivates a player that lacks one.
	/// </summary>
	public override void SetupPlayer (Rules.PlayerSpawn spawnData, GameObject playerObject)
	{
		
		// Do the character set up and add the general controller components.
		
		// set up event handling
		EntityController entCon = playerObject.GetComponent<EntityController>();
		
		entCon.OnChangeSceneNode += entityEvent_OnChangeSceneNode;

		// Turn off player event generation --- live player's state is now fully controllable via UI, so turn off AI is necessary,
		//   but it doesn't want to totally disable events from player's object, so there's a separate fcn to set this explicitly.
		Rules.RulesMixin rulesMixin = RulesSystemCallbacks.Instance.GetRulesMixin(playerObject);
		rulesMixin.OnDisableAI(playerObject);
		
		// Add gameplay logic handler component
		playerObject.AddComponent<GameplayLogicHandler>();

        // Add the level event tracking component
        playerObject.AddComponent<LevelEventTracker>();

		// Set proper turn and jump difficulty settings.
		Singleton<GameplayTuningManager>.Instance.SetGameplayTuningVariablesForLevel(playerObject);
	}
	
	public override void SetupMainPlayer (Rules.PlayerSpawn spawnData, GameObject playerObject)
	{
		// Add any components that are only game user specific.
		playerObject.AddComponent<GameplayInputHandler>();

        // The time score starts at zero here. Both completion handlers read the main player's time
        // from this component.
        playerObject.AddComponent<GameplayStatTracker>().ResetTimeScore(0);
				
		GearTracker gearTracker = playerObject.GetComponent<GearTracker>();
		// This call passes null, whereas RetrieveGhostCallback passes the ghost's GhostCreator to
		// the same method.
		gearTracker.RefreshGear(null);
	}

	// NPC player setup.
	public override void SetupNonUserPlayer(Rules.PlayerSpawn spawnData, GameObject playerObject)
	{
        // Turns a non-user racer into a ghost. Friend challenge JSON takes precedence over a saved
        // ghost ID. A parse failure, a JSON root that is not an object, or a missing tracker
        // deactivates the racer. When there is neither challenge data nor a ghost ID, nothing is
        // loaded and the object stays active.
        LevelEventTracker levelEventTracker = playerObject.GetComponent<LevelEventTracker>();
		
		if (levelEventTracker != null)
		{
			int levelID = 0;
			
				if( (Singleton<GameManager>.Instance.SessionData.currentCampaign != null) && (Singleton<GameManager>.Instance.SessionData.currentMission != null) )
				{
					levelID = Singleton<GameManager>.Instance.SessionData.currentNode.id;
				}
				
				if (!string.IsNullOrEmpty(Singleton<GameManager>.Instance.SessionData.friendChallengeData.ghostData))
				{
					try
					{
						JsonReader reader = new JsonReader(new StringReader(Singleton<GameManager>.Instance.SessionData.friendChallengeData.ghostData));
					
						// A JSON root that is not an object deserializes to something other than a
						// dictionary, so the cast yields null and the racer is hidden.
						Dictionary<string, System.Object> newGhost = reader.Deserialize() as Dictionary<string, System.Object>;
						if(newGhost != null)
						{
							GhostCreator gcc = new GhostCreator(string.Empty);
							
							Dictionary<string, System.Object> versionInfo =  newGhost["versionInfo"] as Dictionary<string, System.Object>;
							// The saved object must hold "saveObject" plus versionInfo.version. A
							// missing key throws, which the catch below logs, and the racer is
							// then hidden like one with no ghost.
							gcc.RestoreGhost(newGhost["saveObject"], Convert.ToInt32(versionInfo["version"]));
							RetrieveGhostCallback(playerObject, gcc);
						}
						else
						{
							playerObject.SetActive(false);
						}
					}
					catch (Exception e)
					{
						Debug.LogError("There was a problem deserializing ghost " + e.ToString());  
						playerObject.SetActive(false);
					}
				}
				else
				{
					string ghostID = Singleton<GameManager>.Instance.SessionData.raceSetupData.ghostID;
					if (!string.IsNullOrEmpty(ghostID))
					{
						// The player object is passed along with the callback, matching
						// RetrieveGhostCallback's first parameter.
						Singleton<GameManager>.Instance.SavedData.RetrieveGhost(ghostID, levelID, new SavedData.GhostResponse(RetrieveGhostCallback), playerObject);
					}
				}
		}
		else
		{
			playerObject.SetActive(false);
		}
	}

	/// <summary>
	/// Dresses the racer in the ghost's recorded gear, then attaches a GhostController holding the
	/// recorded events. A null ghost, or one with no events, deactivates the racer. The gear is
	/// applied even when the events turn out to be empty.
	/// </summary>
	private static void RetrieveGhostCallback(GameObject playerObject, GhostCreator gc)
    {
        if (gc != null)
        {			
                if (gc.GetGear() != null)
                {
                    EquipmentModule equipMod = playerObject.GetComponent<WargearManager>().EquipmentModule;
				
                    foreach (string gear in gc.GetGear())
                    {
                        equipMod.Equip(gear);
                    }
				
                    GearTracker gearTracker = playerObject.GetComponent<GearTracker>();
                    gearTracker.RefreshGear(gc);
				
                    GameLogicFunctions.EquipPlayerObjectFromWargearManager(playerObject, true);

                    // This is a hack.  We think there is a Wargear setup done for friends challenge or something after this code is done, which we need to override,
                    // so that the ghost displays its equipment.
                    PlayerPrefs.SetInt("dontUseDisplayGear",1);
                }
				
                List<LevelEvent> ghostEvents = gc.GetInputEvents();
                if (ghostEvents != null && ghostEvents.Count > 0)
                {
                    // levelEvent_OnLevelStart later sets Active on every player that carries this
                    // controller.
                    GhostController gco = playerObject.AddComponent<GhostController>();
                    gco.SetLevelEvents(ghostEvents);
                }
                else
                {
                    playerObject.SetActive(false);
                }
        }
        else
        {
            playerObject.SetActive (false);
        }
	}
	
	/// <summary>
	/// Draws gizmo ranges for at most one category, in priority order turn, exit turn, then jump. A
	/// node holding both turnLeft and jump statuses therefore draws only turn ranges.
	/// </summary>
	public override void RegisterEventNodeCallback(CommonSceneNode.LaneData.EventNodeData eventNodeData, Spline spline)
	{
		// Without a matrix, I couldn't resolve access to the turn statuses statically, so I went with a search to divide the statuses for a node up into categories, then register the appropriate ranges for gizmos.


		// search for turn statuses
		bool isTurn = System.Array.Exists(eventNodeData.eventNode.m_rulesStatuses, delegate(String s) { return s.Equals("turnLeft") || s.Equals("turnRight"); });

		// search for exit turn statuses
		bool isExitTurn = System.Array.Exists(eventNodeData.eventNode.m_rulesStatuses, delegate(String s) { return s.Equals("exitTurn"); });

		// search for jump statuses
		bool isJump = System.Array.Exists(eventNodeData.eventNode.m_rulesStatuses, delegate(String s) { return s.Equals("jump"); });
				


		// if it's a turn event, then register it.
		if(isTurn == true)
		{
			Singleton<GameplayTuningManager>.Instance.GizmoHelperDrawTurnRanges(eventNodeData.eventNode, spline, eventNodeData.splinePercentage, GameplayTuningManager.ActionSegment.Enter);
		}

		// if it's a exit turn event, then register it.
		else if(isExitTurn == true)
		{
			Singleton<GameplayTuningManager>.Instance.GizmoHelperDrawTurnRanges(eventNodeData.eventNode, spline, eventNodeData.splinePercentage, GameplayTuningManager.ActionSegment.Exit);
		}

		// if it's a jump event, then register it.
		else if(isJump == true)
		{
			Singleton<GameplayTuningManager>.Instance.GizmoHelperDrawJumpRanges(eventNodeData.eventNode, spline, eventNodeData.splinePercentage);
		}
	}




	/// <summary>
	/// A campaign race finishes its results, sends analytics and moves to the results screen. A
	/// challenge race reports its time online and moves to the last-chance screen. For every race
	/// type, the queuing flags cleared in OnEnterGameScene are restored at the end.
	/// </summary>
	public override void OnLeaveGameScene ()
	{
		if (Singleton<GameManager>.Instance.SessionData.raceSetupData.type == SessionData.RaceSetupData.RaceType.Campaign)
		{
			ProcessEndOfLevelInfo();

			SendSwrveRaceFinishedEvent();
		}
		
		
		GameManager gameManager = Singleton<GameManager>.Instance;
		switch(gameManager.SessionData.raceSetupData.type)
		{
		case SessionData.RaceSetupData.RaceType.Campaign :
			
			gameManager.TransitionScene("level_results_screen", false);
			break;
			
		case SessionData.RaceSetupData.RaceType.Challenge :
			
			Singleton<SceneController>.Instance.FireGameEvent("challenge_complete");
			
			SessionData.FriendChallengeData currChallenge = gameManager.SessionData.friendChallengeData;
			
			
			FRSOnlineUser user1 = ((FRSOnlineUser)Singleton<OnlineManager>.Instance.User);
	
			// The result time is passed through FormatToDecimalPlace with 3 and converted back to
			// float. That single value is used for the challenge, for both score reports and for
			// user1's time.
			float time = Convert.ToSingle(Utilities.MathHelper.FormatToDecimalPlace(gameManager.SessionData.raceResultsData.levelTime, 3));
			
			int rating = ((FRSOnlineUser)FRSOnlineManager.FRSInstance.User).Rating;
			
			
			currChallenge.user1.user = user1;
			currChallenge.user1.rating = rating;
			currChallenge.user1.time = time;
	
			// Sending a new challenge: the ghost captured by ChallengeLevelComplete is serialized,
			// and its bytes are turned into a string with the platform's default encoding before
			// being posted. The score is then reported, sendChallenge is cleared so the challenge
			// goes out only once, and the screen context becomes Sent.
			if(currChallenge.sendChallenge == true)
			{

                byte[] serializedGhost = gameManager.SessionData.raceResultsData.ghostForResult.SaveGhost();

                string ghost = System.Text.Encoding.Default.GetString(serializedGhost);
				
                string arrString = ChallengeData.SerializeChallengeDetails(currChallenge.trackSelected.id,false,false);
                
                FRSOnlineManager.FRSInstance.Challenge(currChallenge.user2.user.socialID, 
				                                       arrString, 
				                                       time, 
				                                       currChallenge.matchGear, 
				                                       rating,
				                                       ghost,
				                                       new WWWCallHelper.CallResponse(OnlineMessageCallback));
				
                Scene arena = RulesManager.Instance().GetByName<Scene> (currChallenge.trackSelected.scene, true);
				
                FRSOnlineManager.FRSInstance.ReportScore(time, 
				                                         0, 
				                                         time, 
				                                         arena.id, 
				                                         rating,
				                                         new WWWCallHelper.CallResponse(OnlineMessageCallback),
				                                         string.Empty,
				                                         currChallenge.challengeID);
				
                currChallenge.sendChallenge = false;
				
                Singleton<GameManager>.Instance.SessionData.friendChallengeData.screenContext = LastChanceScreenContext.Context.Sent;
				
                gameManager.TransitionScene("last_chance_screen", false);
            }
			else
			{
				// Answering a received challenge: the score is reported, and the player's saved
				// equipped gear is put back on the inventory object. The stored friend challenge
				// with the same id then supplies the opponent's data.
				currChallenge.screenContext = LastChanceScreenContext.Context.Results;
				
				Scene arena = RulesManager.Instance().GetByName<Scene> (currChallenge.trackSelected.scene, true);
				
				FRSOnlineManager.FRSInstance.ReportScore(time, 
				                                         0, 
				                                         time, 
				                                         arena.id, 
				                                         rating,
				                                         new WWWCallHelper.CallResponse(OnlineMessageCallback),
				                                         string.Empty, 
				                                         currChallenge.challengeID);

				List<string> gearList = TalviNia.CommonInventoryManager.ExtractListOfEquippedGear(gameManager.SavedData.PersistentPlayerData.inventory);
				WargearManager wargear = gameManager.SessionData.InventoryPlayerObject.GetComponent<WargearManager>();
				wargear.EquipWargear(gearList);

				ChallengeData returnedChallenge = null;
				
			    // The current challenge id must appear in FriendChallenges, because the opponent's
			    // user, time, track and gear below are all read from the matching entry.
			    foreach(ChallengeData eachChallenge in FRSOnlineManager.FRSInstance.FriendChallenges)
			    {
				
				    if(eachChallenge.challengeID == currChallenge.challengeID)
				    {
						returnedChallenge = eachChallenge;
						break;
					}
				}
				
				FRSOnlineUser user2 = ((FRSOnlineUser)FRSOnlineManager.FRSInstance.Friends[Convert.ToString(returnedChallenge.otherSocialID)]);
				
				currChallenge.user2.user = user2;
				currChallenge.user2.rating = returnedChallenge.challengeGear;
				currChallenge.user2.time = returnedChallenge.challengeTime;
	
				currChallenge.challengeID = returnedChallenge.challengeID;
				currChallenge.trackSelected = RulesManager.Instance().GetByID<ChallengeTracks.TrackData>(returnedChallenge.challengeTrackID);
	
				currChallenge.matchGear = returnedChallenge.matchedGear;
				
				// The comparison is strict, so a tie goes to the opponent: 42.5 against 42.5
				// records user2 as the winner.
				if(currChallenge.user1.time.Value < currChallenge.user2.time.Value)
				{
					currChallenge.winnerResults = user1;
				}
				else
				{
					currChallenge.winnerResults = user2;
				}
				
				currChallenge.claimReward = false;
				
				currChallenge.screenContext = LastChanceScreenContext.Context.Results;
				
				gameManager.TransitionScene("last_chance_screen", false);
			}
			
			break;
		}

		
        // Swrve analytics - Re-enable events queuing for Swrve.
        if (Singleton<SwrveAnalyticsWrapper>.Exists == true)
        {
            Singleton<SwrveAnalyticsWrapper>.Instance.bSendSwrveQueuedEvents = true;
            Singleton<SwrveAnalyticsWrapper>.Instance.bSendSwrveQueuedEvents2 = true;

        }

    }

    /// <summary>
    /// Shared by the challenge post and the score reports. A non-zero error code or a null response
    /// sets errorSending; a success never clears it.
    /// </summary>
    private static void OnlineMessageCallback(object r, int error)
    {
        if (error != 0 || r == null)
        {
            Singleton<GameManager>.Instance.SessionData.friendChallengeData.errorSending = true;
        }
    }


	/// <summary>
	/// Summarises the campaign race just completed, and runs after ProcessEndOfLevelInfo so that
	/// the skill average is already set. When a mission is new, the status is FirstMedal if every
	/// passed mission is new (2 of 2) and BetterMedal otherwise (1 new of 2). When no mission is
	/// new, the status is Attempt if nothing passed and Repeat otherwise.
	/// </summary>
	private static void SendSwrveRaceFinishedEvent()
	{
        if (Singleton<SwrveAnalyticsWrapper>.Exists == true)
        {
			SessionData session = Singleton<GameManager>.Instance.SessionData;
			
			Dictionary<string, string> eventInfo = new Dictionary<string, string>();
			eventInfo.Add("levelTime", session.raceResultsData.levelTime.ToString());
			eventInfo.Add("levelSkillAvg", session.raceResultsData.levelSkillAverage.ToString());
			eventInfo.Add("completedMissions", session.raceResultsData.completedMissions.Count.ToString());
			if(session.raceResultsData.newMissionAchieved == true)
			{
				if(session.raceResultsData.completedMissions.Count == session.raceResultsData.newCompletedMissions.Count)
				{
					eventInfo.Add("MissionStatus", "FirstMedal");
				}
				else
				{
					eventInfo.Add("MissionStatus", "BetterMedal");
				}
			}	
			else
			{
				if(session.raceResultsData.completedMissions.Count == 0)
				{
					eventInfo.Add("MissionStatus", "Attempt");
				}
				else
				{
					eventInfo.Add("MissionStatus", "Repeat");
				}
			}
			eventInfo.Add("usingWax", session.raceSetupData.usingWax ? "true" : "false");
			eventInfo.Add("usingUllr", session.raceSetupData.usingUllr ? "true" : "false");
			eventInfo.Add("usingRestart", session.raceSetupData.usingRestart ? "true" : "false");
			
			
			// The node name is passed through PadIntegerInString with 4 and appended to the
			// RaceCompleted. prefix to form the event name.
			Singleton<SwrveAnalyticsWrapper>.Instance.NamedEvent("RaceCompleted."+StringHelper.PadIntegerInString(session.currentNode.name,4), eventInfo);
		}
		
	}
}
