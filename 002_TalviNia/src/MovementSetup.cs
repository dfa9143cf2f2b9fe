/*
 * Assigns the level's first active gameplay scene node to the controller, then finishes
 * immediately.
 */
using UnityEngine;

[MovementBehaviourAttribute]
public class MovementSetup : MovementBehaviour
{
	public override void OnEnterBehaviour(CommonMovementController controller)
	{
		base.OnEnterBehaviour(controller);

		CommonSceneNode firstNodeInLevel = LevelManager.Instance.GetFirstActiveSceneNode(Rules.PrefabGroupLayer.GAMEPLAY);
		m_controller.m_sceneNode = (SceneNode)firstNodeInLevel;

		OnBehaviourFinish();
	}
}
