/*
 * A debug panel driven by its public fields. Each frame Update checks them, applies any value that
 * is set to the saved player data once, clears the field and, if anything changed, reloads the
 * current scene. It can overwrite ticket, premium and loot counts, set one boost's count, and
 * rebuild the inventory with every gear piece. It can also mark campaign tracks as completed up to
 * a number and activate the matching tutorial step.
 */
using UnityEngine;
using System.Collections.Generic;
using Rules;
using TalviNia;
using Tutorial;

public class DataDebugHelper : Singleton<DataDebugHelper>
{
	public	int			m_giveDebugTickets;
	public	int			m_giveDebugPremium;
	public	int			m_giveDebugLoot;
	public string		m_giveDebugBoostType;
	public int			m_giveDebugBoostAmount;
	public	bool		m_giveAllGear;
	public int			m_openToTrackNum;
	
	public void GiveAllGear()
	{
		// Wipes the inventory first, so the result holds only gear that has at least one status.
		PlayerData playerData		= Singleton<GameManager>.Instance.SavedData.PersistentPlayerData;
		playerData.inventory.Clear();
		
		List<Wargear> gear			= RulesManager.Instance().GetAllOfType<Wargear>();
		foreach (Wargear w in gear)
		{
			if (w.statusList != null && w.statusList.Count > 0)
			{
				CommonInventoryManager.ItemStatus itemStatus = new CommonInventoryManager.ItemStatus();
				itemStatus.name  				= w.name;
				itemStatus.state 				= (int)CommonInventoryManager.ItemState.NORMAL_STATE;
				itemStatus.TimeToDeliverStart 	= System.DateTime.Now;
				itemStatus.TimeToDeliverEnd 	= System.DateTime.Now;
				itemStatus.uses  				= 0;
				playerData.inventory.Add(itemStatus);
			}
		}
	
		List<Loot> loot				= RulesManager.Instance().GetAllOfType<Loot>();
		foreach (Loot l in loot)
		{
			// Items listed as rewards of the playerGear loot switch to the reward state; names not
			// already in the inventory are ignored.
			if (l.name.Equals("playerGear"))
			{
				foreach (string s in l.rewards)
				{
					//need to search in player data
					foreach (CommonInventoryManager.ItemStatus i in playerData.inventory)
					{
						if (i.name.Equals(s))
						{
							i.state = (int)CommonInventoryManager.ItemState.REWARD_STATE;
						}
					}
				}
			}
		}
		
		// Re-equips the player from the rebuilt inventory.
		Singleton<GameManager>.Instance.SavedData.EquipInventoryPlayerFromPlayerData();
	}

	//the string is always in the form of "Node#" so we need to parse out the int after 'Node'
	private int GetNodeNumberFromLocation(string sourceString)
	{
		string key = "Node";
		int pos = sourceString.IndexOf(key);
		// Removes the first "Node" and parses the rest, so "Node7" gives 7. A string without it is
		// parsed whole, and non-numeric text makes Convert.ToInt32 throw.
		string result = ((pos < 0) ? sourceString : sourceString.Remove(pos, key.Length));
		return System.Convert.ToInt32(result);
	}

	public void OpenTracksUpTo(int tracknum)
	{
		List<Node> nodes                               = RulesManager.Instance().GetAllOfType<Node>();
		Dictionary<int, LevelResultsStats> levelResults = Singleton<GameManager>.Instance.SavedData.LevelResults;
		
		foreach (Node node in nodes)
		{
			// Nodes without a location are skipped. Every other node needs an entry in
			// LevelResults under its id, since the dictionary indexer throws on a missing key.
			if(!string.IsNullOrEmpty(node.location) && GetNodeNumberFromLocation(node.location) <= tracknum)
			{
				LevelResultsStats levelResult = levelResults[node.id];
				levelResult.bestSkill = 99f;
				levelResult.bestTime = 10f;
				levelResult.ratingAchieved = 1;
				levelResult.perfectUllr = false;
				
				Singleton<GameManager>.Instance.SavedData.SaveLevelResults(node.id, null, true);
			}
		}
		
		CampaignData campaignData	= Singleton<GameManager>.Instance.SavedData.CampaignData;
		// Raising progress to the target also stops Update from calling this again, because its
		// check needs the target to exceed progress.
		campaignData.myCampaignProgress = tracknum;
		campaignData.dirty = true;
		Singleton<GameManager>.Instance.SavedData.SaveCampaignData();
	}

