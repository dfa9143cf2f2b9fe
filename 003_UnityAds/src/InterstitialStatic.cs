/*
 * Renders a static interstitial as four textured quads layered in front of a camera and turns taps
 * on them into click callbacks. Initialize must run first: it creates the close, body, frame and
 * back quads as children, gives each its own material, and hides them. Show loads the frame, body
 * and close images, sizes and offsets each one from the frame's measurements, then enables the
 * component so Update raycasts each new tap against the quads. Hide disables everything and
 * destroys the loaded textures.
 */
using System;
using System.Reflection;
using UnityEngine;

namespace Unity.Ads
{
    [AddComponentMenu("")]
    internal sealed class InterstitialStatic : InterstitialBehaviour
    {
        /// <summary>
        /// One quad each for close, body, frame and back, which Initialize assigns to array indices
        /// 0 to 3 in that order.
        /// </summary>
        const int kNumParts = 4;

        // Distance between parts to avoid Z fighting
        const float kMinDistance = 0.1f;

        // Minimum buffer zone on either side of the screen
        const float kMinScreenMargin = 0.0f;

        /// <summary>
        /// Fixed-function shader that draws a flat colour with alpha blending, defaulting to
        /// half-transparent black; it is used for the back quad.
        /// </summary>
        const string kBackShaderStr =
            "Shader \"UnityCloud/BackMaterialShader\" {\r\n" +
            "\t\t\tProperties {\r\n" +
            "\t\t\t\t_Color (\"Main Color\", Color) = (0,0,0,0.5)\r\n" +
            "\t\t\t}\r\n" +
            "\t\t\tSubShader {\r\n" +
            "\t\t\t\tTags {\"Queue\"=\"Transparent\" \"IgnoreProjector\"=\"True\" \"RenderType\"=\"Transparent\"}\r\n" +
            "\t\t\t\tBlend SrcAlpha OneMinusSrcAlpha\r\n" +
            "\t\t\t\tPass {\r\n" +
            "\t\t\t\t\tLighting Off\r\n" +
            "\t\t\t\t\tColor [_Color]\r\n" +
            "\t\t\t\t}\r\n" +
            "\t\t\t}\r\n" +
            "\t\t}";

        /// <summary>
        /// Fixed-function shader that draws a texture with alpha blending and without depth writes;
        /// it is used for the close, body and frame quads.
        /// </summary>
        const string kPartShaderStr =
            "Shader \"UnityCloud/PartMaterialShader\" {\r\n" +
            "\t\t\tProperties {\r\n" +
            "\t\t\t\t_MainTex (\"Base (RGB) Trans (A)\", 2D) = \"white\" {}\r\n" +
            "\t\t\t}\r\n" +
            "\t\t\tSubShader {\r\n" +
            "\t\t\t\tTags {\"Queue\"=\"Transparent\" \"IgnoreProjector\"=\"True\" \"RenderType\"=\"Transparent\"}\r\n" +
            "\t\t\t\tZWrite Off\r\n" +
            "\t\t\t\tBlend SrcAlpha OneMinusSrcAlpha\r\n" +
            "\t\t\t\tPass {\r\n" +
            "\t\t\t\t\tLighting Off\r\n" +
            "\t\t\t\t\tSetTexture [_MainTex] { combine texture }\r\n" +
            "\t\t\t\t}\r\n" +
            "\t\t\t}\r\n" +
            "\t\t}";

        /// <summary>
        /// True while Enable has run more recently than Disable, and Show and Hide are what toggle
        /// it.
        /// </summary>
        public bool visible
        {
            get
            {
                return enabled;
            }
        }

        public GameObject back;
        public GameObject body;
        public GameObject frame;
        public GameObject close;

        // Camera used to render parts
        Camera m_Camera;

        // Raycast distance to front face of renderable parts
        float m_RaycastZ;

        // World units per pixel of the frame texture, used to place the other parts
        float m_FrameUnitsPerPixel;

        // Tap detection suited to the current device
        GetTaps m_GetTaps;

        /// <summary>
        /// Set while the frame is loaded and then reused for body and close, so all three share one
        /// scale; it starts at 1.
        /// </summary>
        float m_CreativeScale = 1.0f;

        void Awake()
        {
            // Mouse clicks are read on desktops and in the editor, even when the editor reports a
            // handheld device; touches are read everywhere else.
            if (DisplayUtil.displayClass == DisplayUtil.kDisplayClassDesktop || Application.isEditor)
            {
                m_GetTaps = GetTapsDesktop;
            }
            else
            {
                m_GetTaps = GetTapsMobile;
            }
        }

