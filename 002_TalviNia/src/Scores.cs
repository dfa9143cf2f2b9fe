/*
 * Keeps a running integer total of score points in a singleton.
 */
using UnityEngine;

public class Scores : Singleton<Scores>
{
	int m_score;
	
	public void Initialize()
	{
	}
	public void AddScorePoints(int points)
	{
		m_score += points;
	}
}
