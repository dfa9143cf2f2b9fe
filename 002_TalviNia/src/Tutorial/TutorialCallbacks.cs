/*
 * Connects the tutorial manager to the game's save data, the rules system and the online profile.
 * Initialize must run first: it caches GameManager, the manager and its RulesHandle, and
 * subscribes to scene transitions and to online login. Progress lives in m_persistantData, which
 * ImportTutorials loads from TutorialData.dat. ExportTutorials only stages the manager's current
 * state; _ExportTutorials writes it to disk and online before a scene transition or after a login
 * sync. On login, the online copy either marks the tutorial complete or is merged with the local
 * data by Reconcile.
 */
using TalviNia;
using System;
using System.Collections.Generic;
using System.Text;
using Rules;
using UnityEngine;
using JsonFx.Json;
using System.Linq;
using System.IO;

namespace Tutorial
{
public class TutorialCallbacks : ITutorialCallbacks
{
	public TutorialCallbacks()
	{
	}

	public void Log(string text)
	{
		Debug.Log("<color=orange>[Tutorial] " + text + "</color>");
	}

	public void Initialize(TutorialManager manager, TutorialManager.TutorialRestoreFunction tutorialRestoreFunction)
	{
		this.m_gameManager = Singleton<GameManager>.Instance;
		this.m_gameManager.OnPreTransitionScene += this.preTransitionScene;
        // Points the game save at the same object this class fills, so later loads into that
        // object show up there.
        this.m_gameManager.SavedData.TutorialData = m_persistantData;
		this.m_tutorialManager = manager;
		this.m_tutorialRulesHandle = this.m_tutorialManager.GetComponent<RulesHandle>();
		Singleton<OnlineManager>.Instance.loginSucceededEvent += new WWWCallHelper.CallResponse(this.OnOnlineNetworkLogin);
		this.TutorialRestoreFunction = tutorialRestoreFunction;
	}

	public void Start()
	{
		// Adds the TutorialManager status with the manager as both source and target; a missing
		// status is skipped.
		Status tutorialStatus = RulesManager.Instance().GetByName<Status>("TutorialManager", false);
		if (tutorialStatus != null)
		{
			this.m_tutorialRulesHandle.RulesMixin.AddStatus(tutorialStatus, this.m_tutorialManager.gameObject, this.m_tutorialManager.gameObject, -1);
		}
	}

	public void FireRulesEvent(string eventName, TutorialStepDesc tutorialStep)
	{
		this.m_tutorialRulesHandle.FireEventOnRuleList(eventName, tutorialStep.ruleList);
	}

	/// <summary>
	/// Returns true only on a first start: when neither debug option is set and the saved data
	/// shows no earlier start. A bypassed tutorial returns false before anything else happens.
	/// </summary>
	public bool StartTutorial()
	{
		// chekcing whether the player has bypassed the tutorial (online)
		if(m_bypassTutorial)
		{
			return false;
		}

		string debugTutorialStep = this.m_gameManager.Debug.debugTutorialStep;
		if (!string.IsNullOrEmpty(debugTutorialStep))
		{
			this.m_tutorialManager.ActivateTutorialStep(RulesManager.instance.GetByName<TutorialStepDesc>(debugTutorialStep, true));
			this.m_tutorialManager.SendEvent("restore");
		}
		// Skipping unlocks every UnlockType from 0 to Count-1 and asks the manager to export.
		if (this.m_gameManager.Debug.debugSkipTutorial)
		{
			for (int i = 0; i < (int)UnlockType.Count; i++)
			{
				this.m_tutorialManager.Unlock(((UnlockType)i).ToString());
			}
			this.m_tutorialManager.ExportTutorials();
		}
		bool result = false;
		if (string.IsNullOrEmpty(debugTutorialStep) && !this.m_gameManager.Debug.debugSkipTutorial)
		{
			if (!this.m_persistantData.started)
			{
				result = true;
				this.m_persistantData.started = true;
				this.m_tutorialRulesHandle.FireEvent("start_tutorial");
			}
			else
			{
				this.m_tutorialManager.SendEvent("restore");
			}
		}
		return result;
	}

