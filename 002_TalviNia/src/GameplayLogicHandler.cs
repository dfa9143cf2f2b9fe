/*
 * Turns a player's timed inputs at level event nodes (start, jumps, lunges, start boosts and
 * turns) into scores, speed penalties, rule events, movement calls and HUD popups. Most actions
 * come in two steps: a prep handler records the distance from the player to the node as a level
 * event keyed by the node's ID, and the matching handle method later retrieves that event,
 * converts the distance into an accuracy percentage, asks GameplayTuningManager for the result and
 * writes the score back onto the same event. PerfectRunBoosts and tutorial mode let SummonUllr
 * turn a missed or imperfect action into a perfect one. Checkpoints store position, spline
 * percentage, time and speed, and RewindToCheckpoint restores them and drops every later event.
 * Start must run before any handler, because every method relies on the cached components.
 */
using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// Componetn for execting specific gameplay logic
/// </summary>
public class GameplayLogicHandler : MonoBehaviour
{
	private MovementController m_movementController;
	private LevelEventTracker m_levelEventTracker;
	private SpeedModel m_speedModel;
	/// <summary>
	/// Stays null on every player except the main one, and then DisplayPopup shows nothing.
	/// </summary>
	private PlayerHUD m_playerHUD;
	private RulesHandle m_rulesHandler;
	private GameplayStatTracker m_gameplayStatTracker;
	/// <summary>
	/// Movement of the first other player in LevelManager's list, set only on the main player;
	/// RewindToCheckpoint uses it to resynchronise that player's ghost.
	/// </summary>
	private MovementController m_ghostMovementController;
	private GearTracker m_gearTracker;
	/// <summary>
	/// Charges that turn a miss or an imperfect action into a perfect one; each SummonUllr call
	/// outside tutorial mode spends one.
	/// </summary>
	public int PerfectRunBoosts = 0;
	
	/// <summary>
	/// While set, HandleTurn forces the turn accuracy to the 50 percent midpoint and
	/// HandleNoActionInTurn does not summon again; the exit segment of a turn clears it.
	/// </summary>
	private bool m_perfectTurnActive = false;
	/// <summary>
	/// Records whether the enter segment of the current turn showed the "feedback_perfect" popup,
	/// so that a perfect exit can use the kicker popup instead.
	/// </summary>
	private bool m_turnStartPerfect = false;
	private bool m_tutorialMode = false;

	/// <summary>
	/// Built in Start around this game object; HandleProJump forwards all its events to it.
	/// </summary>
	private GameplayLogic.ProJumpLogic m_proJumpLogicHandlerObject;

	#region init
	/// <summary>
	/// This is a silly function. 
	/// - I'm using it to cache components for now, but it could also initialize data specific to the object it's attached to
	/// </summary>    
	public void Start()
	{
		// Instantiate pro jump card logic
		m_proJumpLogicHandlerObject = new GameplayLogic.ProJumpLogic(gameObject);
        
		// cache components
		m_movementController = gameObject.GetComponent<MovementController>();
		m_levelEventTracker = gameObject.GetComponent<LevelEventTracker>();
		m_speedModel = gameObject.GetComponent<SpeedModel>();
		m_playerHUD = null;
		m_ghostMovementController = null;
		
		// Only the main player gets a HUD and a ghost reference; for other players both stay null.
		if(Singleton<LevelManager>.Instance.MainPlayer == this.gameObject) 
		{
			m_playerHUD = (PlayerHUD)Object.FindObjectOfType(typeof(PlayerHUD));
			
			// This only logs; the loop below still takes the first player that is not this one.
			if(Singleton<LevelManager>.Instance.Players.Count > 2)
			{
				Debug.LogError("Why are there more than 2 players in the scene? ");
			}
			foreach(GameObject gameObjReference in Singleton<LevelManager>.Instance.Players)
			{
				if(gameObjReference != gameObject)
				{
					m_ghostMovementController = gameObjReference.GetComponent<MovementController>();
					break;
				}
			}
		}
		
		m_rulesHandler = gameObject.GetComponent<RulesHandle>();
		// Always taken from the main player, so the events and checkpoints of every player use the
		// main player's time score.
		m_gameplayStatTracker = Singleton<LevelManager>.Instance.MainPlayer.GetComponent<GameplayStatTracker>();
		m_gearTracker = gameObject.GetComponent<GearTracker>();
		
	}
	#endregion init
	
