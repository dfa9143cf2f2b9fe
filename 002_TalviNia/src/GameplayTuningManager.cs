/*
 * Turns the game's tuning rules into timing windows and scores for the player's actions: start,
 * start boost, jump, lunge, turn and pro jump. Initialize must run first: it takes the first
 * GameTuningData from the rules manager, caches each action's tuning block and turns every rule
 * range into a TuningRange with parsed floats. Turn and pro jump keep separate Enter and Exit
 * data, indexed by ActionSegment. Later calls only read this cached state. Range getters feed
 * trigger distances and missed-action getters give late penalties. The successful-action getters
 * apply aim assist, then share one lookup that interpolates score and penalty inside the matching
 * band.
 */
using System.Linq;
using System;
using System.Collections.Generic;
using System.Globalization;
using Rules;
using UnityEngine;

public class GameplayTuningManager : Singleton<GameplayTuningManager>
{
    #region
    /// <summary>
    /// Indexes the two-element per-segment arrays below; Num is not a segment but the count, which
    /// makes ACTION_SEGMENT_COUNT 2.
    /// </summary>
    public enum ActionSegment
    {
        Enter = 0,
        Exit,
        Num
    }
    /// <summary>
    /// One accuracy band from the rules, with its bounds, scores and penalties already parsed from
    /// "min-max" text, so lookups need no string work.
    /// </summary>
    public class TuningRange
    {
        public string name;
        public float minRange;
        public float maxRange;
        public float minScore;
        public float maxScore;
        public float minPenalty;
        public float maxPenalty;
        public Popup popup;
        public Popup hint;
        public AnimType animType;

        private TuningRange()
        {
        }

        /// <summary>
        /// Range, score and penalty are each a text pair such as "80-100", split on the dash into
        /// min 80 and max 100; because the dash is the separator, a negative bound can't be
        /// written.
        /// </summary>
        public TuningRange(Rules.TuningRange rawRange)
        {
            ProcessRangeType(rawRange.range.Split('-'), out minRange, out maxRange);
            ProcessRangeType(rawRange.score.Split('-'), out minScore, out maxScore);
            ProcessRangeType(rawRange.penalty.Split('-'), out minPenalty, out maxPenalty);

            name = rawRange.id;
            popup = rawRange.popup;
            hint = rawRange.hintPopup;
            animType = rawRange.animType;
        }

        private void ProcessRangeType(string[] range, out float minval, out float maxval)
        {
            // A pair that doesn't split into exactly two parts is only logged: with one part the
            // read of range[1] below throws, and with three or more the extra parts are ignored.
            if (range.Length != 2)
            {
                Debug.LogError("There is an bad element in JumpRange tunable from gametuning.xml");
            }

            // The data writes decimals with a dot whatever the device's culture.
            minval = Convert.ToSingle(range[0], CultureInfo.InvariantCulture);
            maxval = Convert.ToSingle(range[1], CultureInfo.InvariantCulture);
        }
    }
    #endregion

    public const int ACTION_SEGMENT_COUNT = (int)ActionSegment.Num;

    /// <summary>
    /// Each action's tuning block, set by Initialize and null until then.
    /// </summary>
    private BaseTuning m_jumpTuningData,
        m_startTuningData,
        m_startBoostTuningData;
    private LungeTuning m_lungeTuningData;
    /// <summary>
    /// Turn and pro jump tuning, one entry per ActionSegment, filled by Initialize.
    /// </summary>
    private BaseTuning[] m_turnTuningData = new BaseTuning[ACTION_SEGMENT_COUNT],
        m_proJumpTuningData = new BaseTuning[ACTION_SEGMENT_COUNT];
    /// <summary>
    /// Accuracy bands in rule order; Initialize appends to these three lists without clearing them,
    /// while it recreates the per-segment lists below on each call.
    /// </summary>
    List<TuningRange> m_startAccuracyRanges = new List<TuningRange>(),
        m_jumpAccuracyRanges = new List<TuningRange>(),
        m_startBoostAccuracyRanges = new List<TuningRange>();
    private List<TuningRange>[] m_turnAccuracyRanges = new List<TuningRange>[ACTION_SEGMENT_COUNT], m_proJumpAccurancyRanges = new List<TuningRange>[ACTION_SEGMENT_COUNT];

