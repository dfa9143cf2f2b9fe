using System;
using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// Steers the controller towards a queue of world positions, dropping each as it is passed or
/// reached.
/// </summary>
[MovementBehaviourAttribute]
public class MovementFollowPath : MovementBehaviour
{
	public List<Vector3> m_pathPositions = new List<Vector3>(); // absoulte positions in the world
	public float m_closingThreshold = 1.0f;
	public float m_totalDistance;

	private const float ANGLE_THRESHOLD_GROUND	= 45.0f;
	private const float ANGLE_THRESHOLD_IN_AIR	= 60.0f;

	private Rules.RulesMixin		m_rulesMixin;

	// we need to detect these states:
	private GearTracker m_gearTracker;
	private bool activeTime;
	private bool inAir;
	private bool inTurn;

    public override void OnEnterBehaviour(CommonMovementController controller)
    {
        base.OnEnterBehaviour(controller);
        m_rulesMixin = Rules.RulesManager.GetRulesMixin(m_controller.gameObject);
		m_gearTracker = controller.gameObject.GetComponent<GearTracker>();
	}

	public override void UpdateBehaviour()
	{
		// Top speed is set before the base update so the speed model uses it this frame.
		if (m_controller.SpeedModel != null)
		{
			m_controller.SpeedModel.m_speedBlend = m_gearTracker.m_topSpeed;
		}

		base.UpdateBehaviour();

		if (m_controller.SpeedModel != null)
		{
			// set up our state
			activeTime	= false;
			inAir		= false;
			inTurn		= false;

			// Checks are exclusive per status: a status tagged in progress is never also counted
			// as a turn or in air.
			foreach (Rules.StatusInstance status in m_rulesMixin.StatusList)
			{
				if (status.status.tags.Contains("in_progress"))
				{
					activeTime = true;
				}
				else if ((status.status.tags.Contains("leftTurn") || status.status.tags.Contains("rightTurn")) 
					&& !status.status.tags.Contains("inTurnPrep"))
				{
					inTurn = true;
				}
				else if (status.status.tags.Contains("inAir"))
				{
					inAir = true;
				}
			}

			// Now update the gameplay accordingly
			if (activeTime)
			{
				// Jumps take priority over turns when both are active.
				if (inAir)
				{
					m_controller.SpeedModel.CurveAccelerationModifier = m_gearTracker.m_jumpAcceleration;
				}
				else if (inTurn)
				{
					m_controller.SpeedModel.CurveAccelerationModifier = m_gearTracker.m_turnAcceleration;
				}
				else
				{
					m_controller.SpeedModel.CurveAccelerationModifier = 1.0f;
				}

				m_controller.SpeedModel.UpdateCurveTime(Time.deltaTime);
			}
		}
	}

	public override void CalculateVelocityAndHeading(ref Vector3 velocity, ref Vector3 heading)
	{
		if (m_pathPositions == null)
		{
			return;
		}

		float speed = CommonMovementController.GetForwardSpeed(m_controller);
		Vector3 direction = m_controller.transform.forward;
		float distance = 0.0f;
		float angle = 180.0f;

		// Get new direction
		bool foundClosestPos = false;
		// Skips waypoints behind or beside the controller, or so close it would overshoot them
		// this frame; when the list empties the controller asks for the next path.
		while (!foundClosestPos)
		{
			if (m_pathPositions.Count == 0) // at end
			{
				((MovementController)m_controller).ReachedEndOfPath();

				// Still empty after asking means no next scene node, so the controller keeps
				// coasting forward.
				if (m_pathPositions.Count == 0) // we could not find a new path, the race has finished!
				{
                    velocity = m_controller.transform.forward * speed;
					heading = m_controller.transform.forward;
					return;
				}
			}

			Vector3 closestPos = m_pathPositions[0] - m_controller.transform.position;
			direction = closestPos.normalized;
			distance = closestPos.magnitude;
			angle = Vector3.Angle(m_controller.gameObject.transform.forward, direction);

			float angleThreshold = ANGLE_THRESHOLD_GROUND;

			if (inAir)
			{
				angleThreshold = ANGLE_THRESHOLD_IN_AIR;
			}

			// This logic is to allow the movement controller to collide with spline nodes properly. They won't do so when they are not quite in front of the controller.
			if (angle <= angleThreshold && distance > Time.deltaTime * speed)
			{
				foundClosestPos = true;
			}
			else if (m_pathPositions.Count > 0) 
			{
				m_pathPositions.RemoveAt(0); // otherwise remove and try another path position
			}
			else
			{
				Debug.LogError("Bad! we are out of spine nodes");
			}
		}

		// Distance to target way point
		if (distance < m_closingThreshold)
		{
			// Once we are within closing threshold of current waypoint, move on to the next one
			m_pathPositions.RemoveAt(0);
		}

		// cache our velocity
		velocity = direction * speed;

		// Now figure out direction
		if (velocity != Vector3.zero && velocity.sqrMagnitude > 0.0f)
		{
			// Frames needed to reach the waypoint at this speed; at least 1. E.g. 3 units at 10
			// per second with 0.02 s frames gives 15, so a 30 degree angle turns 2 degrees this
			// frame.
			float requiredTime = distance / speed;
			float averageTurnsPerSec = Mathf.Max(requiredTime / Time.deltaTime, 1.0f);
			float angularVelocity = angle / averageTurnsPerSec * Mathf.Deg2Rad; // this is a clamp so that the player can't move more than they should each frame

			heading = Vector3.RotateTowards(m_controller.gameObject.transform.forward, direction, angularVelocity, 1.0f);
		}
		else
		{
			heading = m_controller.gameObject.transform.forward;
		}
	}

	public override void OnExitBehaviour()
	{
		OnBehaviourFinish();
		base.OnExitBehaviour();
		m_pathPositions.Clear();
	}

	/// <summary>
	/// Length of the path from the current position through every remaining waypoint.
	/// </summary>
	public float GetDistanceRemaining()
	{
		List<Vector3> positions = new List<Vector3>();
		positions.Add(m_controller.transform.position);
		positions.AddRange(m_pathPositions);

		return iTween.PathLength(positions.ToArray());
	}

	/// <summary>
	/// Returns 0 once no waypoints remain; m_totalDistance must be non-zero otherwise.
	/// </summary>
	public float GetPercentageRemaining()
	{
		if (m_pathPositions.Count <= 0)
		{
			return 0.0f;
		}

		return GetDistanceRemaining() / m_totalDistance;
	}

	public void SetPathControlPoints(Spline spline)
	{
		m_pathPositions = new List<Vector3>(spline.GetCachedDistancePoints());
	}
}
