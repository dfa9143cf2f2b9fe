using UnityEngine;

/// <summary>
/// Moves straight at a target and finishes if it is lost or the controller drifts too far away.
/// </summary>
[MovementBehaviourAttribute]
public class MovementTarget : MovementBehaviour
{
	public Transform m_target;
	public float m_closingDistance = 1;

	private float m_initialDistance;
	private float m_initialDistanceSqr;
	private float m_closingDistanceSqr = 1.0f;

	public override void OnEnterBehaviour(CommonMovementController controller)
	{
		base.OnEnterBehaviour(controller);
		m_closingDistanceSqr = m_closingDistance * m_closingDistance;

		// 1.5 times the start distance, so passing just beyond the target still counts as closing
		// in.
		m_initialDistance = (m_target.transform.position - m_controller.transform.position).magnitude * 1.5f; // give it a bit of wiggle room to allow it to pass the model
		m_initialDistanceSqr = m_initialDistance * m_initialDistance;
	}

	public override void CalculateVelocityAndHeading(ref Vector3 velocity, ref Vector3 heading)
	{
		Vector3 forwardMovement = Vector3.zero;

		if (m_target == null)
		{
			OnBehaviourFinish();
		}
		else
		{
			// -- Distance to target way point --//
			Vector3 a = m_target.transform.position - m_controller.transform.position;
			Vector3 aDir = a.normalized;

			// Inside the closing distance the controller stops but keeps facing the target.
			if (a.sqrMagnitude < m_closingDistanceSqr) 
			{
				// do nothing
			}
			else if (a.sqrMagnitude > m_initialDistanceSqr) // we aren't closing in or we have passed the object
			{
				OnBehaviourFinish();
			}
			else
			{
				forwardMovement = aDir * CommonMovementController.GetForwardSpeed(m_controller);
			}

			m_controller.transform.LookAt(m_controller.transform.position + aDir);
		}

		velocity = forwardMovement;
		heading = m_controller.gameObject.transform.forward;
	}
}
