/*
 * A level segment holding lanes, each with a spline path, platform colliders under a root object,
 * and event nodes placed by percentage along the spline. Awake caches each lane's platforms and
 * this node's event nodes, and points every non-null event node back at this node. Reuse adds the
 * lanes' splines to the level manager's active list and clears the event nodes' triggered lists.
 * Recycle removes the same splines and unregisters the event nodes. Lanes are looked up by m_ID,
 * while the control-point getters range-check against the lane count before that lookup.
 */
using System.Collections.Generic;
using UnityEngine;
using Rules;

public class CommonSceneNode : MonoBehaviour
{
	[System.Serializable]
	public class LaneData
	{
		[System.Serializable]
		public class EventNodeData
		{
			public EventNode eventNode = null;
			public float splinePercentage = 0f;
		};
		
		public int m_ID = 0;
		public Spline splinePath = null;
		public GameObject platformColliderRoot = null;
		
		public EventNodeData[] eventNodes = new EventNodeData[0];
	
		private PlatformCollider[] m_platforms = new PlatformCollider[0];
		public PlatformCollider[] Platforms { get { return m_platforms; } }
		
		public void Setup()
		{
			if (platformColliderRoot != null)
			{
				// With no root assigned, Platforms stays an empty array rather than null, so
				// GetLaneData(PlatformCollider) can loop over it without a check.
				m_platforms = platformColliderRoot.GetComponentsInChildren<PlatformCollider>();
			}
		}
	};


	[HideInInspector]
	public int m_index = -1;
	
	[HideInInspector]
	public bool m_occupied = false;

	[HideInInspector]
	public CommonSceneNode m_next = null;

	[HideInInspector]
	public CommonSceneNode m_prev = null;

    /// <summary>
    /// Use this variable to parent the cinematic for a group to this scene node.
    /// </summary>
    public GameObject AnimatedCamera;
    
    /// <summary>
    /// Read only access to the prefab manager group layer this node is a part of
    /// </summary>
    [HideInInspector]
    public PrefabGroupLayer m_layer;
	
	protected LevelManager m_levelManager = null;
	protected CameraController m_cameraController = null;		
	/// <summary>
	/// Filled on the first GetEventNodes call and reused afterwards, so event nodes added under
	/// this object later are not picked up.
	/// </summary>
	private EventNode[] m_eventNodes = null;
	

	public LaneData[] m_laneData = new LaneData[0];
	
	private float m_distanceValue = 0.0f;
	public float DistanceValue { get { return m_distanceValue; } set { m_distanceValue = value; } }
	
	protected List<SpawnPolicy> m_spawnPolicies = null;
	public List<SpawnPolicy> SpawnPolicies { get { return m_spawnPolicies; } }

    protected List<CameraPolicy> m_cameraPolicyList = null;
    public List<CameraPolicy> CameraPolicyList { get { return m_cameraPolicyList; } }

    public MusicTrigger musicTrigger = null;
    
	
    public void Awake()
    {
        foreach (LaneData lane in m_laneData)
        {
            lane.Setup();
        }
		
		
		EventNode[] eventNodeArray = GetEventNodes();
		foreach (EventNode eventNode in eventNodeArray)
		{
			if (eventNode != null)
			{
				eventNode.SetSceneNode(this);
			}
			else
			{
				Debug.LogError("<!> There is an empty spawn node element for prefab : " + gameObject.name);
			}
		}
		
		// The level manager and its camera are cached only if the singleton already exists at
		// Awake; otherwise both fields stay null.
		if (Singleton<LevelManager>.Exists)
		{
			m_levelManager = LevelManager.Instance;
			if (m_levelManager != null)
			{
				m_cameraController = m_levelManager.GameplayCamera;
			}
		}
    }

	public void Reuse()
	{
		foreach (LaneData lane in m_laneData)
		{
			// Lanes without a spline are skipped; Recycle removes exactly the splines added here.
			if (lane.splinePath != null)
				Singleton<LevelManager>.Instance.m_activeSplines.Add(lane.splinePath);
		}
		
		EventNode[] eventNodeArray = GetEventNodes();
		foreach (EventNode eventNode in eventNodeArray)
		{
			eventNode.ClearAllTriggeredLists();
		}
	}
	
