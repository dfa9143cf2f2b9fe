/*
 * Computes a camera pose (position, Euler rotation and field of view) for one camera policy of
 * type ANIMATED, FOLLOW, FIXED, ORBIT or SPLINE. The constructor captures the camera's starting
 * pose and resolves what the policy tracks: the target's transform, a scene animated camera, or
 * ride and look splines found by name. GetPerfectFraming returns the ideal pose and
 * GetPolicyPlayingNextFrame the pose for the coming frame; they differ only for FOLLOW, where a
 * spring controller steps from the last pose. Most framing methods end in SaveCurrentCameraData,
 * so the stored pose is where the next call starts.
 */
using UnityEngine;


[System.Serializable]
public class SingleCameraPolicyManager
{
	/// <summary>
	/// Dead zone for screen framing, in pixels on a 1024-pixel-wide screen; it scales with width,
	/// so 2048 pixels gives 4.
	/// </summary>
	private const float m_pixelTollerance = 2f;

	/// <summary>
	/// Distance error, in world units, below which the depth spring leaves the camera where it is.
	/// </summary>
	private const float m_worldCoordTollerance = 0.01f;

	public Rules.CameraPolicy m_CameraPolicy;

	/// <summary>
	/// Set once from the policy's blendInTime in the constructor; this class does not change it
	/// afterwards.
	/// </summary>
	public float RemainingBlendTime;

	private Camera m_CamRef;

	private Vector3 m_CurrentCamPos;

	private Vector3 m_CurrentCamRot;

	private float m_CurrentFOV;

	private GameObject m_Target;

	private Transform m_TargetTransform;

	/// <summary>
	/// Target depth from the last saved frame; SPLINE and ANIMATED save it again unchanged because
	/// they compute no depth of their own.
	/// </summary>
	private float m_TargetLastDepth;

	/// <summary>
	/// Yaw catch-up rate for FOLLOW, ramped up or down by rotationMatchAcceleration and kept
	/// between zero and rotationMatchMaxSpeed.
	/// </summary>
	private float m_RotationVelocity;

	/// <summary>
	/// Seconds left before ORBIT starts turning; while this is positive the orbit angle is held at
	/// 180 and no pose is written.
	/// </summary>
	private float m_orbitDelay;

	private float m_orbitAngle;

	private float m_startTime;

	private CameraSpline m_rideSpline;

	private CameraSpline m_lookSpline;

	/// <summary>
	/// Negative until the first ORBIT call, so that call measures a zero time step instead of the
	/// time since startup.
	/// </summary>
	private float m_lastTime = -1f;

	public Rules.CameraPolicy CameraPolicy
	{
		get
		{
			return m_CameraPolicy;
		}
	}

	public Vector3 CurrentCamPos
	{
		get
		{
			return m_CurrentCamPos;
		}
		set
		{
			m_CurrentCamPos = value;
		}
	}

	public Vector3 CurrentCamRot
	{
		get
		{
			return m_CurrentCamRot;
		}
		set
		{
			m_CurrentCamRot = value;
		}
	}

	public float CurrentFOV
	{
		get
		{
			return m_CurrentFOV;
		}
		set
		{
			m_CurrentFOV = value;
		}
	}

	public GameObject Target
	{
		get
		{
			return m_Target;
		}
	}

	public float OrbitDelay
	{
		get
		{
			return m_orbitDelay;
		}
		set
		{
			m_orbitDelay = value;
		}
	}


