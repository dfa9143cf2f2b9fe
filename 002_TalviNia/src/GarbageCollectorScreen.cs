/*
 * Unloads every asset on Start and then, after unloading ends, loads the scene named in the
 * session data's garbage-collector setup.
 */
using UnityEngine;

public class GarbageCollectorScreen : ScreenContext
{
    bool transitioning = false;

    public override void Start() 
    {
        base.Start();
        
		Singleton<AssetManager>.Instance.UnloadAll();
    }

    public void Update()
    {
		// The `transitioning` flag makes sure the load is requested only once, even though
		// `Update` keeps running until the scene changes.
		if(!transitioning && !Singleton<AssetManager>.Instance.IsUnloadingAssets())
        {
            UnityEngine.Application.LoadLevel(m_gameManager.SessionData.garbageCollectorSceneSetup.sceneName);
			transitioning = true;
        }
    }
}
