using System;
using UnityEngine;

/// <summary>
/// Runs the race scene once the LevelManager has built it: starts the level, completes it when the
/// main player is finishing (rules tag "finishingRace") and leaves the scene after m_leaveDelay
/// seconds. It is also the scene's event hub into the rules and ends rewind countdowns.
/// </summary>
public class SceneController : Singleton<SceneController>
{
	public float m_leaveDelay = 3f;

	private RulesHandle m_rulesHandle;
	private bool m_started;
	private bool m_completed;
	private float m_leaveTime = -1f;

	public void Initialize()
	{
		m_rulesHandle = gameObject.AddComponent<RulesHandle>();
	}

	/// <summary>
	/// Fires the event into the target's rules (the scene's own rules when there is no target or it
	/// has none), with the scene as source.
	/// </summary>
	public void FireGameEvent(string eventName, GameObject target = null)
	{
		RulesEventsTracker.RecordEvent(eventName);
		RulesHandle handle = target != null ? target.GetComponent<RulesHandle>() : null;
		(handle != null ? handle : m_rulesHandle).FireEvent(eventName, gameObject, target != null ? target : gameObject);
	}

	/// <summary>
	/// Shows the scene's UI elements tagged with the unlock's name.
	/// </summary>
	public void Unlock(Enum unlockType)
	{
		foreach (UIElementTag element in UIElementTag.GetElements(unlockType.ToString()))
		{
			element.gameObject.SetActive(true);
		}
	}

	/// <summary>
	/// The rewind countdown ended: the main player races on.
	/// </summary>
	public void TimerComplete()
	{
		Singleton<LevelManager>.Instance.MainPlayer.GetComponent<GameplayLogicHandler>().RestoreGameplay();
	}

	public void Update()
	{
		if (!Singleton<LevelManager>.Exists || Singleton<LevelManager>.Instance.SettingUpLevel || Singleton<LevelManager>.Instance.MainPlayer == null)
		{
			return;
		}
		LevelManager levelManager = Singleton<LevelManager>.Instance;
		if (!m_started)
		{
			m_started = true;
			// The pre-race screen left the wipe up for the scene to lift once its track is built.
			if (Singleton<GameManager>.Instance.TransitionWipe != null)
			{
				Singleton<GameManager>.Instance.TransitionWipe.GetComponent<TransitionMonitor>().StartEnter();
			}
			levelManager.StartLevel();
		}
		else if (!m_completed && levelManager.MainPlayer.GetComponent<RulesHandle>().RulesMixin.HasStatusWithTag("finishingRace"))
		{
			m_completed = true;
			m_leaveTime = Time.time + m_leaveDelay;
			levelManager.GetCallbacks<CommonLevelManagerCallbacks>().OnLevelComplete();
		}
		else if (m_leaveTime >= 0f && Time.time >= m_leaveTime)
		{
			m_leaveTime = -1f;
			levelManager.GetCallbacks<CommonLevelManagerCallbacks>().OnLeaveGameScene();
		}
	}
}