	/// <summary>
	/// Captures the camera's present pose as the starting stored pose, then resolves what the
	/// policy follows. For SPLINE, a name that is empty or matches no object leaves that spline
	/// null. For ANIMATED, the transform comes from the main player's scene node, and its animation
	/// is started now. Other types follow go_Target; a null target leaves m_TargetTransform null,
	/// which the FOLLOW methods check for.
	/// </summary>
	public SingleCameraPolicyManager(Rules.CameraPolicy policy, Camera cam, GameObject go_Target)
	{
		m_CameraPolicy = policy;
		RemainingBlendTime = policy.blendInTime;
		m_CamRef = cam;
		m_CurrentCamPos = cam.transform.position;
		m_CurrentCamRot = cam.transform.eulerAngles;
		m_CurrentFOV = cam.fieldOfView;
		m_Target = go_Target;
		if (m_CameraPolicy.policyType == Rules.CameraPolicyType.SPLINE)
		{
			if (!string.IsNullOrEmpty(m_CameraPolicy.splineParams.rideSplineName))
			{
				GameObject rideSplineObject = GameObject.Find(m_CameraPolicy.splineParams.rideSplineName);
				if (rideSplineObject != null)
				{
					m_rideSpline = rideSplineObject.GetComponent<CameraSpline>();
				}
			}
			if (!string.IsNullOrEmpty(m_CameraPolicy.splineParams.lookSplineName))
			{
				GameObject lookSplineObject = GameObject.Find(m_CameraPolicy.splineParams.lookSplineName);
				if (lookSplineObject != null)
				{
					m_lookSpline = lookSplineObject.GetComponent<CameraSpline>();
				}
			}
		}
		else if (m_CameraPolicy.policyType == Rules.CameraPolicyType.ANIMATED)
		{
			if (Singleton<LevelManager>.Instance != null && Singleton<LevelManager>.Instance.MainPlayer != null)
			{
				MovementController playerMovement = Singleton<LevelManager>.Instance.MainPlayer.GetComponent<MovementController>();
				if (playerMovement.m_sceneNode != null && playerMovement.m_sceneNode.AnimatedCamera != null)
				{
					m_TargetTransform = playerMovement.m_sceneNode.AnimatedCamera.transform;
					if (playerMovement.m_sceneNode.AnimatedCamera.animation != null)
					{
						playerMovement.m_sceneNode.AnimatedCamera.animation.Play();
					}
					else
					{
						Debug.LogWarning("Trying to start an animated camera policy but the animated camera defined has no animation.");
					}
				}
				else
				{
					Debug.LogWarning("Trying to start an animated camera policy but the scene node the player is on does not have an animated camera defined.");
				}
			}
			else
			{
				Debug.LogWarning("Trying to start an animated camera policy but LevelManager.Instance is null or LevelManager.Instance.Player is null.");
			}
		}
		else if (go_Target != null)
		{
			m_TargetTransform = go_Target.transform;
		}
		m_RotationVelocity = 0f;
		m_startTime = Time.realtimeSinceStartup;
	}

	/// <summary>
	/// Stores the pose and depth that the next framing call begins from: FIXED and ORBIT take FOV
	/// from here, and the FOLLOW spring step takes position and rotation.
	/// </summary>
	private void SaveCurrentCameraData(Vector3 CurrentCamPos, Vector3 CurrentCamRot, float FOV, Transform Target, float targetDepth)
	{
		m_CurrentCamPos = CurrentCamPos;
		m_CurrentCamRot = CurrentCamRot;
		m_CurrentFOV = FOV;
		m_TargetLastDepth = targetDepth;
	}

	public void GetPerfectFraming(ref Vector3 nextCamPosition, ref Vector3 nextCamRotation, ref float FOV)
	{
		if (m_CameraPolicy.policyType == Rules.CameraPolicyType.ANIMATED)
		{
			GetCameraFrameFromAnimation(ref nextCamPosition, ref nextCamRotation, ref FOV);
		}
		else if (m_CameraPolicy.policyType == Rules.CameraPolicyType.FOLLOW)
		{
			GetPerfectFramingSpring(ref nextCamPosition, ref nextCamRotation, ref FOV);
		}
		else if (m_CameraPolicy.policyType == Rules.CameraPolicyType.FIXED)
		{
			GetPerfectFramingFixed(ref nextCamPosition, ref nextCamRotation, ref FOV);
		}
		else if (m_CameraPolicy.policyType == Rules.CameraPolicyType.ORBIT)
		{
			GetPerfectFramingOrbit(ref nextCamPosition, ref nextCamRotation, ref FOV);
		}
		else if (m_CameraPolicy.policyType == Rules.CameraPolicyType.SPLINE)
		{
			GetPerfectFramingSpline(ref nextCamPosition, ref nextCamRotation, ref FOV);
		}
		else
		{
			Debug.LogWarning("Trying to play a camera policy with an unknown policyType.");
		}
	}

