/*
 * Moves a racing character along a chain of scene-node splines and places its visible model
 * separately from the moving root. Each Update runs the active movement behaviour to move and yaw
 * the root, then finds the closest spline point to add up distance across splines. The model is
 * pushed sideways toward an outer lane spline by eased curve offsets, snapped onto the Ground
 * layer by raycasts and tilted toward the averaged surface normal. StartCurveMovementBehaviours
 * fills one EaseHelper per context, and CurveDeviationController ticks and blends those helpers
 * toward the context chosen by SetCurveMovementContext. SetSplinePath and ReachedEndOfPath hand
 * over between splines and stop the character when no next scene node exists.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

using Rules;
using Utilities;

public class MovementController : CommonMovementController
{
	/// <summary>
	/// Maps movement-context names to EaseHelpers taken from a fixed pool of sixteen and blends
	/// their current values. A helper is assigned the first time its context is requested and is
	/// never returned, so only sixteen distinct context names can be mapped over the controller's
	/// life.
	/// </summary>
	public class CurveDeviationController
	{  
		private static int NUM_EASE_HELPERS = 16;
		/// <summary>
		/// Context that BlendTo blends away from; it is replaced by the target context once a blend
		/// reaches t &gt;= 1.
		/// </summary>
		public string currentMovementContext = "miss";
		private int m_OffsetIndex = 0;

		private Dictionary<string, EaseHelper> offsetTable = new Dictionary<string, EaseHelper>();

		private List<EaseHelper> m_offsets = new List<EaseHelper>(NUM_EASE_HELPERS);

		public CurveDeviationController()
		{
			for (int j = 0; j < NUM_EASE_HELPERS; j++)
			{
				m_offsets.Add(new EaseHelper());
			}
		}

		public void Reset()
		{
			foreach (var value in offsetTable.Values)
			{
				value.Reset();
			}
		}
	
		/// <summary>
		/// Advances every mapped helper by the frame's delta time, and must run before any blend in
		/// the same frame reads their values.
		/// </summary>
		public void Update()
		{
			foreach (var value in offsetTable.Values)
			{
				value.Update(Time.deltaTime);
			}
		}

		/// <summary>
		/// The first request for a context claims the next unused pool entry; later requests return
		/// that same helper.
		/// </summary>
		public EaseHelper GetOffset(string context)
		{
			if (!offsetTable.ContainsKey(context))
			{
				offsetTable.Add(context, m_offsets[m_OffsetIndex++]);
			}
			return offsetTable[context];
		}

		/// <summary>
		/// Returns 0 when either context is unmapped; reaching t &gt;= 1 also makes context2 the
		/// current context for later BlendTo calls.
		/// </summary>
		public float Blend(string context1, string context2, float t)
		{
			float value = 0.0f;

			if (!offsetTable.ContainsKey(context1) || !offsetTable.ContainsKey(context2))
			{
				return 0.0f;
			}

			if (t >= 1.0f)
			{
				currentMovementContext = context2;
			}

			value = BlendFormula(offsetTable[context1].Value, offsetTable[context2].Value, t);

			return value;
		}

		/// <summary>
		/// Blends from the current context's eased value to the target's. Example: current value 0,
		/// target value 0.8 and t 0.25 give 0.2. Once t reaches 1 the target becomes current, so
		/// both operands are the target's value and the result is exactly that value.
		/// </summary>
		public float BlendTo(string context, float t)
		{
			float value = 0.0f;

			if (!offsetTable.ContainsKey(context))
			{
				return 0.0f;
			}

			if (t >= 1.0f)
			{
				currentMovementContext = context;
			}

			value = BlendFormula(offsetTable[currentMovementContext].Value, offsetTable[context].Value, t);

			return value;
		}

		private float BlendFormula(float from, float to, float t)
		{
			// Clamping keeps the result between the two inputs even after the blend timer runs
			// past its duration.
			t = Mathf.Clamp(t, 0.0f, 1.0f);
			return from + t * (to - from);
		}
	};

	/// <summary>
	/// Gap kept between the surface and the model, used both when snapping the model to the ground
	/// and in the grounded test.
	/// </summary>
	private const float GROUND_OFFSET = 0.05f;

	/// <summary>
	/// Counts created instances so each instance's animation variable gets a distinct name.
	/// </summary>
	private static int numMovementComponents = 0;

	public Spline SplinePath
	{
		get { return m_splinePath; }
	}

	/// <summary>
	/// Total length of splines already left behind, so distance travelled keeps growing across
	/// spline changes.
	/// </summary>
	private float					m_totalPreviousScenesDist;

	private CharacterManager		m_characterManager;
	private AnimationController		m_animationController;
	
	private RulesMixin				m_rulesMixin;

	private Spline					m_splinePath;
	private int						m_splinePathIndex;
    private CurveDeviationController m_curveDeviationController = new CurveDeviationController();
    private float					m_curveBlendTimer = 0.0f;
	/// <summary>
	/// Seconds taken to blend from the current curve context to a newly requested one.
	/// </summary>
	private float					m_curveBlendTime = 0.5f;
    private string					m_desiredMovementContext = string.Empty;
	
	private AnimationVar			m_speedVar = new AnimationVar();

    public override void Awake()
    {
		base.Awake();
        numMovementComponents++;
	}

    protected override void entityEvent_OnInitialize(Hashtable data)
    {
        base.entityEvent_OnInitialize(data);

        m_characterManager		= gameObject.GetComponent<CharacterManager>();
		m_animationController	= gameObject.GetComponent<AnimationController>();

        m_speedVar.name			= "RawSpeedValue_" + numMovementComponents;
        m_speedVar.varName		= "RawSpeed";
        m_speedVar.type			= "float";

        m_entityController.OnPlayerSpawned	+= new EntityController.EntityEventHandler(levelEvent_OnPlayerSpawned);        
    }

    protected override void entityEvent_OnReuse(Hashtable data)
    {
        base.entityEvent_OnReuse(data);

        // A reused entity starts counting distance from zero again.
        m_totalDistanceTravelled = 0.0f;
		m_totalPreviousScenesDist = 0.0f;
    }
		
    protected void levelEvent_OnPlayerSpawned(Hashtable data)
    {
        SetMovementBehaviour<MovementSetup>();
        m_sceneNode.AttachCharacter(gameObject);

        // Places the character on the first control point facing the second, so the spline must be
        // set by now and hold at least two control points.
        gameObject.transform.position = m_splinePath.m_controlPoints[0].transform.position;
        Vector3 target = (m_splinePath.m_controlPoints[1].transform.position - m_splinePath.m_controlPoints[0].transform.position).normalized;
        target = target + gameObject.transform.position;
        gameObject.transform.LookAt(target);

		m_rulesMixin = GetComponent<RulesHandle>().RulesMixin;	
	}

	public override void Update()
	{
		// Nothing moves until a level manager exists.
		if (!Singleton<LevelManager>.Exists)
		{
			return;
		}
		
		base.Update();

		// HACK: Until a better spawning system is discovered
		if (m_originPosition == Vector3.zero)
		{
			m_originPosition = transform.position;
		}

		if (m_splinePath != null)
		{
			m_currentMovementBehaviour.UpdateBehaviour();

			Vector3 velocity = Vector3.zero;
			Vector3 heading = transform.forward;
			if (m_currentMovementBehaviour != null)
			{
				// The behaviour fills in velocity and heading; the heading is flattened to the
				// horizontal so the root only yaws, while the model handles slope tilt.
				m_currentMovementBehaviour.CalculateVelocityAndHeading(ref velocity, ref heading);

				Move(velocity);

				heading.y = 0.0f;
				transform.rotation = Quaternion.LookRotation(heading, Vector3.up);
			}

			// HACK: Until we find a better way of spawning and finding our way in the centre of the track
			Vector3 closestPoint;
			float closestDistance;

            m_splinePathIndex = m_splinePath.GetClosestPointOnPath(gameObject.transform.position, m_splinePathIndex, out closestPoint, out closestDistance);

			if (m_lastPosition == Vector3.zero)
			{
				m_lastPosition = closestPoint;
			}

            // closestDistance is a 0 to 1 fraction of the current spline. Example: 150 left behind
            // plus 0.4 of a 200 long spline gives 230.
            m_totalDistanceTravelled = m_totalPreviousScenesDist + (closestDistance * m_splinePath.PathLength);
			m_lastPosition = closestPoint;

            UpdateModelPosition(closestDistance);
        }

		// Forward speed times 3.6, the metres-per-second to kilometres-per-hour factor, goes to
		// the animator as a string through the RawSpeed variable.
		m_speedVar.value = (CommonMovementController.GetForwardSpeed(this) * 3.6f).ToString();
		m_animationController.UpdateAnimatorInputs(m_speedVar);
	}

	public void SetProgress(float dist, float percentageAlongCurrentSpline)
	{
		// Works backward to the length of earlier splines so that Update's formula gives back
		// dist. Example: dist 250 at 0.25 along a 200 long spline gives 200 behind, and 200 + 0.25
		// * 200 = 250.
		m_totalPreviousScenesDist = dist - percentageAlongCurrentSpline * m_splinePath.PathLength;
        m_totalDistanceTravelled = dist;
    }

	public void ResetModelPosition()
	{
		// Puts the model back on the root with no offset or tilt.
		m_characterManager.Model.transform.localPosition = Vector3.zero;
		m_characterManager.Model.transform.localRotation = Quaternion.identity;
	}

    private void UpdateModelPosition(float currentPathPercentage)
    {
		CurveDeviationController controller = m_curveDeviationController;

		// Eased offsets are advanced first so the blend below reads this frame's values.
		controller.Update();

		Transform modelTransform = m_characterManager.Model.transform;
        Vector3 playerExpectedPositionOnPath = transform.position;

		Spline currentSpline;
		Spline earlySpline;
		Spline lateSpline;
		GetSplineData(out currentSpline, out earlySpline, out lateSpline);

		// Sideways offset applies only when the scene node has lanes on both sides of lane 0.
		if (earlySpline != null && lateSpline != null)
        {
            Vector3 innerCheckExpectedPosition = transform.position;
            Vector3 outerCheckExpectedPosition = innerCheckExpectedPosition;

			m_curveBlendTimer += Time.deltaTime;
			// The timer over 0.5 s gives the blend fraction: 0.25 s after a new context is set, t
			// is 0.5.
			float blend = controller.BlendTo(m_desiredMovementContext, m_curveBlendTimer / m_curveBlendTime);

            Spline targetSpline = null;
            // The sign of the blend chooses the side: positive leans toward the outermost positive
            // lane, negative toward the outermost negative lane, and zero leaves the model on the
            // root.
            if (blend > 0.0f)
            {
                targetSpline = earlySpline;
			}
            else if (blend < 0.0f)
            {
                targetSpline = lateSpline;
            }

            if (targetSpline != null)
            {
				// Finds where the target lane's spline crosses the plane through the character
				// that faces along its forward direction.
				Vector3? inner = SplinePlaneContactPoint(transform.position, transform.forward, 0.0f, targetSpline);

				if (inner.HasValue)
				{
					outerCheckExpectedPosition = inner.Value;
				}
            }

            // Scales the vector to that crossing point: a point 3 units to the side with blend
            // -0.5 moves the model 1.5 units toward it. With no crossing the outer and inner
            // positions match and the offset is zero.
            Vector3 deviation = (outerCheckExpectedPosition - innerCheckExpectedPosition) * Mathf.Abs(blend);
			playerExpectedPositionOnPath += deviation;

			Debug.DrawLine(transform.position, playerExpectedPositionOnPath, Color.cyan);
        }
		else if (Singleton<LevelManager>.Instance.Players.Count > 1 && m_rulesMixin.HasStatusWithTag("finishingRace"))
		{
			// Near the finish with more than one player, the main player drifts one unit right and
			// every other player one unit left, so they separate.
			Vector3 deviation;
			if (gameObject == Singleton<LevelManager>.Instance.MainPlayer)
			{
				deviation = gameObject.transform.right * 1.0f; // move over to the right
			}
			else
			{
				deviation = -gameObject.transform.right * 1.0f; // move over to the left
			}
			playerExpectedPositionOnPath += deviation;
		}

        // Update Y position to be above the ground
        Vector3 forward = modelTransform.position + modelTransform.forward * 0.85f;
        // Probe points sit 0.85 ahead of and 0.6 behind the model.
        Vector3 backward = modelTransform.position - modelTransform.forward * 0.6f;

        int layer = 1 << LayerMask.NameToLayer("Ground");
        float rayDist = 10.0f;
        RaycastHit firstHitInfo, secondHitInfo;
        Vector3 dir = -Vector3.up;
        float distanceFromGround = 100.0f;
        // Each probe starts 5 units above its point, half of rayDist, and reaches 15 units, so it
        // finds Ground up to 10 units below the point.
        Physics.Raycast(forward + (-dir * (rayDist * 0.5f)), dir, out firstHitInfo, rayDist * 1.5f, layer);
        Physics.Raycast(backward + (-dir * (rayDist * 0.5f)), dir, out secondHitInfo, rayDist * 1.5f, layer);

        // This value is the normal of where the player is on the level
        Vector3 indicatedNormal = Vector3.Slerp(firstHitInfo.normal, secondHitInfo.normal, 0.5f).normalized;
		
        // Should still use the backward ray for finding out if we are grounded
        distanceFromGround = backward.y - (secondHitInfo.point.y + GROUND_OFFSET);
        
        Debug.DrawRay(firstHitInfo.point, firstHitInfo.normal * 5.0f, Color.blue);
        Debug.DrawRay(secondHitInfo.point, secondHitInfo.normal * 5.0f, Color.white);
        Debug.DrawRay(playerExpectedPositionOnPath, indicatedNormal * 5.0f, Color.cyan);

		// HACKY calc to set the rotation appropriately
		if (m_rulesMixin.HasStatusWithTag("inTakeoff") || 
            m_rulesMixin.HasStatusWithTag("inAir") ||
            m_rulesMixin.HasStatusWithTag("inStartSequence"))
        {
			// During takeoff, in the air or in the start sequence, the model faces along the
			// spline instead of following the surface.
			Vector3 currentPoint;
			float closestDist;

            m_splinePathIndex = m_splinePath.GetClosestPointOnPath(gameObject.transform.position, m_splinePathIndex, out currentPoint, out closestDist);

            // closestDist is a path fraction, so adding 0.01 samples a point 1% of the path
            // further on to get the travel direction.
            Vector3 nextPoint = iTween.PointOnPath(m_splinePath.m_controlPoints, closestDist + 0.01f);
			Vector3 direction = nextPoint - currentPoint;

			Debug.DrawLine(nextPoint, currentPoint, Color.black);

            modelTransform.rotation = Quaternion.LookRotation(direction);
		}
        else 
        {
			RaycastHit info;
			// Casts along the surface normal from 5 units above the expected position and snaps
			// the model to the hit, lifted GROUND_OFFSET off the surface.
			if (Physics.Raycast(playerExpectedPositionOnPath + indicatedNormal * (rayDist * 0.5f), -indicatedNormal, out info, rayDist * 1.5f, layer))
			{
                playerExpectedPositionOnPath = info.point + indicatedNormal * GROUND_OFFSET;
			}
            else
            {
                Debug.LogError("Why have we lost the ground?");
            }
            
            indicatedNormal = indicatedNormal.normalized;

			float angle = Vector3.Angle(modelTransform.up, indicatedNormal);
            // Turn rate in degrees per frame grows steeply with the error and is capped: 0 degrees
            // turns 1, 5 turns 2, and 10 would turn 17 but is capped to 5.
            float angularVelocity = Mathf.Min(5.0f, (Mathf.Pow(angle * 0.2f, 4.0f) + 1.0f)); // Cap it at 5.0f
			Vector3 newUpVector = Vector3.RotateTowards(modelTransform.up, indicatedNormal, angularVelocity * Mathf.Deg2Rad, 0.0f);

			// Forward is rebuilt at right angles to the new up and the root's right axis, so the
			// model pitches with the slope but keeps the root's yaw.
			Vector3 newFwdVector = Vector3.Cross(newUpVector, -transform.right);

            angle = Vector3.Angle(modelTransform.forward, newFwdVector);
            angularVelocity = Mathf.Min(5.0f, (Mathf.Pow(angle * 0.2f, 4.0f) + 1.0f)); // Cap it at 5.0f
            newFwdVector = Vector3.RotateTowards(modelTransform.forward, newFwdVector, angularVelocity * Mathf.Deg2Rad, 0.0f);

            modelTransform.rotation = Quaternion.LookRotation(newFwdVector, newUpVector);
		}

		// debug
		Debug.DrawRay(playerExpectedPositionOnPath, modelTransform.up * 5.0f, Color.yellow);
		Debug.DrawRay(playerExpectedPositionOnPath, modelTransform.forward * 5.0f, Color.yellow);
		
        // Grounded check
        bool isGrounded = distanceFromGround - GROUND_OFFSET < 0.1f;
        // Since distanceFromGround already subtracts GROUND_OFFSET, grounded means the rear probe
        // point is less than 0.2 above its hit. Landing fires only on a change to grounded while
        // moving forward.
        if (isGrounded != m_isGrounded)
        {
			m_isGrounded = isGrounded;
			if (m_isGrounded && GetForwardSpeed(this) > 0.0f)
			{
				m_entityController.OnLanding.Invoke(null);
			}
		}

        modelTransform.position = playerExpectedPositionOnPath;

    }

	/// <summary>
	/// Returns the point closest to the character where the spline's cached polyline meets the
	/// plane through planePoint, first moved by distance along planeNormal. Returns null when no
	/// pair of points gives a crossing.
	/// </summary>
	private Vector3? SplinePlaneContactPoint(Vector3 planePoint, Vector3 planeNormal, float distance, Spline spline)
	{
		planePoint += planeNormal * distance;

		Vector3? point = null;
		List<Vector3> contactPoints = new List<Vector3>();
		List<Vector3> points = spline.GetCachedDistancePoints();

		// Each pair of consecutive cached points is passed as a start point and a direction.
		for (int i = 1; i < points.Count; i++)
		{
			Vector3 dir1 = points[i - 1];
			Vector3 dir2 = points[i];
			Vector3 dir = dir2 - dir1;

			Debug.DrawLine(dir1, dir2);

			if (MathHelper.LinePlaneIntersection(out point, dir1, dir, planeNormal, planePoint))
			{
				contactPoints.Add(point.Value);
			}
		}

		// Among several crossings, the one with the smallest squared distance to the character
		// wins.
		if (contactPoints.Count > 0)
		{
			point = contactPoints[0];
			float distSqr = (contactPoints[0] - transform.position).sqrMagnitude;
			foreach (var p in contactPoints)
			{
				float distSqrTmp = (p - transform.position).sqrMagnitude;
				if (distSqrTmp < distSqr)
				{
					distSqr = distSqrTmp;
					point = p;
				}
			}
		}

		return point;
	}

	/// <summary>
	/// Switching adds the old spline's full length to the distance already covered, restarts the
	/// closest-point index and loads the new spline's points into MovementFollowPath. Passing the
	/// current spline again does nothing.
	/// </summary>
	public virtual void SetSplinePath(Spline spline)
    {
        if (m_splinePath != spline)
        {
            if (m_splinePath != null)
            {
                m_totalPreviousScenesDist += m_splinePath.PathLength;
            }

            m_splinePath = spline;
            m_splinePathIndex = 0;

			SetMovementBehaviour<MovementFollowPath>();
			GetMovementBehaviour<MovementFollowPath>().SetPathControlPoints(spline);
        }
    }

	/// <summary>
	/// The path-following behaviour calls this when it runs out of points. The next scene node
	/// takes the character; with none, MovementStop makes it coast to a halt.
	/// </summary>
	public virtual void ReachedEndOfPath()
	{
		// if at end of curve, add new curve to the stack
		if (m_sceneNode == null)
		{
			Debug.LogError("Why is there not a valid scene node?");
		}
		else if(m_sceneNode.m_next == null)
		{
			SetMovementBehaviour<MovementStop>();
		}
		else
		{
			m_sceneNode.m_next.AttachCharacter(gameObject);
		}
	}

	/// <summary>
	/// Lane 0 gives the current spline. Stepping up from 1 and down from -1 until GetLaneData
	/// returns null leaves early and late set to the outermost lane on each side, or null when a
	/// side has no lanes.
	/// </summary>
	private void GetSplineData(out Spline current, out Spline early, out Spline late)
	{
		int lane = 0;
		current = early = late = null;

		lane = 0;
		current = m_sceneNode.GetLaneData(lane).splinePath;

		lane = 1;
		while (m_sceneNode.GetLaneData(lane) != null)
		{
			early = m_sceneNode.GetLaneData(lane).splinePath;
			++lane;
		}

		lane = -1;
		while (m_sceneNode.GetLaneData(lane) != null)
		{
			late = m_sceneNode.GetLaneData(lane).splinePath;
			--lane;
		}
	}

    public void Jump(string context)
    {
        SetCurveMovementContext(context);
    }

    public void Turn(string context, float score)
    {
        SetCurveMovementContext(context);
    }

	/// <summary>
	/// Restarts the blend so the model eases toward the new context's offset over m_curveBlendTime.
	/// </summary>
	public void SetCurveMovementContext(string context)
	{
		m_curveBlendTimer = 0.0f;
		m_curveBlendTimer = 0.0f;
		m_desiredMovementContext = context;
	}

	/// <summary>
	/// For each context in the named curve behaviour table, builds an eased offset sequence timed
	/// to reach the caller event node at the current speed. Example: 30 units away at 15 per second
	/// gives 2 seconds.
	/// </summary>
	public void StartCurveMovementBehaviours(string curveBehaviourName, EventNode caller)
	{
		m_curveBlendTimer = 0.0f;

		// determine how much time until we reach the peak jump time
		float dist = (m_sceneNode as SceneNode).GetGameplayEventNodeDistance(caller);

		CurveBehaviourList table = RulesManager.Instance().GetByName<CurveBehaviourList>(curveBehaviourName, true);
		List<string> contextList = table.GetContextList();
		for (int i = 0; i < contextList.Count; ++i)
		{
			string context = contextList[i];
			CurveBehaviour behaviour = null;
			List<CurveData> curveDataList = null;
			table.Execute(context, out behaviour, out curveDataList);

			float speed = CommonMovementController.GetForwardSpeed(this);
			float time = dist / speed;

			EaseHelper helper = m_curveDeviationController.GetOffset(context);
			CreateEaseSequence(helper, curveDataList, time);
		}
	}

	private void CreateEaseSequence(EaseHelper easeHelper, List<CurveData> curveDataList, float time)
    {
		// Rebuilds the sequence from scratch. Spans chain so each one starts where the previous
		// one ended, the first from 0. Example: entries (time 0.3, magnitude 1) and (0.7, 0) over
		// 2 s ease 0 to 1 in 0.6 s, then 1 to 0 in 1.4 s.
		easeHelper.Reset();

		float percentage = 0.0f;
		int size = curveDataList.Count;
		for (int i = 0; i < size; i++)
		{
			CurveData data = curveDataList[i];

			easeHelper.AddSpan(percentage, data.magnitudePercentage, data.timePercentage * time, data.easeType);
			percentage = data.magnitudePercentage;
		}
	}

	public void ResetCurveMovementBehaviour()
	{
		m_curveDeviationController.Reset();
	}
}