	public void ImportTutorials(out List<TutorialStepDesc> activeTutorials, out List<int> unlocks, out Dictionary<string, int> branchProgression)
	{
		// The outputs start empty, so a tutorial that was never started yields empty collections.
		activeTutorials = new List<TutorialStepDesc>();
		unlocks = new List<int>();
		branchProgression = new Dictionary<string, int>();

		PersistenceManager.Instance.LoadObject(PersistenceManager.Instance.GetPath() + "TutorialData.dat", this.m_persistantData);
		if (!this.m_persistantData.started)
		{
			return;
		}
		int i = 0;
		int count = this.m_persistantData.currentTutorialSteps.Count;
		while (i < count)
		{
			// Names no longer found in the rules are logged and left out instead of stopping the
			// load.
			TutorialStepDesc step = RulesManager.instance.GetByName<TutorialStepDesc>(this.m_persistantData.currentTutorialSteps[i], false);
			if (step == null)
			{
				Debug.LogError("Wasn't about to find Rules Object named : " + this.m_persistantData.currentTutorialSteps[i]);
			}
			else
			{
				activeTutorials.Add(RulesManager.instance.GetByName<TutorialStepDesc>(this.m_persistantData.currentTutorialSteps[i], true));
			}
			i++;
		}
		// These are the lists inside m_persistantData, not copies, so changes the caller makes
		// reach the saved data.
		unlocks = this.m_persistantData.unlocks;
		branchProgression = this.m_persistantData.branchProgression;
        this.m_gameManager.SavedData.TutorialData = m_persistantData;
    }

	/// <summary>
	/// Only stages the references; nothing is written until _ExportTutorials runs.
	/// </summary>
	public void ExportTutorials(List<TutorialStepDesc> activeTutorials, List<int> unlocks, Dictionary<string, int> branchProgression)
	{
		this.m_exportData = null;
		this.m_exportData = new TutorialCallbacks.ExportTutorialsData();
		this.m_exportData.activeTutorials = activeTutorials;
		this.m_exportData.unlocks = unlocks;
		this.m_exportData.branchProgression = branchProgression;
	}

	public void _ExportTutorials()
	{
		if (this.m_exportData == null)
		{
			return;
		}
		// Steps are stored by name and resolved again through RulesManager on load.
		this.m_persistantData.currentTutorialSteps.Clear();
		int i = 0;
		int count = this.m_exportData.activeTutorials.Count;
		while (i < count)
		{
			this.m_persistantData.currentTutorialSteps.Add(this.m_exportData.activeTutorials[i].name);
			i++;
		}
		this.m_persistantData.unlocks = this.m_exportData.unlocks;
		this.m_persistantData.branchProgression = this.m_exportData.branchProgression;
		byte[] bytes = PersistenceManager.Instance.SaveObject(PersistenceManager.Instance.GetPath() + "TutorialData.dat", this.m_persistantData);
		// The saved bytes are uploaded as text unless the tutorial was bypassed.
		if (!this.m_bypassTutorial)
		{
			FRSOnlineManager.FRSInstance.SaveTutorials(Encoding.Default.GetString(bytes));
		}
		this.m_gameManager.SavedData.TutorialData = m_persistantData;
	}

	private void preTransitionScene()
	{
		this._ExportTutorials();
	}

	/// <summary>
	/// Marks the tutorial complete. It clears the manager and replaces the data with a started
	/// record that holds every UnlockType and no steps or progression. It also sets
	/// m_bypassTutorial, so later StartTutorial calls return false and saves stay local.
	/// </summary>
	private void BypassTutorial()
	{
		m_tutorialManager.Clear();
		m_persistantData = new TutorialPersistentData();
		
		// unlock all checks
		for (int i = 0; i < (int)UnlockType.Count; i++)
		{
			m_persistantData.unlocks.Add(i);
			m_tutorialManager.Unlock(((UnlockType)i).ToString());
		}
		
		m_persistantData.branchProgression.Clear();
		m_persistantData.currentTutorialSteps.Clear();
		
		m_persistantData.started = true;

		m_bypassTutorial = true;
	}