	/// <summary>
	/// Unlike GetPerfectFraming, FOLLOW here takes one spring step from the stored pose and sets
	/// FOV directly from the policy; every other type yields the same pose from both methods.
	/// </summary>
	public void GetPolicyPlayingNextFrame(ref Vector3 nextCamPosition, ref Vector3 nextCamRotation, ref float FOV)
	{
		if (m_CameraPolicy.policyType == Rules.CameraPolicyType.ANIMATED)
		{
			GetCameraFrameFromAnimation(ref nextCamPosition, ref nextCamRotation, ref FOV);
		}
		else if (m_CameraPolicy.policyType == Rules.CameraPolicyType.FOLLOW)
		{
			GetNextFramingWithSpringConstraints(ref nextCamPosition, ref nextCamRotation);
			FOV = m_CameraPolicy.fieldOfView;
		}
		else if (m_CameraPolicy.policyType == Rules.CameraPolicyType.FIXED)
		{
			GetPerfectFramingFixed(ref nextCamPosition, ref nextCamRotation, ref FOV);
		}
		else if (m_CameraPolicy.policyType == Rules.CameraPolicyType.ORBIT)
		{
			GetPerfectFramingOrbit(ref nextCamPosition, ref nextCamRotation, ref FOV);
		}
		else if (m_CameraPolicy.policyType == Rules.CameraPolicyType.SPLINE)
		{
			GetPerfectFramingSpline(ref nextCamPosition, ref nextCamRotation, ref FOV);
		}
		else
		{
			Debug.LogWarning("Trying to play a camera policy with an unknown policyType.");
		}
	}

	/// <summary>
	/// Places the camera at the middle of the follow ranges, using mean pitch and mean distance. It
	/// sits on the side of the target given by rotationFromTargetFacing, yawed 180 degrees further
	/// so it looks back at the target. Example: pitch 10..30 and distance 4..6 give pitch 20 and
	/// distance 5, so height is sin 20° × 5 ≈ 1.71 and horizontal distance is √(25 − 2.92) ≈ 4.70.
	/// With no target it returns a zero position and rotation with the policy FOV and saves
	/// nothing.
	/// </summary>
	private void GetPerfectFramingFromFollowOffset(ref Vector3 nextCamPosition, ref Vector3 nextCamRotation, ref float FOV)
	{
		nextCamPosition = Vector3.zero;
		nextCamRotation = Vector3.zero;
		FOV = m_CameraPolicy.fieldOfView;
		if (m_TargetTransform == null)
		{
			return;
		}
		Rules.FollowCamParams followParams = m_CameraPolicy.followParams;
		nextCamRotation.y = m_TargetTransform.eulerAngles.y + followParams.rotationFromTargetFacing + 180f;
		float pitch = (followParams.pitchMin + followParams.pitchMax) / 2f;
		nextCamRotation.x = pitch;
		float distance = (followParams.distanceFromTargetMin + followParams.distanceFromTargetMax) / 2f;
		float height = Mathf.Sin(pitch * Mathf.Deg2Rad) * distance;
		Vector3 verticalOffset = Vector3.up * height;
		float horizontalDistance = Mathf.Sqrt(Mathf.Pow(distance, 2f) - Mathf.Pow(height, 2f));
		Vector3 horizontalDirection = Quaternion.AngleAxis(followParams.rotationFromTargetFacing, m_TargetTransform.up) * m_TargetTransform.forward;
		Vector3 horizontalOffset = horizontalDirection * horizontalDistance;
		nextCamPosition = m_TargetTransform.position + horizontalOffset + verticalOffset;
		float desiredScreenY = m_CamRef.pixelHeight * ((followParams.percentFromScreenBottomMin + followParams.percentFromScreenBottomMax) / 2f / 100f);
		float desiredScreenX = m_CamRef.pixelWidth * ((followParams.percentFromScreenLeftMin + followParams.percentFromScreenLeftMax) / 2f / 100f);
		Vector3 desiredScreenPoint = new Vector3(desiredScreenX, desiredScreenY, distance);
		Vector3 screenCentre = new Vector3(m_CamRef.pixelWidth / 2f, m_CamRef.pixelHeight / 2f, distance);
		// Shifts the camera by the world distance between the screen centre and the desired screen
		// point at depth distance, so the target lands at that point. This uses the camera's current
		// transform, not the pose just computed.
		Vector3 desiredWorldPoint = m_CamRef.ScreenToWorldPoint(desiredScreenPoint);
		Vector3 centreWorldPoint = m_CamRef.ScreenToWorldPoint(screenCentre);
		Vector3 framingShift = centreWorldPoint - desiredWorldPoint;
		nextCamPosition += framingShift;
		SaveCurrentCameraData(nextCamPosition, nextCamRotation, FOV, m_TargetTransform, distance);
	}

