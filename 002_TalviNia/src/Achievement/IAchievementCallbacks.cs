/*
 * Declares the hooks an achievement manager calls: one-time setup, an achievement reached or
 * progressed, and loading and saving per-user achievement data keyed by string.
 */
using UnityEngine;

namespace Achievement
{
	public interface IAchievementCallbacks
	{
		// Initialization
		void OnInitialize();

		// Call backs from the achievment manager
		void OnAchiveAchievement(AchievementInstance achievementInstance);
		void OnProgressAchievement(AchievementInstance achievementInstance);

		// User data import/export
		System.Collections.Generic.Dictionary<string, AchievementInstance.InstanceData> ImportAchievements();
		/// <summary>
		/// Import returns InstanceData values while Export takes whole AchievementInstance objects,
		/// so the two directions carry different value types under the same string keys.
		/// </summary>
		void ExportAchievements(System.Collections.Generic.Dictionary<string, AchievementInstance> achievementInstances);
	}
}
