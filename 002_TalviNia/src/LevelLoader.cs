/*
 * Sets up the per-level singletons when a level scene starts, and destroys the LevelManager and
 * Scores when the game manager signals a scene transition.
 */
using Rules;
using UnityEngine;

public class LevelLoader : MonoBehaviour
{
	public void Start()
	{
		Singleton<LevelManager>.Create();
		Singleton<LevelManager>.Instance.Initialize(new LevelManagerCallbacks(), "MAIN_PLAYER");
		Singleton<SceneController>.Create();
		Singleton<SceneController>.Instance.Initialize();
		Singleton<Scores>.Create();
		Singleton<Scores>.Instance.Initialize();
		// Subscribes on every level start; the handler unsubscribes when the level is left.
		Singleton<GameManager>.Instance.OnPreTransitionScene += transitionSceneEvent_OnPreTransitionScene;
	}

	private void transitionSceneEvent_OnPreTransitionScene()
	{
		Singleton<GameManager>.Instance.OnPreTransitionScene -= transitionSceneEvent_OnPreTransitionScene;
		Singleton<LevelManager>.Destroy();
		Singleton<Scores>.Destroy();
	}
}
