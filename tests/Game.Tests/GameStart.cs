using System;
using System.IO;
using UnityEngine;
using UnityEngine.StandIn;
using Xunit;

static class GameStart
{
	// The game as the host starts it: the boot scene until the landing screen, in a fresh data folder
	// when one is named.
	public static GameManager Boot(string dataFolderName)
	{
		if (dataFolderName != null)
		{
			Environment.SetEnvironmentVariable("GAME_DATA_DIR", Path.Combine(Path.GetTempPath(), dataFolderName + "-" + Guid.NewGuid()));
		}
		Engine.Reset();
		TalviNia.PopupManager.Instance.ClearAllRequests();
		Engine.LoadScene("boot");
		for (int i = 0; i < 3000 && Application.loadedLevelName != "LandingScreen"; i++)
		{
			Engine.Frame();
		}
		Assert.Equal("LandingScreen", Application.loadedLevelName);
		return Singleton<GameManager>.Instance;
	}
}
