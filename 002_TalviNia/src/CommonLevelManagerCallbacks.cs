/*
 * Abstract base for a level manager's callbacks. Subclasses spawn and set up the main and non-user
 * players, react to level start, level completion and scene entry and exit, and may register event
 * nodes placed on lane splines. The shared scene-node-change handler switches the gameplay camera
 * to the node's newest camera policy and queues the node's music trigger.
 */
using System.Collections;
using Rules;
using UnityEngine;

public abstract class CommonLevelManagerCallbacks
{
	public delegate void LevelEventHandler();
	
	/// <summary>
	/// Both events start as empty delegates, so they can be raised with no subscribers and without
	/// a null check.
	/// </summary>
	public LevelEventHandler OnLevelStart = delegate {};
	public LevelEventHandler OnLevelComplete = delegate {};
	

	public virtual void RegisterEventNodeCallback(CommonSceneNode.LaneData.EventNodeData eventNodeData, Spline spline) {}
	public abstract void SetupPlayer(PlayerSpawn spawnData, GameObject playerObject);
	public abstract void SetupMainPlayer(PlayerSpawn spawnData, GameObject playerObject);
	public abstract void SetupNonUserPlayer(PlayerSpawn spawnData, GameObject playerObject);
	
	public abstract void levelEvent_OnLevelStart();
	public virtual void levelEvent_OnLevelComplete() {}
	
	
	public abstract GameObject SpawnPlayer(PlayerSpawn playerSpawnData);
	
	protected virtual void entityEvent_OnChangeSceneNode(Hashtable data)
	{
		if (data != null && data.ContainsKey("sceneNode"))
		{
			CommonSceneNode sceneNode = data["sceneNode"] as CommonSceneNode;
			
			if (sceneNode != null && sceneNode.CameraPolicyList != null && sceneNode.CameraPolicyList.Count > 0 &&
				LevelManager.Instance.GameplayCamera != null)
			{
				// Takes the last policy in the list, so a list of three policies uses index 2.
				LevelManager.Instance.GameplayCamera.SwitchToCameraPolicy(sceneNode.CameraPolicyList[sceneNode.CameraPolicyList.Count - 1],LevelManager.Instance.MainPlayer);
			}
			
			if(sceneNode != null && sceneNode.musicTrigger != null)
			{
				Audio.AudioManager.Instance.AddMusicTrigger(sceneNode.musicTrigger);
			}
		}
	}
	
	
	
	public abstract void OnEnterGameScene();	
	public abstract void OnLeaveGameScene();
}
