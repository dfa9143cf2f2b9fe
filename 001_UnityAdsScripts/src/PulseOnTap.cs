/*
 * Each frame, reads a new left-click or first-touch start, casts a ray from the camera through
 * that screen point, and pulses the targets only if the first collider hit belongs to this object.
 */
using UnityEngine;
 
namespace Unity.Ads.Scripts
{
    public class PulseOnTap : MonoBehaviour {
 
        public PulseTargets pulseTargets;
 
        public void Update()
        {
            var tapPosition = new Vector3();
            var hasTap = IsMobile() ? GetTapsMobile(ref tapPosition) : GetTapsDesktop(ref tapPosition);
            if (!hasTap)
                return;
 
            var cloudCamera = GameObject.Find("UnityCloudCamera");
            // A GameObject named UnityCloudCamera takes precedence over Camera.main whenever one
            // exists in the scene.
            var activeCamera = cloudCamera != null ? cloudCamera.GetComponent<Camera>() : Camera.main;
 
            var ray = activeCamera.ScreenPointToRay(tapPosition);
            RaycastHit hit;
            if (Physics.Raycast(ray, out hit, float.MaxValue))
            {
                // Only the nearest hit counts, so any collider in front of this one blocks the
                // tap.
                if (hit.collider == gameObject.GetComponent<Collider>())
                {
                    pulseTargets.Pulse();
                }
            }
        }
 
        private static bool IsMobile() {
            // The editor always uses mouse input, whatever the build target.
            if (Application.isEditor)
                return false;
            else
                return Application.platform == RuntimePlatform.IPhonePlayer ||
                    Application.platform == RuntimePlatform.Android;
        }
 
        private bool GetTapsDesktop(ref Vector3 position)
        {
            if(Input.GetMouseButtonDown(0))
            {
                position = Input.mousePosition;
                return true;
            }
            return false;
        }
 
        private bool GetTapsMobile(ref Vector3 position) {
            if (Input.touchCount > 0) {
                // Only touches[0] is read, so a second finger landing while the first is held is
                // not seen as a tap.
                TouchPhase phase = Input.touches[0].phase;
                if (phase == TouchPhase.Began) {
                    position = Input.touches[0].position;
                    return true;
                }
            }
            return false;
        }
    }
}
