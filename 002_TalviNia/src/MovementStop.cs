/*
 * Brings the character to rest: the speed model is forced to zero and the character coasts at a
 * fixed speed that decays each frame.
 */
using System;
using UnityEngine;

[MovementBehaviourAttribute]
public class MovementStop : MovementBehaviour
{
	private RulesHandle m_rulesHandle;
	private bool m_stopped;

	public override void OnEnterBehaviour(CommonMovementController controller)
	{
		base.OnEnterBehaviour(controller);

		float speed = CommonMovementController.GetForwardSpeed(controller);
		controller.m_constantForwardSpeed = speed;

		m_rulesHandle = controller.GetComponent<RulesHandle>();
        m_controller.SpeedModel.ForceImmediateExplicitSpeed(0.0f);
	}

	public override void CalculateVelocityAndHeading(ref Vector3 velocity, ref Vector3 heading)
	{
		// Each frame keeps between 80% and 100% of the speed, chosen at random. Once it drops
		// below 1 it snaps to 0 and "stopped" fires only once.
		m_controller.m_constantForwardSpeed *= (1.0f - UnityEngine.Random.Range(0.0f, 0.2f));
		
		if (!m_stopped && (m_controller.m_constantForwardSpeed < 1.0f))
		{
			m_stopped = true;
			m_controller.m_constantForwardSpeed = 0.0f;
			m_rulesHandle.FireEvent("stopped", m_controller.gameObject, m_controller.gameObject);
		}

		Vector3 forwardMovement = m_controller.gameObject.transform.forward * m_controller.m_constantForwardSpeed;

		velocity = forwardMovement;
		heading = m_controller.gameObject.transform.forward;
	}
}