	/// <summary>
	/// The screen-space shift in the offset pose can change the camera's distance from the target.
	/// This pulls the camera along the line to the target so the distance is exactly the mean
	/// again, e.g. 5 for a 4..6 range.
	/// </summary>
	private void GetPerfectFramingSpring(ref Vector3 nextCamPosition, ref Vector3 nextCamRotation, ref float FOV)
	{
		GetPerfectFramingFromFollowOffset(ref nextCamPosition, ref nextCamRotation, ref FOV);
		if (m_TargetTransform == null)
		{
			return;
		}
		Rules.FollowCamParams followParams = m_CameraPolicy.followParams;
		float distance = (followParams.distanceFromTargetMin + followParams.distanceFromTargetMax) / 2f;
		Vector3 toTargetDirection = (m_TargetTransform.position - nextCamPosition).normalized;
		nextCamPosition = m_TargetTransform.position - toTargetDirection * distance;
		SaveCurrentCameraData(nextCamPosition, nextCamRotation, FOV, m_TargetTransform, distance);
	}

	/// <summary>
	/// Keeps the stored position and FOV and only turns the camera toward a point above the target.
	/// With autoCenter the raise is half the skinned mesh's local half-height, staying at 1 if no
	/// skinned mesh is found; otherwise it is the policy's heightOffset.
	/// </summary>
	private void GetPerfectFramingFixed(ref Vector3 nextCamPosition, ref Vector3 nextCamRotation, ref float FOV)
	{
		Vector3 position = m_TargetTransform.position;
		float heightOffset = 1f;
		float targetDepth = (m_TargetTransform.position - m_CamRef.transform.position).magnitude;
		if (CameraPolicy.fixedParams.autoCenter)
		{
			SkinnedMeshRenderer skinnedMesh = m_TargetTransform.GetComponentInChildren<SkinnedMeshRenderer>();
			if (skinnedMesh != null)
			{
				heightOffset = skinnedMesh.localBounds.extents.y * 0.5f;
			}
		}
		else
		{
			heightOffset = CameraPolicy.fixedParams.heightOffset;
		}
		position.y += heightOffset;
		nextCamPosition = m_CurrentCamPos;
		FOV = m_CurrentFOV;
		nextCamRotation = Quaternion.LookRotation(position - nextCamPosition, Vector3.up).eulerAngles;
		SaveCurrentCameraData(nextCamPosition, nextCamRotation, FOV, m_TargetTransform, targetDepth);
	}

