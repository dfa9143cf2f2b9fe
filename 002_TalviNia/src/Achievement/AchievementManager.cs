using System;
using System.Collections.Generic;

namespace Achievement
{
	public class Achievement
	{
		public Rules.AchievementDescription description;
		public AchievementInstance.InstanceData instanceData = new AchievementInstance.InstanceData();

		public bool Completed()
		{
			return instanceData.count >= description.count;
		}
	}

	/// <summary>
	/// An achievement of the rules data with the player's progress.
	/// </summary>
	public class AchievementInstance : Achievement
	{
		public class InstanceData
		{
			public int count;
			public bool viewed;
		}
	}

	/// <summary>
	/// Holds every achievement of the rules data with its saved progress; grants progress, tells
	/// the callbacks and has them export the progress unless exporting is off.
	/// </summary>
	public class AchievementManager : Singleton<AchievementManager>
	{
		private IAchievementCallbacks m_callbacks;
		private Dictionary<string, AchievementInstance> m_achievementInstances = new Dictionary<string, AchievementInstance>();
		private bool m_exportEnabled = true;

		public Dictionary<string, AchievementInstance> AchievementInstances
		{
			get { return m_achievementInstances; }
		}

		public void Initialize(IAchievementCallbacks callbacks)
		{
			m_callbacks = callbacks;
			m_callbacks.OnInitialize();
			Dictionary<string, AchievementInstance.InstanceData> saved = m_callbacks.ImportAchievements();
			m_achievementInstances.Clear();
			foreach (Rules.AchievementDescription description in Rules.RulesManager.Instance().GetAllOfType<Rules.AchievementDescription>())
			{
				AchievementInstance instance = new AchievementInstance();
				instance.description = description;
				if (saved != null && saved.ContainsKey(description.name))
				{
					instance.instanceData = saved[description.name];
				}
				m_achievementInstances[description.name] = instance;
			}
		}

		public AchievementInstance GetAchievementInstance(string name)
		{
			AchievementInstance instance;
			m_achievementInstances.TryGetValue(name, out instance);
			return instance;
		}

		/// <summary>
		/// Adds progress up to the achievement's count; a completed or unknown one is left alone.
		/// </summary>
		public void GrantAchievement(string name, int amount)
		{
			AchievementInstance instance = GetAchievementInstance(name);
			if (instance == null || instance.Completed())
			{
				return;
			}
			instance.instanceData.count = Math.Min(instance.instanceData.count + amount, instance.description.count);
			if (instance.Completed())
			{
				m_callbacks.OnAchiveAchievement(instance);
			}
			else
			{
				m_callbacks.OnProgressAchievement(instance);
			}
			Export();
		}

		public void MarkAllUnlockedAchievementsViewed()
		{
			foreach (AchievementInstance instance in m_achievementInstances.Values)
			{
				instance.instanceData.viewed |= instance.Completed();
			}
			Export();
		}

		public void DisableExportAchievements()
		{
			m_exportEnabled = false;
		}

		public void EnableExportAchievements()
		{
			m_exportEnabled = true;
			Export();
		}

		private void Export()
		{
			if (m_exportEnabled)
			{
				m_callbacks.ExportAchievements(m_achievementInstances);
			}
		}
	}
}
