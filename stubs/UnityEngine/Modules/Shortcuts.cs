// Stand-in for UnityEngine (engine): GameObject.CreatePrimitive and the Unity 4 component shortcuts.
namespace UnityEngine
{
	public partial class GameObject
	{
		public Renderer renderer { get { return GetComponent<Renderer>(); } }
		public Camera camera { get { return GetComponent<Camera>(); } }
		public Animation animation { get { return GetComponent<Animation>(); } }

		// Named like Unity's, with a mesh, a renderer on the default material and a box collider
		// of the primitive's size (a quad is 1x1 in X/Y and flat in Z).
		public static GameObject CreatePrimitive(PrimitiveType type)
		{
			GameObject go = new GameObject(type.ToString());
			go.AddComponent<MeshFilter>().sharedMesh = new Mesh { name = type.ToString() };
			go.AddComponent<MeshRenderer>().sharedMaterial = new Material(Shader.Find("Diffuse")) { name = "Default-Diffuse" };
			BoxCollider box = go.AddComponent<BoxCollider>();
			if (type == PrimitiveType.Quad)
			{
				box.size = new Vector3(1f, 1f, 0f);
			}
			else if (type == PrimitiveType.Plane)
			{
				box.size = new Vector3(10f, 0f, 10f);
			}
			else if (type == PrimitiveType.Capsule || type == PrimitiveType.Cylinder)
			{
				box.size = new Vector3(1f, 2f, 1f);
			}
			return go;
		}
	}

	public partial class Component
	{
		public Renderer renderer { get { return GetComponent<Renderer>(); } }
		public Camera camera { get { return GetComponent<Camera>(); } }
		public Animation animation { get { return GetComponent<Animation>(); } }
		public AudioSource audio { get { return GetComponent<AudioSource>(); } }
	}
}