	/// <summary>
	/// Circles the camera in the horizontal plane around a point above the target, timed by real
	/// time, so the game's time scale does not slow it.
	/// </summary>
	private void GetPerfectFramingOrbit(ref Vector3 nextCamPosition, ref Vector3 nextCamRotation, ref float FOV)
	{
		float deltaTime = 0f;
		if (m_lastTime < 0f)
		{
			m_lastTime = Time.realtimeSinceStartup;
			deltaTime = 0f;
		}
		else
		{
			deltaTime = Time.realtimeSinceStartup - m_lastTime;
			m_lastTime = Time.realtimeSinceStartup;
		}
		if (m_orbitDelay > 0f)
		{
			m_orbitDelay -= deltaTime;
			m_orbitAngle = 180f;
			return;
		}
		Vector3 position = m_TargetTransform.position;
		float heightOffset = 1f;
		if (CameraPolicy.orbitParams.autoCenter)
		{
			SkinnedMeshRenderer skinnedMesh = m_TargetTransform.GetComponentInChildren<SkinnedMeshRenderer>();
			if (skinnedMesh != null)
			{
				heightOffset = skinnedMesh.localBounds.extents.y * 0.5f;
			}
		}
		else
		{
			heightOffset = CameraPolicy.orbitParams.heightOffset;
		}
		position.y += heightOffset;
		FOV = m_CurrentFOV;
		float orbitSpeed = CameraPolicy.orbitParams.orbitSpeed;
		float orbitDistance = CameraPolicy.orbitParams.orbitDistance;
		// Mathf.Sin and Cos take radians, so the angle is in radians and wraps at a full turn.
		m_orbitAngle = (m_orbitAngle + deltaTime * orbitSpeed) % (2f * Mathf.PI);
		nextCamPosition.x = orbitDistance * Mathf.Sin(m_orbitAngle) + position.x;
		// Height comes from the target's pivot plus orbitHeight, not from the raised look point.
		// At angle 0 the camera sits orbitDistance along +Z from the look point; an orbitSpeed of
		// 0.5 goes round once in about 12.6 seconds.
		nextCamPosition.y = m_TargetTransform.position.y + CameraPolicy.orbitParams.orbitHeight;
		nextCamPosition.z = orbitDistance * Mathf.Cos(m_orbitAngle) + position.z;
		nextCamRotation = Quaternion.LookRotation(position - nextCamPosition, Vector3.up).eulerAngles;
		SaveCurrentCameraData(nextCamPosition, nextCamRotation, FOV, m_TargetTransform, orbitDistance);
	}

	/// <summary>
	/// Moves the camera along the ride spline over moveDuration seconds after delayStart, measured
	/// in real time. Before the delay ends, position and rotation pass through unchanged and only
	/// FOV is set and the pose saved. With no LevelManager, nothing is touched.
	/// </summary>
	private void GetPerfectFramingSpline(ref Vector3 nextCamPosition, ref Vector3 nextCamRotation, ref float FOV)
	{
		if (!Singleton<LevelManager>.Exists)
		{
			return;
		}
		if (Singleton<LevelManager>.Instance.SettingUpLevel)
		{
			m_startTime = Time.realtimeSinceStartup;
		}
		float elapsed = Time.realtimeSinceStartup - m_startTime;
		if (elapsed > m_CameraPolicy.splineParams.delayStart)
		{
			elapsed -= m_CameraPolicy.splineParams.delayStart;
			// Example: delayStart 1 and moveDuration 4 at 3 seconds elapsed give 2 / 4 = 0.5; past
			// 5 seconds, progress stays at 1 and the camera holds the spline's end.
			float progress = Mathf.Min(elapsed / m_CameraPolicy.splineParams.moveDuration, 1f);
			if (m_rideSpline != null)
			{
				nextCamPosition = m_rideSpline.GetPointOnSpline(progress);
			}
			if (m_CameraPolicy.splineParams.lookAtTarget)
			{
				Vector3 position = m_Target.transform.position;
				position.y += m_CameraPolicy.splineParams.lookAtTargetOffset;
				nextCamRotation = Quaternion.LookRotation(position - nextCamPosition, Vector3.up).eulerAngles;
			}
			else if (m_lookSpline != null)
			{
				// When lookAtTarget is off, the rotation follows m_lookSpline; with none found it
				// is left unchanged.
				Vector3 lookPoint = m_lookSpline.GetPointOnSpline(progress);
				nextCamRotation = Quaternion.LookRotation(lookPoint - nextCamPosition, Vector3.up).eulerAngles;
			}
		}
		FOV = m_CurrentFOV;
		SaveCurrentCameraData(nextCamPosition, nextCamRotation, FOV, m_TargetTransform, m_TargetLastDepth);
	}

