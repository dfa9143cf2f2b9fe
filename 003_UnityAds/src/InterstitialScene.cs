/*
 * Shows a scene ad by building its asset bundle from cached bytes and additively loading a scene
 * from it, muting the game's audio listeners meanwhile. Hide destroys the ad root, unloads the
 * bundle and re-enables the listeners it muted.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace Unity.Ads
{
    [AddComponentMenu("")]
    internal class InterstitialScene : InterstitialBehaviour
    {
        public override void Show(CreativeData creativeData)
        {
            base.Show(creativeData);

            var sceneCreativeData = (CreativeDataScene)creativeData;

            StartCoroutine(LoadSceneFromAssetBundle(sceneCreativeData.MakeSceneFromAssetBundleAvailable()));

            DisableGameAudioListeners();
        }

        private List<AudioListener> m_DisabledListeners = new List<AudioListener>();

        /// <summary>
        /// Only listeners that are both enabled and active are muted and remembered, so the undo
        /// re-enables just those, not ones the game had turned off.
        /// </summary>
        private void DisableGameAudioListeners()
        {
            var listeners = Resources.FindObjectsOfTypeAll(typeof(AudioListener));
            m_DisabledListeners.Clear();
            foreach (AudioListener a in listeners)
            {
                if (a.gameObject.activeInHierarchy && a.enabled)
                {
                    m_DisabledListeners.Add(a);
                    a.enabled = false;
                }
            }
        }

        private void UndoDisableGameAudioListeners()
        {
            foreach (var a in m_DisabledListeners)
            {
                a.enabled = true;
            }
        }

        private AssetBundle m_AssetBundle;

        /// <summary>
        /// Waits for the bundle to build and keeps it for Hide to unload. It then starts the
        /// additive load of the fixed scene name without waiting on it.
        /// </summary>
        private IEnumerator LoadSceneFromAssetBundle(AssetBundleCreateRequest assetBundleCreateRequest)
        {
            yield return assetBundleCreateRequest;
            m_AssetBundle = assetBundleCreateRequest.assetBundle;
            Application.LoadLevelAdditiveAsync("UnityCloudInterstitialScene");
        }

        public override void Hide()
        {
            // When no ad root is found, nothing is unloaded and audio stays muted.
            var unityCloudAdRoot = GameObject.Find("UnityCloudAdRoot");
            if (unityCloudAdRoot == null)
            {
                return;
            }
            Destroy(unityCloudAdRoot);

            if (m_AssetBundle)
            {
                m_AssetBundle.Unload(true);
            }

            UndoDisableGameAudioListeners();
        }
    }
}
