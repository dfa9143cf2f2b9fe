// Stand-in for UnityEngine (engine): Android Java bridge (records calls), movies, quality levels, Social.
using System;
using UnityEngine.StandIn;

namespace UnityEngine
{
	public class AndroidJavaObject : IDisposable
	{
		public AndroidJavaObject(string className, params object[] args)
		{
		}

		// Recorded and logged as "Method(arg1,arg2)"; the device answers nothing.
		public void Call(string methodName, params object[] args)
		{
			string call = methodName + "(" + string.Join(",", args) + ")";
			Engine.AndroidCalls.Add(call);
			Debug.Log("Android: " + call);
		}

		public void Dispose()
		{
		}
	}

	public class AndroidJavaClass : AndroidJavaObject
	{
		public AndroidJavaClass(string className) : base(className)
		{
		}

		public T GetStatic<T>(string fieldName)
		{
			object value = fieldName == "currentActivity" ? new AndroidJavaObject("android.app.Activity") : null;
			return value is T ? (T)value : default(T);
		}
	}

	public enum FullScreenMovieControlMode
	{
		Full, Minimal, CancelOnInput, Hidden
	}

	public static class Handheld
	{
		public static bool PlayFullScreenMovie(string path, Color bgColor, FullScreenMovieControlMode controlMode)
		{
			return true;
		}
	}

	// Unity's default levels plus "Testing", the level the landing screen benchmarks under.
	public static class QualitySettings
	{
		static readonly string[] s_Names = { "Fastest", "Fast", "Simple", "Good", "Beautiful", "Fantastic", "Testing" };
		static int s_Level = 3;

		public static string[] names { get { return (string[])s_Names.Clone(); } }

		public static int GetQualityLevel() { return s_Level; }

		public static void SetQualityLevel(int index, bool applyExpensiveChanges = true)
		{
			s_Level = Mathf.Clamp(index, 0, s_Names.Length - 1);
		}
	}

	public static class Social
	{
		public static void ShowAchievementsUI()
		{
		}
	}
}