	/// <summary>
	/// Wraps an angle difference into -180..180 so yaw turns take the short way: 350 becomes -10
	/// and -270 becomes 90. C# % keeps the sign of the dividend, which is why both branches exist.
	/// </summary>
	private float GetSmallestRotation(float deltaAngle)
	{
		deltaAngle %= 360f;
		if (Mathf.Abs(deltaAngle) > 180f)
		{
			if (deltaAngle > 0f)
			{
				deltaAngle -= 360f;
			}
			else
			{
				deltaAngle += 360f;
			}
		}
		return deltaAngle;
	}

	/// <summary>
	/// Gives the spring a start threshold: t below startPct becomes 0, and above it t is rescaled
	/// so the ramp begins at 0. Example: startPct 0.5 turns t 0.75 into 0.5 and t 3 into 5, since t
	/// is not capped at 1. A startPct of zero or less leaves t alone; one of 1 or more only zeroes
	/// values below it.
	/// </summary>
	private void GetPercentFromSpringStart(float startPct, ref float t)
	{
		if (startPct > 0f)
		{
			if (t < startPct)
			{
				t = 0f;
			}
			else if (startPct < 1f)
			{
				float rampLength = 1f - startPct;
				t = (t - startPct) / rampLength;
			}
		}
	}

	/// <summary>
	/// Takes one spring step from the stored pose toward the follow framing. It corrects yaw, then
	/// screen-space horizontal and vertical position, then distance, then pitch; each is corrected
	/// only past its tolerance and by an amount proportional to its error.
	/// </summary>
	private void GetNextFramingWithSpringConstraints(ref Vector3 nextCamPosition, ref Vector3 nextCamRotation)
	{
		nextCamPosition = m_CurrentCamPos;
		nextCamRotation = m_CurrentCamRot;
		if (m_TargetTransform == null)
		{
			return;
		}
		Rules.FollowCamParams followParams = m_CameraPolicy.followParams;
		// Capped at 0.1 s so a long frame cannot push the springs far past their goal.
		float deltaTime = Mathf.Min(Time.deltaTime, 0.1f);
		float screenCentreX = m_CamRef.pixelWidth / 2f;
		float screenCentreY = m_CamRef.pixelHeight / 2f;
		Vector3 toTarget = m_TargetTransform.position - m_CamRef.transform.position;
		float targetDistance = toTarget.magnitude;
		float desiredYaw = (m_TargetTransform.eulerAngles.y + followParams.rotationFromTargetFacing + 180f) % 360f;
		float currentYaw = m_CurrentCamRot.y;
		float yawError = GetSmallestRotation(desiredYaw - currentYaw);
		if (Mathf.Abs(yawError) >= 0.01f)
		{
			m_RotationVelocity += followParams.rotationMatchAcceleration * deltaTime;
			m_RotationVelocity = Mathf.Clamp(m_RotationVelocity, 0f, followParams.rotationMatchMaxSpeed);
			// Step is yaw error times frame time times rate: an error of 20 degrees, a 0.02 s
			// frame and a rate of 2 turn the camera 0.8 degrees.
			nextCamRotation.y += yawError * deltaTime * m_RotationVelocity;
			nextCamRotation.y %= 360f;
		}
		else
		{
			m_RotationVelocity -= followParams.rotationMatchAcceleration * deltaTime;
			m_RotationVelocity = Mathf.Clamp(m_RotationVelocity, 0f, followParams.rotationMatchMaxSpeed);
		}
		// The new rotation is applied to the camera before the target is projected, so the screen
		// errors below use this frame's rotation; toTarget and targetDistance were measured before
		// it.
		m_CamRef.transform.eulerAngles = nextCamRotation;
		Vector3 targetScreenPoint = m_CamRef.WorldToScreenPoint(m_TargetTransform.position);
		float deadZone = m_pixelTollerance * (m_CamRef.pixelWidth / 1024f);
		float desiredScreenX = m_CamRef.pixelWidth * ((followParams.percentFromScreenLeftMin + followParams.percentFromScreenLeftMax) / 2f / 100f);
		if (Mathf.Abs(targetScreenPoint.x - desiredScreenX) > deadZone)
		{
			float minScreenX = m_CamRef.pixelWidth * (followParams.percentFromScreenLeftMin / 100f);
			float maxScreenX = m_CamRef.pixelWidth * (followParams.percentFromScreenLeftMax / 100f);
			float bandHalfWidth = Mathf.Abs(maxScreenX - minScreenX) * 0.5f;
			Vector3 currentScreenPoint = new Vector3(targetScreenPoint.x, screenCentreY, targetScreenPoint.z);
			Vector3 desiredScreenPoint = new Vector3(desiredScreenX, screenCentreY, targetScreenPoint.z);
			Vector3 currentWorldPoint = m_CamRef.ScreenToWorldPoint(currentScreenPoint);
			Vector3 desiredWorldPoint = m_CamRef.ScreenToWorldPoint(desiredScreenPoint);
			// Points from the desired to the current world point at the target's depth; moving the
			// camera that way shifts the target on screen toward the desired point.
			Vector3 horizontalDirection = (currentWorldPoint - desiredWorldPoint).normalized;
			// Error is in units of half the band width, so 1 means the target sits at the band
			// edge. Width 1000 and a 40..60 percent band give desired 500 and half width 100, so a
			// target at 650 gives 1.5. The error is capped at 10.
			float horizontalError = Mathf.Abs(targetScreenPoint.x - desiredScreenX) / bandHalfWidth;
			horizontalError = Mathf.Clamp(horizontalError, -10f, 10f);
			float startPct = (targetScreenPoint.x > desiredScreenX ? followParams.springStartRight : followParams.springStartLeft);
			GetPercentFromSpringStart(startPct, ref horizontalError);
			nextCamPosition += horizontalDirection * horizontalError * followParams.springStiffnessHoriz * deltaTime;
		}
		float desiredScreenY = m_CamRef.pixelHeight * ((followParams.percentFromScreenBottomMin + followParams.percentFromScreenBottomMax) / 2f / 100f);
		if (Mathf.Abs(targetScreenPoint.y - desiredScreenY) > deadZone)
		{
			float minScreenY = m_CamRef.pixelHeight * (followParams.percentFromScreenBottomMin / 100f);
			float maxScreenY = m_CamRef.pixelHeight * (followParams.percentFromScreenBottomMax / 100f);
			float bandHalfHeight = Mathf.Abs(maxScreenY - minScreenY) * 0.5f;
			Vector3 currentScreenPoint = new Vector3(screenCentreX, targetScreenPoint.y, targetScreenPoint.z);
			Vector3 desiredScreenPoint = new Vector3(screenCentreX, desiredScreenY, targetScreenPoint.z);
			Vector3 currentWorldPoint = m_CamRef.ScreenToWorldPoint(currentScreenPoint);
			Vector3 desiredWorldPoint = m_CamRef.ScreenToWorldPoint(desiredScreenPoint);
			Vector3 verticalDirection = (currentWorldPoint - desiredWorldPoint).normalized;
			float verticalError = Mathf.Abs(targetScreenPoint.y - desiredScreenY) / bandHalfHeight;
			verticalError = Mathf.Clamp(verticalError, -10f, 10f);
			bool aboveDesired = targetScreenPoint.y > desiredScreenY;
			float startPct = (aboveDesired ? followParams.springStartTop : followParams.springStartBot);
			GetPercentFromSpringStart(startPct, ref verticalError);
			// Same scheme as the horizontal spring, except that top and bottom each have their own
			// spring start and stiffness.
			float verticalStiffness = (aboveDesired ? followParams.springStiffnessVert_Top : followParams.springStiffnessVert_Bot);
			nextCamPosition += verticalDirection * verticalError * verticalStiffness * deltaTime;
		}
		float desiredDistance = (followParams.distanceFromTargetMin + followParams.distanceFromTargetMax) / 2f;
		if (Mathf.Abs(targetDistance - desiredDistance) > m_worldCoordTollerance)
		{
			Vector3 toTargetDirection = toTarget.normalized;
			// Error is in units of the distance band: with a 4..6 band and the target 7 away it is
			// 1.5, and a positive error moves the camera toward the target. The sign is flipped
			// when the camera faces away from the target.
			float depthError = (targetDistance - desiredDistance) / (followParams.distanceFromTargetMax - followParams.distanceFromTargetMin);
			float facingDot = Vector3.Dot(m_CamRef.transform.forward, toTargetDirection);
			if (facingDot < 0f)
			{
				depthError *= -1f;
			}
			depthError = Mathf.Clamp(depthError, -10f, 10f);
			nextCamPosition += toTargetDirection * depthError * followParams.springStiffnessDepth * deltaTime;
		}
		float pitchFromDepth = GetPitchFromDepth(targetDistance, m_CameraPolicy);
		float pitchError = pitchFromDepth - nextCamRotation.x;
		if (Mathf.Abs(pitchError) > 0.1f)
		{
			// Pitch closes its error at a rate of one times per second, so a 10 degree gap shrinks
			// by 0.2 degrees in a 0.02 s frame.
			nextCamRotation.x += pitchError * deltaTime;
		}
		SaveCurrentCameraData(nextCamPosition, nextCamRotation, m_CurrentFOV, m_TargetTransform, targetScreenPoint.z);
	}

