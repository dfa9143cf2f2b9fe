using System;
using System.Collections.Generic;
using Rules;
using UnityEngine;

/// <summary>
/// The campaign map (scene campaign_screen): builds the mission progress from the saved results,
/// initializes the CampaignManager that drives the node buttons, and sends a picked mission to the
/// pre-race screen.
/// </summary>
public class CampaignScreenContext : CampaignCallbacks
{
	/// <summary>
	/// The CampaignData progression entry (saved in CampaignProgress.dat) holding the mission progress.
	/// </summary>
	public const string PROGRESS_KEY = "campaignProgress";

	public SessionData.CampaignScreenSetup setupData;

	public UIAnimationSequencer m_animationSequencer;

	/// <summary>
	/// Cut at "Scene" this names the rules Campaign ("Campaign").
	/// </summary>
	public string m_campaignSceneName = "CampaignScene";

	public Transform m_linkRoot;

	public GameObject m_linkPrefab;

	public UIPanel m_avatarPanel;

	public GameObject m_avatarClusterPrefab;

	public Transform m_avatarStart;

	public override void Awake()
	{
		base.Awake();
		setupData = m_gameManager.SessionData.campaignScreenSetup;
		m_gameManager.SessionData.campaignScreenSetup = null;
		CampaignManager.Instance.Initialize(this, m_campaignSceneName, LoadProgress());
		if (CampaignManager.Instance.CurrentCampaign != null)
		{
			m_gameManager.SessionData.currentCampaign = CampaignManager.Instance.CurrentCampaign;
			SaveProgress();
		}
		SetupAvatars();
		Singleton<OnlineManager>.Instance.FriendListUpdated += OnFriendListUpdated;
	}

	public void OnDestroy()
	{
		if (Singleton<OnlineManager>.Exists)
		{
			Singleton<OnlineManager>.Instance.FriendListUpdated -= OnFriendListUpdated;
		}
	}

	/// <summary>
	/// The saved progress ("value" or "value,time" by mission) plus each medal won since: mission i
	/// of a node is done when its LevelResults rating is above i, stamped when the map first sees it.
	/// </summary>
	private CampaignManager.CampaignProgress LoadProgress()
	{
		CampaignManager.CampaignProgress progress = new CampaignManager.CampaignProgress();
		uint now = (uint)(DateTime.UtcNow - new DateTime(1970, 1, 1)).TotalSeconds;
		progress.FromString(m_gameManager.SavedData.CampaignData.GetProgressionValue(PROGRESS_KEY), now);
		foreach (Node node in RulesManager.Instance().GetAllOfType<Node>())
		{
			LevelResultsStats stats;
			if (m_gameManager.SavedData.LevelResults.TryGetValue(node.id, out stats))
			{
				for (int i = 0; i < stats.ratingAchieved && i < node.missionList.Count; i++)
				{
					if (progress.GetMissionTime(node.missionList[i].name) == 0)
					{
						progress.SetMissionCompleteNow(node.missionList[i].name);
					}
				}
			}
		}
		return progress;
	}

	/// <summary>
	/// Saves the mission progress and the campaign level (the nodes with a medal).
	/// </summary>
	private void SaveProgress()
	{
		CampaignManager.CampaignProgress progress = CampaignManager.Instance.campaignProgress;
		int level = 0;
		foreach (Node node in CampaignManager.Instance.CurrentCampaign.nodeList)
		{
			level += progress.IsMissionComplete(node.missionList[0].name) ? 1 : 0;
		}
		CampaignData data = m_gameManager.SavedData.CampaignData;
		data.SetProgressionValue(PROGRESS_KEY, progress.ToString());
		data.myCampaignProgress = level;
		m_gameManager.SavedData.SaveCampaignData();
	}

	private void SetupAvatars()
	{
		Dictionary<string, OnlineUser> friends = Singleton<OnlineManager>.Instance.Friends;
		CampaignManager.Instance.SetupCampaignAvatarData(friends != null ? new List<OnlineUser>(friends.Values) : null, m_avatarPanel, m_avatarClusterPrefab, m_avatarStart.position);
	}

	private void OnFriendListUpdated()
	{
		CampaignManager.Instance.ResetAvatarClusters();
		SetupAvatars();
		CampaignManager.Instance.SetupOnlineUserAvatars();
	}

	public override void OnRegisterNodeButton(NodeButton nodeButton)
	{
		CampaignNodeButton campaignNodeButton = nodeButton as CampaignNodeButton;
		if (campaignNodeButton != null)
		{
			campaignNodeButton.m_campaignScreenContext = this;
			campaignNodeButton.m_campaignRulesHandle = m_rulesHandle;
		}
	}

	/// <summary>
	/// An available node's mission becomes the session's race and the pre-race screen opens; a node
	/// waiting out its cooldown is treated as locked.
	/// </summary>
	public override void SelectMission(CampaignManager.MissionDesc missionDesc)
	{
		if (missionDesc.onCooldown)
		{
			SelectLockedMission(missionDesc);
			return;
		}
		SessionData session = m_gameManager.SessionData;
		session.currentCampaign = missionDesc.campaign;
		session.currentNode = missionDesc.node;
		session.currentNodeID = missionDesc.node.id;
		session.currentMission = missionDesc.mission;
		session.sceneDefinitionName = missionDesc.mission.content;
		m_gameManager.TransitionScene("pre_race_screen", false);
	}

	public override void SelectCollectMission(CampaignManager.MissionDesc missionDesc)
	{
		GameLogicFunctions.GiveCurrency(missionDesc.mission.rewards);
		CampaignManager.Instance.campaignProgress.SetMissionCollected(missionDesc.mission.name);
		SaveProgress();
		CampaignManager.Instance.UpdateNode(missionDesc.node);
	}

	public override void SelectLockedMission(CampaignManager.MissionDesc missionDesc)
	{
		FireScreenEvent("node_locked", missionDesc.nodeGO);
	}

	/// <summary>
	/// One link object per node and previous node, stretched between their positions.
	/// </summary>
	public override void SetVisualLink(GameObject node, Vector3 from, Vector3 to)
	{
		string linkName = node.name + " from " + from;
		GameObject link = ModuleContext.FindChild(m_linkRoot, linkName);
		if (link == null)
		{
			link = NGUITools.AddChild(m_linkRoot.gameObject, m_linkPrefab);
			link.name = linkName;
		}
		link.transform.position = (from + to) * 0.5f;
		link.transform.rotation = Quaternion.FromToRotation(Vector3.right, to - from);
		link.transform.localScale = new Vector3((to - from).magnitude, 1f, 1f);
	}
}