	#region hud

	/// <summary>
	/// Utility method to play a specific popup in the hud
	/// </summary>
	public void DisplayPopup(Rules.Popup popup, Rules.Popup hint = null)
	{
		// Popups run only on the handler that owns a HUD; either argument may be null and is then
		// skipped.
		if (m_playerHUD != null) 
		{
			if(popup != null)
			{
				popup.Execute();
			}
			if(hint != null)
			{
				hint.Execute();
			}
		}
	}
	
	#endregion hud

	#region player inputs

	/// <summary>
	/// Fetch an eventnode component from an hit trigger object
	/// </summary>
	/// <param name="jumpObj">hit trigger object</param>
	/// <returns>EventNode</returns>
	public EventNode FetchEventNode(GameObject jumpObj)
	{
		// Logs and returns null when the object has no EventNode.
		EventNode eventNode = jumpObj.GetComponent<EventNode>();
		if(eventNode == null)
		{ 
			Debug.LogError(jumpObj + " is not a valid event node "); return null;
		}
		return eventNode;
	}

	/// <summary>
	/// Input events can be organized by type to stat track
	/// </summary>
	/// <param name="eventName">Input prepended event name</param>
	public void AddInputLevelEvent(string eventName)
	{
		// Unique per name and frame, for example "OTFA" on frame 1200 gives "iOTFA_1200".
		string eventStr = "i" + eventName + "_" + Time.frameCount;
		float totalDistance = m_movementController.TotalDistanceTravelled;
		
		Dictionary<string, object> metaData = new Dictionary<string, object>();
		metaData.Add("IE", eventName);
		metaData.Add("SMCS", m_speedModel.GetCurrentSpeed());
		metaData.Add("CT", m_gameplayStatTracker.GetTimeScore());
		// Converts distance into the current scene to a percentage along its spline; for example,
		// a total of 350 with the scene node at 300 asks for the percentage at 50.
		float distSinceScene = m_movementController.TotalDistanceTravelled - m_movementController.m_sceneNode.DistanceValue;
		metaData.Add("CSP", m_movementController.SplinePath.GetPercentage(distSinceScene));
		
		m_levelEventTracker.AddLevelEvent(eventStr, totalDistance, metaData);
	}
	
	/// <summary>
	/// Same as add input level event, but can take custom meta inputs
	/// </summary>
	/// <param name="ID">Event string name</param>
	/// <param name="progress">Progress on the level</param>
	/// <param name="metaData">Dictionary of meta values</param>
	public void AddGameLevelEvent(string ID, float progress, Dictionary<string, object> metaData)
	{
		m_levelEventTracker.AddLevelEvent(ID, progress, metaData);
	}


	/// <summary>
	/// Stores how far ahead the jump node is when the prep input arrives, under the node's ID, so
	/// HandleJump can find it; a node at 500 with the player at 492 stores JPE 8.
	/// </summary>
	public void HandlePrepForJump(GameObject jumpObj)
	{
		EventNode jumpEvent = FetchEventNode(jumpObj);
		float distOfEvent = Singleton<LevelManager>.Instance.GetDistOfEventNode(jumpEvent);
		float currentDist = m_movementController.TotalDistanceTravelled;
		float distToEvent = distOfEvent - currentDist;
		AddInputLevelEvent("OTFA");
		Dictionary<string, object> metaData = new Dictionary<string, object>();
		metaData.Add("JPE", distToEvent);
		AddGameLevelEvent(jumpEvent.m_ID.ToString(), distOfEvent, metaData);
	}
	
	/// <summary>
	/// Same as the jump prep, but stores LPE; HandleLunge only checks whether this event exists.
	/// </summary>
	public void HandlePrepForLunge(GameObject jumpObj)
	{
		EventNode jumpEvent = FetchEventNode(jumpObj);
		float distOfEvent = Singleton<LevelManager>.Instance.GetDistOfEventNode(jumpEvent);
		float currentDist = m_movementController.TotalDistanceTravelled;
		float distToEvent = distOfEvent - currentDist;
		AddInputLevelEvent("OTFA");
		Dictionary<string, object> metaData = new Dictionary<string, object>();
		metaData.Add("LPE", distToEvent);
		AddGameLevelEvent(jumpEvent.m_ID.ToString(), distOfEvent, metaData);
	}
	