	/// <summary>
	/// Maps distance to pitch linearly across the follow band and holds pitchMin or pitchMax beyond
	/// its ends; with distance 4..6 and pitch 10..30, a depth of 5 gives 20. It reads this
	/// manager's own policy.
	/// </summary>
	private float GetPitchFromDepth(float targetDepth, Rules.CameraPolicy cameraPolicy)
	{
		float pitch = 0f;
		Rules.FollowCamParams followParams = m_CameraPolicy.followParams;
		if (targetDepth <= followParams.distanceFromTargetMin)
		{
			pitch = followParams.pitchMin;
		}
		else if (targetDepth >= followParams.distanceFromTargetMax)
		{
			pitch = followParams.pitchMax;
		}
		else
		{
			float depthFraction = (targetDepth - followParams.distanceFromTargetMin) / (followParams.distanceFromTargetMax - followParams.distanceFromTargetMin);
			pitch = (followParams.pitchMax - followParams.pitchMin) * depthFraction + followParams.pitchMin;
		}
		return pitch;
	}

	/// <summary>
	/// Reads the pose from the animated camera's CamPosition joint, and FOV from the absolute x of
	/// its CameraFOV child's local position. If a child is missing, the incoming values stay as
	/// they are but are still saved.
	/// </summary>
	private void GetCameraFrameFromAnimation(ref Vector3 nextCamPosition, ref Vector3 nextCamRotation, ref float FOV)
	{
		if (m_TargetTransform != null)
		{
			Transform camPosition = m_TargetTransform.FindChild("WorldRoot1_joint/CamPosition");
			if (camPosition != null)
			{
				nextCamPosition = camPosition.position;
				nextCamRotation = camPosition.eulerAngles;
				Transform cameraFOV = camPosition.FindChild("CameraFOV");
				if (cameraFOV != null)
				{
					FOV = Mathf.Abs(cameraFOV.localPosition.x);
				}
			}
			SaveCurrentCameraData(nextCamPosition, nextCamRotation, FOV, m_TargetTransform, m_TargetLastDepth);
		}
	}
}
