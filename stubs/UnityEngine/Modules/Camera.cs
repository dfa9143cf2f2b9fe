// Stand-in for UnityEngine (engine): Camera with its kept settings and real projection maths.
using System.Collections.Generic;

namespace UnityEngine
{
	public enum CameraClearFlags
	{
		Skybox = 1, Color = 2, SolidColor = 2, Depth = 3, Nothing = 4
	}

	public sealed class Camera : Behaviour
	{
		public float fieldOfView = 60f;
		public float nearClipPlane = 0.3f;
		public float farClipPlane = 1000f;
		public CameraClearFlags clearFlags = CameraClearFlags.Skybox;
		public int cullingMask = -1;
		public float depth;
		public bool orthographic;
		public float orthographicSize = 5f;
		public int eventMask = -1;
		public Rect rect = new Rect(0f, 0f, 1f, 1f);

		public float fov { get { return fieldOfView; } set { fieldOfView = value; } }
		public int pixelWidth { get { return (int)(rect.width * Screen.width); } }
		public int pixelHeight { get { return (int)(rect.height * Screen.height); } }
		public float aspect { get { return pixelWidth / (float)pixelHeight; } }

		// Enabled cameras on active objects.
		public static Camera[] allCameras
		{
			get
			{
				List<Camera> list = new List<Camera>();
				foreach (Camera c in FindObjectsOfType(typeof(Camera)))
				{
					if (c.enabled)
					{
						list.Add(c);
					}
				}
				return list.ToArray();
			}
		}

		public static Camera main
		{
			get
			{
				Camera[] cameras = allCameras;
				foreach (Camera c in cameras)
				{
					if (c.gameObject.tag == "MainCamera")
					{
						return c;
					}
				}
				// Unity gives null when no enabled camera is tagged MainCamera; this stub falls
				// back to the first enabled camera, and gives null only when there is none.
				return cameras.Length > 0 ? cameras[0] : null;
			}
		}

		public static Camera mainCamera { get { return main; } }

		// Half the view height at depth z (camera space, z forward).
		float HalfHeight(float z)
		{
			return orthographic ? orthographicSize : z * Mathf.Tan(fieldOfView * 0.5f * Mathf.Deg2Rad);
		}

		// nx, ny run from -1 to 1 across the viewport.
		Vector3 ToWorld(float nx, float ny, float z)
		{
			float h = HalfHeight(z);
			return transform.position + transform.rotation * new Vector3(nx * h * aspect, ny * h, z);
		}

		public Vector3 ScreenToWorldPoint(Vector3 position)
		{
			float nx = (position.x - rect.x * Screen.width) / pixelWidth * 2f - 1f;
			float ny = (position.y - rect.y * Screen.height) / pixelHeight * 2f - 1f;
			return ToWorld(nx, ny, position.z);
		}

		public Vector3 ViewportToWorldPoint(Vector3 position)
		{
			return ToWorld(position.x * 2f - 1f, position.y * 2f - 1f, position.z);
		}

		public Vector3 WorldToScreenPoint(Vector3 position)
		{
			Vector3 p = Quaternion.Inverse(transform.rotation) * (position - transform.position);
			float h = HalfHeight(p.z);
			float x = rect.x * Screen.width + (p.x / (h * aspect) + 1f) * 0.5f * pixelWidth;
			float y = rect.y * Screen.height + (p.y / h + 1f) * 0.5f * pixelHeight;
			return new Vector3(x, y, p.z);
		}

		// Starts on the near plane; orthographic rays run along the view direction.
		public Ray ScreenPointToRay(Vector3 position)
		{
			Vector3 origin = ScreenToWorldPoint(new Vector3(position.x, position.y, nearClipPlane));
			return new Ray(origin, orthographic ? transform.rotation * Vector3.forward : origin - transform.position);
		}
	}
}