	/// <summary>
	/// Same as the jump prep, but stores SBPE, which HandleStartBoost turns into an accuracy.
	/// </summary>
	public void HandlePrepForStartBoost(GameObject jumpObj)
	{
		EventNode jumpEvent = FetchEventNode(jumpObj);
		float distOfEvent = Singleton<LevelManager>.Instance.GetDistOfEventNode(jumpEvent);
		float currentDist = m_movementController.TotalDistanceTravelled;
		float distToEvent = distOfEvent - currentDist;
		AddInputLevelEvent("OTFA");
		Dictionary<string, object> metaData = new Dictionary<string, object>();
		metaData.Add("SBPE", distToEvent);
		Debug.Log ("---------------BOOST PREP");
		AddGameLevelEvent(jumpEvent.m_ID.ToString(), distOfEvent, metaData);
	}

	public bool CanSummonUllr()
	{
		// True in tutorial mode even with no charges left.
		return m_tutorialMode || PerfectRunBoosts > 0;
	}

	/// <summary>
	/// Does nothing in tutorial mode. Otherwise it always spends a charge, but it fires
	/// "summon_ullr" only for the main player while the HUD's "Ullr" element is active.
	/// </summary>
	public void SummonUllr()
	{
		if(!m_tutorialMode)
		{
			PerfectRunBoosts--;
			if ( gameObject == Singleton<LevelManager>.Instance.MainPlayer
			     && m_playerHUD.GetElement("Ullr").activeSelf)
			{
				Singleton<SceneController>.Instance.FireGameEvent("summon_ullr", gameObject);
			}
		}
	}
	public void HandleStart()
	{
		m_rulesHandler.FireEvent("character_action", gameObject, gameObject);
		
		float setPenalty;
		Rules.Popup penaltyPopup;
		Rules.Popup hint;
		float successScore;
		AnimType animType;
		string performanceRating;
		// Stays 0 when there is no stat tracker, and that value is passed to the tuning lookup.
		float completionTime = 0.0f;
		if(m_gameplayStatTracker != null)
		{
			completionTime = m_gameplayStatTracker.GetTimeScore();
		}
		Singleton<GameplayTuningManager>.Instance.GetSuccessfulStartData(completionTime, out setPenalty, out successScore, out penaltyPopup, out hint, out animType, out performanceRating);
		// A zero score means the start was not scored, so the missed-start penalty and popups
		// replace the successful ones; the performance rating from the first lookup is kept.
		if(successScore == 0)
		{
			Singleton<GameplayTuningManager>.Instance.GetMissedStartData(out setPenalty, out penaltyPopup, out hint);
		}
		Dictionary<string, object> metaData = new Dictionary<string, object>();
		metaData.Add("SET", completionTime);
		metaData.Add("SS", successScore);
		AddInputLevelEvent("OnTapForStart");
		AddGameLevelEvent("input_start", 0.0f, metaData);
		DisplayPopup(penaltyPopup, hint);

		ApplySpeedPenalty(setPenalty);
		
		// The rule event name is the rating followed by "_start".
		m_rulesHandler.FireEvent(performanceRating + "_start", gameObject, gameObject);
	}
	