	private void OnOnlineNetworkLogin(object response, int error)
	{
		// Acts only when the login left the player online and an online tutorial copy exists.
		if (Singleton<OnlineManager>.Instance.State == SocialWrapper.OnlineState.ONLINE)
		{			
			string saveObjectText = FRSOnlineManager.FRSInstance.GetTutorialsRawData();
			
			if(!string.IsNullOrEmpty(saveObjectText))
			{
				List<TutorialStepDesc> tutorials = new List<TutorialStepDesc>();
				bool tutorialCompleted = false;

				// find out whether or not tutorial is complete
				for(int i=0 ; i<20 ; i++)
				{
					string findText = "T" + i + "-" + i;
					if(saveObjectText.Contains(findText))
					{
						Log("Found key : " + findText + " in tutorial data - bypassing tutorial");
						BypassTutorial();
						tutorialCompleted = true;
						break;
					}
				}

				if(!tutorialCompleted)
				{
					try
					{
						// start up json reader
						JsonReader reader = new JsonReader(new StringReader(saveObjectText));
						// The online text is a JSON wrapper whose saveObject is read using the
						// integer version in versionInfo. A missing key or a bad format lands in
						// the catch below.
						Dictionary<string, object> wrapper = reader.Deserialize() as Dictionary<string, object>;
						
						// read version info
						Dictionary<string, object> versionInfo = wrapper["versionInfo"] as Dictionary<string, object>;					
						
						// read save data
						TutorialPersistentData loadedTutorialPersistentData = new TutorialPersistentData();
						loadedTutorialPersistentData.OnLoadPersistentData(wrapper["saveObject"], Convert.ToInt32(versionInfo["version"]));
						
						//reconcile our current local data with the data we just downloaded
						Log("Logging into online and reconciling tutorials");
						
						// Local data is passed first, so it wins ties in Reconcile.
						TutorialPersistentData reconciledTutorialPersistentData = Reconcile(this.m_persistantData, loadedTutorialPersistentData);
						// The manager is cleared before the merged steps are handed back through
						// the restore function.
						m_tutorialManager.Clear();
						this.m_persistantData = reconciledTutorialPersistentData;
						
						
						for (int i = 0, count = this.m_persistantData.currentTutorialSteps.Count; i < count; i++)
						{
							tutorials.Add(RulesManager.instance.GetByName<TutorialStepDesc>(this.m_persistantData.currentTutorialSteps[i], true));
						}
						
						if (this.TutorialRestoreFunction != null)
						{
							this.TutorialRestoreFunction(tutorials, this.m_persistantData.unlocks, this.m_persistantData.branchProgression);
						}	
					}
					catch ( Exception e)
					{
						if (e != null)
						{
							Debug.LogError(e.ToString());
						}
						// Nothing was merged: the local save and the online copy keep their steps.
						return;
					}
				}
				//discard our local save data, passing in the newly synced data
				this.m_gameManager.SavedData.TutorialData = m_persistantData;

				// save the data we've downloaded
				ExportTutorials(tutorials, this.m_persistantData.unlocks, this.m_persistantData.branchProgression);
				// After a bypass the tutorials list is empty, so the saved record holds no current
				// steps, and _ExportTutorials skips the upload because m_bypassTutorial is set.
				this._ExportTutorials();
			}
		}
	}		

