using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Marks a class as a movement mode of CommonMovementController.
/// </summary>
[AttributeUsage(AttributeTargets.Class)]
public class MovementBehaviourAttribute : Attribute
{
}

/// <summary>
/// One movement mode: entered, updated and asked for the frame's velocity and heading by its
/// controller; a finished mode hands back to the one that was running before it.
/// </summary>
public class MovementBehaviour
{
	protected CommonMovementController m_controller;
	private bool m_finished;

	public bool IsFinished
	{
		get { return m_finished; }
	}

	public virtual void OnEnterBehaviour(CommonMovementController controller)
	{
		m_controller = controller;
		m_finished = false;
	}

	public virtual void UpdateBehaviour()
	{
	}

	public virtual void CalculateVelocityAndHeading(ref Vector3 velocity, ref Vector3 heading)
	{
	}

	public virtual void OnExitBehaviour()
	{
	}

	protected void OnBehaviourFinish()
	{
		m_finished = true;
	}
}

/// <summary>
/// Moves an entity through its current movement mode and keeps its place on the track: the scene
/// node and lane it rides, the distance travelled and whether it is on the ground.
/// </summary>
public class CommonMovementController : EntityComponent
{
	public float m_gravity = 9.8f;
	public float m_constantForwardSpeed;

	[HideInInspector]
	public CommonSceneNode m_sceneNode;
	[HideInInspector]
	public int m_currentLaneID;

	protected float m_totalDistanceTravelled;
	protected Vector3 m_originPosition;
	protected Vector3 m_lastPosition;
	protected bool m_isGrounded = true;
	protected MovementBehaviour m_currentMovementBehaviour;

	private MovementBehaviour m_previousMovementBehaviour;
	private Dictionary<Type, MovementBehaviour> m_behaviours = new Dictionary<Type, MovementBehaviour>();
	private SpeedModel m_speedModel;

	public float TotalDistanceTravelled
	{
		get { return m_totalDistanceTravelled; }
	}

	public bool IsGrounded
	{
		get { return m_isGrounded; }
	}

	public SpeedModel SpeedModel
	{
		get { return m_speedModel; }
	}

	public override void Awake()
	{
		base.Awake();
		m_speedModel = GetComponent<SpeedModel>();
	}

	/// <summary>
	/// A finished mode gives way to the one that ran before it.
	/// </summary>
	public virtual void Update()
	{
		if (m_currentMovementBehaviour != null && m_currentMovementBehaviour.IsFinished && m_previousMovementBehaviour != null)
		{
			SwitchTo(m_previousMovementBehaviour);
		}
	}

	/// <summary>
	/// Units per second along the heading: the speed model's speed, else the constant speed.
	/// </summary>
	public static float GetForwardSpeed(CommonMovementController controller)
	{
		return controller.SpeedModel != null ? controller.SpeedModel.GetCurrentSpeed() : controller.m_constantForwardSpeed;
	}

	public void Move(Vector3 velocity)
	{
		transform.position += velocity * Time.deltaTime;
	}

	/// <summary>
	/// Switches to the mode of type T (one instance per type, kept); asking for the running mode
	/// changes nothing.
	/// </summary>
	public void SetMovementBehaviour<T>() where T : MovementBehaviour, new()
	{
		MovementBehaviour next = GetMovementBehaviour<T>();
		if (next != m_currentMovementBehaviour || next.IsFinished)
		{
			SwitchTo(next);
		}
	}

	public T GetMovementBehaviour<T>() where T : MovementBehaviour, new()
	{
		MovementBehaviour behaviour;
		if (!m_behaviours.TryGetValue(typeof(T), out behaviour))
		{
			behaviour = new T();
			m_behaviours[typeof(T)] = behaviour;
		}
		return (T)behaviour;
	}

	/// <summary>
	/// Called by the scene node the entity was attached to. Tells the entity's listeners, and when
	/// the node is the last one placed on its layer, has the level place the next.
	/// </summary>
	public void SceneNodeSet()
	{
		Hashtable data = new Hashtable();
		data["sceneNode"] = m_sceneNode;
		m_entityController.OnEvent(m_entityController.OnChangeSceneNode, data);
		if (m_sceneNode != null && m_sceneNode.m_next == null && Singleton<LevelManager>.Exists)
		{
			Singleton<LevelManager>.Instance.ActivateNextNode(m_sceneNode.m_layer);
		}
	}

	public void EnableMovementController()
	{
		enabled = true;
	}

	public void DisableMovementController()
	{
		enabled = false;
	}

	private void SwitchTo(MovementBehaviour next)
	{
		MovementBehaviour previous = m_currentMovementBehaviour;
		if (previous != null)
		{
			previous.OnExitBehaviour();
		}
		m_previousMovementBehaviour = previous != next ? previous : m_previousMovementBehaviour;
		m_currentMovementBehaviour = next;
		next.OnEnterBehaviour(this);
	}
}

/// <summary>
/// The racer's forward speed in units per second: while the racer is racing (rules tag "active" past
/// the start sequence, time not paused) it accelerates to its top speed, set between the slowest and fastest top speed
/// by m_speedBlend (the gear's 0..1 top speed stat); penalties and boosts adjust it.
/// </summary>
public class SpeedModel : MonoBehaviour
{
	public float m_minTopSpeed = 20f;
	public float m_maxTopSpeed = 30f;
	public float m_acceleration = 5f;

	[HideInInspector]
	public float m_speedBlend;

	/// <summary>
	/// Scales the acceleration while an action curve (jump, turn) is running; 1 outside them.
	/// </summary>
	[HideInInspector]
	public float CurveAccelerationModifier = 1f;

	private float m_currentSpeed;
	private float m_curveTime;
	private RulesHandle m_rulesHandle;

	public float TopSpeed
	{
		get { return Mathf.Lerp(m_minTopSpeed, m_maxTopSpeed, m_speedBlend); }
	}

	public float GetCurrentSpeed()
	{
		return m_currentSpeed;
	}

	/// <summary>
	/// Adds delta × factor to the speed (a penalty is negative), never below 0.
	/// </summary>
	public void ApplySpeedAdjustment(float delta, float factor)
	{
		m_currentSpeed = Mathf.Max(0f, m_currentSpeed + delta * factor);
	}

	public void ForceImmediateExplicitSpeed(float speed)
	{
		m_currentSpeed = speed;
	}

	/// <summary>
	/// Counts the time spent in an action curve this frame, so this frame accelerates by
	/// CurveAccelerationModifier.
	/// </summary>
	public void UpdateCurveTime(float deltaTime)
	{
		m_curveTime += deltaTime;
	}

	public void Start()
	{
		m_rulesHandle = GetComponent<RulesHandle>();
	}

	public void Update()
	{
		if (m_rulesHandle != null && m_rulesHandle.RulesMixin.HasStatusWithTag("active") && !m_rulesHandle.RulesMixin.HasStatusWithTag("inStartSequence") && !m_rulesHandle.RulesMixin.HasStatusWithTag("pause_time"))
		{
			float acceleration = m_acceleration * (m_curveTime > 0f ? CurveAccelerationModifier : 1f);
			m_currentSpeed = Mathf.MoveTowards(m_currentSpeed, TopSpeed, acceleration * Time.deltaTime);
		}
		m_curveTime = 0f;
	}
}