	public void HandleJump(GameObject jumpObj) 
	{  
		m_rulesHandler.FireEvent("character_action", gameObject, gameObject);
		
		EventNode eventNode = FetchEventNode(jumpObj);
		// Null means no prep event was recorded for this node.
		LevelEvent levelEvent = m_levelEventTracker.RetrieveLevelEvent(eventNode.m_ID.ToString());
		
		if(levelEvent == null) 
		{
			float propJumpEval = 10.0f;
			// With no charges left the jump is a miss: penalty, JS 0 logged at the node's
			// distance, a "jumpLaunch" with score 0 and a "miss" jump; levelEvent stays null, so
			// the scoring block is skipped.
			if(PerfectRunBoosts <= 0)
			{
				float setPenalty;
				Rules.Popup penaltyPopup;
				Rules.Popup feedback;
				Singleton<GameplayTuningManager>.Instance.GetMissedJumpData(out setPenalty, out penaltyPopup, out feedback);
				ApplySpeedPenalty(setPenalty);

				
				Dictionary<string, object> metaData = new Dictionary<string, object>();
				metaData.Add("JS", 0.0f);
				AddGameLevelEvent(eventNode.m_ID.ToString(), Singleton<LevelManager>.Instance.GetDistOfEventNode(eventNode), metaData);
				m_rulesHandler.FireEventWithArg("jumpLaunch", gameObject, gameObject, "score", 0.0f);
				m_rulesHandler.FireEvent("missed_jump", gameObject, gameObject);
				m_movementController.Jump ("miss");
				DisplayPopup(penaltyPopup, feedback);
			}
			else
			{
				// Creates the missing prep event at progress 0 and fetches it again, so the
				// scoring below runs and can use a charge.
				Dictionary<string, object> metaData = new Dictionary<string, object>();
				metaData.Add("JPE", propJumpEval);
				AddGameLevelEvent(eventNode.m_ID.ToString(), 0.0f, metaData);
				levelEvent = m_levelEventTracker.RetrieveLevelEvent(eventNode.m_ID.ToString());
			}
		}
		if(levelEvent != null)
		{
			// JPE 2 with a range of 8 gives 0.25 and an accuracy of 75; a distance at or beyond
			// the range gives 0, and a negative distance (player already past the node) clamps to
			// 100.
			float distOff = (float)levelEvent.MetaData["JPE"];
			float percentOff = distOff / Singleton<GameplayTuningManager>.Instance.GetPrepForJumpRange();
			percentOff = 1.0f - Mathf.Clamp(percentOff, 0.0f, 1.0f);
			float setPenalty;
			Rules.Popup penaltyPopup;
			Rules.Popup feedback;
			float jumpScore;
			AnimType animType;
			string performance;
			Singleton<GameplayTuningManager>.Instance.GetSuccessfulJumpData(percentOff*100.0f, m_gearTracker.m_jumpAssist, out setPenalty, out jumpScore, out penaltyPopup, out feedback, out animType, out performance);
			// Any nonzero penalty with a charge left spends that charge and scores the jump again
			// at 100 percent.
			if(PerfectRunBoosts > 0 && setPenalty != 0f)
			{
				SummonUllr ();
				Singleton<GameplayTuningManager>.Instance.GetSuccessfulJumpData(100.0f, m_gearTracker.m_jumpAssist, out setPenalty, out jumpScore, out penaltyPopup, out feedback, out animType, out performance);
			}
			// Dictionary.Add throws if this event already has a JS score, so each prep event can
			// be scored only once.
			levelEvent.MetaData.Add("JS", jumpScore);
			ApplySpeedPenalty(setPenalty);
			m_rulesHandler.FireEventWithArg("jumpLaunch", gameObject, gameObject, "score", jumpScore);
			
			m_rulesHandler.FireEvent(performance + "_jump", gameObject, gameObject);
			
			m_movementController.Jump(performance);
			DisplayPopup(penaltyPopup, feedback); 
		}
	}
	
	public void HandleLunge(GameObject lungeObj)
	{
		m_rulesHandler.FireEvent("character_action", gameObject, gameObject);

		EventNode eventNode = FetchEventNode(lungeObj);
		LevelEvent levelEvent = m_levelEventTracker.RetrieveLevelEvent(eventNode.m_ID.ToString());
		
		if(levelEvent == null)
		{
			if(PerfectRunBoosts <= 0)
			{
				float setPenalty;
				Singleton<GameplayTuningManager>.Instance.GetMissedLungeData(out setPenalty);
				// The penalty is negated here directly, so a positive tuning value slows the
				// player down.
				m_speedModel.ApplySpeedAdjustment(-setPenalty, 1.0f);
				Dictionary<string, object> metaData = new Dictionary<string, object>();
				metaData.Add("LS", 0.0f);
				AddGameLevelEvent(eventNode.m_ID.ToString(), Singleton<LevelManager>.Instance.GetDistOfEventNode(eventNode), metaData);
				m_rulesHandler.FireEvent("missed_lunge", gameObject, gameObject);
			}
			else
			{
				SummonUllr();
				Dictionary<string, object> metaData = new Dictionary<string, object>();
				metaData.Add("LPE", 10.0f);
				AddGameLevelEvent(eventNode.m_ID.ToString(), 0.0f, metaData);
				levelEvent = m_levelEventTracker.RetrieveLevelEvent(eventNode.m_ID.ToString());
			}
		}
		if(levelEvent != null)
		{
			// Every lunge that reaches this point scores a fixed 1, whatever its distance.
			levelEvent.MetaData.Add("LS", 1.0f);
			m_rulesHandler.FireEventWithArg("perform_lunge", gameObject, gameObject, "score", 1.0f);
		}
	}
	
