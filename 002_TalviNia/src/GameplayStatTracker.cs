/*
 * Adds each frame's time to the run time while the rules system reports an "active" status and no
 * "pause_time" status; other components read it with GetTimeScore and set it back with
 * ResetTimeScore.
 */
using UnityEngine;
using System.Collections.Generic;
using Rules;

public class GameplayStatTracker : MonoBehaviour
{
	private float m_timeScore;
	RulesHandle m_rulesHandler;
	
	public void Start()
	{
		m_rulesHandler = gameObject.GetComponent<RulesHandle>();
	}
	public void Update()
	{
		UpdateTimeScore();
	}

	public void ResetTimeScore(float time)
	{
		m_timeScore = time;
	}

	private void UpdateTimeScore()
	{
		List<StatusInstance> pauseStatuses = new List<StatusInstance>();
		if(m_rulesHandler.RulesMixin.HasStatusWithTag("active", ref pauseStatuses)
		   && m_rulesHandler.RulesMixin.HasStatusWithTag("pause_time", ref pauseStatuses) == false)
		{
			m_timeScore += Time.deltaTime;
		}
	}
	
	public float GetTimeScore()
	{
		return m_timeScore;
	}
	
}
