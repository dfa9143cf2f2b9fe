/*
 * Base component for an on-screen ad: Show registers it as the script event receiver, and script
 * callbacks forward clicks to the assigned actions.
 */
using System;
using Unity.Ads.Scripts;
using UnityEngine;

namespace Unity.Ads
{
    internal abstract class InterstitialBehaviour : MonoBehaviour, IScriptEventReceiver
    {
        public Action onBodyClicked;
        public Action onCloseClicked;
        public Action onFrameClicked;

        public abstract void Hide();

        public virtual void Show(CreativeData creativeData)
        {
            ScriptEventReceiver.Set(this);
        }

        public void OpenTargetURL()
        {
            onBodyClicked();
        }

        public void CloseInterstitial()
        {
            // The ad is hidden before the close action runs.
            Hide();
            onCloseClicked();
        }
    }
}