	/// <summary>
	/// Mirrors HandleJump, but uses SBPE, the start-boost range, and the "_pro_start" rule events.
	/// </summary>
	public void HandleStartBoost(GameObject boostObj)
	{
		m_rulesHandler.FireEvent("character_action", gameObject, gameObject);

		EventNode eventNode = FetchEventNode(boostObj);
		LevelEvent levelEvent = m_levelEventTracker.RetrieveLevelEvent(eventNode.m_ID.ToString());
		
		if(levelEvent == null)
		{
			if(PerfectRunBoosts <= 0)
			{
				float setPenalty;
				Rules.Popup penaltyPopup;
				Rules.Popup feedback;
				Singleton<GameplayTuningManager>.Instance.GetMissedStartBoostData(out setPenalty, out penaltyPopup, out feedback);

				ApplySpeedPenalty(setPenalty);
				
				Dictionary<string, object> metaData = new Dictionary<string, object>();
				metaData.Add("SBS", 0.0f);
				AddGameLevelEvent(eventNode.m_ID.ToString(), Singleton<LevelManager>.Instance.GetDistOfEventNode(eventNode), metaData);
				m_rulesHandler.FireEvent("missed_lunge", gameObject, gameObject);
				DisplayPopup(penaltyPopup, feedback);
			}
			else
			{
				Dictionary<string, object> metaData = new Dictionary<string, object>();
				metaData.Add("SBPE", 10.0f);
				AddGameLevelEvent(eventNode.m_ID.ToString(), 0.0f, metaData);
				levelEvent = m_levelEventTracker.RetrieveLevelEvent(eventNode.m_ID.ToString());
			}
		}
		if(levelEvent != null)
		{
			// Same accuracy conversion as for jumps: a distance within the range maps linearly
			// from 100 at 0 down to 0 at the range.
			float distOff = (float)levelEvent.MetaData["SBPE"];
			float percentOff = distOff / Singleton<GameplayTuningManager>.Instance.GetPrepForStartBoostRange();
			percentOff = 1.0f - Mathf.Clamp(percentOff, 0.0f, 1.0f);
			float setPenalty;
			Rules.Popup penaltyPopup;
			Rules.Popup feedback;
			float boostScore;
			AnimType animType;
			string performance;
			Singleton<GameplayTuningManager>.Instance.GetSuccessfulStartBoostData(percentOff*100.0f, out setPenalty, out boostScore, out penaltyPopup, out feedback, out animType, out performance);
			// With a charge left, a nonzero penalty is replaced by the result for 100 percent.
			if(PerfectRunBoosts > 0 && setPenalty != 0f)
			{
				SummonUllr();
				Singleton<GameplayTuningManager>.Instance.GetSuccessfulStartBoostData(100.0f, out setPenalty, out boostScore, out penaltyPopup, out feedback, out animType, out performance);
			}
			levelEvent.MetaData.Add("SBS", boostScore);
			ApplySpeedPenalty(setPenalty);
			m_rulesHandler.FireEventWithArg("perform_start_boost", gameObject, gameObject, "score", boostScore);
			
			m_rulesHandler.FireEvent(performance + "_pro_start", gameObject, gameObject);
			
			DisplayPopup(penaltyPopup, feedback); 
		}
		
		
	}
	
	/// <summary>
	/// Runs when a turn passes with no input. With a charge or an active perfect turn, the enter
	/// segment runs as if the input came; a charge is spent only if no perfect turn is active yet.
	/// </summary>
	public void HandleNoActionInTurn(GameObject turnObj)
	{
		if(PerfectRunBoosts > 0f || m_perfectTurnActive)
		{
			if(!m_perfectTurnActive)
			{
				SummonUllr();
				m_perfectTurnActive = true;
			}
			HandleStartTurn(turnObj);
		}
		else
		{
			float setPenalty;
			Rules.Popup missedPopup;
			Rules.Popup feedback;
			Singleton<GameplayTuningManager>.Instance.GetMissedTurnData(GameplayTuningManager.ActionSegment.Enter, out setPenalty, out missedPopup, out feedback);

			ApplySpeedPenalty(setPenalty);

			m_rulesHandler.FireEvent("missed_turn", gameObject, gameObject);
			
			// Tells movement to take the curve in its "miss" context.
			m_movementController.SetCurveMovementContext("miss");
			DisplayPopup(missedPopup, feedback);
		}
	}
	
