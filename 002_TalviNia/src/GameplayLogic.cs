using UnityEngine;
using System.Collections.Generic;
using System;

public class GameplayLogic
{
    protected GameObject m_target;
    /// <summary>
    /// HandleEvent dispatches the four jump phases. A lift-off must come before an exit for the
    /// timestamp and jump node to be set.
    /// </summary>
    protected GameplayLogicHandler m_gameplayLogicHandler;
    protected MovementController m_movementController;
    protected LevelEventTracker m_levelEventTracker;
    protected SpeedModel m_speedModel;

    protected PlayerHUD m_playerHUD;

    protected RulesHandle m_rulesHandle;

    protected GameplayStatTracker m_gameplayStatTracker;

    protected MovementController m_ghostMovementController;

    protected GearTracker m_gearTracker;

    protected bool m_ullrSummoned;

    protected GameplayLogic() { }

	public GameplayLogic(GameObject target)  
    {
        m_target = target;
        m_movementController = target.GetComponent<MovementController>();
        m_levelEventTracker = target.GetComponent<LevelEventTracker>();
        m_speedModel = target.GetComponent<SpeedModel>();
        m_gameplayLogicHandler = target.GetComponent<GameplayLogicHandler>();
        m_playerHUD = null;
        m_ghostMovementController = null;

        // populate respective logic variables if target is a player in tandem session
        if (LevelManager.Instance.MainPlayer == target)
        {
            m_playerHUD = UnityEngine.Object.FindObjectOfType(typeof(PlayerHUD)) as PlayerHUD;

            // Only one other player is expected; with more, the first non-target player found
            // becomes the ghost.
            if (LevelManager.Instance.Players.Count > 2)
            {
                Debug.LogError("Why are there more than 2 players in the scene? ");
            }
            foreach (GameObject playerTarget in LevelManager.Instance.Players)
            {
                if (playerTarget != target)
                {
                    // found other player
                    m_ghostMovementController = playerTarget.GetComponent<MovementController>();
                    break;
                }
            }
        }

        // populate RulesHandle for easy "fire event" access
        m_rulesHandle = target.GetComponent<RulesHandle>();

        // populate stat tracker this target will use for single, cross session stats
        m_gameplayStatTracker = target.GetComponent<GameplayStatTracker>();

        m_gearTracker = target.GetComponent<GearTracker>();
	}

    /// <summary>
    /// Summons ullr if eligible. Base implementation only defines the one-time summon constraint.
    /// </summary>
    /// <returns><c>true</c>, if summon ullr was attempted, <c>false</c> otherwise.</returns>
    protected bool AttemptSummonUllr()
    {
        // The summon happens at most once until Reset clears the flag. Returns false when already
        // summoned, so callers check m_ullrSummoned first.
        if (!m_ullrSummoned && m_gameplayLogicHandler.CanSummonUllr())
        {
            m_ullrSummoned = true;
            m_gameplayLogicHandler.SummonUllr();
            return true;
        }
        return false;
    }

    public virtual void Reset()
    {
        m_ullrSummoned = false;
    }

    public class ProJumpLogic : GameplayLogic
    { 
        private double? m_liftOffTimeStamp;
        private List<double> m_landActionTimeStamps = new List<double>();

        private EventNode m_jumpNode;

        private bool m_perfectOverall = true;

        public enum EventType { JumpEnterAction, JumpLiftOff, JumpDurationAction, JumpExit };

        public ProJumpLogic(GameObject target) : base(target) { }

        public override void Reset()
        {
            base.Reset();
            m_liftOffTimeStamp = null;
            m_landActionTimeStamps.Clear();
            m_perfectOverall = true;
        }

        public void HandleEvent(EventType eventType, GameObject targetObj)
        {
            switch (eventType)
            {
                case EventType.JumpEnterAction:
                    HandleJumpEnterAction(targetObj);
                    break;
                case EventType.JumpLiftOff:
                    // Reset runs before lift-off handling. It clears the landing inputs and
                    // timestamp from the previous jump and also clears the one-time Ullr summon
                    // flag, so each jump gets its own summon chance.
                    Reset(); // reset proJump logic on first ledge lip hit
                    HandleJumpLiftOff(targetObj);
                    break;
                case EventType.JumpDurationAction:
                    HandleJumpDurationAction();
                    break;
                case EventType.JumpExit:
                    HandleJumpExit();
                    break;
            }
	    }

