/*
 * Loads one campaign from rules data, tracks per-mission progress and drives the campaign map's
 * node visuals, mission selection and online-user avatar clusters. Initialize must run first: it
 * sets the progress object and callbacks, resolves the campaign, and builds the location lookups
 * that RegisterNodeButton, OldInit and the update methods read (those two throw if it has not
 * run). Each registered NodeButton triggers UpdateNode, which derives a NodeState from
 * IsNodeAvailable, IsNodeComplete and GetActiveMission and pushes it to the button, or to a plain
 * sprite and UIButton when the node has no NodeButton. A click goes from NodeButtonPressed through
 * SelectMission, which records a MissionDesc snapshot and hands it to one of three
 * CampaignCallbacks methods. Mission progress lives in CampaignProgress as strings, and cooldowns
 * are measured against a server time estimated from the local clock.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;

using UnityEngine;
using Rules;
using JsonFx.Json;

public class CampaignManager : Singleton<CampaignManager> 
{
    public CampaignManager()
    {
    }

    /// <summary>
    /// Snapshot of a selection, filled by SelectMission; missionIndex holds the node's count of
    /// completed missions at that moment and stays -1 until a mission has been selected.
    /// </summary>
    public class MissionDesc
    {
        public Campaign campaign;
        public GameObject nodeGO;
        public Node node;
        public Mission mission;
        public NodeButton nodeButton;
        public bool onCooldown;
        public bool onCollect;
        public bool isComplete;
        public int missionIndex = -1;
    }

    /// <summary>
    /// Holds each mission's state as a string, either "N" or "N,T" split on a comma. N is the
    /// completion value (nonzero means complete) and T is a completion time used by collectable
    /// missions. Non-collect missions store their completion time as N, so one number serves as
    /// both the flag and the time.
    /// </summary>
    public class CampaignProgress
    {
        private uint serverCreationTime;
		private uint localCreationTime;

		private Dictionary<string, string> progress = new Dictionary<string, string>();

        public CampaignProgress()
        {
        }

        /// <summary>
        /// A missing entry reads as 0 (not complete); otherwise the part before any comma is
        /// parsed, so "2,500" gives 2 and "1700" gives 1700.
        /// </summary>
        public uint GetMissionProgress(string missionName)
        {
            if (!progress.ContainsKey(missionName)) { return 0; }
            string[] parts = progress[missionName].Split(new char[]{','});
            return uint.Parse(parts[0]);
        }

		/// <summary>
		/// Returns T when present. A single value is treated as a time only for non-collect
		/// missions: "2,500" gives 500, "1700" for a non-collect mission gives 1700, and "3" for a
		/// collect mission gives 0, meaning no pending time.
		/// </summary>
		public uint GetMissionTime(string missionName)
		{
			if (!progress.ContainsKey(missionName)) { return 0; }
			string[] parts = progress[missionName].Split(new char[]{','});
			if (parts.Length > 1)
				return uint.Parse(parts[1]);

            Mission mission = RulesManager.Instance().GetByName<Mission>(missionName);
            if(mission.collect == true)
            {
                return 0;
            }

			return uint.Parse(parts[0]);
		}

        /// <summary>
        /// A collect mission awaits collection once its cooldown has passed and its entry still
        /// carries a time part, as written by SetMissionCompleteNow; SetMissionCollected drops that
        /// part, which ends the collect state.
        /// </summary>
        public bool IsMissionOnCollect(string missionName)
        {
            if (IsMissionOnCooldown(missionName)) { return false; }
			Mission mission = RulesManager.Instance().GetByName<Mission>(missionName);

            if (!mission.collect) { return false; }

			if (!progress.ContainsKey(missionName)) { return false; }
			string[] parts = progress[missionName].Split(new char[]{','});
			if (parts.Length <= 1) { return false; }

			return true;
        }

        /// <summary>
        /// Any nonzero first part counts, so a stored time, a collect count of 1 or more, or "1"
        /// from SetMissionComplete all read as complete, while "0" does not.
        /// </summary>
        public bool IsMissionComplete(string missionName)
        {
			Mission mission = RulesManager.Instance().GetByName<Mission>(missionName);

			uint val = GetMissionProgress(mission.name);
			if (val > 0) { return true; }
			return false;
        }

        /// <summary>
        /// Cooldown runs from the mission time to that time plus the mission's cooldown. Example:
        /// time 1000, cooldown 300, server time 1200 gives end 1300, so true. A mission with no
        /// entry has time 0 and counts as cooling down only while server time is below the cooldown
        /// value itself.
        /// </summary>
        public bool IsMissionOnCooldown(string missionName)
        {
            Mission mission = RulesManager.Instance().GetByName<Mission>(missionName);
            if (mission != null && mission.cooldown > 0)
            {
                uint startTime = GetMissionTime(mission.name);
                uint endTime = startTime + (uint)mission.cooldown;
                uint serverTime = GetServerTime();
                if (serverTime < endTime) { return true; }
            }

            return false;
		}

        /// <summary>
        /// Serializes only the progress dictionary as pretty-printed JSON; the two creation times
        /// are not written out.
        /// </summary>
        public override string ToString()
        {
            JsonWriterSettings settings = new JsonWriterSettings();
            settings.PrettyPrint = true;

            StringBuilder sb = new StringBuilder();
            JsonWriter writer = new JsonWriter(sb, settings);
            writer.Write(progress);

            return sb.ToString();
        }

        /// <summary>
        /// Rebuilds progress from JSON and restarts the clock: the server time passed in is paired
        /// with the current local Time.time, and GetServerTime later adds local elapsed time to it.
        /// Empty input or JSON that fails to parse leaves an empty dictionary rather than null.
        /// </summary>
        public void FromString(string s, uint serverTime)
        {
            progress = null;
			this.serverCreationTime = serverTime;
			this.localCreationTime = (uint)Time.time;


            if (!string.IsNullOrEmpty(s))
            {
                try
                {
                    JsonReader jsonReader = new JsonReader(s);
                    progress = jsonReader.Deserialize<Dictionary<string, string>>();
                }
                catch (Exception e)
                {
                    Debug.LogError("CampaignProgress - FromString invalid json : " + e.ToString());
                }
            }

            if (progress == null)
            {
                progress = new Dictionary<string, string>();
            }
        }


        /// <summary>
        /// Loads new data, then copies the previous entries over it, so for a key in both the
        /// previous value wins and keys only in the new data are added. The clock is reset to the
        /// new server time either way.
        /// </summary>
        public void FromStringAdditive(string s, uint serverTime)
        {
            Dictionary<string, string> old = progress;

            FromString(s, serverTime); // will set progress to new.

            if (old != null)
            {
                // add old onto progress.
                Merge(progress, old);
            }
        }

        /// <summary>
        /// Copies every entry of addHash into target, overwriting equal keys; skipped when addHash
        /// is null or is the same object as target.
        /// </summary>
        private void Merge(IDictionary target, IDictionary addHash)
        {
            if (addHash == null || target.Equals(addHash))
                return;
            foreach (var key in addHash.Keys)
            {
                target[key] = addHash[key];
            }
        }

        /// <summary>
        /// Stores a plain flag, "1" or "0", with no time part, so a cooldown mission set this way
        /// gets its cooldown measured from a time of 1 or 0.
        /// </summary>
        public void SetMissionComplete(string missionName, bool isComplete)
        {
			uint val = (isComplete == true) ? (uint)1 : (uint)0;
			progress[missionName] = val.ToString();
        }

        /// <summary>
        /// For a collect mission the existing count is kept and the current server time appended,
        /// e.g. "2" becomes "2,5000", which turns on the collect state once the cooldown passes.
        /// Other missions store just the time, e.g. "5000", which marks them complete and starts
        /// their cooldown.
        /// </summary>
        public void SetMissionCompleteNow(string missionName)
        {
			Mission mission = RulesManager.Instance().GetByName<Mission>(missionName);
			uint newTime = GetServerTime();

            if(mission.collect == true)
            {
                uint val = GetMissionProgress(mission.name);
                progress[missionName] = string.Format("{0},{1}", val, newTime);
            }
            else
            {
                progress[missionName] = newTime.ToString();
            }
		}

        /// <summary>
        /// Increments the count and drops any time part, e.g. "2,5000" becomes "3". Throws for
        /// missions not marked collect.
        /// </summary>
        public void SetMissionCollected(string missionName)
        {
			Mission mission = RulesManager.Instance().GetByName<Mission>(missionName);
            if(mission.collect == true)
            {
                uint val = GetMissionProgress(mission.name);
                progress[missionName] = (val + 1).ToString();
            }
            else
            {
                throw new Exception("This is not a collectable mission");
            }
        }

		/// <summary>
		/// After removal the mission reads as progress 0 and time 0, so it counts as incomplete
		/// again.
		/// </summary>
		public void ClearMissionProgress(string missionName)
		{
			if (progress.ContainsKey(missionName))
			{
				progress.Remove(missionName);
			}
		}

		public uint GetElapsedTime()
		{
			// how much time has elapsed since we reset the progress
			return (((uint)Time.time) - localCreationTime);
		}

		// server simulation time - calculated from the intial time we receieved from the server and 
		// the local time elapsed since then
		public uint GetServerTime()
		{
			// Example: FromString received server time 10000 when local Time.time was 50; at local
			// time 80 this returns 10030. Both values are whole seconds, as Time.time is truncated
			// to uint.
			return serverCreationTime + GetElapsedTime();
		}

		/// <summary>
		/// Exposes the same JSON text as ToString through a property.
		/// </summary>
		public string toString { get { return ToString(); } }
    };

    private GameObject battlePerMission;
	public Campaign	currentCampaign;

    /// <summary>
    /// Static and created up front, so comparisons such as lastSelectedMission.mission == mission
    /// work before any selection, with mission still null.
    /// </summary>
    private static MissionDesc lastSelectedMission = new MissionDesc();
    public MissionDesc LastSelectedMission
    {
        get { return lastSelectedMission; }
    }


	public GameObject		BattlePerMission { get { return battlePerMission; }}
	public Campaign			CurrentCampaign { get { return currentCampaign; } }

	/// <summary>
	/// Set by Initialize; RegisterNodeButton and OldInit throw while it is false.
	/// </summary>
	private bool isInited = false;
	private CampaignCallbacks campaignCallbacks = null;
    private CampaignProgress _campaignProgress = null;
    public CampaignProgress campaignProgress { get {return _campaignProgress; } }
    private RulesHandle _rulesHandle = null;
    public RulesHandle rulesHandle { get { return _rulesHandle; } }

	// big list of nodes
    // caches to speed up access/prevent search
    private List<Node> cooldownNodes = new List<Node>();
	/// <summary>
	/// nodeButtonsByLocation is keyed by NodeButton.nodeName and filled by RegisterNodeButton;
	/// nodesByLocation and previousLocations (each location mapped to the locations that list it as
	/// a next node) are filled by Initialize; cooldownNodes holds each node with at least one
	/// cooldown mission, once.
	/// </summary>
	private List<NodeButton> nodeButtons = new List<NodeButton>();
	private Dictionary<string, NodeButton> nodeButtonsByLocation = new Dictionary<string, NodeButton>();
	private Dictionary<string, Node> nodesByLocation = new Dictionary<string, Node>();
	private Dictionary<string, List<string>> previousLocations = new Dictionary<string, List<string>>();


    public List<OnlineUser> campaignOnlineUsers = new List<OnlineUser>();
    private UIPanel m_avatarPanel;
    private GameObject m_avatarClusterPrefab;
    /// <summary>
    /// Avatar clusters keyed by campaign level, which is a node's position in
    /// currentCampaign.nodeList; level 0 sits at the starting position.
    /// </summary>
    private Dictionary<int, AvatarClusterModule> m_avatarClustersByNodeIndex = new Dictionary<int, AvatarClusterModule>();
    private Vector3 m_startingPosition = Vector3.zero;

    /// <summary>
    /// Must run before node buttons register, since SetupNodeButtonAvatars does nothing while the
    /// prefab or panel is null.
    /// </summary>
    public void SetupCampaignAvatarData(List<OnlineUser> campaignUsers, UIPanel AvatarPanel, GameObject AvatarClusterPrefab, Vector3 StartingAvatarPosition)
    {
        campaignOnlineUsers = campaignUsers;
        m_avatarPanel = AvatarPanel;
        m_avatarClusterPrefab = AvatarClusterPrefab;
        m_startingPosition = StartingAvatarPosition;
    }

    /// <summary>
    /// Creates the cluster for a level on first request and reuses it afterwards. A new cluster is
    /// parented to the avatar panel at unit scale and placed on the registered button of the node
    /// at that index. Index 0, an out-of-range index or a node with no registered button falls back
    /// to the starting position.
    /// </summary>
    private AvatarClusterModule GetAvatarCluster(int index)
    {
        if (!m_avatarClustersByNodeIndex.ContainsKey(index))
        {
            GameObject newCluster = UnityEngine.Object.Instantiate(m_avatarClusterPrefab) as GameObject;
            m_avatarClustersByNodeIndex.Add(index, newCluster.GetComponent<AvatarClusterModule>());
            newCluster.transform.parent = m_avatarPanel.transform;
            newCluster.transform.localScale = Vector3.one;
            Vector3 pos = m_startingPosition;
            if (index != 0)
            {
                List<Node> nodeList = currentCampaign.nodeList;
                Node node = index >= 0 && index < nodeList.Count ? nodeList[index] : null;
                if (node != null && CampaignManager.Instance.NodeButtonsByLocation.ContainsKey(node.location))
                {
                    pos = CampaignManager.Instance.NodeButtonsByLocation[node.location].transform.position;
                }
            }
            m_avatarClustersByNodeIndex[index].gameObject.transform.position = pos;
        }
        return m_avatarClustersByNodeIndex[index];
    }

    /// <summary>
    /// Computes the same position rule as GetAvatarPosition's counterpart, GetAvatarCluster,
    /// without creating a cluster; once a cluster exists its actual position is returned instead.
    /// </summary>
    public Vector3 GetAvatarPosition(int index)
    {
        if (!m_avatarClustersByNodeIndex.ContainsKey(index))
        {
            Vector3 retPosition = m_startingPosition;
            if (index != 0)
            {
                List<Node> nodeList = currentCampaign.nodeList;
                Node node = index >= 0 && index < nodeList.Count ? nodeList[index] : null;
                if (node != null && CampaignManager.Instance.NodeButtonsByLocation.ContainsKey(node.location))
                {
                    retPosition = CampaignManager.Instance.NodeButtonsByLocation[node.location].transform.position;
                }
            }
            return retPosition;
        }
        return m_avatarClustersByNodeIndex[index].gameObject.transform.position;
    }

    /// <summary>
    /// Empties every cluster of users but keeps the cluster objects and their positions.
    /// </summary>
    public void ResetAvatarClusters()
    {
        foreach (AvatarClusterModule avatarController in m_avatarClustersByNodeIndex.Values)
        {
            avatarController.RemoveAllUsers();
        }
    }

    /// <summary>
    /// Adds each user with a non-empty socialID to the cluster for the user's CampaignLevel,
    /// creating clusters as needed. Contract then runs on every existing cluster, including ones
    /// that received no users in this call.
    /// </summary>
    public void SetupOnlineUserAvatars()
    {
        if (campaignOnlineUsers != null && campaignOnlineUsers.Count > 0) // Create and populate AvatarClusters for each campaign level
        {
            foreach (OnlineUser user in campaignOnlineUsers)
            {
                if(!string.IsNullOrEmpty(user.socialID))
                {
                    AvatarClusterModule cluster = GetAvatarCluster(user.CampaignLevel);
                    cluster.AddUser(user);
                }
            }
        }

        foreach (AvatarClusterModule avatarController in m_avatarClustersByNodeIndex.Values)
        {
            avatarController.Contract();
        }
    }

    /// <summary>
    /// Fills the avatar cluster for a single newly registered button with the users whose
    /// CampaignLevel matches that node's position in the campaign.
    /// </summary>
    private void SetupNodeButtonAvatars(NodeButton nodeButton)
    {
        if (m_avatarClusterPrefab != null && m_avatarPanel != null)
        {
            Node node = GetNodeFromGameObject(nodeButton.gameObject);
            if (node == null)
            {
                Debug.LogError(string.Format("CampaignManager : node location {0} doesnt exist", nodeButton.nodeName));
                return;
            }

            if (!currentCampaign.nodeList.Contains(node))
            {
                Debug.LogError(string.Format("CampaignManager : node location {0} is not a node in the current campaign", nodeButton.nodeName));
                return;
            }

            // Counts nodes until a name matches, so the level is the node's index; the Contains
            // check above guarantees a match, e.g. the third node gives level 2.
            int campaignLevel = 0;
            foreach (Node currentNode in currentCampaign.nodeList)
            {
                if(node.name.Equals(currentNode.name))
                {
                    break;
                }
                campaignLevel++;
            }
            
            AvatarClusterModule avatarController = GetAvatarCluster(campaignLevel);

            if (campaignOnlineUsers != null && campaignOnlineUsers.Count > 0) // Create and populate an AvatarCluster for each campaign level
            {
                foreach (OnlineUser user in campaignOnlineUsers)
                {
                    if (user.CampaignLevel == campaignLevel && !string.IsNullOrEmpty(user.socialID))
                    {
                        avatarController.AddUser(user);
                    }
                }
            }

            avatarController.Contract();
        }
    }

	public Dictionary<string, NodeButton> NodeButtonsByLocation { get { return nodeButtonsByLocation; } }

    /// <summary>
    /// Registration order matters: the button is cached before UpdateNode so lookups find it and
    /// the button path is used, and avatars are set up last once the button's position is known.
    /// </summary>
    public void RegisterNodeButton(NodeButton nodeButton)
	{
		if (!isInited)
		{
			throw new Exception("CampaignManager must be initialized in the Awake() call of the CampaignScreenContext");
		}

        Node node = GetNodeFromGameObject(nodeButton.gameObject);
        if (node == null)
        {
            Debug.LogError(string.Format("CampaignManager : node location {0} doesnt exist", nodeButton.nodeName));
            return;
        }

		// A second button claiming the same nodeName is logged and left out of the caches, so it
		// receives no updates.
		if (nodeButtonsByLocation.ContainsKey(nodeButton.nodeName))
		{
			Debug.LogError(string.Format("CampaignManager : node location {0} already has a nodebutton assigned to it", nodeButton.nodeName));
			return; // already have this one - disable the duplicate
		}

		// save off our node buttons
        nodeButtons.Add(nodeButton);
        nodeButtonsByLocation[nodeButton.nodeName] = nodeButton;
        campaignCallbacks.OnRegisterNodeButton(nodeButton);

        // update it
		UpdateNode(node, true);
        SetupNodeButtonAvatars(nodeButton);
	}
		
	/// <summary>
	/// Resets the rules lookup name, progress and callbacks, then builds the location lookups from
	/// the campaign's node list. If no campaign is found the method returns before the lookups are
	/// built.
	/// </summary>
	public void Initialize(CampaignCallbacks campaignCallbacks, string campaignName, CampaignProgress campaignProgress)
	{
		// added this to make CampaignScene and CampaignScene_LowEnd to initialize CampaignManager.
		// previously the campaignName would be "CampaignScene_LowEnd" and it would fail to find rules data.
		int pos = campaignName.IndexOf("Scene");
		// Example: "CampaignScene_LowEnd" has "Scene" at index 8 and becomes "Campaign". A name
		// starting with "Scene" (index 0) or lacking it is used unchanged.
		if( pos > 0 ) { campaignName = campaignName.Substring(0, pos); }

		this._campaignProgress = campaignProgress;
		this.campaignCallbacks = campaignCallbacks;

		// Set before the campaign lookup, so a failed lookup still lets later registration proceed
		// without the initialization exception.
		isInited = true;

        //always add a handle to the rules, this is a dynamic list so it will check for duplicates
        _rulesHandle = gameObject.AddComponent(typeof(RulesHandle)) as RulesHandle;

		// CurrentCampaign is the a currently selected container for the node and mission information
		try
		{
			// A failed lookup is logged rather than rethrown, leaving currentCampaign null and
			// ending Initialize at the null check below.
			currentCampaign = RulesManager.Instance().GetByName<Campaign>(campaignName);

			if (currentCampaign != null)
			{
                _rulesHandle.FireEventOnRuleList("sceneLoaded", currentCampaign.ruleList);
			}
			else
			{
				Debug.LogError("Unable to find campaign named: " + campaignName);
				Debug.LogError("CurrentCampaign is null.");
			}
		}
		catch(Exception exc)
		{
			Debug.LogError("Exception " + exc.ToString() + " trying to find campaign named: " + campaignName);
			Debug.LogError("CurrentCampaign is null. Are you starting in the Campaign scene instead of the game loader scene?");
		}

        if (currentCampaign == null)
        {
            Debug.LogError("Campaign data is missing for campaignName " + campaignName);
            return;
        }

        // Initialize node visual links
        previousLocations.Clear();
        // Every location gets an empty list first so the next loop can append predecessors in any
        // node order; a next-node location not in this campaign raises KeyNotFoundException there.
        foreach (Node node in currentCampaign.nodeList)
        {
            previousLocations[node.location] = new List<string>();
        }
        foreach (Node node in currentCampaign.nodeList)
        {
            nodesByLocation[node.location] = node;
            foreach (Mission mission in node.missionList)
            {
                if (mission.cooldown > 0)
                {
                    cooldownNodes.Add(node);
                    break;
                }
            }
            // Records the reverse edge: if A lists B as a next node, A is stored under B, and
            // CreateVisualLinkBetweenNode draws links from those stored predecessors.
            foreach (string location in node.nextNodeLocations)
            {
                previousLocations[location].Add(node.location);
            }
        }
	}

	/// <summary>
	/// Hides the "Battle/Mission" label, which the CURRENT sprite path shows again. It then draws
	/// links and textures only for nodes found without a NodeButton, since buttons get this through
	/// RegisterNodeButton.
	/// </summary>
	public void OldInit()
	{
		this.battlePerMission = GameObject.Find("Battle/Mission");
		if (this.battlePerMission != null) { NGUITools.SetActive(this.battlePerMission, false); }
		
		if (!isInited)
		{
			throw new Exception("CampaignManager must be initialized in the Awake() call of the CampaignScreenContext");
		}

		if (currentCampaign == null)
		{
			Debug.LogError("Campaign manager currentCampaign == null");
			return;
		}

		foreach (Node node in currentCampaign.nodeList)
		{
			NodeButton nodeButton = null;

			GameObject nodeObject = GetGameObjectFromNode(node, out nodeButton);
            if (nodeObject != null)
            {
                // Reads the component again from the found object, which replaces the out value
                // from the lookup.
                nodeButton = nodeObject.GetComponent<NodeButton>();
            }
			// When the object itself is missing, both helpers return at once and the error below
			// is logged.
			if (nodeButton == null)
            {
			    CreateVisualLinkBetweenNode(node, nodeObject, null); //set leg textures
				SetupNodeTextureAndVisibility(node, nodeObject, null); //set central portal textures
			}
			if (nodeObject == null)
			{
				Debug.LogError("Unable to find Node [" + node.location + "] on the current campaign, check the name in Unity and the xml file");
				continue;
			}
		}
	}

    // Updates node state and graphics
    public void UpdateNode(Node node, bool warn = true)
    {
        // Only nodes whose object has a NodeButton are redrawn here; the warning covers a node
        // with no scene object, and Update turns it off.
        NodeButton nodeButton = null;
        GameObject nodeObject = GetGameObjectFromNode(node, out nodeButton);
        if (nodeButton != null)
        {
            CreateVisualLinkBetweenNode(node, nodeObject, nodeButton); //set leg textures
            SetupNodeTextureAndVisibility(node, nodeObject, nodeButton); //set central portal textures
        }
        if (warn && nodeObject == null)
        {
            Debug.LogError("Unable to find Node [" + node.location + "] on the current campaign, check the name in Unity and the xml file");
        }
    }

    // Updates nodes that have missions with a cooldown
    public void Update()
    {
        // Redraws only cooldown nodes on each call so their remaining-time text and COOLDOWN state
        // keep pace with server time.
        foreach (Node node in cooldownNodes)
        {
            UpdateNode(node, false);
        }
    }

    public void UpdateAll()
    {
        foreach (Node node in currentCampaign.nodeList)
        {
            UpdateNode(node);
        }
    }

    /// <summary>
    /// Replaces the progress object, redraws every node, then fires "campaignProgressUpdated" on
    /// the campaign's rule list.
    /// </summary>
    public void SetCampaignProgress(CampaignProgress campaignProgress)
    {
        this._campaignProgress = campaignProgress;
        UpdateAll();
        if (CurrentCampaign != null)
        {
            _rulesHandle.FireEventOnRuleList("campaignProgressUpdated", CurrentCampaign.ruleList);
        }
    }

    /// <summary>
    /// Explicit completion conditions take over when any exist. Otherwise anyMissionCompletes needs
    /// one completed mission and the default needs all of them. A node with no missions and no
    /// conditions counts as complete by default and as incomplete under anyMissionCompletes.
    /// </summary>
    public bool IsNodeComplete(Node node)
    {
        bool complete = node.completionConditions.conditions.Count > 0 || node.completionConditions.conditionLists.Count > 0;
        if (!complete)
        {
            if (node.anyMissionCompletes)
            {
                // if any missions complete
                foreach (Mission mission in node.missionList)
                {
                    if ((campaignProgress.IsMissionComplete(mission.name)))
                    {
                        return true;
                    }
                }
                return false;
            }
            else
            {
                // default - we only care if all missions complete
                foreach (Mission mission in node.missionList)
                {
                    if (!(campaignProgress.IsMissionComplete(mission.name)))
                    {
                        return false;
                    }
                }
            }
        }
        else if (!node.completionConditions.Evaluate("CampaignManager.IsNodeComplete", node, node))
        {
            return false;
        }

        return true;
    }

	public CampaignProgress GetCampaignProgress()
	{
		return this._campaignProgress;
	}

    // what is the status of the mission
    public Mission GetActiveMission(Node node, out int completedMissionCount, out List<Mission> completedMissions)
    {
        // Walks every mission and keeps the last one that is unfinished, repeatable or on a
        // cooldown and whose conditions pass, so later missions override earlier ones. Example: A
        // done and not repeatable, B unfinished with passing conditions, C unfinished with failing
        // conditions gives B and a count of 1. Throws on a node with no missions.
        Mission missionSelected = null;
        completedMissions = new List<Mission>();
        completedMissionCount = 0;
		if (node.missionList.Count >= 1)
		{
			foreach(Mission mission in node.missionList)
			{
                uint progress = this._campaignProgress.GetMissionProgress(mission.name);
                if (progress > 0)
                {
                    completedMissions.Add(mission);
                    completedMissionCount++;
                }
				// Completed non-repeatable missions without a cooldown are never selected, though
				// they are still counted above.
				if (progress == 0 || mission.repeatable == true || mission.cooldown > 0)
				{
					if (mission.conditions.Evaluate("CampaignManager.GetActiveMission", mission, mission))
					{
						missionSelected = mission;
					}
				}
			}
		}
		else
		{
			throw new Exception("CampaignManager: There are no missions associated with this node");
		}

        return missionSelected;
    }

    // selecting clicking a node
    public void SelectMission(Node node)
	{
        // Does nothing when the node has no eligible mission. Otherwise the selection is replaced
        // before the node is redrawn, so the node shows its selected look, and the previous node
        // is redrawn afterwards to drop its highlight. Collect missions take priority over the
        // available and locked routes.
        int completedMissionCount = 0;
        List<Mission> completedMissions;
        Mission mission = GetActiveMission(node, out completedMissionCount, out completedMissions);
        if (mission != null)
        {
            MissionDesc oldMissionDesc = lastSelectedMission;
            lastSelectedMission = new MissionDesc();
            lastSelectedMission.campaign = currentCampaign;
            lastSelectedMission.node = node;
            lastSelectedMission.nodeGO = GetGameObjectFromNode(node, out lastSelectedMission.nodeButton);
            lastSelectedMission.mission = mission;
            // Number of missions on this node that already have nonzero progress, per
            // GetActiveMission.
            lastSelectedMission.missionIndex = completedMissionCount;
            lastSelectedMission.onCooldown = this._campaignProgress.IsMissionOnCooldown( mission.name );
            lastSelectedMission.onCollect  = this._campaignProgress.IsMissionOnCollect( mission.name );
            lastSelectedMission.isComplete = this._campaignProgress.IsMissionComplete( mission.name );
            UpdateNode(node); // update to the current state


            if (lastSelectedMission.onCollect)
            {
                campaignCallbacks.SelectCollectMission(lastSelectedMission);
            }
            else
            {
                bool nodeAvailable = IsNodeAvailable(node);
                if (nodeAvailable)
                {
                    campaignCallbacks.SelectMission(lastSelectedMission);
                }
                else
                {
                    // locked nodes can executed special commands
                    campaignCallbacks.SelectLockedMission(lastSelectedMission);
                }
            }

            if (oldMissionDesc != null && oldMissionDesc.node != null)
            {
                UpdateNode(oldMissionDesc.node); // update to the current state
            }
        }
    }

    // helper function that handles rehooking visual links between nodes
    private void CreateVisualLinkBetweenNode(Node node, GameObject nodeObject, NodeButton nodeButton)
    {
        // Draws one link from each predecessor to this node. The button-to-button form is used
        // only when both ends have NodeButtons; otherwise the first UISprite under each object
        // gives the endpoints.
        if (nodeObject == null)
        {
            return;
        }

        // Throws for a node whose location was not in the campaign at Initialize.
        List<string> prevLocations = previousLocations[node.location];
        if (prevLocations == null)
        {
            return;
        }

        foreach(string location in prevLocations)
        {
            NodeButton otherButton = null;
            GameObject otherGO = GetGameObjectFromLocation(location, out otherButton);
            if (otherGO != null)
            {
                if (otherButton != null && nodeButton != null)
                {
                    // UpdateNode always passes a button; OldInit passes null for nodes with no
                    // button, which take the sprite links below.
                    campaignCallbacks.SetVisualLink(nodeButton.gameObject, otherButton.GetPosition(), nodeButton.GetPosition());
                }
                else
                {
                    UISprite nodeSprite = nodeObject.transform.GetComponentInChildren<UISprite>();
                    UISprite otherSprite = otherGO.transform.GetComponentInChildren<UISprite>();

                    if (otherSprite != null && nodeSprite != null)
                    {
                        campaignCallbacks.SetVisualLink(nodeObject, otherSprite.transform.position, nodeSprite.transform.position);
                    }
                    else
                    {
                        Debug.LogError("CampaignManager: Invalid data for campaign " + currentCampaign.name + " node " + node.name);
                    }
                }
            }
        }
    }

    // helper function to set the node textures and visibility state, called before each scene
    private void SetupNodeTextureAndVisibility(Node node, GameObject nodeObject, NodeButton nodeButton)
    {
        if (nodeObject == null)
        {
            return;
        }

        // Base state: available and incomplete gives CURRENT, available and complete gives
        // AVAILABLE, unavailable gives UNAVAILABLE unless hideWhenUnavailable leaves it HIDDEN.
        // Cooldown and collect checks below can override this.
        NodeState state = NodeState.HIDDEN; // default on none

        // this is not node complete, it also contains logic for first step through of a node
		bool nodeAvailable = IsNodeAvailable(node);
		if (nodeAvailable) {
			bool nodeComplete = IsNodeComplete(node);
			if (!nodeComplete) {
				state = NodeState.CURRENT;
			}
			else {
				state = NodeState.AVAILABLE;
			}
		} else if (!node.hideWhenUnavailable) {
			state = NodeState.UNAVAILABLE;
		}

        string battleString = string.Empty;

        int totalMissions = node.missionList.Count;
        int currentCount = 0;
        List<Mission> completedMissions;
        // GetActiveMission throws for nodes without missions, so every campaign node passed here
        // needs at least one.
        Mission mission = GetActiveMission(node, out currentCount, out completedMissions);
        if (mission != null)
        {
            uint missionCompleteTime = _campaignProgress.GetMissionTime(mission.name);
            uint validTime = missionCompleteTime + (uint)mission.cooldown;
            uint serverTime = _campaignProgress.GetServerTime();
            
            // A cooling-down mission overrides the base state with COOLDOWN and a countdown; once
            // the cooldown is over, a pending collect gives COLLECT. Example: time 5000, cooldown
            // 600, server time 5300 gives "5m 00s".
            if (mission.cooldown > 0)
            {
                if (serverTime < validTime)
                {
                    battleString = GetTimeBetween(serverTime, validTime);
                    state = NodeState.COOLDOWN;
                
                }
                else if (_campaignProgress.IsMissionOnCollect(mission.name))
                {
                    state = NodeState.COLLECT;
                }
            }
            else if (node.missionList.Count > 1)
            {
                // For a multi-mission node without a cooldown the text is completed over total,
                // e.g. "1/3".
                battleString = currentCount.ToString() + "/" + totalMissions.ToString();
            }

            // Cached only when an active mission exists; nodes with none keep their previous
            // state.
            node.state = state; // cache our state
            if (nodeButton != null)
            {
                nodeButton.SetMissionsCompleted(node.missionList, completedMissions);
                switch (state)
                {
                    case NodeState.HIDDEN:
                        nodeButton.SetHidden(mission);
                        break;
                    case NodeState.CURRENT:
                        // The selected variants depend on the lastSelectedMission update done in
                        // SelectMission before this redraw.
                        if (lastSelectedMission.mission == mission)
                            nodeButton.SetSelectedInProgress(mission);
                        else
                            nodeButton.SetInProgress(mission);
                        break;
                    case NodeState.AVAILABLE:
                        if (lastSelectedMission.mission == mission)
                            nodeButton.SetSelectedComplete(mission);
                        else
                            nodeButton.SetComplete(mission);
                        break;
                    case NodeState.COLLECT:
                        nodeButton.SetCollect(mission);
                        break;
                    case NodeState.UNAVAILABLE:
                        nodeButton.SetDisabled(mission);
                        break;
                    case NodeState.COOLDOWN:
                        nodeButton.SetCooldown(mission);
                        break;
                }
                nodeButton.SetDescription(battleString);

                return;
            }
        }

        // Reached for nodes without a NodeButton, or with one but no eligible mission; this path
        // expects a UIButton on the node object whenever a child sprite exists.
        UISprite sprite = nodeObject.transform.GetComponentInChildren<UISprite>();
		UIButton button = nodeObject.GetComponent<UIButton>();

		// COOLDOWN has no case here, so like HIDDEN it falls to default and deactivates the
		// object.
		switch(state)
		{
			case NodeState.CURRENT:
				if (sprite != null)
				{
					CampaignCallbacks.SetSprite(sprite, node.currentTexture, true);
					button.isEnabled = true;
                    
                    GameObject marker = GameObject.Find("User Marker");
                    if (marker != null)
                    {
                        // Places the user marker above the current node's sprite, offset by its
                        // world scale on y, keeping the marker's own z.
                        marker.transform.position = new Vector3(sprite.transform.position.x, sprite.transform.position.y + sprite.transform.lossyScale.y, marker.transform.position.z);
                    }
				}

				// Only the completed/total text can reach this, since a countdown always comes
				// with COOLDOWN, not CURRENT.
				if (battlePerMission != null && !battleString.Equals(string.Empty))
				{
					UILabel label = battlePerMission.GetComponent<UILabel>();
					if( label != null )
					{
						label.text = battleString;
						// The label sits 35 local units below the node object.
						battlePerMission.transform.localPosition = new Vector3(nodeObject.transform.localPosition.x, nodeObject.transform.localPosition.y - 35, nodeObject.transform.localPosition.z);
						NGUITools.SetActive(battlePerMission, true);
					}
				}
				break;
		    case NodeState.AVAILABLE:
		        if (sprite != null)
		        {
					CampaignCallbacks.SetSprite(sprite, node.availableTexture, true);
		            button.isEnabled = true;
		        }
		        break;
			case NodeState.COLLECT:
				if (sprite != null)
				{
					CampaignCallbacks.SetSprite(sprite, node.availableTexture, true);
					button.isEnabled = true;
				}
				break;
		    case NodeState.UNAVAILABLE:
		        if (sprite != null)
		        {
					CampaignCallbacks.SetSprite(sprite, node.unavailableTexture, true);
					button.isEnabled = false;
		        }
		        break;
			case NodeState.HIDDEN:
			default:
		        NGUITools.SetActive(nodeObject, false);
		        break;
		}

	}

    // need to see if the node is available based on it's 0th mission, and if it's available based on 0th then check the rest for availability
    public bool IsNodeAvailable( Node node ) 
    {
        // Node conditions must pass, and then at least one mission must pass its own conditions
        // while not being both completed and non-repeatable. A node whose only passing missions
        // are finished one-off missions is unavailable.
        bool evaluation = node.conditions.Evaluate("CampaignManager.IsNodeAvailable", node, node);
        if (evaluation)
        {
            evaluation = false; // complete the evaluation by checking for at least one mission condition valid - even if it's already completed
            foreach (Mission mission in node.missionList)
            {
				if( ! mission.conditions.Evaluate("CampaignManager.IsNodeAvailable", mission, mission))
				{
				}
				else 
				{
					if( this.campaignProgress.GetMissionProgress( mission.name ) != 0 && mission.repeatable == false) 
					{
						continue;
					}

					evaluation = true;
					break;
				}
            }
        }

        return evaluation;
    }


	/// <summary>
	/// A NodeButton's nodeName takes precedence over the object's name; returns null when neither
	/// matches a campaign location.
	/// </summary>
	public Node GetNodeFromGameObject(GameObject go)
	{
		string location = string.Empty;
		NodeButton nodeButton = go.GetComponent<NodeButton>();
		if (nodeButton != null)
		{
			location = nodeButton.nodeName;
		}
		else
		{
			location = go.name;
		}

		Node nodeSelected = null;
		nodesByLocation.TryGetValue(location, out nodeSelected);
		return nodeSelected;
	}

	public GameObject GetGameObjectFromNode(Node node, out NodeButton nodeButton)
	{
		return GetGameObjectFromLocation(node.location, out nodeButton);
	}


	// game object is the desired thing, the nodebutton is output if it is there
	public GameObject GetGameObjectFromLocation(string nodeLocation, out NodeButton nodeButton)
	{
		// Registered buttons are served from the cache. Otherwise GameObject.Find searches by
		// name, and the result is not added to the cache, so later calls search again.
		nodeButton = null;

        if (nodeButtonsByLocation.TryGetValue(nodeLocation, out nodeButton))
        {
            return nodeButton.gameObject;
        }

		// does not exist in cache - find it
        GameObject result = GameObject.Find(nodeLocation);
        if (result != null)
        {
            nodeButton = result.GetComponent<NodeButton>();
        }
        return result;
	}

	// simple search for node location from an associated mission
	public Node GetNodeFromMission(Mission mission)
	{
		// Linear search that matches the mission by reference; null when no node in the current
		// campaign holds it.
		foreach (Node lookupNode in currentCampaign.nodeList)
		{
			foreach (Mission lookupMission in lookupNode.missionList)
			{
				if (lookupMission == mission)
				{
					return lookupNode;
				}
			}
		}

		return null;
	}

	// node button pressed select it
	public void NodeButtonPressed(GameObject go)
	{
		// Unknown objects are only logged, so a click on an unregistered or misnamed node does
		// nothing.
		Node nodeSelected = GetNodeFromGameObject(go);
		
		if (nodeSelected != null)
		{
			SelectMission(nodeSelected);
		}
		else
		{
			Debug.LogError("CampaignManager: Unable to find node [" + go.name + "] in the list of nodes");
		}
	}

    public static string GetTimeBetween(uint startTime, uint endTime)
	{
		// Unsigned subtraction, so callers must pass endTime >= startTime; the only caller here
		// does so after checking serverTime < validTime.
		uint diff = endTime - startTime; // seconds
		uint bigCount = 0;
        string bigUnit = "m";
        uint smallCount;
        string smallUnit = "s";
		
		// Remainders below the smaller unit are dropped, not rounded: 3725 seconds gives 1 hour,
		// and (3725 - 3600) / 60 = 2 minutes, losing the last 5 seconds.
		if (diff >= 86400)
		{
			bigCount = diff / 86400;
            bigUnit = "d";
            smallCount = (diff - (bigCount * 86400)) / 3600;
            smallUnit = "h";
		}
		else if (diff >= 3600)
		{
		    bigCount = diff / 3600;
            bigUnit = "h";
            smallCount = (diff - (bigCount * 3600)) / 60;
            smallUnit = "m";
		}
		else if (diff >= 60)
		{
		    bigCount = diff / 60;
            smallCount = diff - (bigCount * 60);
		} 
        else
        {
            // Under a minute the larger part stays "0m", so 42 seconds gives "0m 42s".
            smallCount = diff;
        }

		
		// Formats as two units, e.g. 90061 seconds gives "1d 01h", 3725 gives "1h 02m", 125 gives
		// "2m 05s" and 42 gives "0m 42s".
		string battleString = string.Format("{0}{1} {2:D2}{3}", bigCount, bigUnit, smallCount, smallUnit);
		
		return battleString;
	}

}