	public void HandleStartTurn(GameObject turnObj)
	{
		HandleTurn(turnObj, GameplayTuningManager.ActionSegment.Enter);
	}
	
	public void HandleExitTurn(GameObject turnObj)
	{
		HandleTurn(turnObj, GameplayTuningManager.ActionSegment.Exit);
	}
	
	public void HandleTurn(GameObject turnObj, GameplayTuningManager.ActionSegment segment)
	{
		m_rulesHandler.FireEvent("character_action", gameObject, gameObject);

		EventNode eventNode = FetchEventNode(turnObj);
		float eventRange = Singleton<GameplayTuningManager>.Instance.GetTurnRange(segment);

		float locOfEvent = Singleton<LevelManager>.Instance.GetDistOfEventNode(eventNode);
		// The scoring window is centred on the node; a node at 1000 with range 20 starts at 990,
		// and a player at 995 gives 5/20 = 0.25, so 25 percent.
		float eventStartLoc = locOfEvent - eventRange * 0.5f;

		float curPlayerLoc = m_movementController.TotalDistanceTravelled;
		float distAlready = curPlayerLoc - eventStartLoc;
		float startPercentage = Mathf.Clamp(distAlready / eventRange, 0.0f, 1.0f);

		if (m_perfectTurnActive)
		{
			// A perfect turn scores at the midpoint, the same 50 percent the charge rescore below
			// uses.
			startPercentage = 0.5f;
		}

		string levelStr = eventNode.m_ID.ToString();
		float progress = locOfEvent;
		Dictionary<string,object> metaData = new Dictionary<string,object>();
		metaData.Add("TE",startPercentage);	

		float setPenalty;
		Rules.Popup penaltyPopup;
		Rules.Popup feedback;
		float turnScore;
		AnimType animType;
		string performance;
		float slideStart;
		float slideEnd;
		Singleton<GameplayTuningManager>.Instance.GetSuccessfulTurnData(segment, startPercentage*100.0f, m_gearTracker.m_turnAssist, out setPenalty, out turnScore, out penaltyPopup, out feedback, out animType, out performance, out slideStart, out slideEnd);
		// A penalty at the real timing is replaced by the result for 50 percent; a charge is spent
		// and the turn is marked perfect so the exit also scores at the midpoint.
		if(PerfectRunBoosts > 0 && setPenalty != 0f)
		{
			Singleton<GameplayTuningManager>.Instance.GetSuccessfulTurnData(segment, 50.0f, m_gearTracker.m_turnAssist, out setPenalty, out turnScore, out penaltyPopup, out feedback, out animType, out performance, out slideStart, out slideEnd);
			SummonUllr();
			m_perfectTurnActive = true;
		}

		ApplySpeedPenalty(setPenalty);
		if(segment == GameplayTuningManager.ActionSegment.Exit)
		{
			AddInputLevelEvent("ORFA");
			// The exit score is averaged with the most recent enter score (TES); with no enter
			// event the average uses 0, so an exit of 80 alone gives 40.
			LevelEvent enterEvent = m_levelEventTracker.RetrieveMostRecentEventWithMetaType("TES");
			float averageScore = 0.0f;
			if(enterEvent != null)
			{
				averageScore = System.Convert.ToSingle(enterEvent.MetaData["TES"]);
			}
			float averageTurn = (averageScore + turnScore) * 0.5f;
			metaData.Add("TAS", averageTurn);
			// Ends the perfect turn after its exit segment.
			m_perfectTurnActive = false;
		}
		else
		{
			AddInputLevelEvent("OTFA");
			// Stored so the following exit segment can average with it.
			metaData.Add("TES", turnScore);
		}
		AddGameLevelEvent(levelStr, progress, metaData);
		
		if(segment == GameplayTuningManager.ActionSegment.Exit)
		{
			if(animType == AnimType.PERFECT)
			{
				//TUCA!
				m_rulesHandler.FireEventWithArg("tuck", gameObject, gameObject, "animStyle", (float)animType);
			}
			else
			{
				//The exit turn animation....
				m_rulesHandler.FireEventWithArg("exitTurn", gameObject, gameObject, "animStyle", (float)animType);
			}
			m_rulesHandler.FireEvent(performance + "_turn_exit", gameObject, gameObject);
		}
		else
		{
			m_rulesHandler.FireEventWithArg("startTurn", gameObject, gameObject, "animStyle", (float)animType);
			
			// Places the turn score between the slide bounds; start 40, end 80 and score 60 give
			// 0.5. Equal bounds leave 1 and avoid a division by zero.
			float distPercentage = 1.0f;
			if(slideEnd != slideStart)
			{
				distPercentage = (turnScore - slideStart) / (slideEnd - slideStart);
			}
			m_rulesHandler.FireEvent(performance + "_turn", gameObject, gameObject);
			m_movementController.Turn (performance, distPercentage);
		}
		Rules.Popup popupToFire = penaltyPopup;
		// The kicker popup logic applies only to the main player.
		if(Singleton<LevelManager>.Instance.MainPlayer == this.gameObject)
		{
		    //PerfectTurn to PerfectTurnWithKicker logic
			if(segment == GameplayTuningManager.ActionSegment.Enter)
			{
				if(penaltyPopup.popupType == "feedback_perfect")
				{
					m_turnStartPerfect = true;
				}
				else
				{
					m_turnStartPerfect = false;
				}
			}
			if(segment == GameplayTuningManager.ActionSegment.Exit &&
			   m_turnStartPerfect &&
			   penaltyPopup.popupType == "feedback_perfect")
			{
				// Both enter and exit were perfect, so the kicker variant replaces the plain
				// perfect popup.
				popupToFire = Rules.RulesManager.Instance().GetByName<Rules.Popup>("feedbackPerfectWithKicker", true);
			}
		}
		DisplayPopup(popupToFire, feedback);
	}

