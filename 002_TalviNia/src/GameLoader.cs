/*
 * Brings the game up from a loading scene in three phases driven by Update. After a short frame
 * wait, StartSetup creates the manager singletons and starts the rules system. The rule include
 * files are then read one per frame, while a load bar and three backgrounds track progress.
 * Finally, CompleteSetup initializes the managers, keeps them alive across scene loads and applies
 * saved settings. Progress through the include list is split between two places: ProcessingRules
 * in Update advances m_rulesIncludeIndex, and the ProcessFiles coroutine reads the file at that
 * index at the end of each frame, then switches to the last phase when the list is done.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using TalviNia;
using UnityEngine;
using Debug = UnityEngine.Debug;
using Object = UnityEngine.Object;

public class GameLoader : MonoBehaviour
{
	/// <summary>
	/// The phase Update dispatches on; it only moves forward, to PROCESSING_RULES in StartSetup and
	/// to POST_RULES at the end of ProcessFiles.
	/// </summary>
	private enum SetupPhase
	{
		PRE_RULES,
		PROCESSING_RULES,
		POST_RULES
	}

	/// <summary>
	/// Set true as the last step of CompleteSetup; once true, Update does no more setup work.
	/// </summary>
	public bool Ready = false;

	public GameObject m_connectingToNetworkIndicator;

	public UISlider m_loadBarSlider;

	public GameObject loadingBg1;

	public float loadingBG1StartPercentage;

	public GameObject loadingBg2;

	public float loadingBG2StartPercentage;

	public GameObject loadingBg3;

	public float loadingBG3StartPercentage;

	public LanguageFontInfo languageFontInfo;

	private SetupPhase m_setupPhase;

	private int m_rulesIncludeIndex;

	private int m_totalRulesIncludes;

	private Stopwatch EventTimer = new Stopwatch();

	/// <summary>
	/// Update counts this down and skips setup while the old value is above zero: values 10 down to
	/// 1 are skipped, so setup starts on the eleventh frame.
	/// </summary>
	private int framesTillInit = 10;

	private bool printTime;

	/// <summary>
	/// Total seconds at the previous PrintTime mark, used to report the time between marks;
	/// StartSetup zeroes it together with the stopwatch.
	/// </summary>
	private double lastTime;

	/// <summary>
	/// When printTime is set, logs the seconds since the previous mark and since the stopwatch
	/// started; for example, a mark at 1.2 s after one at 0.5 s logs 0.7000 of 1.2000. Ticks are
	/// divided by Stopwatch.Frequency because ElapsedTicks counts raw timer ticks, not seconds.
	/// </summary>
	private void PrintTime(string id)
	{
		if (printTime)
		{
			double ticksPerSecond = Stopwatch.Frequency;
			double totalSeconds = (double)EventTimer.ElapsedTicks / ticksPerSecond;
			double sinceLastMark = totalSeconds - lastTime;
			lastTime = totalSeconds;
			Debug.Log(string.Format("TIMING: {0}: {1:0.0000} of {2:0.0000}", id, sinceLastMark, totalSeconds));
		}
	}

	public void Update()
	{
		// The post-decrement compares the value before counting down, so the countdown keeps
		// running but nothing is dispatched after Ready is set.
		if (framesTillInit-- <= 0 && !Ready)
		{
			switch (m_setupPhase)
			{
			case SetupPhase.PRE_RULES:
				StartSetup();
				break;
			case SetupPhase.PROCESSING_RULES:
				ProcessingRules();
				break;
			case SetupPhase.POST_RULES:
				CompleteSetup();
				break;
			}
		}
	}

	/// <summary>
	/// Runs once, on the first eligible frame; it mostly creates managers, and most of their
	/// Initialize calls wait for CompleteSetup after the rule files are read.
	/// </summary>
	private void StartSetup()
	{
		Debug.Log("wochaoaaa");
		if (printTime)
		{
			lastTime = 0.0;
			EventTimer.Reset();
			EventTimer.Start();
		}
		// A PlayerPrefs flag marks the first launch, so the activity's first-run call with the
		// device identifier is made only when the flag is absent, while the call below is made on
		// every launch.
		if (!PlayerPrefs.HasKey("umengfirstkey"))
		{
			PlayerPrefs.SetInt("umengfirstkey", 100);
			string deviceUniqueIdentifier = SystemInfo.deviceUniqueIdentifier;
			using (AndroidJavaClass unityPlayer = new AndroidJavaClass("com.unity3d.player.UnityPlayer"))
			{
				AndroidJavaObject currentActivity = unityPlayer.GetStatic<AndroidJavaObject>("currentActivity");
				currentActivity.Call("UGCFirstInit", deviceUniqueIdentifier);
			}
		}
		using (AndroidJavaClass unityPlayer = new AndroidJavaClass("com.unity3d.player.UnityPlayer"))
		{
			AndroidJavaObject currentActivity = unityPlayer.GetStatic<AndroidJavaObject>("currentActivity");
			currentActivity.Call("UGC_startgame_times", "code");
		}
		PrintTime("Start");
		// AssetManager gets the font info straight after it is created; LocManager is initialized
		// only after all the creates above and before the tutorial manager and rules system are
		// set up.
		Singleton<AssetHistory>.Create();
		Singleton<AssetManager>.Create();
		Singleton<AssetManager>.Instance.languageFontInfo = languageFontInfo;
		Singleton<VFXManager>.Create();
		Singleton<Audio.AudioManager>.Create();
		Singleton<GameManager>.Create();
		LocManager.Create();
		Singleton<OnlineManager>.Create();
		FRSOnlineManager.HijackCreate();
		PopupManager.Create();
		Singleton<SwrveAnalyticsWrapper>.AttemptCreatePrefab();
		Singleton<ChartboostZalbeniaManager>.AttemptCreatePrefab();
		UnityCloudHelper.Initialize();
		PrintTime("After first creates");
		Singleton<UserPictureDownloader>.Create();
		PersistenceManager.Create();
		Singleton<EntityObjectManager>.Create();
		Singleton<GameplayTuningManager>.Create();
		Singleton<RulesEventsTracker>.Create();
		Singleton<Achievement.AchievementManager>.Create();
		Singleton<StoreManager>.Create();
		Singleton<NotificationManager>.Create();
		PrintTime("After second creates");
		LocManager.Instance.Initialize();
		Singleton<Tutorial.TutorialManager>.Create();
		PrintTime("Before Rules");
		// Init fills rulesIncludeFilesToProcess, whose count then sizes the load bar steps and
		// bounds the ProcessFiles loop.
		RulesSystemCallbacks.Init();
		PrintTime("After Rules");
		m_totalRulesIncludes = RulesSystemCallbacks.rulesIncludeFilesToProcess.Count;
		m_rulesIncludeIndex = 0;
		m_loadBarSlider.numberOfSteps = m_totalRulesIncludes;
		m_setupPhase = SetupPhase.PROCESSING_RULES;
		// StartCoroutine runs ProcessFiles up to its first yield right away, so include file 0 is
		// read during this frame; with an empty list it sets POST_RULES at once.
		StartCoroutine(ProcessFiles(RulesSystemCallbacks.rulesIncludeFilesToProcess));
	}

	/// <summary>
	/// Called once per frame during PROCESSING_RULES; its increment is what moves ProcessFiles on
	/// to the next file, which the coroutine reads at the end of this same frame.
	/// </summary>
	private void ProcessingRules()
	{
		m_rulesIncludeIndex++;
		// Fraction loaded, for example 3 of 12 gives 0.25. With zero files the coroutine ends at
		// once and moves the phase past this one, so this never divides by zero.
		float loadedFraction = Convert.ToSingle(m_rulesIncludeIndex) / Convert.ToSingle(m_totalRulesIncludes);
		// Thresholds are tested from the third down with a strict greater-than, so the highest one
		// passed decides; with thresholds 0.1, 0.4 and 0.7, a fraction of 0.5 shows only the
		// second background, and 0.1 or less shows none.
		if (loadedFraction > loadingBG3StartPercentage)
		{
			loadingBg1.SetActive(false);
			loadingBg2.SetActive(false);
			loadingBg3.SetActive(true);
		}
		else if (loadedFraction > loadingBG2StartPercentage)
		{
			loadingBg1.SetActive(false);
			loadingBg2.SetActive(true);
			loadingBg3.SetActive(false);
		}
		else if (loadedFraction > loadingBG1StartPercentage)
		{
			loadingBg1.SetActive(true);
			loadingBg2.SetActive(false);
			loadingBg3.SetActive(false);
		}
		else
		{
			loadingBg1.SetActive(false);
			loadingBg2.SetActive(false);
			loadingBg3.SetActive(false);
		}
		m_loadBarSlider.sliderValue = loadedFraction;
	}

	/// <summary>
	/// Runs in the frame after ProcessFiles sets POST_RULES; it initializes the managers in a fixed
	/// order and ends by setting Ready.
	/// </summary>
	private void CompleteSetup()
	{
		Singleton<AssetHistory>.Instance.Initialize();
		Singleton<AssetManager>.Instance.Initialize();
		Singleton<VFXManager>.Instance.Initialize();
		Singleton<Audio.AudioManager>.Instance.Initialize(true, 4);
		Singleton<GameManager>.Instance.Initialize();
		Singleton<GameplayTuningManager>.Instance.Initialize();
		PopupManager.Instance.Initialize();
		Singleton<OnlineManager>.Instance.Initialize();
		Singleton<OnlineManager>.Instance.AnalyzeSocialNetworks();
		m_connectingToNetworkIndicator.SetActive(true);
		PersistenceManager.Instance.Initialize();
		// Encryption is configured after the persistence manager is initialized and before the
		// game manager's saved and session data are initialized.
		PersistenceManager.UseEncryption(true, false, "ENCRYPTION_KEY_PLACEHOLDER", "SALT_PLACEHOLDER");
		Singleton<EntityObjectManager>.Instance.Initialize();
		Singleton<GameManager>.Instance.SavedData.Initialize();
		Singleton<GameManager>.Instance.SessionData.Initialize();
		Singleton<RulesEventsTracker>.Instance.Initialize();
		Singleton<Achievement.AchievementManager>.Instance.Initialize(new AchievementCallbacks());
		Singleton<NotificationManager>.Instance.Initialize();
		Singleton<Tutorial.TutorialManager>.Instance.Intitialize(new Tutorial.TutorialCallbacks(), new Tutorial.UnlockCallbacks());
		Singleton<GameManager>.Instance.UseTransitionWipe("Transition_wipe", "Misc/");
		Singleton<GameManager>.Instance.EnableSignalledLevelLoads();
		Singleton<FRSInAppPurchaseUtility>.Create();
		Singleton<SwrveAnalyticsWrapper>.Instance.Initialize(new SwrveEventsCallbacks());
		// Sessions are counted only when the analytics wrapper exists: the number is raised and
		// saved before the event is sent, and the event name pads it to four digits, so session 7
		// gives Session.0007, with campaign progress and currency counts as attributes.
		if (Singleton<SwrveAnalyticsWrapper>.Exists)
		{
			Singleton<GameManager>.Instance.SavedData.PersistentPlayerData.sessionNumber++;
			Singleton<GameManager>.Instance.SavedData.SavePlayerData(false);
			Dictionary<string, string> attributes = new Dictionary<string, string>
			{
				{
					"campaignLevel",
					Singleton<GameManager>.Instance.SavedData.CampaignData.myCampaignProgress.ToString()
				},
				{
					"premiumCurrency",
					Singleton<GameManager>.Instance.SavedData.PersistentPlayerData.premiumCurrency.ToString()
				},
				{
					"currency",
					Singleton<GameManager>.Instance.SavedData.PersistentPlayerData.loot.ToString()
				},
				{
					"tickets",
					Singleton<GameManager>.Instance.SavedData.PersistentPlayerData.ticketCount.ToString()
				}
			};
			Singleton<SwrveAnalyticsWrapper>.Instance.NamedEvent("Session." + Singleton<GameManager>.Instance.SavedData.PersistentPlayerData.sessionNumber.ToString("D4"), attributes);
		}
		// Only production builds load the analytics prefab from Resources; a missing prefab or a
		// failed instantiation is logged as an error, not thrown.
		if (FRSOnlineManager.FRSInstance.isProduction)
		{
			Debug.Log("Loading Game Analytics");
			Object original = Resources.Load("GameAnalyticsWrapper");
			if (original != null)
			{
				GameObject analyticsWrapper = (GameObject)Object.Instantiate(original);
				if (analyticsWrapper == null)
				{
					Debug.LogError("ga_wrapperGO is null!");
				}
			}
			else
			{
				Debug.LogError("ga_wrapper is null!");
			}
		}
		PrintTime("After other inits");
		// The component is added by type name onto the game manager's GameObject.
		Singleton<GameManager>.Instance.gameObject.AddComponent("PushNotificationsAndroid");
		Debug.Log("PushNotificationsAndroid created");
		// Keeps each manager alive across scene loads; DataDebugHelper is created and kept the
		// same way just below.
		Object.DontDestroyOnLoad(Singleton<AssetHistory>.Instance);
		Object.DontDestroyOnLoad(Singleton<AssetManager>.Instance);
		Object.DontDestroyOnLoad(Singleton<VFXManager>.Instance);
		Object.DontDestroyOnLoad(Singleton<Audio.AudioManager>.Instance);
		Object.DontDestroyOnLoad(Singleton<GameManager>.Instance);
		Object.DontDestroyOnLoad(Singleton<OnlineManager>.Instance);
		Object.DontDestroyOnLoad(Singleton<SwrveAnalyticsWrapper>.Instance);
		Object.DontDestroyOnLoad(Singleton<ChartboostZalbeniaManager>.Instance);
		Object.DontDestroyOnLoad(Singleton<UserPictureDownloader>.Instance);
		Object.DontDestroyOnLoad(Singleton<EntityObjectManager>.Instance);
		Object.DontDestroyOnLoad(Singleton<GameplayTuningManager>.Instance);
		Object.DontDestroyOnLoad(Singleton<RulesEventsTracker>.Instance);
		Object.DontDestroyOnLoad(Singleton<Achievement.AchievementManager>.Instance);
		Object.DontDestroyOnLoad(Singleton<StoreManager>.Instance);
		Object.DontDestroyOnLoad(Singleton<FRSInAppPurchaseUtility>.Instance);
		Object.DontDestroyOnLoad(Singleton<NotificationManager>.Instance);
		Object.DontDestroyOnLoad(Singleton<Tutorial.TutorialManager>.Instance);
		Singleton<DataDebugHelper>.AttemptCreatePrefab();
		Object.DontDestroyOnLoad(Singleton<DataDebugHelper>.Instance);
		Singleton<GameManager>.Instance.SessionData.InitializeGameSideNotifications();
		SetupGameSettings();
		PrintTime("End setup");
		Ready = true;
	}

	private void SetLanguageFont(LanguageText currentLanguageText)
	{
		if (languageFontInfo)
		{
		}
	}

	/// <summary>
	/// Applies the saved quality level if there is one, defaults Music and Sfx to 0 when they are
	/// missing, picks a language from the system language and stores its position in
	/// EnabledLanguages under Language.
	/// </summary>
	private void SetupGameSettings()
	{
		bool prefsChanged = false;
		if (PlayerPrefs.HasKey("Quality"))
		{
			QualitySettings.SetQualityLevel(PlayerPrefs.GetInt("Quality"), applyExpensiveChanges: false);
		}
		if (!PlayerPrefs.HasKey("Music"))
		{
			PlayerPrefs.SetInt("Music", 0);
			prefsChanged = true;
		}
		if (!PlayerPrefs.HasKey("Sfx"))
		{
			PlayerPrefs.SetInt("Sfx", 0);
			prefsChanged = true;
		}
		LanguageText languageText = LanguageSwitcherManager.Instance.OnSelectLanguage(Application.systemLanguage);
		Debug.Log(Application.systemLanguage);
		SetLanguageFont(languageText);
		// Stays 0 when the chosen language is not among EnabledLanguages, so index 0 is stored in
		// that case.
		int languageIndex = 0;
		for (int i = 0; i < LanguageSwitcherManager.Instance.EnabledLanguages.Count; i++)
		{
			if (LanguageSwitcherManager.Instance.EnabledLanguages[i] == languageText)
			{
				languageIndex = i;
				break;
			}
		}
		PlayerPrefs.SetInt("Language", languageIndex);
		// Language is written on every run, so this flag is always true here and the prefs are
		// saved every time.
		prefsChanged = true;
		if (prefsChanged)
		{
			PlayerPrefs.Save();
		}
	}

	/// <summary>
	/// Reads the file at m_rulesIncludeIndex once per frame but never advances the index itself;
	/// WaitForEndOfFrame puts each read after that frame's Update. With 3 files, file 0 is read
	/// inside StartSetup and files 1 and 2 over the next two frames; once the third Update raises
	/// the index to 3, the loop ends and POST_RULES is set.
	/// </summary>
	public IEnumerator ProcessFiles(List<Rules.IncludeFile> files)
	{
		while (m_rulesIncludeIndex < m_totalRulesIncludes)
		{
			Rules.IncludeFile inc = files.ElementAt(m_rulesIncludeIndex);
			Rules.RulesManager.Instance().ReadXMLFile(inc.href);
			PrintTime(inc.href);
			yield return new WaitForEndOfFrame();
		}
		m_setupPhase = SetupPhase.POST_RULES;
		yield return 1;
	}
}