        public void HandleJumpEnterAction(GameObject jumpObj)
        {
            EventNode jumpEvtNode = m_gameplayLogicHandler.FetchEventNode(jumpObj);

            float currDistToJump = LevelManager.Instance.GetDistOfEventNode(jumpEvtNode); // current distance of jump node from level start
            float distTraveledCurrentRuntime = m_movementController.TotalDistanceTravelled; // total dist traveled during current runtime (does not include distance traveled in previous runtimes)

            // This is how far ahead the jump node still is when the input is made. It is stored as
            // "JPE" and read back at lift-off to score the enter timing.
            float enterActionOffset = currDistToJump - distTraveledCurrentRuntime; 

            Dictionary<string, object> metaData = new Dictionary<string, object> { { "JPE", enterActionOffset } };
            m_gameplayLogicHandler.AddGameLevelEvent(jumpEvtNode.m_ID.ToString(), currDistToJump, metaData);

            m_gameplayLogicHandler.AddInputLevelEvent("OTFA"); // off the ground action on the jump ramp

            m_rulesHandle.FireEvent("character_action", m_target, m_target);
        }

        public void HandleJumpLiftOff(GameObject jumpObj)
        {
            m_liftOffTimeStamp = Time.time;

            EventNode jumpEvtNode = m_gameplayLogicHandler.FetchEventNode(jumpObj);
            m_jumpNode = jumpEvtNode;

            LevelEvent liftOffAction = m_levelEventTracker.RetrieveLevelEvent(jumpEvtNode.m_ID.ToString());

            if (liftOffAction == null)
            {
                // The short-circuit means a summon is only attempted when Ullr is not already out.
                // When he is, the missed lip is treated as a perfect enter with a zero offset.
                if (m_ullrSummoned || AttemptSummonUllr())
                {
                    // player successfully summoned ullr, record a perfect enter action
                    Dictionary<string, object> metaData = new Dictionary<string, object> { { "JPE", 0f } };
                    m_gameplayLogicHandler.AddGameLevelEvent(jumpEvtNode.m_ID.ToString(), 0f, metaData);

                    // Re-fetched so the "PJES" score added below lands on the event just recorded.
                    liftOffAction = m_levelEventTracker.RetrieveLevelEvent(jumpEvtNode.m_ID.ToString());
                }
                else
                { 
                    // player has missed the lip of the jump entirely, no action associated with the lift off
                    float speedPenaltyPerc;
                    Rules.Popup missedPopup, missedPopupTarget;
                    Singleton<GameplayTuningManager>.Instance.GetMissedProJumpData(GameplayTuningManager.ActionSegment.Enter, out speedPenaltyPerc, out missedPopup, out missedPopupTarget);

                    // trigger speed penalty of (X) percent
                    m_gameplayLogicHandler.ApplySpeedPenalty(speedPenaltyPerc);

                    // record that player missed jump lip
                    Dictionary<string, object> metaData = new Dictionary<string, object> { { "PJES", 0f } };
                    m_gameplayLogicHandler.AddGameLevelEvent(jumpEvtNode.m_ID.ToString(), LevelManager.Instance.GetDistOfEventNode(jumpEvtNode), metaData);

                    // fire jumpLaunch rules event
                    m_rulesHandle.FireEventWithArg("jumpLaunch", m_target, m_target, "score", 0f);

                    // fire missed liplaunch landing rules event
                    m_rulesHandle.FireEvent("missed_jump", m_target, m_target);

                    // character lauches 'missed jump landing' anim
                    m_movementController.Jump("miss");

                    // display feedback
                    m_gameplayLogicHandler.DisplayPopup(missedPopup, missedPopupTarget);

                    m_perfectOverall = false;

                    // Returns before the scoring path, so the liftOffAction that is still null is
                    // never dereferenced.
                    return;

                }
            }
            // if ullr is not summoned for player that missed the liplaunch within range
            // and returned a non-zero penalty value, ullr is automatically summoned 
            
            // extract offset of the enter action from the jump node
            float metaDistDiff = (float)liftOffAction.MetaData["JPE"];

            // constrain dist diff within range of 0-1 
            float jumpRange = Singleton<GameplayTuningManager>.Instance.GetProJumpRange(GameplayTuningManager.ActionSegment.Enter);
            // Dividing by the tuned range makes the offset a fraction of that range; after the
            // clamp and inversion, an offset of 0 scores 1 and any offset at or beyond the range
            // scores 0. E.g. offset 2 with range 8 gives 0.25, then 0.75, passed to tuning as 75.
            float normalizedProximity = metaDistDiff / jumpRange;

            // offset normalized proximity value so it is in the correct range
            normalizedProximity = 1 - Mathf.Clamp(normalizedProximity, 0f, 1f);


            // handle jump lift off action
            
            float speedModifier;
            Rules.Popup popup, popupTarget;
            float proJumpScore;
            AnimType animType;
            string hitType;
            float proJumpDiffScore, proJumpDiffRange;

            Singleton<GameplayTuningManager>.Instance.GetSuccessfulProJumpData(GameplayTuningManager.ActionSegment.Enter, normalizedProximity * 100f, 0, out speedModifier, out proJumpScore, out popup, out popupTarget, out animType, out hitType, out proJumpDiffScore, out proJumpDiffRange);

            // if player is missing proline out of jump range and
            // ullr has not been summoned yet and player is elibile to summon Ullr
            // immediately summon Ullr!

            if (m_ullrSummoned || speedModifier != 0f && AttemptSummonUllr())
            {

                // The rescue rescore uses a proximity of 100 and passes the gear jump assist
                // value, while the landing rescore passes 0.
                Singleton<GameplayTuningManager>.Instance.GetSuccessfulProJumpData(GameplayTuningManager.ActionSegment.Enter, 100f, m_gearTracker.m_jumpAssist, out speedModifier, out proJumpScore, out popup, out popupTarget, out animType, out hitType, out proJumpDiffScore, out proJumpDiffRange);
            }

            // record the proline that was hit ... bad, good or proline
            if (hitType.Equals("perfect") == false)
            {
                m_perfectOverall = false;
            }

            liftOffAction.MetaData.Add("PJES", proJumpScore);

            // apply speed modification
            m_gameplayLogicHandler.ApplySpeedPenalty(speedModifier);

            // launch!
            m_movementController.Jump(hitType);

            // fire jumpLaunch rules event
            m_rulesHandle.FireEventWithArg("jumpLaunch", m_target, m_target, "score", proJumpScore);

            // fire jumpLaunch(LipTypeHit) rules event
            m_rulesHandle.FireEvent(hitType + "_jump", m_target, m_target);


            m_gameplayLogicHandler.DisplayPopup(popup, popupTarget);
        }