	#endregion player inputs

	public void RecordCheckpoint()
	{

		// Keyed by the current distance; CKSP, CKT and CS are the values RewindToCheckpoint reads
		// back.
		string levelStr = "checkpoint_" + m_movementController.TotalDistanceTravelled;
		float progress = m_movementController.TotalDistanceTravelled;
		Dictionary<string,object> metaData = new Dictionary<string,object>();	
		float distSinceScene = m_movementController.TotalDistanceTravelled - m_movementController.m_sceneNode.DistanceValue;
		metaData.Add("CKSP",m_movementController.SplinePath.GetPercentage(distSinceScene));
		metaData.Add("CKT", m_gameplayStatTracker.GetTimeScore());
		metaData.Add("CS", m_movementController.SpeedModel.GetCurrentSpeed());

		AddGameLevelEvent(levelStr, progress, metaData);
	}

	public void RewindToCheckpoint(string[] countdownStrings)
	{
		// Finds the latest scored jump (JS) or completed turn (TAS); with neither, there is
		// nothing to rewind to.
		LevelEvent latestJumpEvent = m_levelEventTracker.RetrieveMostRecentEventWithMetaType("JS");
		LevelEvent latestTurnEvent = m_levelEventTracker.RetrieveMostRecentEventWithMetaType("TAS");
		int latestLevelIndex = -1;
		if(latestJumpEvent != null && latestTurnEvent != null)
		{
			latestLevelIndex = Mathf.Max(latestJumpEvent.Index, latestTurnEvent.Index);
		}
		else if(latestTurnEvent != null)
		{
			latestLevelIndex = latestTurnEvent.Index;
		}
		else if(latestJumpEvent != null)
		{
			latestLevelIndex = latestJumpEvent.Index;
		}
		else
		{
			return;
		}


		// Looks for the most recent checkpoint (CKT), using 0 and latestLevelIndex as index
		// bounds; with none found, the rewind does nothing.
		LevelEvent latestLevelEvent = m_levelEventTracker.RetrieveMostRecentEventWithMetaType("CKT", 0, latestLevelIndex);
		if(latestLevelEvent == null)
		{
			return;
		}

		//now we are going to search for the last scene node before this checkpoint
		//we can do this but just taking the last checkpoint location to search for the scene node
		CommonSceneNode currentSceneNode = m_movementController.m_sceneNode;
		// Walks back through the scene nodes until one starts at or before the checkpoint's
		// distance.
		while(latestLevelEvent.Progress < currentSceneNode.DistanceValue)
		{
			currentSceneNode = currentSceneNode.m_prev;
		}
		SceneNode finalSceneNode = currentSceneNode as SceneNode;
		finalSceneNode.AttachAndRelocateCharacter(gameObject, latestLevelEvent.Progress, System.Convert.ToSingle(latestLevelEvent.MetaData["CKSP"]));
		Singleton<SceneController>.Instance.FireGameEvent("pause_progress", gameObject);

		m_rulesHandler.FireEvent("tuck", gameObject, gameObject);

		// Restores the speed at the checkpoint and stops movement until RestoreGameplay re-enables
		// it.
		m_movementController.SpeedModel.ForceImmediateExplicitSpeed(System.Convert.ToSingle(latestLevelEvent.MetaData["CS"]));
		m_movementController.DisableMovementController();
		// Read before the reset, so the ghost can resume from the time the player had reached.
		float compTimeBeforeRewind = m_gameplayStatTracker.GetTimeScore();
		m_gameplayStatTracker.ResetTimeScore(System.Convert.ToSingle(latestLevelEvent.MetaData["CKT"]));
		//handle ghost replaying logic
		if(m_ghostMovementController != null)
		{
			GhostController ghostController = m_ghostMovementController.gameObject.GetComponent<GhostController>();
			if(ghostController != null)
			{
				ghostController.DisableGhostMovement();
				ghostController.ReneableGhostMovementAtTime(compTimeBeforeRewind);
			}
		}

		//Handle SplineCamera
		Singleton<LevelManager>.Instance.GameplayCamera.SetPerfectFrame();

		//handle event deleting
		m_levelEventTracker.RemoveEventsFromIndexToIndex(latestLevelEvent.Index+1, -1);
		
		//countdown stuff
		OnScreenTimer countdown = Singleton<SceneController>.Instance.gameObject.AddComponent<OnScreenTimer>();
		countdown.SetTimerStrings(countdownStrings);
		countdown.SetObjectToNotifyOnTimerCompletion(Singleton<SceneController>.Instance.gameObject);
		
		//clear triggers that are stale
		Singleton<LevelManager>.Instance.ClearEventNodeTriggersInDistRange(gameObject, latestLevelEvent.Progress, -1f, "event_playerTriggered");
		Singleton<LevelManager>.Instance.ClearEventNodeTriggersInDistRange(gameObject, latestLevelEvent.Progress, -1f, "event_prepForJump");
		Singleton<LevelManager>.Instance.ClearEventNodeTriggersInDistRange(gameObject, latestLevelEvent.Progress, -1f, "event_prepForTurn");
		Singleton<LevelManager>.Instance.ClearEventNodeTriggersInDistRange(gameObject, latestLevelEvent.Progress, -1f, "event_finishedTurnAction");
		Singleton<LevelManager>.Instance.ClearEventNodeTriggersInDistRange(gameObject, latestLevelEvent.Progress, -1f, "event_jumpTakeoff");
		Singleton<LevelManager>.Instance.ClearEventNodeTriggersInDistRange(gameObject, latestLevelEvent.Progress, -1f, "event_prepForExitTurn");

		//reset trigger searches
		gameObject.GetComponent<EventTriggerAgent>().ResetEventTriggerSearchIndices();
	}

