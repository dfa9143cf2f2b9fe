/*
 * Builds and drives the objects that display an ad over the game. The constructor creates an
 * overlay camera plus the static and scene ad components under the configured game object.
 * ShowInterstitial picks the creative for the current orientation and hands it to the component
 * for the ad's kind. Clicks come back through the OnInterstitial handlers. These hide a visible
 * static ad and raise onHideInterstitial as Clicked or Closed.
 */
using System;
using UnityEngine;

namespace Unity.Ads
{
    internal sealed class InterstitialController
    {
        public Action<InterstitialEventType> onHideInterstitial;

        private readonly Transform m_ParentTransform;
        private Camera m_Camera;
        private InterstitialStatic m_InterstitialStatic;
        private InterstitialScene m_InterstitialScene;

        /// <summary>
        /// The overlay uses layer 31 alone; 1 &lt;&lt; 31 sets only the top bit, which is
        /// int.MinValue as a signed int.
        /// </summary>
        private const float kUnityCloudCameraDepth = float.MaxValue;
        private const float kUnityCloudCameraSize = 0.5f;
        private const float kUnityCloudCameraNear = -1.0f;
        private const float kUnityCloudCameraFar = 1.0f;
        private const int   kUnityCloudLayer = 31;
        private const int   kUnityCloudLayerMask = 1 << kUnityCloudLayer;

        public InterstitialController(ConfigurationAttribute config)
        {
            m_ParentTransform = config.gameObject.transform;

            // The camera must exist first because the static component is initialized with it.
            CreateCamera();
            CreateInterstitialStatic();
            CreateInterstitialScene();
        }

        /// <summary>
        /// Throws UnavailableCreativeException before changing anything when no creative matches
        /// the orientation. Other cameras lose layer 31 before the kind is checked. A static ad
        /// must exist and not already be showing, while a scene ad is shown without such checks.
        /// </summary>
        public void ShowInterstitial(InterstitialData interstitialData)
        {
            var creative = interstitialData.GetCreative(Screen.orientation, Input.deviceOrientation);
            if (creative == null)
            {
                var message = string.Format("No creative for display class: {0}, current display orientation: {1}", DisplayUtil.displayClass, Screen.orientation);
                throw new UnavailableCreativeException(message);
            }

            SetOtherCullingMasks();

            switch (interstitialData.kind)
            {
                default:
                    return;
                case InterstitialKind.Static:
                    if (m_InterstitialStatic == null)
                    {
                        throw new InvalidOperationException("InterstitialStatic not created");
                    }

                    if (m_InterstitialStatic.visible)
                    {
                        throw new InvalidOperationException("InterstitialStatic already shown");
                    }

                    m_InterstitialStatic.Show(creative);
                    break;
                case InterstitialKind.Scene:
                    m_InterstitialScene.Show(creative);
                    break;
            }
        }

        /// <summary>
        /// Reports only the static ad; a showing scene ad leaves this false.
        /// </summary>
        public bool interstitialVisible
        {
            get
            {
                var isVisible = m_InterstitialStatic != null && m_InterstitialStatic.visible;
                return isVisible;
            }
        }

        private void HideInterstitial(InterstitialEventType eventType)
        {
            // A static ad that is still visible is hidden first; the hide event is raised either
            // way, once.
            if (m_InterstitialStatic != null && m_InterstitialStatic.visible)
            {
                m_InterstitialStatic.Hide();
            }

            if (onHideInterstitial != null)
            {
                onHideInterstitial(eventType);
            }
        }

        /// <summary>
        /// Clearing only depth draws the ad over the game's image, and the maximum depth makes this
        /// camera render last. Orthographic size 0.5 gives a view one unit tall, with clip planes
        /// from -1 to 1 around z = 0. An event mask of 0 stops it sending mouse events to objects.
        /// </summary>
        private void CreateCamera()
        {
            if (m_Camera != null)
            {
                return;
            }

            var cameraGameObject = new GameObject("UnityCloudCamera", typeof(Camera));
            cameraGameObject.transform.parent = m_ParentTransform;
            m_Camera = cameraGameObject.GetComponent<Camera>();
            m_Camera.clearFlags = CameraClearFlags.Depth;
            m_Camera.cullingMask = kUnityCloudLayerMask;
            m_Camera.depth = kUnityCloudCameraDepth;
            m_Camera.orthographic = true;
            m_Camera.orthographicSize = kUnityCloudCameraSize;
            m_Camera.nearClipPlane = kUnityCloudCameraNear;
            m_Camera.farClipPlane = kUnityCloudCameraFar;
            m_Camera.eventMask = 0;
        }

        private void CreateInterstitialStatic()
        {
            if (m_InterstitialStatic != null)
            {
                return;
            }

            m_InterstitialStatic = InterstitialGameObject().AddComponent<InterstitialStatic>();
            m_InterstitialStatic.Initialize(m_Camera, kUnityCloudLayer);
            m_InterstitialStatic.onBodyClicked = OnInterstitialBodyClicked;
            m_InterstitialStatic.onFrameClicked = OnInterstitialFrameClicked;
            m_InterstitialStatic.onCloseClicked = OnInterstitialCloseClicked;
        }

        private void CreateInterstitialScene()
        {
            if (m_InterstitialScene != null)
            {
                return;
            }

            m_InterstitialScene = InterstitialGameObject().AddComponent<InterstitialScene>();
            m_InterstitialScene.onBodyClicked = OnInterstitialBodyClicked;
            m_InterstitialScene.onCloseClicked = OnInterstitialCloseClicked;
        }

        /// <summary>
        /// Reuses the object of any existing InterstitialStatic, including inactive ones that
        /// FindObjectsOfTypeAll returns; otherwise it creates a new child of the parent. The
        /// constructor adds the static component first, so the scene component lands on the same
        /// object.
        /// </summary>
        private GameObject InterstitialGameObject()
        {
            var existingStatics = Resources.FindObjectsOfTypeAll(typeof(InterstitialStatic));
            return existingStatics.Length > 0 ? ((InterstitialStatic)existingStatics[0]).gameObject : new GameObject("UnityCloudInterstitial") { transform = { parent = m_ParentTransform } };
        }

        /// <summary>
        /// Removes layer 31 from every other enabled camera so the ad shows only through the
        /// overlay camera; their other layers are kept.
        /// </summary>
        private void SetOtherCullingMasks()
        {
            foreach (var camera in Camera.allCameras)
            {
                if (camera != m_Camera)
                {
                    camera.cullingMask &= ~kUnityCloudLayerMask;
                }
            }
        }

        private void OnInterstitialBodyClicked()
        {
            HideInterstitial(InterstitialEventType.Clicked);
        }

        /// <summary>
        /// A frame click is reported the same as a body click.
        /// </summary>
        private void OnInterstitialFrameClicked()
        {
            HideInterstitial(InterstitialEventType.Clicked);
        }

        private void OnInterstitialCloseClicked()
        {
            HideInterstitial(InterstitialEventType.Closed);
        }
    }
}
