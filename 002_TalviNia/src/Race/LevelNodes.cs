using System.Collections.Generic;
using Rules;
using UnityEngine;

/// <summary>
/// A mark at a distance along the track (dist, set by the LevelManager). When one of a racer's
/// trigger agents reaches it, the rules of the node's statuses answer that agent's event, with the
/// node as source and the racer as target; each event once per racer until cleared.
/// </summary>
public class EventNode : MonoBehaviour
{
	[HideInInspector]
	public int m_ID;
	[HideInInspector]
	public float dist;
	public string[] m_rulesStatuses = new string[0];

	private CommonSceneNode m_sceneNode;
	private Dictionary<GameObject, List<string>> m_triggered = new Dictionary<GameObject, List<string>>();

	public CommonSceneNode SceneNode
	{
		get { return m_sceneNode; }
	}

	public void SetSceneNode(CommonSceneNode sceneNode)
	{
		m_sceneNode = sceneNode;
	}

	public List<string> GetTriggeredEventList(GameObject obj)
	{
		List<string> list;
		if (!m_triggered.TryGetValue(obj, out list))
		{
			list = new List<string>();
			m_triggered[obj] = list;
		}
		return list;
	}

	public void ClearAllTriggeredLists()
	{
		m_triggered.Clear();
	}

	public void ClearTriggeredEventsByName(GameObject obj, string eventName)
	{
		GetTriggeredEventList(obj).Remove(eventName);
	}

	/// <summary>
	/// Marks the event as triggered for obj and runs it through the node's status rules.
	/// </summary>
	public void Trigger(GameObject obj, string eventName)
	{
		GetTriggeredEventList(obj).Add(eventName);
		RunStatusRules(obj, eventName);
	}

	/// <summary>
	/// Runs an event through the rules of the node's statuses (unknown names are skipped).
	/// </summary>
	public void RunStatusRules(GameObject obj, string eventName)
	{
		foreach (string statusName in m_rulesStatuses)
		{
			Status status = RulesManager.Instance().GetByName<Status>(statusName, false);
			if (status != null)
			{
				RulesManager.Instance().RunRules(status.ruleList, eventName, gameObject, obj, null);
			}
		}
	}
}

/// <summary>
/// A racer's trigger agents: each agent (rules record: event name, tag, distance) fires its event at
/// every event node once the racer is within that distance before the node (a negative distance:
/// past it). The racer's action inputs go to the nodes an agent has reached and the racer has not
/// yet left behind, as the rules events tap_action, tap_action_left, tap_action_right and
/// release_action with the node as source.
/// </summary>
public class EventTriggerAgent : MonoBehaviour
{
	private List<Rules.EventTriggerAgent> m_agents = new List<Rules.EventTriggerAgent>();
	private int[] m_searchIndices = new int[0];
	private List<EventNode> m_openNodes = new List<EventNode>();
	private CommonMovementController m_movement;

	public void SetEventTriggers(List<Rules.EventTriggerAgent> agents)
	{
		// Copies, so tuning a racer's distances leaves the scene's records alone.
		m_agents.Clear();
		foreach (Rules.EventTriggerAgent agent in agents)
		{
			m_agents.Add(new Rules.EventTriggerAgent { name = agent.name, tag = agent.tag, distance = agent.distance });
		}
		m_searchIndices = new int[m_agents.Count];
	}

	public Rules.EventTriggerAgent GetEventTriggerAgentByTag(string agentTag)
	{
		return m_agents.Find(a => a.tag == agentTag);
	}

	public void ResetEventTriggerSearchIndices()
	{
		m_searchIndices = new int[m_agents.Count];
		m_openNodes.Clear();
	}

	public void Start()
	{
		m_movement = GetComponent<CommonMovementController>();
		EntityController entity = GetComponent<EntityController>();
		entity.OnTapForAction += delegate { ForwardInput("tap_action"); };
		entity.OnTapForActionLeft += delegate { ForwardInput("tap_action_left"); };
		entity.OnTapForActionRight += delegate { ForwardInput("tap_action_right"); };
		entity.OnReleaseForAction += delegate { ForwardInput("release_action"); };
	}

	public void Update()
	{
		if (!Singleton<LevelManager>.Exists || m_movement == null)
		{
			return;
		}
		float travelled = m_movement.TotalDistanceTravelled;
		float behind = 0f;
		for (int i = 0; i < m_agents.Count; i++)
		{
			behind = Mathf.Max(behind, -m_agents[i].distance);
			List<EventNode> reached;
			m_searchIndices[i] = Singleton<LevelManager>.Instance.EventNodeDistanceCheck(gameObject, m_agents[i].name, travelled + m_agents[i].distance, m_searchIndices[i], out reached);
			foreach (EventNode node in reached)
			{
				if (!m_openNodes.Contains(node))
				{
					m_openNodes.Add(node);
				}
				node.Trigger(gameObject, m_agents[i].name);
			}
		}
		m_openNodes.RemoveAll(n => n == null || n.dist + behind < travelled);
	}

	private void ForwardInput(string eventName)
	{
		foreach (EventNode node in m_openNodes.ToArray())
		{
			node.RunStatusRules(gameObject, eventName);
		}
	}
}

/// <summary>
/// Fills its scene node's lanes and gameplay event links from plain lists (the prefab files can
/// only give lists of references and numbers): lane i rides splines[i] with id laneIDs[i] (i when
/// absent); event node j sits on lane eventLanes[j] at eventPercentages[j] (0-100) of its spline;
/// gameplay event k runs from eventStarts[k] to eventEnds[k]. Listed before the SceneNode, so it
/// runs first.
/// </summary>
public class SceneNodeLanes : MonoBehaviour
{
	public Spline[] splines = new Spline[0];
	public int[] laneIDs = new int[0];
	public EventNode[] eventNodes = new EventNode[0];
	public int[] eventLanes = new int[0];
	public float[] eventPercentages = new float[0];
	public EventNode[] eventStarts = new EventNode[0];
	public EventNode[] eventEnds = new EventNode[0];

	public void Awake()
	{
		SceneNode node = GetComponent<SceneNode>();
		CommonSceneNode.LaneData[] lanes = new CommonSceneNode.LaneData[splines.Length];
		for (int i = 0; i < lanes.Length; i++)
		{
			List<CommonSceneNode.LaneData.EventNodeData> events = new List<CommonSceneNode.LaneData.EventNodeData>();
			for (int j = 0; j < eventNodes.Length; j++)
			{
				if (eventLanes[j] == i)
				{
					events.Add(new CommonSceneNode.LaneData.EventNodeData { eventNode = eventNodes[j], splinePercentage = eventPercentages[j] });
				}
			}
			lanes[i] = new CommonSceneNode.LaneData { m_ID = i < laneIDs.Length ? laneIDs[i] : i, splinePath = splines[i], eventNodes = events.ToArray() };
		}
		node.m_laneData = lanes;
		node.m_gameplayEvents = new SceneNode.EventNodeConnection[eventStarts.Length];
		for (int k = 0; k < eventStarts.Length; k++)
		{
			node.m_gameplayEvents[k] = new SceneNode.EventNodeConnection { startEvent = eventStarts[k], endEvent = eventEnds[k] };
		}
	}
}