	/// <summary>
	/// Undoes the pause from RewindToCheckpoint by re-enabling movement and firing
	/// "restore_progress".
	/// </summary>
	public void RestoreGameplay()
	{		
		m_movementController.EnableMovementController();
		Singleton<SceneController>.Instance.FireGameEvent("restore_progress", gameObject);
	}
	
	public void StartCountdown(string[] countdownStrings)
	{
		// Unlike the rewind countdown, this one notifies the main player when it finishes.
		OnScreenTimer countdown = Singleton<SceneController>.Instance.gameObject.AddComponent<OnScreenTimer>();
		countdown.SetTimerStrings(countdownStrings);
		countdown.SetObjectToNotifyOnTimerCompletion(Singleton<LevelManager>.Instance.MainPlayer);
	}

    public void HandleProJump(GameplayLogic.ProJumpLogic.EventType eventType, GameObject targetObj)
    {
        m_proJumpLogicHandlerObject.HandleEvent(eventType, targetObj);
    }

	/// <summary>
	/// Only the size of the penalty counts; 3 and -3 both slow the player by 3, and 0 applies
	/// nothing.
	/// </summary>
	public void ApplySpeedPenalty(float penalty)
	{
		if(penalty != 0f)
		{
			if(penalty > 0f)
			{
				penalty = -penalty;
			}
			m_speedModel.ApplySpeedAdjustment(penalty, 1f);
		}
	}

	public void SetTutorialMode(bool active)
	{
		// While active, SummonUllr spends no charges and CanSummonUllr always returns true.
		m_tutorialMode = active;
	}
}
