/*
 * Holds the tutorial's saved state: whether it started, unlocked ids, current step names and
 * per-branch progress. It restores that state from a loosely typed dictionary. A new object is
 * stamped with the current tutorial data version. Loading reads versionNumber first and throws
 * OldVersionException on any mismatch before reading other fields. Loaded values are appended to
 * the existing lists and dictionary rather than replacing them.
 */
using UnityEngine;
using System.Collections.Generic;

using static TalviNia.PersistenceManager;


namespace Tutorial
{
	public class TutorialPersistentData : IPersistentDataObject
	{
		public bool started = false;
		
		public float versionNumber = 1f;
		
		public List<int> unlocks = new List<int>();
		public List<string> currentTutorialSteps = new List<string>();
		public Dictionary<string, int> branchProgression = new Dictionary<string,int>();
		
		public TutorialPersistentData()
		{
			this.versionNumber = DataObjectVersions.TutorialDataVersion;
		}

		#region IPersistentDataObject implementation
		public void OnLoadPersistentData (object data, int version)
		{
			Dictionary<string, object> dictionary = data as Dictionary<string, object>;
			
			// Without a dictionary or a versionNumber key, nothing is loaded and the defaults stay
			// in place.
			if(dictionary != null && dictionary.ContainsKey("versionNumber"))
			{
				this.versionNumber = System.Convert.ToSingle(dictionary["versionNumber"]);
				if(this.versionNumber != DataObjectVersions.TutorialDataVersion)
				{
					throw new OldVersionException(this.versionNumber, DataObjectVersions.TutorialDataVersion);
				}
				
				if(dictionary.ContainsKey("started"))
				{
					this.started = System.Convert.ToBoolean(dictionary["started"]);
				}
				
				if(dictionary.ContainsKey("currentTutorialSteps"))
				{
					object[] currentTutorialSteps = dictionary["currentTutorialSteps"] as object[];
					if(currentTutorialSteps != null)
					{
						foreach(object currentStep in currentTutorialSteps)
						{
							this.currentTutorialSteps.Add(System.Convert.ToString(currentStep));
						}
					}
				}
				
				if(dictionary.ContainsKey("unlocks"))
				{
					// Reading the value as System.Array accepts any array type, not only object[].
					System.Array unlocks = dictionary["unlocks"] as System.Array;
					if(unlocks != null)
					{
						foreach(var unlock in unlocks)
						{
							this.unlocks.Add(System.Convert.ToInt32(unlock));
						}
					}
				}
				
				if(dictionary.ContainsKey("branchProgression"))
				{
					Dictionary<string, object> branchProgression = dictionary["branchProgression"] as Dictionary<string, object>;
					if(branchProgression != null)
					{
						foreach(var progression in branchProgression)
						{
							// Dictionary.Add throws ArgumentException if a branch key is already
							// present.
							this.branchProgression.Add(System.Convert.ToString(progression.Key), System.Convert.ToInt32(progression.Value));
						}
					}
				}
			}
		}
		#endregion
	}
}