        public void Initialize(Camera camera, int layer)
        {
            // Only the first call takes effect, and later calls return without rebuilding the
            // quads, even when they pass another camera or layer.
            if (m_Camera != null)
            {
                return;
            }

            m_Camera = camera;
            // The ray length is the near plane plus 0.4, which is the depth offset of the furthest
            // quad: with a near plane of 0.3, the quads sit at 0.4 to 0.7 and the ray length is
            // 0.7.
            m_RaycastZ = Mathf.Abs(m_Camera.nearClipPlane + 0.4f);


            GameObject[] gameObjects = new GameObject[kNumParts];
            for (int i = 0; i < kNumParts; i++)
            {
                GameObject go = GameObject.CreatePrimitive(PrimitiveType.Quad);
                go.layer = layer;
                Transform trans = go.transform;
                trans.parent = transform;
                // Index i gets depth near plane plus 0.1*(i+1), so close is nearest the camera and
                // back is furthest, which decides which quad a tap ray meets first.
                trans.localPosition = new Vector3(0, 0, m_Camera.nearClipPlane + kMinDistance * (i + 1));
                gameObjects[i] = go;
            }

            close = gameObjects[0];
            body = gameObjects[1];
            frame = gameObjects[2];
            back = gameObjects[3];

            SetMaterial(frame, kPartShaderStr);
            SetMaterial(body, kPartShaderStr);
            SetMaterial(close, kPartShaderStr);
            SetMaterial(back, kBackShaderStr);

            // The quads stay hidden until Show is called.
            Disable();
        }

        void Disable()
        {
            enabled = false;
            SetActiveOnChildren(false);
        }

        void Enable()
        {
            enabled = true;
            SetActiveOnChildren(true);
        }

        void SetActiveOnChildren(bool value)
        {
            // Toggles every direct child of this object, not only the four quads.
            foreach (Transform child in transform)
            {
                child.gameObject.SetActive(value);
            }
        }

        public override void Show(CreativeData creativeData)
        {
            Log.Debug("about to show static creative");
            // base.Show runs before the cast, so a null creative reaches the null check below,
            // while a creative of another type throws InvalidCastException at the cast.
            base.Show(creativeData);

            CreativeDataStatic creativeDataStatic = (CreativeDataStatic)creativeData;

            if (creativeDataStatic == null)
            {
                throw new ArgumentNullException("Missing creative result");
            }

            // Frame must be processed before body and close, because it sets the creative scale
            // and units per pixel that the other two then read.
            SetData(frame, creativeDataStatic, creativeDataStatic.frame);
            SetData(body, creativeDataStatic, creativeDataStatic.body);
            SetData(close, creativeDataStatic, creativeDataStatic.close);

            // The back quad has no texture, so it is sized from the camera's full pixel extent,
            // 1.1 times over.
            Scale(back.transform, 1.1f, null);

            Enable();
        }

        public override void Hide()
        {
            Disable();
            // Textures are destroyed after the quads are hidden; SetTexture also destroys a quad's
            // old texture before assigning a new one.
            DestroyTexture(frame);
            DestroyTexture(body);
            DestroyTexture(close);
        }

        void Update()
        {
            CheckTaps();
        }

        void SetData(GameObject go, CreativeDataStatic creativeDataStatic, ImageData imageData)
        {
            // A missing image leaves that quad with its previous texture, size and position; a
            // missing frame image also keeps the last creative scale and units per pixel.
            if (creativeDataStatic == null || imageData == null)
            {
                return;
            }

            Texture2D texture = imageData.GetTexture();
            SetTexture(go, texture);

            Transform trans = go.transform;
            float imageScale = imageData.scale;

            // Only the frame computes the creative scale, using the retina and fit check in
            // GetCreativeScale.
            if (go == frame)
            {
                float creativeScale = creativeDataStatic.scale;
                m_CreativeScale = GetCreativeScale(creativeScale, imageScale, texture);
            }

            Scale(trans, m_CreativeScale * imageScale, texture);

            if (go == frame)
            {
                // World units per frame pixel: a frame scaled to 3 units tall from a 600-pixel
                // texture gives 0.005, so a 40-pixel offset then moves a part by 0.2 units.
                m_FrameUnitsPerPixel = trans.localScale.y / texture.height;
            }

            Offset(trans, imageData.offsetX, imageData.offsetY);
        }

        void SetTexture(GameObject go, Texture2D texture)
        {
            DestroyTexture(go);
            // Writes into the shared material, which belongs to this quad alone because
            // SetMaterial gave each quad a new one.
            go.renderer.sharedMaterial.mainTexture = texture;
        }

        void DestroyTexture(GameObject go)
        {
            Texture texture = go.renderer.sharedMaterial.mainTexture;
            if (texture != null)
            {
                Destroy(texture);
            }
        }

        void SetMaterial(GameObject go, string shaderString)
        {
            go.renderer.sharedMaterial = new Material(shaderString);
        }

        void Scale(Transform trans, float scale, Texture texture)
        {
            Vector3 scaleVector;
            if (texture == null)
            {
                scaleVector = new Vector3(m_Camera.pixelWidth, m_Camera.pixelHeight, 0);
                scaleVector = 2 * scale * m_Camera.ScreenToWorldPoint(scaleVector);
            }
            else
            {
                // With a texture, half the camera's pixel size plus the texture's pixel size is
                // converted to world space and multiplied by the scale.
                float x = 0.5f * m_Camera.pixelWidth + texture.width;
                float y = 0.5f * m_Camera.pixelHeight + texture.height;
                scaleVector = new Vector3(x, y, 0);
                scaleVector = scale * m_Camera.ScreenToWorldPoint(scaleVector);
            }
            // Z scale stays 1 whatever the computed z is, so only width and height change.
            trans.localScale = new Vector3(scaleVector.x, scaleVector.y, 1);
        }

