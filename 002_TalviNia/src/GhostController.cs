/*
 * Replays a recorded run as a ghost racer. Events given to SetLevelEvents are applied in order
 * once the ghost's travelled distance reaches each one's Progress, forcing the recorded speed,
 * spline position and input; each applied event is recorded again through the LevelEventTracker.
 * Start events also wait on the main player's time score, and ghost movement can be paused and
 * resumed at a set time. Each frame, the ghost's transparency follows its distance and speed
 * relative to the main player. SetLevelEvents must be called before Start, which reads the list,
 * and Update does nothing until Active is set.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using Rules;
using UnityEngine;

public class GhostController : MonoBehaviour
{
	public float PASSING_SPEED_DIFF = 1.5f;

	/// <summary>
	/// The ghost shows when it is more than MIN_DIST_GHOST_VISIBLE ahead or more than
	/// MIN_DIST_GHOST_VISIBLE_BEHIND behind the player; its alpha ramps over the distance from
	/// MIN_DIST_GHOST_VISIBLE to MAX_DIST_GHOST_OPAQUE.
	/// </summary>
	public float MIN_DIST_GHOST_VISIBLE = 0.5f;

	public float MIN_DIST_GHOST_VISIBLE_BEHIND = 10f;

	public float MIN_GHOST_ALPHA = 0.1f;

	public float MAX_GHOST_ALPHA = 0.75f;

	public float MAX_DIST_GHOST_OPAQUE = 5f;

	public float GHOST_TRANSITION_TIME = 0.25f;

	/// <summary>
	/// Pending recorded events, consumed from the front; the list passed to SetLevelEvents is
	/// changed in place.
	/// </summary>
	private List<LevelEvent> m_inputEvents;

	private MovementController m_movementController;

	private EntityController m_entityController;

	private GameplayStatTracker m_mainPlayerStatTracker;

	/// <summary>
	/// Main-player time score at which Update turns ghost movement back on; it keeps its last value
	/// (0 at first), so after DisableGhostMovement a later time must be set through
	/// ReneableGhostMovementAtTime, or Update may enable movement again at once.
	/// </summary>
	private float m_renableMovementTime;

	private MovementController m_mainPlayerMovementController;

	private SpeedModel m_speedModel;

	private RulesMixin m_rulesMixin;

	private LevelEventTracker m_levelEventTracker;

	private SkinnedMeshRenderer m_ghostRenderer;

	private Color m_ghostColor = new Color(1f, 1f, 1f, 0f);

	/// <summary>
	/// Maps recorded input codes to the entity's handlers, filled in Start: OTFA for tap and ORFA
	/// for release.
	/// </summary>
	private Dictionary<string, EntityController.EntityEventHandler> m_eventMappings = new Dictionary<string, EntityController.EntityEventHandler>();

	public bool Active
	{
		get;
		set;
	}

	public void SetLevelEvents(List<LevelEvent> events)
	{
		m_inputEvents = events;
	}

	public void Start()
	{
		Active = false;
		m_movementController = gameObject.GetComponent<MovementController>();
		m_entityController = gameObject.GetComponent<EntityController>();
		// Drops input events recorded at zero progress; the i-- rechecks the same index after a
		// removal so the following element is not skipped.
		for (int i = 0; i < m_inputEvents.Count; i++)
		{
			LevelEvent levelEvent = m_inputEvents[i];
			if (levelEvent.Progress == 0f && levelEvent.MetaData.ContainsKey("IE"))
			{
				m_inputEvents.RemoveAt(i);
				i--;
			}
		}

		m_mainPlayerMovementController = Singleton<LevelManager>.Instance.MainPlayer.GetComponent<MovementController>();
		m_mainPlayerStatTracker = Singleton<LevelManager>.Instance.MainPlayer.GetComponent<GameplayStatTracker>();
		m_speedModel = gameObject.GetComponent<SpeedModel>();
		m_rulesMixin = gameObject.GetComponent<RulesHandle>().RulesMixin;
		m_levelEventTracker = gameObject.GetComponent<LevelEventTracker>();
		iTween.FadeUpdate(gameObject, 0f, 0.01f);
		// Reading the delegate fields by reflection captures only the handlers subscribed to them
		// at this moment; handlers added later are not in m_eventMappings.
		Type type = m_entityController.GetType();
		FieldInfo field = type.GetField("OnTapForAction");
		m_eventMappings.Add("OTFA", (EntityController.EntityEventHandler)field.GetValue(m_entityController));
		field = type.GetField("OnReleaseForAction");
		m_eventMappings.Add("ORFA", (EntityController.EntityEventHandler)field.GetValue(m_entityController));
		m_ghostRenderer = gameObject.GetComponentInChildren<SkinnedMeshRenderer>();
		// Every material gets the ghost shader at alpha 0, so the ghost starts invisible until
		// ProcessGhostTransparency raises the alpha.
		Material[] materials = m_ghostRenderer.materials;
		foreach (Material material in materials)
		{
			material.shader = Shader.Find("GARLETOR/Ghost");
			material.SetColor("_Color", m_ghostColor);
		}
		m_ghostRenderer.castShadows = false;
		m_ghostRenderer.receiveShadows = false;
	}

	public void OnDisable()
	{
	}

	public void OnDestroy()
	{
	}

	public void Update()
	{
		if (Active)
		{
			// Applies every event whose Progress the ghost has reached, oldest first; a start
			// event that is not yet due stops the loop and stays at the head, holding back all
			// later events.
			while (m_inputEvents.Count > 0)
			{
				LevelEvent levelEvent = m_inputEvents[0];
				if (!(levelEvent.Progress <= m_movementController.TotalDistanceTravelled))
				{
					break;
				}
				if (levelEvent.MetaData.ContainsKey("SET"))
				{
					if (!ProcessStartEvent(levelEvent))
					{
						break;
					}
					m_inputEvents.RemoveAt(0);
				}
				else
				{
					ProcessInputEvent(levelEvent);
					m_inputEvents.RemoveAt(0);
				}
			}
			// Resumes paused movement once the main player's time score reaches the set time, and
			// resets that score to exactly the set time.
			if (!m_movementController.enabled && m_renableMovementTime <= m_mainPlayerStatTracker.GetTimeScore())
			{
				m_movementController.EnableMovementController();
				m_mainPlayerStatTracker.ResetTimeScore(m_renableMovementTime);
			}
			ProcessGhostTransparency();
		}
	}

	/// <summary>
	/// Fires the start only when the main player's time score would reach the recorded SET time
	/// within this frame; for example, a score of 2.98 plus a deltaTime of 0.033 gives 3.013
	/// against 3.0, so it fires and the score is reset to 3.0. Otherwise it returns false and
	/// Update retries next frame. The re-recorded event stores the score from before the reset.
	/// </summary>
	private bool ProcessStartEvent(LevelEvent le)
	{
		GameplayStatTracker statTracker = Singleton<LevelManager>.Instance.MainPlayer.GetComponent<GameplayStatTracker>();
		float timeScore = statTracker.GetTimeScore();
		float startTime = Convert.ToSingle(le.MetaData["SET"]);
		if (timeScore + Time.deltaTime >= startTime)
		{
			m_mainPlayerStatTracker.ResetTimeScore(startTime);
			m_entityController.OnEvent(m_entityController.OnTapForStart, null);
			Dictionary<string, object> metaData = new Dictionary<string, object>();
			metaData.Add("SET", timeScore);
			m_levelEventTracker.AddLevelEvent("ghost_start_" + Time.frameCount, m_movementController.TotalDistanceTravelled, metaData);
			return true;
		}
		return false;
	}

	/// <summary>
	/// Snaps the ghost to the recorded state before replaying the input: SMCS gives the speed, CSP
	/// and Progress give the position, and CT, when present, resets the main player's time score.
	/// IE names the handler in m_eventMappings; a code not added in Start throws
	/// KeyNotFoundException.
	/// </summary>
	private void ProcessInputEvent(LevelEvent le)
	{
		float speed = Convert.ToSingle(le.MetaData["SMCS"]);
		m_speedModel.ForceImmediateExplicitSpeed(speed);
		float splinePercentage = Convert.ToSingle(le.MetaData["CSP"]);
		m_movementController.SetProgress(le.Progress, splinePercentage);
		Vector3 position = iTween.PointOnPath(m_movementController.SplinePath.m_controlPoints, splinePercentage);
		gameObject.transform.position = position;
		if (le.MetaData["CT"] != null)
		{
			m_mainPlayerStatTracker.ResetTimeScore(Convert.ToSingle(le.MetaData["CT"]));
		}
		string key = Convert.ToString(le.MetaData["IE"]);
		EntityController.EntityEventHandler entityEventHandler = m_eventMappings[key];
		entityEventHandler(null);
		// The event is recorded again with the values after the replay, keyed by its ID and the
		// frame number.
		Dictionary<string, object> metaData = new Dictionary<string, object>();
		metaData.Add("IE", le.MetaData["IE"]);
		metaData.Add("SMCS", m_speedModel.GetCurrentSpeed());
		metaData.Add("CT", m_mainPlayerStatTracker.GetTimeScore());
		m_levelEventTracker.AddLevelEvent(le.ID + "_" + Time.frameCount, m_movementController.TotalDistanceTravelled, metaData);
	}

	private void ProcessGhostTransparency()
	{
		float mainPlayerDistance = m_mainPlayerMovementController.TotalDistanceTravelled;
		float ghostDistance = m_movementController.TotalDistanceTravelled;
		// Positive when the ghost leads the main player, negative when it trails.
		float distanceAhead = ghostDistance - mainPlayerDistance;
		float speedDifference = m_mainPlayerMovementController.SpeedModel.GetCurrentSpeed() - m_movementController.SpeedModel.GetCurrentSpeed();
		bool finishing = m_rulesMixin.HasStatusWithTag("finishingRace");
		// The finishingRace status forces the ghost visible at maximum alpha. Otherwise it shows
		// when clearly ahead, far behind, or when the speeds differ enough to be passing, and
		// stays hidden when close or not far behind.
		bool visible = finishing;
		if (distanceAhead > MIN_DIST_GHOST_VISIBLE)
		{
			visible = true;
		}
		else if (distanceAhead < -MIN_DIST_GHOST_VISIBLE_BEHIND)
		{
			visible = true;
		}
		else if (Mathf.Abs(speedDifference) > PASSING_SPEED_DIFF)
		{
			visible = true;
		}
		float alpha = 0f;
		if (visible)
		{
			if (finishing)
			{
				alpha = MAX_GHOST_ALPHA;
			}
			else
			{
				// With the defaults, 2.75 ahead gives (2.75 - 0.5) / (5 - 0.5) = 0.5; 12 behind
				// gives 2.56, clamped to 0.75; a speed-only pass within 0.5 gives 0 or less,
				// raised to 0.1.
				alpha = Mathf.Clamp((Mathf.Abs(distanceAhead) - MIN_DIST_GHOST_VISIBLE) / (MAX_DIST_GHOST_OPAQUE - MIN_DIST_GHOST_VISIBLE), MIN_GHOST_ALPHA, MAX_GHOST_ALPHA);
			}
			m_ghostColor.a = alpha;
		}
		else
		{
			m_ghostColor.a = 0f;
		}
		foreach (Material material in m_ghostRenderer.materials)
		{
			material.SetColor("_Color", m_ghostColor);
		}
	}

	public void DisableGhostMovement()
	{
		m_movementController.DisableMovementController();
	}

	/// <summary>
	/// Accepts only a time later than the main player's current time score; otherwise it logs an
	/// error and leaves the stored time unchanged.
	/// </summary>
	public void ReneableGhostMovementAtTime(float time)
	{
		if (time <= m_mainPlayerStatTracker.GetTimeScore())
		{
			Debug.LogError("No point in setting behavior on ghost at a time in the past");
		}
		else
		{
			m_renableMovementTime = time;
		}
	}
}