    /// <summary>
    /// Gear tier list that Initialize takes from the tuning's gameplay data.
    /// </summary>
    public List<GearTier> GearTiers;
    GameTuningData m_mainGameplayTuningData;

    public GameTuningData MainGameplayTuningData
    {
        get { return m_mainGameplayTuningData; }
    }

    public void Initialize()
    {
        // Only the first GameTuningData is used; if the rules hold none, indexing [0] throws and
        // nothing else is set.
        m_mainGameplayTuningData = Rules.RulesManager.Instance().GetAllOfType<Rules.GameTuningData>()[0];

        m_startTuningData = m_mainGameplayTuningData.startTuning;
        m_jumpTuningData = m_mainGameplayTuningData.jumpTuning;
        m_lungeTuningData = m_mainGameplayTuningData.lungeTuning;
        m_startBoostTuningData = m_mainGameplayTuningData.startBoostTuning;
        // The rules' turnTuning list gives Enter at index 0 and Exit at index 1, so it needs at
        // least two entries.
        m_turnTuningData[(int)ActionSegment.Enter] = m_mainGameplayTuningData.turnTuning[0];
        m_turnTuningData[(int)ActionSegment.Exit] = m_mainGameplayTuningData.turnTuning[1];
        m_proJumpTuningData[(int)ActionSegment.Enter] = m_mainGameplayTuningData.proJumpEnterTuning;
        m_proJumpTuningData[(int)ActionSegment.Exit] = m_mainGameplayTuningData.proJumpExitTuning;

        foreach (Rules.TuningRange rangeInfo in m_jumpTuningData.tuningRange)
        {
            m_jumpAccuracyRanges.Add(new TuningRange(rangeInfo));
        }

        foreach (Rules.TuningRange rangeInfo in m_startTuningData.tuningRange)
        {
            m_startAccuracyRanges.Add(new TuningRange(rangeInfo));
        }

        foreach (Rules.TuningRange rangeInfo in m_startBoostTuningData.tuningRange)
        {
            m_startBoostAccuracyRanges.Add(new TuningRange(rangeInfo));
        }

        for (int i = 0; i < ACTION_SEGMENT_COUNT; i++)
        {
            m_turnAccuracyRanges[i] = new List<TuningRange>();
            foreach (Rules.TuningRange rangeInfo in m_turnTuningData[i].tuningRange)
            {
                m_turnAccuracyRanges[i].Add(new TuningRange(rangeInfo));
            }
        }

        for (int i = 0; i < ACTION_SEGMENT_COUNT; i++)
        {
            m_proJumpAccurancyRanges[i] = new List<TuningRange>();
            foreach (Rules.TuningRange rangeInfo in m_proJumpTuningData[i].tuningRange)
            {
                m_proJumpAccurancyRanges[i].Add(new TuningRange(rangeInfo));
            }
        }

        GearTiers = m_mainGameplayTuningData.gameplayData.tiers;
    }


    /// <summary>
    /// Pushes the cached prep distances onto the player's tagged trigger agents; if the
    /// EventTriggerAgent component is missing, it logs and changes nothing.
    /// </summary>
    public void SetGameplayTuningVariablesForLevel(GameObject player)
    {
        EventTriggerAgent eventTriggerAgents = player.GetComponent<EventTriggerAgent>();

        if (eventTriggerAgents == null)
        {
            Debug.LogError("Can't set tuning value on player event trigger agents because component is missing");
            return;
        }

        Rules.EventTriggerAgent triggerAgent = eventTriggerAgents.GetEventTriggerAgentByTag("jumpPrepAgent");
        triggerAgent.distance = m_jumpTuningData.rangeDist;

        triggerAgent = eventTriggerAgents.GetEventTriggerAgentByTag("startBoostPrepAgent");
        triggerAgent.distance = m_startBoostTuningData.rangeDist;

        triggerAgent = eventTriggerAgents.GetEventTriggerAgentByTag("turnPrepAgent");
        triggerAgent.distance = m_turnTuningData[(int)ActionSegment.Enter].rangeDist;
        triggerAgent = eventTriggerAgents.GetEventTriggerAgentByTag("turnFinishAgent");
        // The finish trigger sits behind the turn point at half the enter range, e.g. a rangeDist
        // of 10 gives -5; both turn agents use the Enter segment.
        triggerAgent.distance = -m_turnTuningData[(int)ActionSegment.Enter].rangeDist * 0.5f;
    }

