/*
 * Saved per-level records (best time, best skill, highest rating and a perfectUllr flag), restored
 * from a dictionary loaded through the persistence manager. The stored versionNumber must equal
 * LevelResultStatsVersion. A mismatch throws OldVersionException, and so does a missing version,
 * reported as -1. Value keys that are absent keep their defaults.
 */
using UnityEngine;
using System.Collections.Generic;
using System;
using TalviNia;

public class LevelResultsStats : PersistenceManager.IPersistentDataObject
{
	/// <summary>
	/// float.MaxValue marks a level with no recorded time, so the first valid time in
	/// CampaignLevelComplete always beats it.
	/// </summary>
	public float bestTime = float.MaxValue;
	
	public float bestSkill = 0;
	
	public int ratingAchieved = 0;

	public bool perfectUllr = false;
	
	public float versionNumber = 1;
	
	public LevelResultsStats()
	{
		this.versionNumber = DataObjectVersions.LevelResultStatsVersion;
	}

	public void OnLoadPersistentData (object data, int version)
	{
		Dictionary<string, object> levelResults = data as Dictionary<string, object>;
			
		// Data that is not a dictionary is ignored, leaving every field at its default.
		if(levelResults != null)
		{
			if(levelResults.ContainsKey("versionNumber") == true)
			{
				float myVersion = Convert.ToSingle(levelResults["versionNumber"]);
				
				if(myVersion != DataObjectVersions.LevelResultStatsVersion)
				{
					throw new PersistenceManager.OldVersionException(myVersion, DataObjectVersions.LevelResultStatsVersion);
				}
				
				if(levelResults.ContainsKey("bestTime") == true)
					this.bestTime = Convert.ToSingle(levelResults["bestTime"]);
				
				if(levelResults.ContainsKey("bestSkill") == true)
					this.bestSkill = Convert.ToSingle(levelResults["bestSkill"]);
				
				if(levelResults.ContainsKey("ratingAchieved") == true)
					this.ratingAchieved = Convert.ToInt32(levelResults["ratingAchieved"]);
				
				if(levelResults.ContainsKey("perfectUllr") == true)
					this.perfectUllr = Convert.ToBoolean(levelResults["perfectUllr"]);
			}
			else
			{
				throw new PersistenceManager.OldVersionException(-1, DataObjectVersions.LevelResultStatsVersion);
			}
		}
		
	}
}
