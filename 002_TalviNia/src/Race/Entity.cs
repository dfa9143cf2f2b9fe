using System.Collections;
using UnityEngine;

/// <summary>
/// Hashtable keys of entity event data.
/// </summary>
public static class EntityEventData
{
	public const string ENTITY_DATA_COLLISION_MESSAGE = "ENTITY_DATA_COLLISION_MESSAGE";
	public const string ENTITY_DATA_KILLER = "ENTITY_DATA_KILLER";
}

/// <summary>
/// The event hub of an entity: its life cycle (initialize once, reuse on every spawn, recycle), the
/// player's inputs and the level and combat events. The handlers are plain public delegate fields,
/// each starting empty, so they can be invoked directly and read by reflection (GhostController).
/// </summary>
public class EntityController : MonoBehaviour
{
	public delegate void EntityEventHandler(Hashtable data);

	public EntityEventHandler OnInitialize = delegate {};
	public EntityEventHandler OnReuse = delegate {};
	public EntityEventHandler OnRecycle = delegate {};

	public EntityEventHandler OnTapForAction = delegate {};
	public EntityEventHandler OnTapForActionLeft = delegate {};
	public EntityEventHandler OnTapForActionRight = delegate {};
	public EntityEventHandler OnReleaseForAction = delegate {};
	public EntityEventHandler OnStartLevel = delegate {};
	public EntityEventHandler OnTapForStart = delegate {};
	public EntityEventHandler OnLanding = delegate {};
	public EntityEventHandler OnPlayerSpawned = delegate {};
	public EntityEventHandler OnChangeSceneNode = delegate {};
	public EntityEventHandler OnEquipmentLoad = delegate {};
	public EntityEventHandler OnEnterCollision = delegate {};
	public EntityEventHandler OnStayCollision = delegate {};
	public EntityEventHandler OnExitCollision = delegate {};
	public EntityEventHandler OnDeath = delegate {};
	public EntityEventHandler OnLevelUp = delegate {};
	public EntityEventHandler OnExpEarned = delegate {};

	private bool m_initialized;

	public void OnEvent(EntityEventHandler handler, Hashtable data)
	{
		if (handler != null)
		{
			handler(data);
		}
	}

	/// <summary>
	/// Brings the entity up for its (new) definition: initialize the first time, then reuse.
	/// </summary>
	public void Spawn(Hashtable data)
	{
		if (!m_initialized)
		{
			m_initialized = true;
			OnInitialize(data);
		}
		OnReuse(data);
	}

	public void OnDestroy()
	{
		if (m_initialized)
		{
			OnRecycle(null);
		}
	}
}

/// <summary>
/// A part of an entity that hears its entity's initialize, reuse and recycle events, with the
/// entity's controller and rules definition at hand.
/// </summary>
public class EntityComponent : MonoBehaviour
{
	protected EntityController m_entityController;
	protected Rules.Object m_objectDefinition;

	public virtual void Awake()
	{
		m_entityController = GetComponent<EntityController>();
		if (m_entityController != null)
		{
			m_entityController.OnInitialize += OnEntityInitialize;
			m_entityController.OnReuse += OnEntityReuse;
			m_entityController.OnRecycle += entityEvent_OnRecycle;
		}
	}

	protected virtual void entityEvent_OnInitialize(Hashtable data)
	{
	}

	protected virtual void entityEvent_OnReuse(Hashtable data)
	{
	}

	protected virtual void entityEvent_OnRecycle(Hashtable data)
	{
	}

	private void OnEntityInitialize(Hashtable data)
	{
		m_objectDefinition = GetComponent<ObjectDescription>().ObjectDefinitionReference;
		entityEvent_OnInitialize(data);
	}

	private void OnEntityReuse(Hashtable data)
	{
		m_objectDefinition = GetComponent<ObjectDescription>().ObjectDefinitionReference;
		entityEvent_OnReuse(data);
	}
}

/// <summary>
/// Ties a spawned object to its rules definition, its creator and its allegiance. Giving it a
/// definition spawns the entity (its EntityController's initialize and reuse events).
/// </summary>
public class ObjectDescription : MonoBehaviour
{
	public GameObject Creator;
	public uint Allegiance;

	private Rules.Object m_objectDefinition;

	public Rules.Object ObjectDefinitionReference
	{
		get { return m_objectDefinition; }
		set
		{
			m_objectDefinition = value;
			EntityController entity = GetComponent<EntityController>();
			if (entity != null && value != null)
			{
				entity.Spawn(null);
			}
		}
	}
}

/// <summary>
/// Knows the character's model (the object that tilts and animates) and finds its bones by name.
/// </summary>
public class CharacterManager : MonoBehaviour
{
	public GameObject Model;

	/// <summary>
	/// The placeholder skin gets one plain material when the prefab gives it none, as the shader
	/// and fade code expect a material on it.
	/// </summary>
	public void Awake()
	{
		SkinnedMeshRenderer skin = Model != null ? Model.GetComponentInChildren<SkinnedMeshRenderer>() : null;
		if (skin != null && skin.sharedMaterials.Length == 0)
		{
			skin.sharedMaterials = new Material[] { new Material(Shader.Find("GARLETOR/OutlineToonFog")) { name = "ski_cloth_mat" } };
		}
	}

	public GameObject FindBoneGameObject(string boneName)
	{
		return Utilities.GameObjectHelpers.FindChildWithName(Model != null ? Model : gameObject, boneName);
	}
}

/// <summary>
/// Marks the player's own racer and turns the touches into its entity's input events: before the
/// start (rules tag "inStartSequence") a touch is the start tap; afterwards a touch is the action
/// tap (also left or right by screen half) and lifting the finger is the release.
/// </summary>
public class GameplayInputHandler : MonoBehaviour
{
	private EntityController m_entityController;
	private RulesHandle m_rulesHandle;
	private bool m_pressed;

	public void Start()
	{
		m_entityController = GetComponent<EntityController>();
		m_rulesHandle = GetComponent<RulesHandle>();
	}

	public void Update()
	{
		bool pressed = Input.touchCount > 0;
		if (pressed == m_pressed)
		{
			return;
		}
		m_pressed = pressed;
		if (!pressed)
		{
			m_entityController.OnEvent(m_entityController.OnReleaseForAction, null);
		}
		else if (m_rulesHandle.RulesMixin.HasStatusWithTag("inStartSequence"))
		{
			m_entityController.OnEvent(m_entityController.OnTapForStart, null);
		}
		else
		{
			m_entityController.OnEvent(m_entityController.OnTapForAction, null);
			bool left = Input.GetTouch(0).position.x < Screen.width * 0.5f;
			m_entityController.OnEvent(left ? m_entityController.OnTapForActionLeft : m_entityController.OnTapForActionRight, null);
		}
	}
}
