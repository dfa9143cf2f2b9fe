// Stand-in for Prime31 plug-ins: manager base, error type and the P31RestKit namespace.
using System;
using UnityEngine;

namespace Prime31
{
	public class P31Error
	{
		public string message;
	}

	public class AbstractManager : MonoBehaviour
	{
		// Puts the manager component on its own kept object, as Prime31 does for native callbacks.
		public static void initialize(Type type)
		{
			GameObject go = new GameObject("prime[31] " + type.Name);
			go.AddComponent(type.Name);
			DontDestroyOnLoad(go);
		}
	}
}

namespace P31RestKit
{
	internal class Placeholder
	{
	}
}
