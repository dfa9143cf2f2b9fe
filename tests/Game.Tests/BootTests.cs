/*
 * Drives whole game starts through the engine's frame loop and checks what the boot leaves behind:
 * the scenes passed, the player save, platform calls, the loading bar, applied preferences, the
 * landing-screen settings and the double-Escape quit. xUnit builds a new instance for each test,
 * so each test gets its own data folder through GAME_DATA_DIR. Dispose deletes that folder and
 * sets quality level 3. Boot resets the engine, clears queued popups and flushes cached saves, so
 * a second Boot in one test acts like a new process reading the files the first one wrote.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using TalviNia;
using UnityEngine;
using UnityEngine.StandIn;
using Xunit;
using static GameStart;

public class BootTests : IDisposable
{
	/// <summary>
	/// Prefix of the settings panel's controls; the settings test appends names such as Music,
	/// Language/Right or Fastest.
	/// </summary>
	const string Settings = "UI/Popups/settings/Panel/";

	readonly string m_DataDir = Path.Combine(Path.GetTempPath(), "boot-tests-" + Guid.NewGuid());
	/// <summary>
	/// Scene names in the order Boot saw them, with consecutive repeats dropped.
	/// </summary>
	readonly List<string> m_Scenes = new List<string>();

	public BootTests()
	{
		// Points the game's data folder at this instance's directory before the engine is reset.
		Environment.SetEnvironmentVariable("GAME_DATA_DIR", m_DataDir);
		Engine.Reset();
	}

	public void Dispose()
	{
		QualitySettings.SetQualityLevel(3, false);
		Directory.Delete(m_DataDir, true);
	}

	// One start as the host runs it (a new process: no texts cached from a run before), the boot scene until the
	// landing screen has settled, noting the scenes passed.
	PlayerData Boot()
	{
		Engine.Reset();
		PopupManager.Instance.ClearAllRequests();
		// Before the first Boot no persistence manager may exist yet; when one does, flushing its
		// cache makes the next load read from disk.
		if (PersistenceManager.Instance != null)
		{
			PersistenceManager.Instance.FlushCache();
		}
		Engine.LoadScene("boot");
		m_Scenes.Clear();
		m_Scenes.Add(Application.loadedLevelName);
		// Steps frames until the landing screen is loaded, capped at 3000 so a stuck boot ends the
		// loop and the assertions report it.
		for (int i = 0; i < 3000 && Application.loadedLevelName != "LandingScreen"; i++)
		{
			Engine.Frame();
			if (m_Scenes.Last() != Application.loadedLevelName)
			{
				m_Scenes.Add(Application.loadedLevelName);
			}
		}
		// 30 more frames let the landing screen settle before the saved data is read.
		Engine.Step(30);
		return Singleton<GameManager>.Instance.SavedData.PersistentPlayerData;
	}

	static void Tap(string path)
	{
		UICamera.Notify(GameObject.Find(path), "OnClick", null);
		Engine.Frame();
	}

	static float Volume(string category)
	{
		return SingletonMonoBehaviour<AudioController>.Instance._GetCategory(category).Volume;
	}

	[Fact]
	public void FirstRunWritesANewPlayerAndALaterRunLoadsIt()
	{
		PlayerData player = Boot();

		Assert.Equal(new[] { "boot", "SplashScreen", "LandingScreen" }, m_Scenes);
		Assert.True(File.Exists(PersistenceManager.Instance.GetPath() + "PersistentPlayerData.dat"));
		Assert.Equal(1, player.sessionNumber);
		Assert.Equal(10, player.ticketCount);
		// The first-run init call carries the device identifier; the second boot below must log
		// only the start-game call.
		Assert.Equal(new[] { "UGCFirstInit(" + SystemInfo.deviceUniqueIdentifier + ")", "UGC_startgame_times(code)" },
			Engine.AndroidCalls.Where(c => c.StartsWith("UGC")));
		player.premiumCurrency = 42;
		// Writes the changed currency to disk so the next Boot, after its cache flush, reads 42
		// back.
		Singleton<GameManager>.Instance.SavedData.SavePlayerData(false);

		player = Boot();

		Assert.Equal("LandingScreen", Application.loadedLevelName);
		Assert.Equal(2, player.sessionNumber);
		Assert.Equal(42, player.premiumCurrency);
		Assert.Equal(new[] { "UGC_startgame_times(code)" }, Engine.AndroidCalls.Where(c => c.StartsWith("UGC")));
	}

	[Fact]
	public void BrokenSaveWipesTheSavesAndStartsANewPlayer()
	{
		PlayerData player = Boot();
		player.premiumCurrency = 42;
		Singleton<GameManager>.Instance.SavedData.SavePlayerData(false);
		// Breaking a different save file is enough: the next boot starts a new player, so the
		// session number is back at 1 and currency at 0.
		File.WriteAllText(PersistenceManager.Instance.GetPath() + "MasterLocalData.dat", "broken");

		player = Boot();

		Assert.Equal("LandingScreen", Application.loadedLevelName);
		Assert.Equal(1, player.sessionNumber);
		Assert.Equal(0, player.premiumCurrency);
	}

	[Fact]
	public void LoadingBarAndBackgroundsFollowTheRulesFilesRead()
	{
		Engine.LoadScene("boot");
		GameLoader loader = (GameLoader)UnityEngine.Object.FindObjectOfType(typeof(GameLoader));
		UISlider bar = loader.m_loadBarSlider;
		GameObject[] backgrounds = { loader.loadingBg1, loader.loadingBg2, loader.loadingBg3 };
		List<string> seen = new List<string>();
		// Records each distinct pair of bar value, to one decimal, and the index of the active
		// background; FindIndex gives -1 if none is shown.
		for (int i = 0; i < 300 && !loader.Ready; i++)
		{
			Engine.Frame();
			string state = bar.rawValue.ToString("0.0") + " " + Array.FindIndex(backgrounds, b => b.activeSelf);
			if (seen.LastOrDefault() != state)
			{
				seen.Add(state);
			}
		}

		int files = RulesSystemCallbacks.rulesIncludeFilesToProcess.Count;
		Assert.Equal(5, files);
		// Five rules files make five bar steps of 0.2. The background changes every two steps: 0.0
		// and 0.2 show the first, 0.4 and 0.6 the second, 0.8 and 1.0 the third.
		Assert.Equal(files, bar.numberOfSteps);
		Assert.Equal(new[] { "0.0 0", "0.2 0", "0.4 1", "0.6 1", "0.8 2", "1.0 2" }, seen);
		Assert.NotNull(Rules.RulesManager.Instance().GetByName<Rules.Campaign>("ForgeWorld", true));
	}

	[Fact]
	public void SavedQualityAndSoundAreAppliedAndTheLanguageFollowsTheSystem()
	{
		PlayerPrefs.SetInt("Quality", 0);
		PlayerPrefs.SetInt("Music", 1);
		PlayerPrefs.SetInt("Sfx", 0);
		// Language 1 is stored, but the boot resets it to 0 to follow the system language, while
		// the stored quality and sound are kept.
		PlayerPrefs.SetInt("Language", 1);
		PlayerPrefs.Save();

		Boot();

		Assert.Equal(0, QualitySettings.GetQualityLevel());
		Assert.Equal(1f, Volume("Music"));
		// Sfx 0 mutes both the Ski and Environment categories.
		Assert.Equal(0f, Volume("Ski"));
		Assert.Equal(0f, Volume("Environment"));
		Assert.Equal(0, PlayerPrefs.GetInt("Language"));
		Assert.Equal("Start Tutorial", Text("UI/GoRace/Tutorial"));
	}

	[Fact]
	public void LandingSettingsSwitchLanguageSoundAndQuality()
	{
		Boot();
		Tap("UI/Options");
		Assert.Equal("Music", Text(Settings + "Music"));

		Tap(Settings + "Language/Right");

		Assert.Equal(1, PlayerPrefs.GetInt("Language"));
		Assert.Equal("Musique", Text(Settings + "Music"));
		Assert.Equal("Commencer le tutoriel", Text("UI/GoRace/Tutorial"));
		Assert.Equal(0f, Volume("Music"));

		Tap(Settings + "Music");

		Assert.Equal(1, PlayerPrefs.GetInt("Music"));
		Assert.Equal(1f, Volume("Music"));
		Assert.Equal(0f, Volume("Ski"));

		// Choosing the fastest quality goes through garbage_collector_screen, which records
		// LandingScreen as its return scene; the extra frame lets that load start.
		Tap(Settings + "Fastest");
		Engine.Frame();

		Assert.Equal("garbage_collector_screen", Application.loadedLevelName);
		Assert.Equal(0, PlayerPrefs.GetInt("Quality"));
		Assert.Equal("LandingScreen", Singleton<GameManager>.Instance.SessionData.garbageCollectorSceneSetup.sceneName);
		Engine.Step(10);
		Assert.Equal("LandingScreen", Application.loadedLevelName);
		Assert.Equal(0, QualitySettings.GetQualityLevel());

		// After the return, the landing screen still leads through the tutorial and the map to the
		// pre-race screen.
		Engine.Step(40);
		Tap("UI/GoRace/Tutorial");
		Engine.Step(10);
		Tap("Map/Node1");
		Engine.Step(10);
		Assert.Equal("pre_race_screen", Application.loadedLevelName);
	}

	[Fact]
	public void EscapeTwiceWithinTwoSecondsQuits()
	{
		Boot();

		Engine.PressKey(KeyCode.Escape);
		Engine.Frame();
		Assert.Equal(new[] { "showToast()" }, Engine.AndroidCalls.Where(c => c.StartsWith("showToast")));
		// The second press, 70 frames after the first, only shows another toast. The third, 30
		// frames after the second, quits, so the quit window lies between those two gaps.
		Engine.Step(70);
		Engine.PressKey(KeyCode.Escape);
		Engine.Frame();
		Assert.False(Engine.QuitRequested);
		Assert.Equal(2, Engine.AndroidCalls.Count(c => c.StartsWith("showToast")));
		Engine.Step(30);
		Engine.PressKey(KeyCode.Escape);
		Engine.Frame();

		Assert.True(Engine.QuitRequested);
	}
}