	public void Recycle()
	{
		foreach (LaneData lane in m_laneData)
		{
			if (lane.splinePath)
				Singleton<LevelManager>.Instance.m_activeSplines.Remove(lane.splinePath);
		}
		
		Singleton<LevelManager>.Instance.UnregisterEventNodes(this);
	}
	
	protected EventNode[] GetEventNodes()
	{
		if (m_eventNodes == null)
		{
			m_eventNodes = gameObject.GetComponentsInChildren<EventNode>();
		}
		return m_eventNodes;
	}
	
	public void SetSpawnPolicyList(List<SpawnPolicy> spawnPolicies)
	{
		// A null list is ignored and the previous policies are kept, whereas SetCameraPolicList
		// stores null as given.
		if (spawnPolicies != null)
		{
			m_spawnPolicies = spawnPolicies;
		}
	}

	public void SetCameraPolicList(List<CameraPolicy> cameraPolicies)
	{
		m_cameraPolicyList = cameraPolicies;
	}

	public Transform GetFirstControlPoint(int laneID)
    {
		Transform firstControlPoint = null;
		// The range check uses the lane count, but the lookup uses m_ID. With two lanes whose IDs
		// are 0 and 5, laneID 5 fails the check because 5 < 2 is false, so the method returns
		// null.
		if ((laneID >= 0) && GetLaneCount() > laneID)
		{
			LaneData laneData = GetLaneData(laneID);
			// A lane without a spline path has no control point.
			if ((laneData != null) && (laneData.splinePath != null) && laneData.splinePath.m_controlPoints.Length > 0)
			{
				firstControlPoint = laneData.splinePath.m_controlPoints[0];
			}
		}
		return firstControlPoint;
    }

    public Transform GetLastControlPoint(int laneID)
    {
		Transform lastControlPoint = null;
		if ((laneID >= 0) && (laneID < GetLaneCount()))
		{
			LaneData laneData = GetLaneData(laneID);
			if ((laneData != null) && (laneData.splinePath != null) && laneData.splinePath.m_controlPoints.Length > 0)
			{
				lastControlPoint = laneData.splinePath.m_controlPoints[laneData.splinePath.m_controlPoints.Length - 1];
			}
		}
		return lastControlPoint;
    }
	
	public int GetLaneCount()
	{
		return m_laneData.Length;
	}
	
	public bool HasLaneID(int ID)
	{
		foreach(LaneData data in m_laneData)
		{
			if (data.m_ID == ID)
			{
				return true;
			}
		}
		return false;
	}
	
	
	/// <summary>
	/// Returns the first lane with a matching m_ID, or null if none matches; with duplicate IDs,
	/// the earlier lane in the array wins.
	/// </summary>
	public LaneData GetLaneData(int ID)
	{
		foreach(LaneData data in m_laneData)
		{
			if (data.m_ID == ID)
			{
				return data;
			}
		}
		return null;
	}
	
	public LaneData GetLaneData(PlatformCollider platform)
	{
		foreach(LaneData data in m_laneData)
		{
			foreach(PlatformCollider other in data.Platforms)
			{
				// Matches by reference against each lane's cached platform array, in lane order.
				if (other == platform)
				{
					return data;
				}
			}
		}
		return null;
	}
	
	
	public virtual void AttachCharacter(GameObject Character)
	{
	}
	public virtual void OnCharacterLand(PlatformCollider collider, GameObject other)
	{
	}
	

	protected virtual void OnDrawGizmos()
	{
		if (Application.isEditor == true)
        {
			foreach (LaneData data in m_laneData)
			{
				foreach (LaneData.EventNodeData eventNodeData in data.eventNodes)
				{
					if (eventNodeData.eventNode != null && data.splinePath != null)
					{				
						// The clamp writes back into the serialized data, so drawing gizmos
						// corrects out-of-range values. For example, 130 becomes 100, which gives
						// the iTween path parameter 1.0, the end of the path.
						eventNodeData.splinePercentage = Mathf.Clamp(eventNodeData.splinePercentage, 0f, 100f);
						Vector3 newPosition = iTween.PointOnPath(data.splinePath.m_controlPoints, eventNodeData.splinePercentage * 0.01f);
						// Only x and z follow the spline; the event node keeps its own height.
						newPosition.y = eventNodeData.eventNode.transform.position.y;
						eventNodeData.eventNode.transform.position = newPosition;
					}
				}
			}
		}
	}
}
