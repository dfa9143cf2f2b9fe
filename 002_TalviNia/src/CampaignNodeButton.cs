/*
 * Campaign map node button built on NodeButton. It marks a medal for each completed mission and
 * can show a gate sprite state. When the campaign screen's setup data asks for it, it queues an
 * unlock animation on the screen's shared UIAnimationSequencer. Those steps reveal the related
 * objects and swap the disabled sprite for the in-progress one, and each reveal is followed by an
 * "invoke" rules event raised through FireRulesEvent.
 */
using UnityEngine;
using System.Collections.Generic;

public class CampaignNodeButton : NodeButton
{
    public Transform m_GateActiveSprite;
    public CampaignScreenContext m_campaignScreenContext;
    public RulesHandle m_campaignRulesHandle;

    public MedalContainerModule m_medalContainer;

    public override void SetDisabled(Rules.Mission mission)
    {
        base.SetDisabled(mission);
        RelatedObjectsSetEnabled(false);
    }

    public override void SetMissionsCompleted(List<Rules.Mission> missions, List<Rules.Mission> missionsCompleted)
    {
        // The medal index is the mission's position in missions: for missions [A,B,C] with only B
        // completed, only medal 1 is marked.
        for (int i = 0; i < missions.Count; ++i)
        {
            if (missionsCompleted.Contains(missions[i]))
            {
                m_medalContainer.SetMedalCompleted(i);
            }
        }
    }

    public override void SetInProgress(Rules.Mission mission)
    {
        base.SetInProgress(mission);
        if (m_campaignScreenContext.setupData != null && m_campaignScreenContext.setupData.playUnlockedNewNodeAnimation)
        {
            PlayUnlockedAnimation();
        }
    }

    public void PlayUnlockedAnimation()
    {
        UIAnimationSequencer sequencer = m_campaignScreenContext.m_animationSequencer;

        // Each object is hidden now and shown again by a queued step, so the objects appear one
        // after another once Begin runs.
        for (int i = 0, max = relatedGameObjects.Count ; i < max ; ++i)
        {
            relatedGameObjects[i].SetActive(false);
            sequencer.AddStep(UIAnimationSequencer.StepTypes.SetActive, true , relatedGameObjects[i]);
            sequencer.AddStep(FireRulesEvent, "invoke", relatedGameObjects[i]); //Audio invoke events
        }

        // The disabled look is forced at once so that the queued steps can animate the change to
        // the in-progress look.
        disabledSprite.gameObject.SetActive(true);
        inprogressSprite.gameObject.SetActive(false);

        sequencer.AddStep(UIAnimationSequencer.StepTypes.SetActive, false, disabledSprite.gameObject);
        sequencer.AddStep(UIAnimationSequencer.StepTypes.SetActive, true, inprogressSprite.gameObject);
        sequencer.AddStep(FireRulesEvent, "invoke", inprogressSprite.gameObject); //Audio invoke events

        sequencer.Begin();
    }

    public void SetGateActive()
    {
        disabledSprite.gameObject.SetActive(false);
        inprogressSprite.gameObject.SetActive(false);
        completeSprite.gameObject.SetActive(false);
        m_GateActiveSprite.gameObject.SetActive(true);
    }

    /// <summary>
    /// Sequencer callback whose data is the event name, cast to string. A target without a
    /// RulesObject is skipped, and the incoming time is returned unchanged.
    /// </summary>
    float FireRulesEvent(object data, GameObject target, float time)
    {
        RulesObject rulesObject = target.GetComponent<RulesObject>();
        if (rulesObject != null)
        {
            m_campaignRulesHandle.FireEventOnRuleList((string)data, rulesObject.ObjectDesc.ruleList);
        }
        return time;
    }
}