    public float GetPrepForJumpRange()
    {
        return m_jumpTuningData.rangeDist;
    }

    public float GetPrepForStartBoostRange()
    {
        return m_startBoostTuningData.rangeDist;
    }

    public float GetTurnRange(ActionSegment segment)
    {
        return m_turnTuningData[(int)segment].rangeDist;
    }

    public float GetStartRange()
    {
        return m_startTuningData.rangeDist;
    }

    public float GetProJumpRange(ActionSegment segment)
    {
        return m_proJumpTuningData[(int)segment].rangeDist;
    }

    /// <summary>
    /// latePenalty is a percentage of maxPenalty: latePenalty 50 with maxPenalty 2 gives 50 times
    /// 0.01 times 2, which is 1.
    /// </summary>
    public void GetMissedJumpData(out float timePenalty, out Popup latePopup, out Popup lateHintPopup)
    {
      timePenalty = m_jumpTuningData.latePenalty * 0.01f * m_jumpTuningData.maxPenalty;
      latePopup = m_jumpTuningData.latePopup;
      lateHintPopup = m_jumpTuningData.lateHintPopup;
    }

    public void GetMissedLungeData(out float timePenalty)
    {
        // Unlike the other misses, the lunge miss is missPenalty divided by 100 with no maxPenalty
        // factor, so 150 gives 1.5.
        timePenalty = m_lungeTuningData.missPenalty * 0.01f;
    }

    public void GetMissedStartBoostData(out float timePenalty, out Popup latePopup, out Popup lateHintPopup)
    {
        // Scaled by the jump tuning's maxPenalty, not the start boost's own.
        timePenalty = m_startBoostTuningData.latePenalty * 0.01f * m_jumpTuningData.maxPenalty;
        latePopup = m_startBoostTuningData.latePopup;
        lateHintPopup = m_startBoostTuningData.lateHintPopup;
    }

    public void GetMissedStartData(out float timePenalty, out Popup latePopup, out Popup lateHintPopup)
    {
        // Like the start boost, this uses the jump tuning's maxPenalty as the scale.
        timePenalty = m_startTuningData.latePenalty * 0.01f * m_jumpTuningData.maxPenalty;
        latePopup = m_startTuningData.latePopup;
        lateHintPopup = m_startTuningData.lateHintPopup;
    }

    /// <summary>
    /// Uses the chosen segment's own latePenalty and maxPenalty, with the same percentage rule as
    /// GetMissedJumpData.
    /// </summary>
    public void GetMissedTurnData(ActionSegment segment, out float timePenalty, out Popup popup, out Popup hintPopup)
    {
        BaseTuning turnData = m_turnTuningData[(int)segment];
        timePenalty = turnData.latePenalty * 0.01f * turnData.maxPenalty;
        popup = turnData.latePopup;
        hintPopup = turnData.lateHintPopup;
    }

    /// <summary>
    /// Same rule as the turn version, read from the pro jump data for the segment.
    /// </summary>
    public void GetMissedProJumpData(ActionSegment segment, out float timePenalty, out Popup popup, out Popup hintPopup)
    {
        BaseTuning proJumpData = m_proJumpTuningData[(int)segment];
        timePenalty = proJumpData.latePenalty * 0.01f * proJumpData.maxPenalty;
        popup = proJumpData.latePopup;
        hintPopup = proJumpData.lateHintPopup;
    }

