/*
 * Turns its object every frame to face the main camera found at Start, and does nothing if there
 * was none.
 */
using UnityEngine;

public class LookToCamera : MonoBehaviour
{
	private Camera m_target;

	private void Start()
	{
		m_target = Camera.main;
	}

	private void Update()
	{
		if (m_target != null)
		{
			transform.LookAt(m_target.transform);
		}
	}
}