        public void HandleJumpDurationAction()
        {
            m_landActionTimeStamps.Add(Time.time);
            m_gameplayLogicHandler.AddInputLevelEvent("OTFA"); // off the ground action on the jump ramp
            m_rulesHandle.FireEvent("character_action", m_target, m_target);
        }

        public void HandleJumpExit()
        {
            // Needs m_jumpNode, which is only set on lift-off, so an exit must follow a lift-off.
            EventNode jumpExitNode = ((SceneNode)m_jumpNode.SceneNode).GetGameplayEventEndNode(m_jumpNode);

            if (m_landActionTimeStamps.Count == 0)
            {
                if (m_ullrSummoned || AttemptSummonUllr())
                {
                    // The rescue treats a landing input made at lift-off time as having been made.
                    // Its ratio of 0 puts it below the 20% cut, so it is the one scored, giving a
                    // 0 on the landing scale before the Ullr rescore below.
                    m_landActionTimeStamps.Add(m_liftOffTimeStamp.Value);
                }
                else
                {
                    // player has missed the landing entirely, no action associated with the landing
                    float speedPenaltyPerc;
                    Rules.Popup missedPopup, missedPopupTarget;
                    Singleton<GameplayTuningManager>.Instance.GetMissedProJumpData(GameplayTuningManager.ActionSegment.Exit, out speedPenaltyPerc, out missedPopup, out missedPopupTarget);

                    // trigger speed penalty of (X) percent
                    m_gameplayLogicHandler.ApplySpeedPenalty(speedPenaltyPerc);

                    // player missed a landing, fire rules events reflecting this
                    m_rulesHandle.FireEventWithArg("pro_jump_land", m_target, m_target, "score", 0f);
                    m_rulesHandle.FireEvent("missed_pro_jump_landing", m_target, m_target);

                    // display feedback
                    m_gameplayLogicHandler.DisplayPopup(missedPopup, missedPopupTarget);

                    // get the passive score of the LiftOff jump type
                    float liftOffRecentScore = 0f;
                    // This is the most recent "PJES" score, which is assumed to belong to this
                    // jump's lift-off. A missed landing records half of it.
                    LevelEvent recentJumpType = m_levelEventTracker.RetrieveMostRecentEventWithMetaType("PJES");
                    if (recentJumpType != null)
                    {
                        liftOffRecentScore = Convert.ToSingle(recentJumpType.MetaData["PJES"]);
                    }

                    // record the action that was taken during the landing and half of the passive score
                    Dictionary<string, object> metaData = new Dictionary<string, object> { { "PJAS", liftOffRecentScore * 0.5f } };
                    m_gameplayLogicHandler.AddGameLevelEvent(jumpExitNode.m_ID.ToString(), LevelManager.Instance.GetDistOfEventNode(jumpExitNode), metaData);

                    m_perfectOverall = false;

                    return;
                }
            }

           
            // get the diff score between all landing actions to the liftOff action
            double liftOffTime = Time.time - m_liftOffTimeStamp.Value;

            double closestProoffLandActionTimeStamp = m_landActionTimeStamps[0];
            for (int i = 0, count = m_landActionTimeStamps.Count; i < count; ++i )
            {
                // Picks the first landing input made after more than 20% of the airtime; if none
                // qualifies, the first input recorded is kept. E.g. lift-off at 10.0s and exit at
                // 12.0s gives 2.0s of airtime, so an input at 10.3s (0.15) is skipped and one at
                // 10.5s (0.25) is chosen.
                if ((((m_landActionTimeStamps[i] - m_liftOffTimeStamp.Value) / liftOffTime) > 0.2f))
                {
                    closestProoffLandActionTimeStamp = m_landActionTimeStamps[i];
                    break;
                }
            }

            double actionProLandDiff = closestProoffLandActionTimeStamp - m_liftOffTimeStamp.Value;

            // Landing timing as a fraction of airtime, clamped to 0-1 and passed to tuning as
            // 0-100. E.g. 0.5s into 2.0s of airtime gives 0.25, passed as 25.
            float normalizedProoffLandDiff =  (float)(actionProLandDiff / liftOffTime);
            normalizedProoffLandDiff = Mathf.Clamp(normalizedProoffLandDiff, 0f, 1f);


            // handle jump land action
            float speedModifier;
            Rules.Popup popup, popupTarget;
            float proJumpScore;
            AnimType animType;
            string hitType;
            float proJumpDiffScore, proJumpDiffRange;

            Singleton<GameplayTuningManager>.Instance.GetSuccessfulProJumpData(GameplayTuningManager.ActionSegment.Exit, normalizedProoffLandDiff * 100f, 0, out speedModifier, out proJumpScore, out popup, out popupTarget, out animType, out hitType, out proJumpDiffScore, out proJumpDiffRange);

            // if player is missing hit type out of landing range (bad rating)
            // and ullr has not been summoned yet
            // and player is elibile to summon Ullr
            // since player is close to the proline landing, immediately summon Ullr!
            if (m_ullrSummoned || speedModifier != 0f  && AttemptSummonUllr())
            {
                // The rescore uses 100 here, with no jump assist, unlike the enter rescore.
                Singleton<GameplayTuningManager>.Instance.GetSuccessfulProJumpData(GameplayTuningManager.ActionSegment.Exit, 100f, 0, out speedModifier, out proJumpScore, out popup, out popupTarget, out animType, out hitType, out proJumpDiffScore, out proJumpDiffRange);
            }

            // record the proline that was hit ... bad, good or proline
            if (hitType.Equals("perfect") == false)
            {
                m_perfectOverall = false;
            }

            // get the passive score of the LiftOff jump type
            float liftOffSpeed = 0f;
            LevelEvent recentProLand = m_levelEventTracker.RetrieveMostRecentEventWithMetaType("PJES");
            if (recentProLand != null)
            {
                liftOffSpeed = Convert.ToSingle(recentProLand.MetaData["PJES"]);
            }

            // record the action that was taken during the landing
            float scoreAverage = (liftOffSpeed + proJumpScore) * 0.5f;
            Dictionary<string, object> metaDataTwo = new Dictionary<string, object> { { "PJAS", scoreAverage } };
            m_gameplayLogicHandler.AddGameLevelEvent(jumpExitNode.m_ID.ToString(), LevelManager.Instance.GetDistOfEventNode(jumpExitNode), metaDataTwo);


            // apply speed modifier
            m_gameplayLogicHandler.ApplySpeedPenalty(speedModifier);

            // character lands!
            m_movementController.Jump(hitType);

            // fire event others are awaiting to see if character has landed on the jump
            m_rulesHandle.FireEventWithArg("pro_jump_land", m_target, m_target, "score", proJumpScore);

            m_rulesHandle.FireEvent(hitType + "_pro_jump_land", m_target, m_target);

            // display the big score text
            Rules.Popup feedbackPopup = popup;
            // m_perfectOverall is set again by Reset at each lift-off, so it tells whether this
            // jump's enter and landing were both perfect.
            if (m_ullrSummoned || m_perfectOverall)
            {
                feedbackPopup = Rules.RulesManager.Instance().GetByName<Rules.Popup>("feedbackPerfectWithKicker", true);
            }

            m_gameplayLogicHandler.DisplayPopup(feedbackPopup, popupTarget);
        }
    }

}
