/*
 * Keeps the tutorial state: active steps keyed by step name, a list of unlocks, and a count of
 * completed steps per branch. After each change it hands that state to an ITutorialCallbacks
 * object to export. Intitialize must run before any other member, since every other path goes
 * through the callbacks it stores. ActivateTutorialStep first completes the branch's current step,
 * so a step added that way replaces the branch's earlier one. Events reach every active step
 * through FireRulesEvent, and unlock questions go to IUnlockCallbacks.
 */
using System.Collections.Generic;
using Rules;
using UnityEngine;

namespace Tutorial
{
	/// <summary>
	/// Runs the active tutorial steps (one per branch, each a rules list fired on the manager's
	/// RulesHandle), and keeps the unlocks and the number of steps finished per branch.
	/// </summary>
	public class TutorialManager : Singleton<TutorialManager>
	{
		/// <summary>
		/// Restore has this signature; Intitialize passes it to the callbacks so they can replace
		/// the whole state later.
		/// </summary>
		public delegate void TutorialRestoreFunction(List<TutorialStepDesc> activeTutorials, List<int> unlocks, Dictionary<string, int> branchProgression);

		private ITutorialCallbacks m_tutorialCallbacks;
		private IUnlockCallbacks m_unlockCallbacks;
		/// <summary>
		/// A step added under a name that is already active replaces the earlier step.
		/// </summary>
		private Dictionary<string, TutorialStepDesc> m_activeTutorialSteps = new Dictionary<string, TutorialStepDesc>();
		private List<int> m_unlocks = new List<int>();
		/// <summary>
		/// Maps a branch name to the steps completed in it. A branch that was activated but never
		/// completed holds 0.
		/// </summary>
		private Dictionary<string, int> m_branchProgression = new Dictionary<string, int>();

		public Dictionary<string, TutorialStepDesc> ActiveTutorialSteps
		{
			get { return m_activeTutorialSteps; }
		}

		public List<int> Unlocks
		{
			get { return m_unlocks; }
		}

		public Dictionary<string, int> BranchProgression
		{
			get { return m_branchProgression; }
		}

		public void Intitialize(ITutorialCallbacks tutorialCallbacks, IUnlockCallbacks unlockCallbacks)
		{
			m_tutorialCallbacks = tutorialCallbacks;
			m_unlockCallbacks = unlockCallbacks;
			// Adds a RulesHandle only when the object has none, so calling this twice never gives
			// two handles.
			if (GetComponent<RulesHandle>() == null)
			{
				gameObject.AddComponent<RulesHandle>();
			}
			// The callbacks get Restore before the import, so they can also push state in later.
			m_tutorialCallbacks.Initialize(this, Restore);
			List<TutorialStepDesc> steps;
			List<int> unlocks;
			Dictionary<string, int> branchProgression;
			m_tutorialCallbacks.ImportTutorials(out steps, out unlocks, out branchProgression);
			// Restore keeps the imported unlock list and progression dictionary as they are,
			// without copying them, so the callbacks and the manager share them.
			Restore(steps, unlocks, branchProgression);
			m_tutorialCallbacks.Start();
		}

		private void Restore(List<TutorialStepDesc> activeTutorials, List<int> unlocks, Dictionary<string, int> branchProgression)
		{
			m_activeTutorialSteps.Clear();
			foreach (TutorialStepDesc step in activeTutorials)
			{
				m_activeTutorialSteps[step.name] = step;
			}
			m_unlocks = unlocks;
			m_branchProgression = branchProgression;
		}

		public bool StartTutorial()
		{
			return m_tutorialCallbacks.StartTutorial();
		}

		/// <summary>
		/// Makes the step current in its branch: the step it replaces counts as finished; a new
		/// branch starts at 0.
		/// </summary>
		public void ActivateTutorialStep(TutorialStepDesc step)
		{
			m_tutorialCallbacks.Log("Activate " + step.name);
			// Suppose branch "b" has active step s1 and a count of 2: s1 is removed, the count
			// becomes 3 and the true result skips the reset. A new branch "c" with no active step
			// and no entry starts at 0. A branch with no active step but an existing count keeps
			// that count.
			if (!CompleteStepInBranch(step.branch) && !m_branchProgression.ContainsKey(step.branch))
			{
				m_branchProgression[step.branch] = 0;
			}
			m_activeTutorialSteps[step.name] = step;
			ExportTutorials();
		}

		/// <summary>
		/// Finishes the current step of a branch without a next one; false when the branch has none.
		/// </summary>
		public bool CompleteStepInBranch(string branch)
		{
			// Only the first step of the branch in dictionary order is completed, and the loop
			// returns right after Remove, so the changed dictionary is never enumerated further.
			foreach (TutorialStepDesc step in m_activeTutorialSteps.Values)
			{
				if (step.branch == branch)
				{
					m_activeTutorialSteps.Remove(step.name);
					// A missing entry counts as 0, so a first completion stores 1.
					m_branchProgression[branch] = (m_branchProgression.ContainsKey(branch) ? m_branchProgression[branch] : 0) + 1;
					ExportTutorials();
					return true;
				}
			}
			return false;
		}

		public void SendEvent(string eventName)
		{
			// The copy lets callbacks change the dictionary during the loop. Steps added meanwhile
			// miss this event, and the check below skips steps removed meanwhile.
			foreach (TutorialStepDesc step in new List<TutorialStepDesc>(m_activeTutorialSteps.Values))
			{
				if (m_activeTutorialSteps.ContainsKey(step.name))
				{
					m_tutorialCallbacks.FireRulesEvent(eventName, step);
				}
			}
		}

		public static void TrySendEvent(string eventName)
		{
			if (Exists)
			{
				Instance.SendEvent(eventName);
			}
		}

		public bool IsUnlocked(string unlockTypeName)
		{
			return m_unlockCallbacks.IsUnlocked(unlockTypeName);
		}

		public void Unlock(string unlockTypeName)
		{
			m_unlockCallbacks.Unlock(unlockTypeName);
			// Unlock state lives in IUnlockCallbacks; m_unlocks is not changed here and is
			// exported as Restore last set it.
			ExportTutorials();
		}

		public void ExportTutorials()
		{
			// Active steps are copied into a new list, but the unlocks and progression go out as
			// the live objects.
			m_tutorialCallbacks.ExportTutorials(new List<TutorialStepDesc>(m_activeTutorialSteps.Values), m_unlocks, m_branchProgression);
		}

		public void Clear()
		{
			m_activeTutorialSteps.Clear();
			// New objects replace the old ones rather than emptying them, so references handed out
			// earlier keep their contents. Clear does not export.
			m_unlocks = new List<int>();
			m_branchProgression = new Dictionary<string, int>();
			m_tutorialCallbacks.Clear();
		}
	}
}
