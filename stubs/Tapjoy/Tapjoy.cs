// Stand-in for the Tapjoy plug-in: completed actions are recorded.
using System.Collections.Generic;

public class TapjoyEvent
{
}

public static class TapjoyPlugin
{
	public static List<string> completedActions = new List<string>();

	public static void ActionComplete(string actionID)
	{
		completedActions.Add(actionID);
	}
}
