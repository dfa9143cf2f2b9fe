// Stand-in for UnityEngine (engine): colliders and Physics.Raycast against the scene's box colliders.
namespace UnityEngine
{
	public class Collider : Component
	{
		public bool enabled = true;
		public bool isTrigger;
	}

	public class BoxCollider : Collider
	{
		public Vector3 center;
		public Vector3 size = Vector3.one;
	}

	public struct RaycastHit
	{
		public Collider collider;
		public Vector3 point;
		public Vector3 normal;
		public float distance;

		public Transform transform { get { return collider != null ? collider.transform : null; } }
	}

	public static class Physics
	{
		public const int DefaultRaycastLayers = ~(1 << 2);

		public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float distance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers)
		{
			return Raycast(new Ray(origin, direction), out hitInfo, distance, layerMask);
		}

		// Nearest hit among enabled BoxColliders of active objects on the mask's layers; a ray
		// starting inside a box does not hit it.
		public static bool Raycast(Ray ray, out RaycastHit hitInfo, float distance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers)
		{
			hitInfo = new RaycastHit();
			Vector3 dir = ray.direction.normalized;
			bool found = false;
			// Only BoxColliders are tested here, where Unity's Raycast tests colliders of every
			// type.
			foreach (BoxCollider box in Object.FindObjectsOfType(typeof(BoxCollider)))
			{
				if (!box.enabled || !box.gameObject.activeInHierarchy || (layerMask & (1 << box.gameObject.layer)) == 0)
				{
					continue;
				}
				Transform tr = box.transform;
				Vector3 lo = tr.InverseTransformPoint(ray.origin);
				Vector3 ld = tr.InverseTransformPoint(ray.origin + dir) - lo;
				float[] o = { lo.x, lo.y, lo.z };
				float[] d = { ld.x, ld.y, ld.z };
				float[] c = { box.center.x, box.center.y, box.center.z };
				float[] h = { box.size.x * 0.5f, box.size.y * 0.5f, box.size.z * 0.5f };
				float enter = float.NegativeInfinity, exit = float.PositiveInfinity;
				int axis = -1;
				for (int i = 0; i < 3 && enter <= exit; i++)
				{
					if (Mathf.Abs(d[i]) < 1e-9f)
					{
						if (o[i] < c[i] - h[i] || o[i] > c[i] + h[i])
						{
							exit = float.NegativeInfinity;
						}
						continue;
					}
					float t1 = (c[i] - h[i] - o[i]) / d[i];
					float t2 = (c[i] + h[i] - o[i]) / d[i];
					if (t1 > t2)
					{
						float t = t1;
						t1 = t2;
						t2 = t;
					}
					if (t1 > enter)
					{
						enter = t1;
						axis = i;
					}
					exit = Mathf.Min(exit, t2);
				}
				if (axis < 0 || enter > exit || enter < 0f || enter > distance || (found && enter >= hitInfo.distance))
				{
					continue;
				}
				float[] n = { 0f, 0f, 0f };
				n[axis] = d[axis] > 0f ? -1f : 1f;
				found = true;
				hitInfo.collider = box;
				hitInfo.distance = enter;
				hitInfo.point = ray.origin + dir * enter;
				hitInfo.normal = (tr.rotation * new Vector3(n[0], n[1], n[2])).normalized;
			}
			return found;
		}
	}
}
