/*
 * Pulls the character down along its own up axis, with speed growing linearly with time since it
 * was last grounded.
 */
using UnityEngine;

[MovementBehaviourAttribute]
public class MovementGravity : MovementBehaviour
{
	protected float	m_fallTimer;
	public override void CalculateVelocityAndHeading(ref Vector3 velocity, ref Vector3 heading)
	{
		if (m_controller.IsGrounded)
		{
			m_fallTimer = 0.0f;
		}

		m_fallTimer += Time.deltaTime;

		// Example: gravity 9.8 and 0.5 s off the ground give a velocity of 4.9 along the
		// character's down direction.
		velocity = m_controller.transform.up * (-1.0f * m_controller.m_gravity * m_fallTimer);
		heading = m_controller.transform.forward;
	}
}
