using UnityEngine;

/// <summary>
/// One live instance per type, on its own GameObject, made on the first Create() or Instance. A
/// subclass may put its own instance in place by setting s_instance (FRSOnlineManager does).
/// </summary>
public class Singleton<T> : MonoBehaviour where T : MonoBehaviour
{
	protected static T s_instance;

	public static T Instance
	{
		get
		{
			if (s_instance == null)
			{
				Create();
			}
			return s_instance;
		}
	}

	public static bool Exists
	{
		get { return s_instance != null; }
	}

	public static T Create()
	{
		if (s_instance == null)
		{
			s_instance = new GameObject(typeof(T).Name).AddComponent<T>();
		}
		return s_instance;
	}

	/// <summary>
	/// Instantiates the prefab named after the type when there is one; Exists tells whether it came.
	/// </summary>
	public static void AttemptCreatePrefab()
	{
		if (s_instance == null)
		{
			GameObject prefab = Resources.Load(typeof(T).Name) as GameObject;
			if (prefab != null)
			{
				s_instance = ((GameObject)Object.Instantiate(prefab)).GetComponent<T>();
			}
		}
	}

	public static void Destroy()
	{
		if (s_instance != null)
		{
			Object.Destroy(s_instance.gameObject);
		}
		s_instance = null;
	}
}