	/// <summary>
	/// Merges two tutorial records. Unlocks are unioned without duplicates. Each side's current
	/// steps are mapped by branch, and only steps on branches listed in branchProgression are kept.
	/// For a branch in both records, the larger progression wins, with ties going to data1, and the
	/// step comes from the winning side if it has one there. A branch in only one record keeps that
	/// side's value and step. Example: data1 {A:3, B:1} and data2 {A:5, C:2} give A:5 with data2's
	/// A step, B:1 from data1 and C:2 from data2.
	/// </summary>
	private TutorialPersistentData Reconcile(TutorialPersistentData data1, TutorialPersistentData data2)
	{
		TutorialPersistentData returnData = new TutorialPersistentData();

		// reconcile unlocks
		returnData.unlocks = data1.unlocks.Union(data2.unlocks).ToList();

		// reconcile tutorial steps
		Dictionary<string, TutorialStepDesc> desc1CurrentTutotialSteps = new Dictionary<string, TutorialStepDesc>();
		foreach (string step in data1.currentTutorialSteps)
		{
			TutorialStepDesc currDesc = RulesManager.Instance().GetByName<TutorialStepDesc>(step, true);
			if(currDesc != null)
			{
				// Dictionary.Add allows at most one current step per branch on each side; a second
				// one throws.
				desc1CurrentTutotialSteps.Add(currDesc.branch, currDesc);
			}
		}
		
		Dictionary<string, TutorialStepDesc> desc2CurrentTutotialSteps = new Dictionary<string, TutorialStepDesc>();
		foreach (string step in data2.currentTutorialSteps)
		{
			TutorialStepDesc currDesc = RulesManager.Instance().GetByName<TutorialStepDesc>(step, true);
			if(currDesc != null)
			{
				desc2CurrentTutotialSteps.Add(currDesc.branch, currDesc);
			}
		}
		
		// reconcile progression
		List<string> branchProgressionList1 = data1.branchProgression.Keys.ToList();
		List<string> branchProgressionList2 = data2.branchProgression.Keys.ToList();
		
		// Branches that appear in exactly one of the two records.
		List<string> fullListOfElements = branchProgressionList1.Except(branchProgressionList2).ToList().Union(branchProgressionList2.Except(branchProgressionList1).ToList()).ToList();
		
		List<string> intersection = branchProgressionList1.Intersect(branchProgressionList2).ToList().Union(branchProgressionList2.Intersect(branchProgressionList1).ToList()).ToList();

		foreach (string branchKey in intersection)
		{
			int value1 = data1.branchProgression[branchKey];
			int value2 = data2.branchProgression[branchKey];
			
			// if the first one is larger then use the first save.
			if(value1 >= value2)
			{
				returnData.branchProgression.Add(branchKey, value1);
				if(desc1CurrentTutotialSteps.ContainsKey(branchKey))
				{
					returnData.currentTutorialSteps.Add(desc1CurrentTutotialSteps[branchKey].name);
				}
			}
			else if (value2 > value1)
			{
				returnData.branchProgression.Add(branchKey, value2);
				if(desc2CurrentTutotialSteps.ContainsKey(branchKey))
				{
					returnData.currentTutorialSteps.Add(desc2CurrentTutotialSteps[branchKey].name);
				}
			}
		}

		foreach (string branchKey in fullListOfElements)
		{
			if(data1.branchProgression.ContainsKey(branchKey))
			{
				returnData.branchProgression.Add(branchKey, data1.branchProgression[branchKey]);
				if(desc1CurrentTutotialSteps.ContainsKey(branchKey))
				{
					returnData.currentTutorialSteps.Add(desc1CurrentTutotialSteps[branchKey].name);
				}
			}
			else if(data2.branchProgression.ContainsKey(branchKey))
			{
				returnData.branchProgression.Add(branchKey, data2.branchProgression[branchKey]);
				if(desc2CurrentTutotialSteps.ContainsKey(branchKey))
				{
					returnData.currentTutorialSteps.Add(desc2CurrentTutotialSteps[branchKey].name);
				}
			}
		}

		// A merged record counts as started if it holds any unlock, step or progression entry.
		returnData.started = ( returnData.unlocks.Count > 0 || returnData.currentTutorialSteps.Count > 0 || returnData.branchProgression.Count > 0 );
		return returnData;
	}

	/// <summary>
	/// Resets to an empty record and points the game save at it; nothing is written to disk here.
	/// </summary>
	public void Clear()
	{
		this.m_persistantData = new TutorialPersistentData();
		this.m_gameManager.SavedData.TutorialData = m_persistantData;
	}

	private GameManager m_gameManager;

	private TutorialManager m_tutorialManager;

	/// <summary>
	/// Set only by BypassTutorial; it stops StartTutorial and online uploads.
	/// </summary>
	private bool m_bypassTutorial = false;

	private RulesHandle m_tutorialRulesHandle;

	/// <summary>
	/// Filled by ExportTutorials and read by _ExportTutorials; it stays null until ExportTutorials
	/// is first called.
	/// </summary>
	private TutorialCallbacks.ExportTutorialsData m_exportData;

	private TutorialPersistentData m_persistantData = new TutorialPersistentData();
	
	/// <summary>
	/// The restore callback passed to Initialize, used to hand merged steps back to the manager
	/// after an online sync.
	/// </summary>
	private event TutorialManager.TutorialRestoreFunction TutorialRestoreFunction;

	public class ExportTutorialsData
	{
		public ExportTutorialsData()
		{
		}

		public List<TutorialStepDesc> activeTutorials;

		public List<int> unlocks;

		public Dictionary<string, int> branchProgression;
	}
}
}
