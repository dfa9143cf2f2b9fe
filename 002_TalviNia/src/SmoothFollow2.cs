/*
 * Each frame, moves its object toward a point set above the target and behind or in front of it,
 * in the target's local space. It then turns the object toward a point raised above the target's
 * pivot, either eased or at once.
 */
using UnityEngine;

public class SmoothFollow2 : MonoBehaviour
{
	public Transform target;

	public float distance = 1.8f;

	public float height = 2f;

	public float damping = 6f;

	public bool smoothRotation = true;

	public bool followBehind = true;

	public float rotationDamping = 10f;

	public float targetHeightOffset = 1.2f;

	private void Update()
	{
		// Falls back to the main player as the target; if that is also null, the camera waits.
		if (target == null && Singleton<LevelManager>.Instance.MainPlayer != null)
		{
			target = Singleton<LevelManager>.Instance.MainPlayer.transform;
		}
		if (target == null)
		{
			return;
		}
		Vector3 desiredPosition;
		if (followBehind)
		{
			desiredPosition = target.TransformPoint(0f, height, 0f - distance);
		}
		else
		{
			desiredPosition = target.TransformPoint(0f, height, distance);
		}
		// Lerp by deltaTime times damping closes that share of the remaining gap per frame:
		// damping 6 at 60 fps closes 10 percent each frame.
		transform.position = Vector3.Lerp(transform.position, desiredPosition, Time.deltaTime * damping);
		Vector3 position = target.position;
		position.y += targetHeightOffset;
		if (smoothRotation)
		{
			// Uses the target's up as the camera's up, so a tilted target tilts the view; the
			// Slerp eases toward it the same way the position Lerp does.
			Quaternion desiredRotation = Quaternion.LookRotation(position - transform.position, target.up);
			transform.rotation = Quaternion.Slerp(transform.rotation, desiredRotation, Time.deltaTime * rotationDamping);
		}
		else
		{
			transform.LookAt(position, target.up);
		}
	}
}
