/*
 * Keeps achievement progress in a file under the persistence path and reports it to the online
 * manager. ImportAchievements fills a fresh AchievementData through PersistenceManager.LoadObject,
 * whose OnLoadPersistentData reads the saved dictionary. ExportAchievements builds a new
 * AchievementData from the live instances and saves it. Reaching an achievement and making
 * progress on one both send the same report.
 */
using System;
using System.Collections.Generic;
using Achievement;
using TalviNia;

/// <summary>
/// The game's achievement hooks: progress goes to the social networks and is kept in
/// AchievementData.dat.
/// </summary>
public class AchievementCallbacks : IAchievementCallbacks
{
	/// <summary>
	/// The saved form: {"versionNumber":1,"achievements":{name:{"count":n,"viewed":b}}}.
	/// </summary>
	public class AchievementData : PersistenceManager.IPersistentDataObject
	{
		/// <summary>
		/// Saved with the data, and compared on load against the current version.
		/// </summary>
		public float versionNumber = DataObjectVersions.AchievementDataVersion;
		public Dictionary<string, AchievementInstance.InstanceData> achievements = new Dictionary<string, AchievementInstance.InstanceData>();

		public void OnLoadPersistentData(object data, int version)
		{
			Dictionary<string, object> json = (Dictionary<string, object>)data;
			float found = Convert.ToSingle(json["versionNumber"]);
			// Any other version, older or newer, throws. ImportAchievements catches that and
			// starts with no progress.
			if (found != DataObjectVersions.AchievementDataVersion)
			{
				throw new PersistenceManager.OldVersionException(found, DataObjectVersions.AchievementDataVersion);
			}
			foreach (KeyValuePair<string, object> pair in (Dictionary<string, object>)json["achievements"])
			{
				Dictionary<string, object> saved = (Dictionary<string, object>)pair.Value;
				AchievementInstance.InstanceData instanceData = new AchievementInstance.InstanceData();
				instanceData.count = Convert.ToInt32(saved["count"]);
				instanceData.viewed = Convert.ToBoolean(saved["viewed"]);
				achievements[pair.Key] = instanceData;
			}
		}
	}

	private static string FilePath
	{
		get { return PersistenceManager.Instance.GetPath() + GameConst.FileNames.ACHIEVEMENT_DATA_FILENAME; }
	}

	public void OnInitialize()
	{
	}

	public void OnAchiveAchievement(AchievementInstance achievementInstance)
	{
		Singleton<OnlineManager>.Instance.ReportAchievementProgress(achievementInstance);
	}

	/// <summary>
	/// Sends the same report as OnAchiveAchievement, so the online manager also gets each step of
	/// progress.
	/// </summary>
	public void OnProgressAchievement(AchievementInstance achievementInstance)
	{
		Singleton<OnlineManager>.Instance.ReportAchievementProgress(achievementInstance);
	}

	/// <summary>
	/// A missing, unreadable or older file gives no saved progress.
	/// </summary>
	public Dictionary<string, AchievementInstance.InstanceData> ImportAchievements()
	{
		AchievementData data = new AchievementData();
		try
		{
			PersistenceManager.Instance.LoadObject(FilePath, data);
		}
		catch (Exception e)
		{
			UnityEngine.Debug.LogWarning("Achievement data not loaded: " + e.Message);
			// A new object replaces the old one because a load that fails partway may already have
			// added some entries.
			data = new AchievementData();
		}
		return data.achievements;
	}

	public void ExportAchievements(Dictionary<string, AchievementInstance> achievementInstances)
	{
		AchievementData data = new AchievementData();
		foreach (KeyValuePair<string, AchievementInstance> pair in achievementInstances)
		{
			// Every instance is written, whether or not it has progressed.
			data.achievements[pair.Key] = pair.Value.instanceData;
		}
		PersistenceManager.Instance.SaveObject(FilePath, data);
	}
}
