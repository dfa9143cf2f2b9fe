/*
 * Drives a Unity camera through a per-frame state machine built on SingleCameraPolicyManager
 * objects. While initializing, it waits for a policy and then snaps to that policy's perfect
 * framing; while playing, it applies the policy's next frame. On a switch to a policy that blends,
 * it interpolates position, rotation and FOV from the previous policy to the new one over
 * blendInTime. Gameplay event cameras form a stack with the newest at index 0. The first event
 * saves the gameplay policy, and the saved policy is rebuilt when the stack empties. The class
 * also publishes the world-space viewport corners each frame and can draw a follow-camera overlay
 * after rendering.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using Rules;

public class CameraController : MonoBehaviour
{
    //  to avoid odd floating point errors 
    const float m_floatZero = .001f;

    //
    // Public values, accurate to current frame
    //
    Vector3 m_topRightViewpoint;
    /// <summary>
    /// World position of the viewport's top-right corner on the near clip plane. Start and the top
    /// of each Update refresh it, so during a frame it reflects the camera pose from the previous
    /// frame.
    /// </summary>
    public Vector3 TopRightViewpoint { get { return m_topRightViewpoint; } }
    Vector3 m_bottomLeftViewpoint;
    public Vector3 BottomLeftViewpoint { get { return m_bottomLeftViewpoint; } }
    
    // This must point to a specifc object so corresponding tools can do their magic
    SingleCameraPolicyManager m_currentCameraPolicy;
    /// <summary>
    /// The manager that was current before the last switch. The blend state plays it as the source
    /// pose, and SwitchToPreviousCameraPolicy reinstates it.
    /// </summary>
    SingleCameraPolicyManager m_previousCameraPolicy;
    /// <summary>
    /// Non-null only while gameplay event cameras are stacked. It holds the gameplay policy to
    /// return to, and SwitchToCameraPolicy replaces it instead of the current policy during that
    /// time.
    /// </summary>
    SingleCameraPolicyManager m_savedGameplayCameraPolicy;
    
    CameraShake m_camShake;
    
    //
    // State
    //

    enum CameraState
    {
        INACTIVE,
        INITIALIZING,
        PLAYING_CAMERA_POLICY,
        BLEND_BETWEEN_CAMERA_POLICY,
        DEBUG_TUNE_CAMERA,
    }
    /// <summary>
    /// Starts in INITIALIZING, and Update stays there until some caller sets a current policy.
    /// </summary>
    CameraState m_eCameraState = CameraState.INITIALIZING;

    public SingleCameraPolicyManager GetCurrentCameraPolicy()
    {
        return m_currentCameraPolicy;
    }

    /// <summary>
    /// Reinstates the previous manager object itself, with whatever state it holds. It does not
    /// change m_previousCameraPolicy or the state machine, so no blend runs.
    /// </summary>
    public void SwitchToPreviousCameraPolicy(GameObject go_Target)
    {
        if(m_previousCameraPolicy != null)
        {
            m_currentCameraPolicy = m_previousCameraPolicy;
        }
    }
    public void SwitchToCameraPolicy(CameraPolicy policy, GameObject go_Target)
    {
        // A new manager is built only when there is none, the policy differs, or the current
        // policy is ANIMATED. Requesting the same non-animated policy again keeps the running
        // manager.
        if (m_currentCameraPolicy == null
            || !m_currentCameraPolicy.CameraPolicy.Equals(policy)
            || m_currentCameraPolicy.CameraPolicy.policyType == CameraPolicyType.ANIMATED)
        {
            // While an event camera is active, the request only replaces the saved gameplay
            // policy. The camera keeps showing the event, and this policy is applied when the
            // event stack empties.
            if(m_savedGameplayCameraPolicy != null)
            {
                m_savedGameplayCameraPolicy = new SingleCameraPolicyManager(policy, camera, go_Target );
            }
            else
            {
                m_previousCameraPolicy = m_currentCameraPolicy;
                m_currentCameraPolicy  = new SingleCameraPolicyManager(policy, camera, go_Target);

                // How the new policy starts depends on its blend mode only while playing. In
                // INITIALIZING the next Update snaps to it, and during a blend the new manager
                // takes over the blend in progress.
                if (m_eCameraState == CameraState.PLAYING_CAMERA_POLICY)
                {
                    // INHERIT copies the old pose into the new manager and stays in the playing
                    // state, so the view continues without a blend.
                    if (m_currentCameraPolicy.CameraPolicy.blendMode == CameraBlendMode.INHERIT)
                    {
                        m_currentCameraPolicy.CurrentCamPos = m_previousCameraPolicy.CurrentCamPos;
                        m_currentCameraPolicy.CurrentCamRot = m_previousCameraPolicy.CurrentCamRot;
                        m_currentCameraPolicy.CurrentFOV = m_previousCameraPolicy.CurrentFOV;
                    }
                    else if (m_currentCameraPolicy.CameraPolicy.blendMode == CameraBlendMode.COPY_FROM_SCENE_CAMERA)
                    {
                        // Looks up the scene camera by GameObject name. When no object or camera
                        // is found, the error is logged and the new manager keeps its own starting
                        // values.
                        GameObject sceneCameraObject = GameObject.Find(m_currentCameraPolicy.CameraPolicy.sceneCamera);
                        Camera cam = (sceneCameraObject != null ? sceneCameraObject.camera : null);
                        if (cam != null)
                        {
                            m_currentCameraPolicy.CurrentFOV = cam.fov;
                            m_currentCameraPolicy.CurrentCamPos = cam.transform.position;
                            m_currentCameraPolicy.CurrentCamRot = cam.transform.eulerAngles;
                        }
                        else
                        {
                            Debug.LogError("ERROR trying to find " + m_currentCameraPolicy.CameraPolicy.sceneCamera);
                        }
                    }
                    else
                    {
                        // Any other blend mode hands over to the blend state, which interpolates
                        // from the previous manager to this one.
                        m_eCameraState = CameraState.BLEND_BETWEEN_CAMERA_POLICY;
                    }
                }
            }
            // The orbit delay is reset from the policy on the manager just made: the saved gameplay
            // one while an event camera is active, else the current one.
            SingleCameraPolicyManager switched = (m_savedGameplayCameraPolicy != null ? m_savedGameplayCameraPolicy : m_currentCameraPolicy);
            if (switched.CameraPolicy.policyType == CameraPolicyType.ORBIT)
            {
                switched.OrbitDelay = switched.CameraPolicy.orbitParams.orbitDelay;
            }
        }
    }
    


    //
    // Gameplay event status handling
    //
    //  new rules force us to have a separate camera policy for 'current' and 'gameplay event' cameras
    // these events also stack, so we need to also handle that here.
    //

    List<StatusInstance> m_cameraEventStack;

    /// <summary>
    /// Pushes an event camera. Calls before Start, with null, or repeating an instance already on
    /// the stack are logged and ignored. The newest event always becomes the current camera.
    /// </summary>
    public void AddGameplayEventCameraPolicy(StatusInstance si)
    {
        if (m_cameraEventStack == null)
        {
            Debug.Log("AddGameplayEventCameraPolicy called before the camera event stack had been created.");
            return;
        }
        if (si == null)
        {
            Debug.Log("AddGameplayEventCameraPolicy called with null parameter Rules.StatusInstance si.");
            return;
        }
        if (m_cameraEventStack.Contains(si))
        {
            Debug.Log("AddGameplayEventCameraPolicy trying to add a camera event with a status instance that is already in the stack.");
            return;
        }

        m_cameraEventStack.Insert(0, si);
        
        // Only the first stacked event saves the gameplay policy, so nested events all return to
        // the same gameplay camera.
        if (m_savedGameplayCameraPolicy == null)
        {
            m_savedGameplayCameraPolicy = new SingleCameraPolicyManager(this.m_currentCameraPolicy.CameraPolicy, this.camera, this.m_currentCameraPolicy.Target);
        }
        
        m_previousCameraPolicy = m_currentCameraPolicy;
        // Casts the status target to GameObject, so the event's target must be a GameObject for
        // this to succeed.
        m_currentCameraPolicy = new SingleCameraPolicyManager(si.status.cameraPolicy, this.camera, (GameObject)si.target);
            
        if (m_eCameraState == CameraState.PLAYING_CAMERA_POLICY)
        {
            m_eCameraState = CameraState.BLEND_BETWEEN_CAMERA_POLICY;
        }
    }
    
    /// <summary>
    /// Removing the top event switches to the next event or, when none remain, to the saved
    /// gameplay policy, blending if the camera was playing. Removing a lower entry only drops it
    /// from the list.
    /// </summary>
    public void RemoveGameplayEventCameraPolicy(StatusInstance si)
    {
        if (m_cameraEventStack == null)
        {
            Debug.Log("RemoveGameplayEventCameraPolicy called before the camera event stack had been created.");
            return;
        }
        if (si == null)
        {
            Debug.Log("RemoveGameplayEventCameraPolicy called with null parameter Rules.StatusInstance si.");
            return;
        }
        if (m_cameraEventStack.Contains(si))
        {
            if (m_cameraEventStack[0].Equals(si))
            {
                m_previousCameraPolicy = m_currentCameraPolicy;
                m_cameraEventStack.RemoveAt(0);
                    
                if (m_cameraEventStack.Count > 0)
                {
                    m_currentCameraPolicy = new SingleCameraPolicyManager(m_cameraEventStack[0].status.cameraPolicy, this.camera, (GameObject)m_cameraEventStack[0].target);
                }
                else
                {
                    // Rebuilds a fresh manager from the saved policy and target, then clears the
                    // saved slot so that SwitchToCameraPolicy once again changes the current
                    // camera directly.
                    m_currentCameraPolicy = new SingleCameraPolicyManager(m_savedGameplayCameraPolicy.CameraPolicy, this.camera, m_savedGameplayCameraPolicy.Target);
                    m_savedGameplayCameraPolicy = null;
                }
                    
                if (m_eCameraState == CameraState.PLAYING_CAMERA_POLICY)
                {
                    m_eCameraState = CameraState.BLEND_BETWEEN_CAMERA_POLICY;
                }
            }
            // If it's being removed from the middle of the stack, I don't think we do anything bc the one on top will trump it
            else m_cameraEventStack.Remove(si);
        }
    }

    //
    // Editor interface
    //
    
    public bool StartDebugTunableCamera;
    /// <summary>
    /// A copy of the current policy made when StartDebugTunableCamera is first seen set; it is then
    /// driven on its own in DEBUG_TUNE_CAMERA.
    /// </summary>
    public SingleCameraPolicyManager DebugTunableCamera;
    
    //
    // Main Monobehaviour methods
    //

    public void Start()
    {
        // The event stack is created here, so event cameras added or removed before Start are only
        // logged.
        m_camShake = new CameraShake(this.camera);
        m_cameraEventStack = new List<StatusInstance>();
        StartDebugTunableCamera = false;
        DebugTunableCamera = null;

        UpdateViewportWorldpointBoundaries();
    }

    public void Update()
    {
        UpdateViewportWorldpointBoundaries();
        
        // The state check means the tuning copy is built once, on the first frame the flag is on.
        // m_currentCameraPolicy must be set by then.
        if (StartDebugTunableCamera && m_eCameraState != CameraState.DEBUG_TUNE_CAMERA) // toggles state when user flips one bool in the Unity Editor
        {
            DebugTunableCamera = new SingleCameraPolicyManager(m_currentCameraPolicy.CameraPolicy, this.camera, Singleton<LevelManager>.Instance.MainPlayer);
            m_eCameraState = CameraState.DEBUG_TUNE_CAMERA;
        }

        switch (m_eCameraState)
        {
            case CameraState.INITIALIZING:
                // A FIXED policy, or one copying from a scene camera, is seeded from the named
                // scene camera. GetPerfectFraming then refines the pose from those values or from
                // zeros, and the camera snaps there.
                if (m_currentCameraPolicy != null)
                {
                    Vector3 perfectCamPos = Vector3.zero;
                    Vector3 perfectCamRot = Vector3.zero;
                    float perfectFOV = 0;
                    if (m_currentCameraPolicy.m_CameraPolicy.policyType == CameraPolicyType.FIXED
                        || m_currentCameraPolicy.CameraPolicy.blendMode == CameraBlendMode.COPY_FROM_SCENE_CAMERA)
                    {
                        GameObject sceneCameraObject = GameObject.Find(m_currentCameraPolicy.CameraPolicy.sceneCamera);
                        Camera cam = (sceneCameraObject != null ? sceneCameraObject.camera : null);
                        if (cam != null)
                        {
                            m_currentCameraPolicy.CurrentFOV = cam.fov;
                            m_currentCameraPolicy.CurrentCamPos = cam.transform.position;
                            m_currentCameraPolicy.CurrentCamRot = cam.transform.eulerAngles;
                            
                            perfectCamPos = m_currentCameraPolicy.CurrentCamPos;
                            perfectCamRot = m_currentCameraPolicy.CurrentCamRot;
                            perfectFOV = m_currentCameraPolicy.CurrentFOV;
                        }
                        else
                        {
                            Debug.LogError("ERROR trying to find " + m_currentCameraPolicy.CameraPolicy.sceneCamera);
                        }
                    }

                    m_currentCameraPolicy.GetPerfectFraming(ref perfectCamPos, ref perfectCamRot, ref perfectFOV);
                    gameObject.transform.position = perfectCamPos;
                    gameObject.transform.eulerAngles = perfectCamRot;
                    camera.fieldOfView = perfectFOV;
                    m_eCameraState = CameraState.PLAYING_CAMERA_POLICY;
                }
                break;
            case CameraState.PLAYING_CAMERA_POLICY:
                if (m_currentCameraPolicy != null)
                {
                    Vector3 playingCamPos = Vector3.zero;
                    Vector3 playingCamRot = Vector3.zero;
                    float playingFOV = 0;
                    // Animated and spline policies produce a full pose from zeroed inputs each
                    // frame.
                    if(m_currentCameraPolicy.m_CameraPolicy.policyType == CameraPolicyType.ANIMATED
                        || m_currentCameraPolicy.m_CameraPolicy.policyType == CameraPolicyType.SPLINE)
                    {
                        m_currentCameraPolicy.GetPolicyPlayingNextFrame(ref playingCamPos, ref playingCamRot, ref playingFOV);
                        gameObject.transform.position = playingCamPos;
                        gameObject.transform.eulerAngles = playingCamRot;
                        camera.fieldOfView = playingFOV;
                    }
                    else if(m_currentCameraPolicy.m_CameraPolicy.policyType == CameraPolicyType.FIXED
                            || m_currentCameraPolicy.m_CameraPolicy.policyType == CameraPolicyType.ORBIT)
                    {
                        // Fixed and orbit policies are fed their stored current pose, so each
                        // frame continues from the last one, including a pose left by a blend.
                        playingCamPos = m_currentCameraPolicy.CurrentCamPos;
                        playingCamRot = m_currentCameraPolicy.CurrentCamRot;
                        playingFOV = m_currentCameraPolicy.CurrentFOV;
                        
                        m_currentCameraPolicy.GetPolicyPlayingNextFrame(ref playingCamPos, ref playingCamRot, ref playingFOV);
                        gameObject.transform.position = playingCamPos;
                        gameObject.transform.eulerAngles = playingCamRot;
                        camera.fieldOfView = playingFOV;
                    }
                    else
                    {
                        // Any other policy type eases the FOV toward the policy's value in
                        // proportion to the gap. With a gap of 10 and deltaTime 0.02 the FOV grows
                        // by 0.2 this frame. The FOV from GetPolicyPlayingNextFrame is not
                        // applied, and camera shake is added to the position.
                        float fov_diff = m_currentCameraPolicy.m_CameraPolicy.fieldOfView - camera.fieldOfView;
                        camera.fieldOfView += fov_diff * Time.deltaTime * 1f;

                        m_currentCameraPolicy.GetPolicyPlayingNextFrame(ref playingCamPos, ref playingCamRot, ref playingFOV);

                        m_camShake.ApplyCameraShake(ref playingCamPos, m_currentCameraPolicy.Target);
                        gameObject.transform.position = playingCamPos;
                        gameObject.transform.eulerAngles = playingCamRot;
                    }
                }
                break;
            // Blends each frame from the previous policy's live next frame toward the current
            // policy's perfect framing, so the source can keep moving. m_previousCameraPolicy must
            // be set.
            case CameraState.BLEND_BETWEEN_CAMERA_POLICY:
                if (m_currentCameraPolicy != null)
                {   
                    Vector3 perfectCamPos = Vector3.zero;
                    Vector3 perfectCamRot = Vector3.zero;
                    float perfectFOV = 40;
                    m_currentCameraPolicy.GetPerfectFraming(ref perfectCamPos,ref perfectCamRot,ref perfectFOV);
                
                    Vector3 prevCamPos = Vector3.zero;
                    Vector3 prevCamRot = Vector3.zero;
                    float prevCamFOV = 40;
                    m_previousCameraPolicy.GetPolicyPlayingNextFrame(ref prevCamPos, ref prevCamRot, ref prevCamFOV);
                
                    float lerpAmount = 1;
                    if (m_currentCameraPolicy.CameraPolicy.blendInTime != 0)
                    {
                        // This is the fraction of the blend that has elapsed. With blendInTime 2
                        // and 1.5 seconds remaining it is 0.25, a quarter of the way from the
                        // previous pose.
                        lerpAmount = (m_currentCameraPolicy.CameraPolicy.blendInTime - m_currentCameraPolicy.RemainingBlendTime) / m_currentCameraPolicy.CameraPolicy.blendInTime;
                    }
                
                    camera.fieldOfView = Mathf.Lerp(prevCamFOV, perfectFOV, lerpAmount);
                    gameObject.transform.position = Vector3.Lerp(prevCamPos, perfectCamPos, lerpAmount);

                    // Rotation is slerped between quaternions rather than lerping Euler angles,
                    // which would take the long way around at wraparounds such as 350 to 10
                    // degrees.
                    Quaternion prevQuat = Quaternion.Euler(prevCamRot);
                    Quaternion perfectQuat = Quaternion.Euler(perfectCamRot);
                    gameObject.transform.rotation = Quaternion.Slerp(prevQuat, perfectQuat, lerpAmount);
                 
                    m_currentCameraPolicy.RemainingBlendTime -= Time.deltaTime;
                
                    // When the blend ends, the playing state takes over from the pose stored on
                    // earlier blend frames.
                    if (m_currentCameraPolicy.RemainingBlendTime < m_floatZero)
                    {
                        m_eCameraState = CameraState.PLAYING_CAMERA_POLICY;
                    }
                    else
                    {
                        // Used when blending to maintain continuity when reaching camera policy
                        m_currentCameraPolicy.CurrentCamPos = gameObject.transform.position;
                        m_currentCameraPolicy.CurrentCamRot = gameObject.transform.eulerAngles;
                        m_currentCameraPolicy.CurrentFOV = camera.fieldOfView;
                    }
                }
                break;
            case CameraState.DEBUG_TUNE_CAMERA:
                if (DebugTunableCamera != null)
                {
                    Vector3 debugPos = Vector3.zero;
                    Vector3 debugRot = Vector3.zero;
                    float debugFOV = 0;
                    
                    // Reads from DebugTunableCamera, the copy of the current policy built for tuning.
                    DebugTunableCamera.GetPolicyPlayingNextFrame(ref debugPos, ref debugRot, ref debugFOV);
                    
                    gameObject.transform.position = debugPos;
                    gameObject.transform.eulerAngles = debugRot;
                    camera.fieldOfView = debugFOV;
                }
                break;
        }
    }

    //
    // Helper methods
    //
    void UpdateViewportWorldpointBoundaries()
    {
        // Viewport (1,1) is the top-right corner and (0,0) the bottom-left; both are projected at
        // the near clip distance.
        m_topRightViewpoint = camera.ViewportToWorldPoint(new Vector3(1, 1, camera.nearClipPlane));
        m_bottomLeftViewpoint = camera.ViewportToWorldPoint(new Vector3(0, 0, camera.nearClipPlane));
    }

    /// <summary>
    /// Snaps to the current policy's perfect framing from zeroed inputs, without changing the
    /// camera state or any stored pose.
    /// </summary>
    public void SetPerfectFrame()
    {
        if (m_currentCameraPolicy != null)
        {
            Vector3 perfectCamPos = Vector3.zero;
            Vector3 perfectCamRot = Vector3.zero;
            float perfectFOV = 0;

            m_currentCameraPolicy.GetPerfectFraming(ref perfectCamPos, ref perfectCamRot, ref perfectFOV);
            gameObject.transform.position = perfectCamPos;
            gameObject.transform.eulerAngles = perfectCamRot;
            camera.fieldOfView = perfectFOV;
        }
    }

    Material lineMaterial;
    /// <summary>
    /// Builds the overlay material once and keeps it afterwards. It is hidden and not saved with
    /// the scene. The shader blends by source alpha with depth writing and testing off, so quads
    /// draw over the rendered scene.
    /// </summary>
    void CreateLineMaterial()
    {
        if (!lineMaterial)
        {
            lineMaterial = new Material("Shader \"Lines/Colored Blended\" {" + "SubShader { Pass { " + "    Blend SrcAlpha OneMinusSrcAlpha " + "    ZWrite Off Cull Off ZTest Off Fog { Mode Off } " + "    BindChannels {" + "      Bind \"vertex\", vertex Bind \"color\", color }" + "} } }");
            lineMaterial.hideFlags = HideFlags.HideAndDontSave;
            lineMaterial.shader.hideFlags = HideFlags.HideAndDontSave;
        }
    }

    void DrawQuad(float x, float y, float w, float h, Color color)
    {
        // Coordinates are in pixels from the bottom-left corner, because OnPostRender loads the
        // pixel matrix before calling this.
        GL.Begin(GL.QUADS);
        GL.Color(color);
        GL.Vertex3(x, y, 0);
        GL.Vertex3(x + w, y, 0);
        GL.Vertex3(x + w, y + h, 0);
        GL.Vertex3(x, y + h, 0);
        GL.End();
    }

    public bool DrawOnScreenDebugInfo;

    /// <summary>
    /// Draws only for FOLLOW policies with DrawOnScreenDebugInfo on. It shows the follow region,
    /// the spring lines and the centre lines, after the camera has rendered.
    /// </summary>
    void OnPostRender()
    {
        if (DrawOnScreenDebugInfo && m_currentCameraPolicy != null)
        {
            CameraPolicy policy = m_currentCameraPolicy.CameraPolicy;
            if (policy.policyType == CameraPolicyType.FOLLOW)
            {
                FollowCamParams followOption = m_currentCameraPolicy.m_CameraPolicy.followParams;

                // The matrix is pushed before LoadPixelMatrix replaces it, and the PopMatrix at
                // the end restores it.
                GL.PushMatrix();
                CreateLineMaterial();

                lineMaterial.SetPass(0);
                GL.LoadPixelMatrix();

                GL.Viewport(new Rect(0, 0, Screen.width, Screen.height));
                // The follow parameters are percentages of the camera's pixel size. With
                // pixelWidth 1000, a minimum of 40 and a maximum of 60, x0 is 400 and x1 is 600.
                float x0 = camera.pixelWidth * (followOption.percentFromScreenLeftMin / 100);
                float x1 = camera.pixelWidth * (followOption.percentFromScreenLeftMax / 100);

                float y0 = camera.pixelHeight * (followOption.percentFromScreenBottomMin / 100);
                float y1 = camera.pixelHeight * (followOption.percentFromScreenBottomMax / 100);

                // The absolute value gives a positive size even if a minimum exceeds its maximum,
                // though x0 and y0 are still used as the start.
                float w = Mathf.Abs(x1 - x0);
                float h = Mathf.Abs(y1 - y0);

                // Continuing the example, w is 200 and mx is 500, the centre the spring and blue
                // lines are measured from.
                float mx = x0 + w / 2;
                float my = y0 + h / 2;

                //// Red
                if (followOption.springStartTop > 0)
                {
                    // Spring values are fractions of the half-height measured from the centre.
                    // With h 200 and springStartTop 0.5, a 3-pixel line is drawn 50 pixels above
                    // the centre.
                    float prop = (h / 2) * followOption.springStartTop;
                    DrawQuad(x0, my + prop, w, 3, new Color(1, 0, 0, 0.3f));
                }
                if (followOption.springStartBot > 0)
                {
                    float prop = (h / 2) * followOption.springStartBot;
                    DrawQuad(x0, my - prop, w, 3, new Color(1, 0, 0, 0.3f));
                }
                if (followOption.springStartLeft > 0)
                {
                    // The same rule applies horizontally. With w 200 and springStartLeft 0.5, the
                    // line sits 50 pixels left of the centre.
                    float prop = (w / 2) * followOption.springStartLeft;
                    DrawQuad(mx - prop, y0, 3, h, new Color(1, 0, 0, 0.3f));
                }
                if (followOption.springStartRight > 0)
                {
                    float prop = (w / 2) * followOption.springStartRight;
                    DrawQuad(mx + prop, y0, 3, h, new Color(1, 0, 0, 0.3f));
                }

                //// Green
                DrawQuad(x0, y0, w, h, new Color(0, 1, 0, 0.2f));

                //// Blue
                DrawQuad(mx - 1, y0, 3, h, new Color(0, 0, 1, 0.2f));

                //// Red
                DrawQuad(x0, my - 1, w, 3, new Color(1, 0, 0, 0.2f));

                GL.PopMatrix();
            }
        }
    }
}  
