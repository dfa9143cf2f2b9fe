/*
 * Drives straight along the root's forward direction at the controller's forward speed, with the
 * inherited gravity velocity added on top.
 */
using UnityEngine;

[MovementBehaviourAttribute]
public class MovementDefault : MovementGravity
{
	public override void CalculateVelocityAndHeading(ref Vector3 velocity, ref Vector3 heading)
	{
		float speed = CommonMovementController.GetForwardSpeed(m_controller);
		Vector3 forwardMovement = m_controller.transform.forward * speed;

		base.CalculateVelocityAndHeading(ref velocity, ref heading);

		velocity = forwardMovement + velocity;
		heading = m_controller.transform.forward;
	}
}
