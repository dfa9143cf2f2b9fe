/*
 * Turns Unity trigger callbacks on this object into collision reports. Each of the enter, stay and
 * exit handlers ignores other triggers and builds a fresh CollisionMessageData naming this object,
 * the other object and the phase. It passes that record first to the sibling EntityController,
 * wrapped in a Hashtable under the collision key, and then to the optional receiver object through
 * SendMessage. Start caches the controller so the handlers can find it.
 */
using System.Collections;
using UnityEngine;


public class CollisionMessenger : MonoBehaviour
{
	public 		GameObject					m_messageReceiver;
	private		EntityController			m_entityController;
	
	/// <summary>
	/// Record passed to both listeners. The message string tells the phase, and the same instance
	/// goes to the controller and to the receiver.
	/// </summary>
	public class CollisionMessageData
	{
		public GameObject collider;
		public GameObject messenger;
		public string message;
		public Vector3 collisionPoint;
	}
	
	public void Start () 
	{
		// Stays null when the object has no EntityController, and then only the receiver is
		// notified.
		m_entityController = GetComponent<EntityController>();
	}
		
	public void OnTriggerEnter(Collider collider) 
	{
		// Only contacts with solid colliders are reported; trigger-to-trigger overlaps are dropped
		// before anything is built.
		if (collider.isTrigger)
		{
			return;
		}
		
		CollisionMessageData collisionMessage 	= new CollisionMessageData();
		collisionMessage.messenger 				= gameObject;
		collisionMessage.message 				= "OnCollisionEnter";
		collisionMessage.collider 				= collider.gameObject;

		if (m_entityController != null)
		{
			Hashtable data								= new Hashtable();
			data[EntityEventData.ENTITY_DATA_COLLISION_MESSAGE] = collisionMessage;
			m_entityController.OnEnterCollision(data);
		}

		if (m_messageReceiver != null)
		{
			// DontRequireReceiver means nothing is raised if the receiver has no CollisionMessage
			// method.
			m_messageReceiver.SendMessage("CollisionMessage", collisionMessage, SendMessageOptions.DontRequireReceiver);
		}
	}
	
	public void OnTriggerStay(Collider collider) 
	{
		if (collider.isTrigger)
		{
			return;
		}
		
		CollisionMessageData collisionMessage 	= new CollisionMessageData();
		collisionMessage.messenger 				= gameObject;
		collisionMessage.message 				= "OnCollisionStay";
		collisionMessage.collider 				= collider.gameObject;

		if (m_entityController != null)
		{
			Hashtable data								= new Hashtable();
			data[EntityEventData.ENTITY_DATA_COLLISION_MESSAGE] = collisionMessage;
			m_entityController.OnStayCollision(data);
		}

		if (m_messageReceiver != null)
		{
			m_messageReceiver.SendMessage("CollisionMessage", collisionMessage, SendMessageOptions.DontRequireReceiver);
		}
	}
	
	public void OnTriggerExit(Collider collider)
	{
		if (collider.isTrigger)
		{
			return;
		}
		
		CollisionMessageData collisionMessage	= new CollisionMessageData();
		collisionMessage.messenger 				= gameObject;
		collisionMessage.message 				= "OnCollisionExit";
		collisionMessage.collider 				= collider.gameObject;

		if (m_entityController != null)
		{
			Hashtable data								= new Hashtable();
			data[EntityEventData.ENTITY_DATA_COLLISION_MESSAGE] = collisionMessage;
			m_entityController.OnExitCollision(data);
		}

		if (m_messageReceiver != null)
		{
			m_messageReceiver.SendMessage("CollisionMessage", collisionMessage, SendMessageOptions.DontRequireReceiver);
		}
	}
}
