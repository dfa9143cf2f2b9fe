/*
 * Default receiver from ScriptEventReceiver.Get; each event only writes its own name to the Unity
 * console.
 */
using Unity.Ads.Scripts;
using UnityEngine;

namespace Unity.Ads.Authoring
{
    public class LoggingScriptEventReceiver : IScriptEventReceiver
    {
        public void OpenTargetURL()
        {
            Debug.Log("OpenTargetURL");
        }

        public void CloseInterstitial()
        {
            Debug.Log("CloseInterstitial");
        }
    }
}
