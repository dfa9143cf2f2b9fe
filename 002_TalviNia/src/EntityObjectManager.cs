/*
 * Creates and destroys entity game objects for rule object definitions. Reuse instantiates a fresh
 * copy of the ObjectTemplate asset, links it to its definition, records it both in a
 * per-definition list and in the active list, and returns it. Recycle removes both records and
 * destroys the object.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Rules;

public class EntityObjectManager : Singleton<EntityObjectManager>
{
	public class EntityInstance
	{
		public		bool			available		= true;
		public		float			cooldownTimer;
		public		GameObject		worldObject;
	}
	
	private const	float			COOLDOWN_TIME				= 1.0f;

	/// <summary>
	/// Per definition, every instance created and not yet recycled.
	/// </summary>
	private Dictionary<Rules.Object, List<EntityInstance>>	m_objectInstances			= new Dictionary<Rules.Object, List<EntityInstance>>();
	/// <summary>
	/// Objects handed out by Reuse and not yet recycled. The property returns this list itself, so
	/// callers share it.
	/// </summary>
	private List<GameObject>				m_activeObjectInstances	= new List<GameObject>();
	
	public List<GameObject> ActiveObjectInstances
	{
		get { return m_activeObjectInstances; }
	}

	public void Initialize()
	{
	}
	
	public void Update()
	{
	}
	
	public GameObject Reuse(Rules.Object objectDefinition, Hashtable onReuseData = null)
	{
		// A new object is made on every call.
		GameObject instance	= CreateWorldObjectInstance(objectDefinition).worldObject;
		
		m_activeObjectInstances.Add(instance);
		
		return instance;
	}

	public void Recycle(GameObject instance)
	{
		// The instance is destroyed and its entry dropped from its definition's list.
		m_activeObjectInstances.Remove(instance);
		// The instance must carry an ObjectDescription with its definition set, as
		// CreateWorldObjectInstance does.
		Rules.Object objectDefinition = instance.GetComponent<ObjectDescription>().ObjectDefinitionReference;
		EntityInstance entityInstance = GetWorldObjectInstance(objectDefinition, instance);
		if (entityInstance != null)
		{
			// Objects not made by this manager have no entry here, but they are still removed from
			// the active list and destroyed.
			m_objectInstances[objectDefinition].Remove(entityInstance);
		}
		UnityEngine.Object.Destroy(instance);
	}
	
	private EntityInstance CreateWorldObjectInstance(Rules.Object objectDefinition)
	{
		EntityInstance entityInstance	= null;
		
		// The list for a definition is created on first use.
		if(!m_objectInstances.ContainsKey(objectDefinition))
		{
			m_objectInstances.Add(objectDefinition, new List<EntityInstance>());
		}

		GameObject objectTemplate = Singleton<AssetManager>.Instance.GetAsset("ObjectTemplate") as GameObject;
		// Spawned at the world origin with no rotation, then named after the definition.
		GameObject newTempObject  = UnityEngine.Object.Instantiate(objectTemplate, Vector3.zero, Quaternion.identity) as GameObject;
		newTempObject.name        = objectDefinition.name;
		
		ObjectDescription description 	= newTempObject.GetComponent<ObjectDescription>();
		description.ObjectDefinitionReference = objectDefinition;
		entityInstance					= new EntityInstance();
		entityInstance.available		= true;
		entityInstance.worldObject	 	= newTempObject;
		
		m_objectInstances[objectDefinition].Add(entityInstance);
		return entityInstance;
	}
	
	private EntityInstance GetAvailableWorldObjectInstance(Rules.Object objectDefinition)
	{
		EntityInstance entityInstance = null;
		
 		if(m_objectInstances.ContainsKey(objectDefinition))
 		{
			List<EntityInstance> worldObjectList = m_objectInstances[objectDefinition];
			
			foreach(EntityInstance instance in worldObjectList)
			{
				// Returns the first entry flagged available, or null if there is none.
				if(instance.available)
				{
					entityInstance = instance;
					break;
				}
			}
 		}			
		
		return entityInstance;
	}
	
	private EntityInstance GetWorldObjectInstance(Rules.Object objectDefinition, GameObject instance)
	{
		EntityInstance entityInstance = null;
		
		if(m_objectInstances.ContainsKey(objectDefinition))
		{
			List<EntityInstance> worldObjectList = m_objectInstances[objectDefinition];
			
			foreach(EntityInstance tempInstance in worldObjectList)
			{
				// Matches by reference. Returns null if the definition has no list or the object
				// is not in it.
				if(tempInstance.worldObject == instance)
				{
					entityInstance = tempInstance;
					break;
				}
			}
		}			
		
		return entityInstance;
	}
}
