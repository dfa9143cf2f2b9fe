using UnityEngine;

/// <summary>
/// Simple script that changes the camera's viewport rectangle based on the transforms of the specified points.
/// It also changes the orthographic size of the camera in unison.
/// </summary>

[ExecuteInEditMode]
[RequireComponent(typeof(Camera))]
[AddComponentMenu("NGUI/UI/Viewport Camera")]
public class UIViewport : MonoBehaviour
{
    public Camera sourceCamera;
    public Transform topLeft;
    public Transform bottomRight;
    public float fullSize = 1f;

    Camera mCam;

    void Start()
    {
        mCam = camera;
        if (sourceCamera == null) sourceCamera = Camera.main;
    }

    void LateUpdate()
    {
        if (topLeft != null && bottomRight != null)
        {
            var p0 = sourceCamera.WorldToScreenPoint(topLeft.position);
            var p1 = sourceCamera.WorldToScreenPoint(bottomRight.position);

            // Screen y grows upward, so bottom-right gives the rect's y. With a 1000x500 screen,
            // p0=(100,400) and p1=(600,100) give the rect (0.1, 0.2, 0.5, 0.6).
            var rect = new Rect(p0.x / Screen.width, p1.y / Screen.height,
                (p1.x - p0.x) / Screen.width, (p0.y - p1.y) / Screen.height);
            // Size scales with the viewport's height share: a viewport 0.6 tall gets 0.6 *
            // fullSize.
            var size = fullSize * rect.height;

            // Assign only on change.
            if (rect != mCam.rect) mCam.rect = rect;
            if (mCam.orthographicSize != size) mCam.orthographicSize = size;
        }
    }
}