    /// <summary>
    /// Shared lookup for every successful action. Ranges are tested in list order, and the first
    /// whose inclusive bounds hold the accuracy wins, so a shared edge value goes to the earlier
    /// range. If none matches, the last range is used anyway and an error is logged. An empty list
    /// leaves the defaults set here: zero penalty and score, null popups, PERFECT and an empty id.
    /// </summary>
    private void GetSuccessfulActionData(List<TuningRange> ranges, float accuracy, out float timePenalty, out float score, out Popup popup, out Popup hint, out AnimType animType, out string id, out float lowRange, out float highRange)
    {
        timePenalty = 0;
        score = 0;
        popup = null;
        hint = null;
        animType = AnimType.PERFECT;
        id = string.Empty;

        lowRange = 0;
        highRange = 0;

        bool lastRange = false;
        for (int i = 0; i < ranges.Count; ++i)
        {
            TuningRange range = ranges[i];
            if (i == ranges.Count - 1)
            {
                lastRange = true;
            }
            if (accuracy >= range.minRange && accuracy <= range.maxRange || lastRange)
            {
                if (accuracy < range.minRange || accuracy > range.maxRange)
                {
                    Debug.LogError("Failing gracefully with accuracy of " + accuracy);
                }
                // sMod is the position inside the band, from 0 at minRange to 1 at maxRange, and a
                // zero-width band keeps it at 0. An out-of-band accuracy from the fallback gives
                // sMod below 0 or above 1, so score and penalty are extrapolated.
                float size = range.maxRange - range.minRange;
                float sMod = 0;
                if (size > 0)
                {
                    sMod = (accuracy - range.minRange) / size;
                }

                // Penalty falls as accuracy rises in the band, while score rises: with range
                // 80-100, penalty 0-10, score 50-100 and accuracy 90, sMod is 0.5, penalty 5 and
                // score 75.
                timePenalty = range.minPenalty + (1 - sMod) * (range.maxPenalty - range.minPenalty);
                // A positive penalty is negated, so the value is zero or below before scaling.
                if (timePenalty > 0)
                {
                    timePenalty = -timePenalty;
                }
                // Scaled like the missed penalties by the jump tuning's maxPenalty, whatever the
                // action: -5 with maxPenalty 2 becomes -0.1.
                timePenalty *= 0.01f * m_jumpTuningData.maxPenalty;
                score = range.minScore + sMod * (range.maxScore - range.minScore);
                lowRange = range.minRange;
                highRange = range.maxRange;
                
                popup = range.popup;
                hint = range.hint;
                animType = range.animType;
                id = range.name;
                break;
            }
        }
    }

    /// <summary>
    /// Assist only raises accuracies below the perfect band and is capped 1 below it, so it never
    /// lifts a shot into that band.
    /// </summary>
    public void GetSuccessfulJumpData(float accuracy, float assistAdjust, out float timePenalty, out float score, out Popup popup, out Popup hint, out AnimType animType, out string id)
    {
        timePenalty = 0;
        score = 0;
        popup = null;
        hint = null;
        animType = AnimType.PERFECT;
        id = string.Empty;

        float lowRange = 0;
        float highRange = 0;
        float perfectLowRange = 0;
        // Finds the band named exactly "perfect", case-sensitive; if several match, the last wins,
        // and with none the bound stays 0, so no assist applies to non-negative accuracy.
        foreach (TuningRange range in m_jumpAccuracyRanges)
        {
            if (range.name.Equals("perfect"))
            {
                perfectLowRange = range.minRange;
            }
        }

        if (accuracy < perfectLowRange)
        {
            // E.g. with perfect starting at 90, accuracy 80, assistPercent 5 and assistAdjust 1
            // give 85, while an assist that would reach 100 is clamped to 89.
            accuracy = Mathf.Clamp(accuracy + m_jumpTuningData.assistPercent * assistAdjust, 0, perfectLowRange - 1);
        }

        GetSuccessfulActionData(m_jumpAccuracyRanges, accuracy, out timePenalty, out score, out popup, out hint, out animType, out id, out lowRange, out highRange);
    }

