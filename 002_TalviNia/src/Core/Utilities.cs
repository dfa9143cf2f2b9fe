using System;
using System.Collections.Generic;
using System.Text;
using UnityEngine;

namespace Utilities
{
	public static class TimeHelper
	{
		public static void GetTimeFormat(double seconds, out int hours, out int minutes, out int secs, out int milliseconds)
		{
			TimeSpan span = TimeSpan.FromSeconds(seconds);
			hours = (int)span.TotalHours;
			minutes = span.Minutes;
			secs = span.Seconds;
			milliseconds = span.Milliseconds;
		}

		/// <summary>
		/// Text as "mm:ss.fff", with "h:" in front from an hour up; 75.5 gives "01:15.500".
		/// </summary>
		public static void GetTimeFormat(double seconds, out int hours, out int minutes, out int secs, out int milliseconds, out string text, StringBuilder builder)
		{
			GetTimeFormat(seconds, out hours, out minutes, out secs, out milliseconds);
			builder.Length = 0;
			if (hours > 0)
			{
				builder.Append(hours).Append(':');
			}
			builder.Append(minutes.ToString("00")).Append(':').Append(secs.ToString("00")).Append('.').Append(milliseconds.ToString("000"));
			text = builder.ToString();
		}
	}

	public static class MathHelper
	{
		public static string FormatToDecimalPlace(float value, int places)
		{
			return value.ToString("F" + places);
		}

		/// <summary>
		/// Where the segment from linePoint along lineVec crosses the plane; false when it does not.
		/// </summary>
		public static bool LinePlaneIntersection(out Vector3? intersection, Vector3 linePoint, Vector3 lineVec, Vector3 planeNormal, Vector3 planePoint)
		{
			intersection = null;
			float along = Vector3.Dot(lineVec, planeNormal);
			if (along == 0f)
			{
				return false;
			}
			float t = Vector3.Dot(planePoint - linePoint, planeNormal) / along;
			if (t < 0f || t > 1f)
			{
				return false;
			}
			intersection = linePoint + lineVec * t;
			return true;
		}
	}

	public static class StringHelper
	{
		/// <summary>
		/// Zero-pads the digits of the text to the width: "7" gives "0007" for 4.
		/// </summary>
		public static string PadIntegerInString(string text, int width)
		{
			return text.PadLeft(width, '0');
		}
	}

	public static class EnumHelper
	{
		public static List<T> EnumToList<T>()
		{
			return new List<T>((T[])Enum.GetValues(typeof(T)));
		}
	}

	public static class GameObjectHelpers
	{
		public static GameObject FindChildWithName(GameObject parent, string name)
		{
			return ModuleContext.FindChild(parent.transform, name);
		}
	}

	public static class WorldObjectHelpers
	{
		/// <summary>
		/// An entity of the rules Object from the EntityObjectManager, named, placed and put under parent.
		/// </summary>
		public static GameObject SpawnObject(GameObject parent, string name, Rules.Object definition, Vector3 position, Quaternion rotation)
		{
			GameObject spawned = Singleton<EntityObjectManager>.Instance.Reuse(definition);
			if (!string.IsNullOrEmpty(name))
			{
				spawned.name = name;
			}
			if (parent != null)
			{
				spawned.transform.parent = parent.transform;
			}
			spawned.transform.position = position;
			spawned.transform.rotation = rotation;
			return spawned;
		}
	}

	public static class LayerHelpers
	{
		/// <summary>
		/// Sets the layer on the object and its children down to depth levels below it.
		/// </summary>
		public static void SetLayersRecursively(GameObject obj, int layer, float depth)
		{
			obj.layer = layer;
			if (depth > 0f)
			{
				foreach (Transform child in obj.transform)
				{
					SetLayersRecursively(child.gameObject, layer, depth - 1f);
				}
			}
		}
	}
}

namespace GameConst
{
	public static class Enums
	{
		public enum CurrencyTypes
		{
			None,
			Currency,
			PremiumCurrency
		}

		public enum MissionTypes
		{
			noneSelected,
			Other,
			Bronze,
			Silver,
			Gold
		}
	}
}

// The namespace LandingScreenContext names; nothing in it is used.
namespace Dependency
{
}