        void Offset(Transform trans, float offsetX, float offsetY)
        {
            offsetX *= m_FrameUnitsPerPixel;
            offsetY *= m_FrameUnitsPerPixel;
            // The existing z is kept, so the depth layering from Initialize survives the offset.
            trans.localPosition = new Vector3(offsetX, offsetY, trans.localPosition.z);
        }

        float GetCreativeScale(float creativeScale, float imageScale, Texture texture)
        {
            float editorScale = GetEditorScale();

            // Camera size in pixels corrected by the editor scale: with an editor scale of 2, a
            // 2048x1536 camera counts as 1024x768.
            float w = m_Camera.pixelWidth / editorScale;
            float h = m_Camera.pixelHeight / editorScale;

            imageScale *= creativeScale;

            // Example: on a retina screen with creative scale 2 and image scale 1, a 400x300
            // texture on a 1024x768 camera needs 800x600, which fits, so 2 is returned. A 600x400
            // texture would need 1200 pixels across, so the editor scale is returned instead.
            if (DisplayUtil.retina && imageScale * texture.width <= 1.0f * w && imageScale * texture.height <= 1.0f * h)
            {
                Log.Debug("Scaling interstitial by {0} on retina display", creativeScale);
                return editorScale * creativeScale;
            }
            if (DisplayUtil.retina && Log.debugEnabled)
            {
                Log.Debug("Retina display not large enough for scale (texture={0}x{1}, camera={2}x{3})",
                    imageScale * texture.width, imageScale * texture.height, 1.0f * w, 1.0f * h);
            }

            return editorScale;
        }

        float GetEditorScale()
        {
            // Outside the editor, and in game views without a fixed resolution, no correction
            // applies.
            if (!Application.isEditor)
            {
                return 1.0f;
            }

            const BindingFlags kStaticFlags = BindingFlags.Static | BindingFlags.Public;
            const BindingFlags kInstanceFlags = BindingFlags.Instance | BindingFlags.Public;

            // Looks up the editor's internal game view classes and members by name through
            // reflection, to learn whether the game view has a fixed resolution and what its
            // height is.
            Type GameView = Type.GetType("UnityEditor.GameView,UnityEditor");
            Type GameViewSize = Type.GetType("UnityEditor.GameViewSize,UnityEditor");

            MethodInfo GetMainGameView = GameView.GetMethod("GetMainGameView", kStaticFlags);
            PropertyInfo currentGameViewSize = GameView.GetProperty("currentGameViewSize", kInstanceFlags);
            PropertyInfo sizeType = GameViewSize.GetProperty("sizeType");

            object gameView = GetMainGameView.Invoke(null, null);
            object viewSize = currentGameViewSize.GetValue(gameView, null);
            string type = sizeType.GetValue(viewSize, null).ToString();

            if (!type.Equals("FixedResolution"))
            {
                return 1.0f;
            }

            PropertyInfo height = GameViewSize.GetProperty("height");
            int iheight = (int)height.GetValue(viewSize, null);

            // Example: a 1536-pixel camera with a 768-pixel fixed height gives 2, and a 700-pixel
            // camera gives about 0.91.
            return (float)m_Camera.pixelHeight / iheight;
        }

        void CheckTaps()
        {
            // Taps are irrelevant if we are hidden...
            if (!visible)
            {
                return;
            }

            Vector3 position = Vector3.zero;
            bool tap = m_GetTaps(ref position);
            if (!tap)
            {
                return;
            }

            Ray ray = m_Camera.ScreenPointToRay(position);

            RaycastHit hit;
            // Only layers the camera renders are tested, and Physics.Raycast reports the nearest
            // hit. Where close overlaps body, only close fires, and a hit on the back quad
            // triggers nothing.
            if (Physics.Raycast(ray, out hit, m_RaycastZ, m_Camera.cullingMask))
            {
                Collider collider = hit.collider;
                if (collider.gameObject == body && onBodyClicked != null)
                {
                    onBodyClicked();
                }
                if (collider.gameObject == frame && onFrameClicked != null)
                {
                    onFrameClicked();
                }
                if (collider.gameObject == close && onCloseClicked != null)
                {
                    onCloseClicked();
                }
            }
        }

        bool GetTapsDesktop(ref Vector3 position)
        {
            if (Input.GetMouseButtonDown(0))
            {
                // Only the frame in which the left button goes down counts, so holding the button
                // does not repeat taps.
                position = Input.mousePosition;
                return true;
            }
            return false;
        }

        /// <summary>
        /// Only the first touch counts, and only on the frame it begins, so one touch is one tap.
        /// </summary>
        bool GetTapsMobile(ref Vector3 position)
        {
            if (Input.touchCount <= 0)
            {
                return false;
            }

            TouchPhase phase = Input.touches[0].phase;
            if (phase == TouchPhase.Began)
            {
                position = Input.touches[0].position;
                return true;
            }
            return false;
        }
    }
}