    /// <summary>
    /// Same flow as the jump, but two-sided: accuracies below and above the perfect band are both
    /// pulled toward it, each stopping 0.1 outside it.
    /// </summary>
    public void GetSuccessfulTurnData(ActionSegment segment, float accuracy, float assistAdjust, out float timePenalty, out float score, out Popup popup, out Popup hint, out AnimType animType, out string id, out float lowRange, out float highRange)
    {
        timePenalty = 0;
        score = 0;
        popup = null;
        hint = null;
        animType = AnimType.PERFECT;
        id = string.Empty;

        // -1 marks that no perfect band was found; then the lower branch never runs, but any
        // accuracy between -1 and 100 takes the upper branch and is pulled down toward -0.9.
        float perfectMaxRange = -1;
        float perfectLowRange = -1;
        foreach (TuningRange range in m_turnAccuracyRanges[(int)segment])
        {
            if (range.name.Equals("perfect"))
            {
                perfectLowRange = range.minRange;
                perfectMaxRange = range.maxRange;
            }
        }

        // Values at 1 or below, or 100 or above, are left as they are; e.g. with perfect 45-55 and
        // an assist of 10, accuracy 30 becomes 40 and accuracy 70 becomes 60.
        if (accuracy < perfectLowRange && accuracy > 1)
        {
            accuracy = Mathf.Clamp(accuracy + m_turnTuningData[(int)segment].assistPercent * assistAdjust, 0, perfectLowRange - .1f);
        }
        else if (accuracy > perfectMaxRange && accuracy < 100)
        {
            accuracy = Mathf.Clamp(accuracy - m_turnTuningData[(int)segment].assistPercent * assistAdjust, perfectMaxRange + .1f, 100);
        }

        GetSuccessfulActionData(m_turnAccuracyRanges[(int)segment], accuracy, out timePenalty, out score, out popup, out hint, out animType, out id, out lowRange, out highRange);
    }

    /// <summary>
    /// Same as the turn lookup, except the perfect band's name is matched ignoring case.
    /// </summary>
    public void GetSuccessfulProJumpData(ActionSegment segment, float accuracy, float assistAdjust, out float timePenalty, out float score, out Popup popup, out Popup hint, out AnimType animType, out string id, out float lowRange, out float highRange)
    {
        timePenalty = 0;
        score = 0;
        popup = null;
        hint = null;
        animType = AnimType.PERFECT;
        id = string.Empty;

        float perfectMaxRange = -1;
        float perfectLowRange = -1;
        foreach (TuningRange range in m_proJumpAccurancyRanges[(int)segment])
        {
            if (range.name.Equals("perfect", StringComparison.OrdinalIgnoreCase))
            {
                perfectLowRange = range.minRange;
                perfectMaxRange = range.maxRange;
            }
        }
        
        if (accuracy < perfectLowRange && accuracy > 1)
        {
            accuracy = Mathf.Clamp(accuracy + m_proJumpTuningData[(int)segment].assistPercent * assistAdjust, 0, perfectLowRange - .1f);
        }
        else if (accuracy > perfectMaxRange && accuracy < 100)
        {
            accuracy = Mathf.Clamp(accuracy - m_proJumpTuningData[(int)segment].assistPercent * assistAdjust, perfectMaxRange + .1f, 100);
        }
        GetSuccessfulActionData(m_proJumpAccurancyRanges[(int)segment], accuracy, out timePenalty, out score, out popup, out hint, out animType, out id, out lowRange, out highRange);
    }

    /// <summary>
    /// Start and start boost apply no assist and go straight to the shared lookup.
    /// </summary>
    public void GetSuccessfulStartData(float accuracy, out float timePenalty, out float score, out Popup popup, out Popup hint, out AnimType animType, out string id)
    {
        timePenalty = 0;
        score = 0;
        popup = null;
        hint = null;
        id = string.Empty;

        float lowRange = 0;
        float highRange = 0;

        GetSuccessfulActionData(m_startAccuracyRanges, accuracy, out timePenalty, out score, out popup, out hint, out animType, out id, out lowRange, out highRange);
    }

    public void GetSuccessfulStartBoostData(float accuracy, out float timePenalty, out float score, out Popup popup, out Popup hint, out AnimType animType, out string id)
    {
        timePenalty = 0;
        score = 0;
        popup = null;
        hint = null;
        id = string.Empty;

        float lowRange = 0;
        float highRange = 0;

        GetSuccessfulActionData(m_startBoostAccuracyRanges, accuracy, out timePenalty, out score, out popup, out hint, out animType, out id, out lowRange, out highRange);
    }

    public void GizmoHelperDrawTurnRanges(EventNode ec, Spline spline, float referencePt, ActionSegment segment)
    {
    }

    public void GizmoHelperDrawJumpRanges(EventNode ec, Spline spline, float referencePt)
    {
    }
}
