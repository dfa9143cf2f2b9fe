using UnityEngine;

/// <summary>
/// The PlatformCollider is an intermediate class between the SceneNode and the character.
/// It is required to add a trigger to the player that is attached to a RigidBody (Zero Gravity).
/// </summary>
public class PlatformCollider : MonoBehaviour
{
    private CommonSceneNode m_sceneNode;
  
    public void Start()
    {
      // Looks from the hierarchy root, so the collider may sit anywhere under the node's prefab.
      m_sceneNode = transform.root.GetComponentInChildren<CommonSceneNode>();
    }
  
    /// <summary>
    /// Does nothing if no scene node was found in Start or other is null.
    /// </summary>
    public void OnCharacterLand(UnityEngine.GameObject other)
    {
      if (m_sceneNode != null && other != null)
      {
          m_sceneNode.OnCharacterLand(this, other);
      }
    }
}
