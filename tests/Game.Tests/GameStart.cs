using System;
using System.IO;
using System.Reflection;
using UnityEngine;
using UnityEngine.StandIn;
using Xunit;

// A run against the ad service stand-in on this machine, in a fresh data folder, with no ad manager left from before.
public abstract class AdServiceRun : IDisposable
{
	protected readonly AdService.AdServiceStandIn m_Service = new AdService.AdServiceStandIn();
	readonly string m_DataDir;

	protected AdServiceRun(string dataFolderName)
	{
		m_DataDir = Path.Combine(Path.GetTempPath(), dataFolderName + "-" + Guid.NewGuid());
		Environment.SetEnvironmentVariable("GAME_DATA_DIR", m_DataDir);
		Environment.SetEnvironmentVariable("GAME_HOSTS", "ads.example.invalid=127.0.0.1:" + m_Service.Start());
		GameStart.ForgetAdManager();
	}

	public void Dispose()
	{
		m_Service.Stop();
		Environment.SetEnvironmentVariable("GAME_HOSTS", null);
		GameStart.ForgetAdManager();
		Time.timeScale = 1f;
		Directory.Delete(m_DataDir, true);
	}
}

static class GameStart
{
	// The game as the host starts it: the boot scene until the landing screen has started, in a fresh
	// data folder when one is named.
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
		// The landing screen starts on the next frame; leaving before would leave its handlers behind.
		Engine.Step(2);
		return Singleton<GameManager>.Instance;
	}

	// A scene change without the wipe, as a button leads there.
	public static void Enter(string scene)
	{
		Singleton<GameManager>.Instance.TransitionScene(scene, true);
		Engine.Step(10);
		Assert.Equal(scene, Application.loadedLevelName);
	}

	// A UI click as NGUI sends it, then the frames the screen needs to answer.
	public static void Tap(string path)
	{
		UICamera.Notify(GameObject.Find(path), "OnClick", null);
		Engine.Step(10);
	}

	// Interstitial keeps its ad manager in a static field for the whole run: each test and each start of the host
	// begins without one, as a new process does.
	public static void ForgetAdManager()
	{
		typeof(Unity.Ads.Interstitial).GetField("m_Manager", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
	}

	public static string Text(string path)
	{
		return GameObject.Find(path).GetComponent<UILabel>().text;
	}
}