	public void Update()
	{
		PlayerData playerData		= Singleton<GameManager>.Instance.SavedData.PersistentPlayerData;
		
		bool reloadLevel	= false;

		// A value of 0 means no request. A nonzero value replaces the current count and is then
		// cleared so it applies once.
		if (m_giveDebugTickets != 0)
		{
			playerData.ticketCount 		= m_giveDebugTickets;
			m_giveDebugTickets			= 0;
			reloadLevel					= true;
		}
		if (m_giveDebugPremium != 0)
		{
			playerData.premiumCurrency = m_giveDebugPremium;
			m_giveDebugPremium			= 0;
			reloadLevel					= true;
		}
		if (m_giveDebugLoot != 0)
		{
			playerData.loot			 	= m_giveDebugLoot;
			m_giveDebugLoot				= 0;
			reloadLevel					= true;
		}
		if (!m_giveDebugBoostType.Equals(string.Empty))
		{
			// The boost key must already exist in boosts, or the dictionary indexer throws.
			playerData.boosts[m_giveDebugBoostType].Num 	= m_giveDebugBoostAmount;
			m_giveDebugBoostType		= string.Empty;
			m_giveDebugBoostAmount		= 0;
			reloadLevel					= true;
		}
		if (m_giveAllGear)
		{
			m_giveAllGear				= false;
			GiveAllGear();
			reloadLevel					= true;
		}
		// This field is never cleared. The request runs once because OpenTracksUpTo raises
		// progress to match it.
		if (m_openToTrackNum > Singleton<GameManager>.Instance.SavedData.CampaignData.myCampaignProgress)
		{
			OpenTracksUpTo(m_openToTrackNum);
			SkipTutorialSteps(m_openToTrackNum);
			reloadLevel					= true;
		}
		
		if (reloadLevel)
		{
			// Reloads the scene that is currently loaded.
			Singleton<GameManager>.Instance.TransitionScene(Application.loadedLevelName, false);
		}
	}

	/// <summary>
	/// Index n holds the tutorial step for track n, so tracks 0 to 10 are covered.
	/// </summary>
	public string[] TUTORIAL_STEP_PER_TRACK = new string[] { "welcomeToFreeride", "gameplay2-1", "gameplay3-1", "gameplay4-1", "preRaceScreen1-1", "preRaceScreen2-1", "preRaceScreen3-1", "campaign1-1", "campaign2-1", "campaign3-1", "campaign4-1" };

	public void SkipTutorialSteps(int level)
	{
		string tutorialStep = string.Empty;

		int array_size = TUTORIAL_STEP_PER_TRACK.Length;
		// The loop leaves tutorialStep at index level, so level 3 gives "gameplay4-1". A level of
		// 11 or more clears it, and a negative level never enters the loop, so nothing is
		// activated in either case.
		for (int i = 0; i < level+1 ; ++i) // this is 1 based so we shouldn't off by one
		{
			if (i >= array_size)
			{
				tutorialStep = string.Empty;
				break;
			}

			tutorialStep	= TUTORIAL_STEP_PER_TRACK[i];
		}

		if (!string.IsNullOrEmpty(tutorialStep))
		{
			// Clears the current tutorial state before activating the chosen step.
			Singleton<TutorialManager>.Instance.Clear();

			TutorialStepDesc step = RulesManager.Instance().GetByName<TutorialStepDesc>(tutorialStep);
			Singleton<TutorialManager>.Instance.ActivateTutorialStep(step);
			
			//null out the debug state... want the user to do it themselves
			Singleton<GameManager>.Instance.Debug.debugSkipTutorial			= false;
			Singleton<GameManager>.Instance.SavedData.TutorialData.started	= true;
		}
	}
}
