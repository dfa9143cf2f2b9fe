/*
 * A scene node that pairs gameplay start and end event nodes and places characters on lane 0's
 * spline. Connections are looked up by start node, and the first match wins. The distance between
 * a pair comes from the two nodes' spline percentages on lane 0. Attaching a character points its
 * MovementController at this node and lane 0 before SceneNodeSet is called.
 */
using UnityEngine;

public class SceneNode : CommonSceneNode 
{
   public SceneNode():base()
    {
        
    }


	
	[System.Serializable]
	public class EventNodeConnection
	{
		public EventNode startEvent;
		public EventNode endEvent;
	}
	
	public EventNodeConnection[] m_gameplayEvents = new EventNodeConnection[0];
	
	/// <summary>
	/// Returns the end node of the first connection that starts at startNode; with no match it logs
	/// an error and returns null.
	/// </summary>
	public EventNode GetGameplayEventEndNode(EventNode startNode)
	{
		foreach (EventNodeConnection eventNode in m_gameplayEvents)
		{
			if (eventNode.startEvent == startNode)
				return eventNode.endEvent;
		}
		
		Debug.LogError("can't find gameplay event starting with : " + startNode);
		
		return null;
	}
	
	public float GetGameplayEventNodeDistance(EventNode fromNode)
	{
		EventNodeConnection matchingConnection = null;
		
		foreach(EventNodeConnection eventNode1 in m_gameplayEvents)
		{
			if(eventNode1.startEvent == fromNode)
			{
				matchingConnection = eventNode1;
				break;
			}
		}
		
		// Percentages are on a 0–100 scale here: a start at 20 and an end at 45 on a 400-unit path
		// give (45 - 20) / 100 * 400 = 100. An event node missing from lane 0 counts as 0, and
		// having no matching connection returns 0.
		if(matchingConnection != null && matchingConnection.startEvent != null && matchingConnection.endEvent != null)
		{
			LaneData lane0 = GetLaneData(0);
			
			float startSplinePercentage = 0;
			float endSplinePercentage = 0;
			
			foreach (LaneData.EventNodeData eventData in lane0.eventNodes)
			{
				if(eventData.eventNode == matchingConnection.startEvent)
				{
					startSplinePercentage = eventData.splinePercentage;
				}
				else if(eventData.eventNode == matchingConnection.endEvent)
				{
					endSplinePercentage = eventData.splinePercentage;
				}
			}
			
			float splineLength = lane0.splinePath.PathLength;
			
			return ((endSplinePercentage - startSplinePercentage) / 100f) * splineLength;
		}
		
		return 0;
	}
	
   
	
    public override void OnCharacterLand(PlatformCollider collider, GameObject other)
    {
        
    }




	
	public override void AttachCharacter(GameObject character)
	{
		MovementController mc = character.GetComponent<MovementController>();
		if(mc != null)
		{
			mc.m_sceneNode = this;		// some of this logic should be handled internally
			mc.m_currentLaneID = 0;
			mc.SetSplinePath(GetLaneData(0).splinePath);
			
			mc.SceneNodeSet();
		}
	}

	public void AttachAndRelocateCharacter(GameObject character, float totalDist, float percentageAlongCurrentSpline)
	{
		MovementController mc = character.GetComponent<MovementController>();
		if(mc != null)
		{
			mc.m_sceneNode = this;		// some of this logic should be handled internally
			mc.m_currentLaneID = 0;
			mc.SetSplinePath(m_laneData[0].splinePath);
			mc.SetProgress(totalDist, percentageAlongCurrentSpline);
			mc.ResetModelPosition();

			// The percentage goes straight to PointOnPath, and a second point 0.01 further along
			// gives the facing direction. Forward is set from the difference between the two
			// points, then the position is set.
			Vector3 newPos = iTween.PointOnPath(m_laneData[0].splinePath.m_controlPoints, percentageAlongCurrentSpline);

			Vector3 tempPos = iTween.PointOnPath(m_laneData[0].splinePath.m_controlPoints, percentageAlongCurrentSpline + 0.01f);

			Vector3 tempForward = tempPos - newPos;

			character.transform.forward = tempForward.normalized;
			character.transform.position = newPos;

			mc.SceneNodeSet();
		}
	}
	
}
