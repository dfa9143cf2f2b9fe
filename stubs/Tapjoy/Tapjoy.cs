// Stand-in for the Tapjoy plug-in: completed actions are recorded and logged.
using System.Collections.Generic;
using UnityEngine;

public class TapjoyEvent
{
}

public static class TapjoyPlugin
{
	public static List<string> completedActions = new List<string>();

	public static void ActionComplete(string actionID)
	{
		completedActions.Add(actionID);
		Debug.Log("Tapjoy: action complete " + actionID);
	}
}
