/*
 * Adds a jittering shake to a camera position, taking amplitudes and speeds from the rules
 * modifiers of a target object. Two sine waves, one per axis, push the position along the camera's
 * right and up vectors. Their phases advance by random steps, so the motion is irregular rather
 * than a steady wobble.
 */
using System;
using UnityEngine;

public class CameraShake
{
	private const float m_floatZero = 0.001f;

	private Camera cameraTarget;

	private float m_VertPosSinWavePosition;

	private float m_HorizPosSinWavePosition = 25f;

	private float m_StepSizeMax = 80f;

	private float m_StepSizeMin = 5f;

	public CameraShake(Camera camTarget)
	{
		this.cameraTarget = camTarget;
	}

	public void ApplyCameraShake(ref Vector3 camPosition, GameObject go_Target)
	{
		if (go_Target != null)
		{
			Rules.RulesMixin rulesMixin = RulesSystemCallbacks.Instance.GetRulesMixin(go_Target);
			if (rulesMixin != null)
			{
				float horizontalAmp = rulesMixin.GetModifier(Rules.ModifierType.CameraHorizontalShakeAmp);
				float verticalAmp = rulesMixin.GetModifier(Rules.ModifierType.CameraVerticalShakeAmp);
				float horizontalSpeed = rulesMixin.GetModifier(Rules.ModifierType.CameraHorizontalShakeSpeed);
				float verticalSpeed = rulesMixin.GetModifier(Rules.ModifierType.CameraVerticalShakeSpeed);
				// The shake applies only when either amplitude reaches 0.001; below that, neither
				// wave phase advances.
				if (horizontalAmp >= m_floatZero || verticalAmp >= m_floatZero)
				{
					// The wave positions are kept in degrees and turned to radians by Deg2Rad; the
					// horizontal wave starts at 25 so the two axes begin out of phase.
					camPosition += Mathf.Sin(Mathf.Deg2Rad * m_HorizPosSinWavePosition) * horizontalAmp * Time.deltaTime * cameraTarget.transform.right;
					camPosition += Mathf.Sin(Mathf.Deg2Rad * m_VertPosSinWavePosition) * verticalAmp * Time.deltaTime * cameraTarget.transform.up;
					// Each phase advances by 5 to 80 degrees per second times its speed modifier;
					// at speed 1 and a 0.02 s frame, that is 0.1 to 1.6 degrees.
					m_HorizPosSinWavePosition += UnityEngine.Random.Range(m_StepSizeMin, m_StepSizeMax) * horizontalSpeed * Time.deltaTime;
					m_VertPosSinWavePosition += UnityEngine.Random.Range(m_StepSizeMin, m_StepSizeMax) * verticalSpeed * Time.deltaTime;
				}
			}
		}
	}
}
