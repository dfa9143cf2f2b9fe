/*
 * Runs the landing screen: it places and dresses the shared inventory player model, picks which
 * play button and panels show, and samples frame times. Start subscribes to the game manager's
 * pre-transition and transition events, and each handler unsubscribes itself after it runs. It
 * also subscribes to the settings popup's quality change, which rebuilds the player model and
 * reloads through the garbage collector scene. Update keeps a running frame-time average that can
 * set the quality level on the thirtieth frame, and it polls Escape for a two-press quit. Social
 * login callbacks either refresh the panels or reload the scene, and they start Swrve analytics
 * once.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using Rules;
using TalviNia;
using Dependency;
using Tutorial;

/// <summary>
/// Context of a landing screen.
/// </summary>
public class LandingScreenContext : ScreenContext
{
	public GameObject PlayButton;
	public GameObject StartTutorialButton;
	public GameObject OptionsButton;
	public GameObject FacebookButton;
	public GameObject GooglePlayButton;
	public GameObject GameCenterButton;

	public GameObject FacebookEnabled;
	public GameObject GooglePlayEnabled;
	public GameObject GameCenterEnabled;

	public GameObject SocialPanel;
	public GameObject GoRacePanel;
	public SettingsController SettingsPopupController;

	public Transform m_playerPosition;
	public GameObject m_inventoryPlayer;

	bool testingPerformance;

	float averageTime;
	int numFramerateSamples;
	float modelRefreshTimer = 0.0f;

	/// <summary>
	/// Set by the first Escape press and cleared two seconds later by waitforquit. A second press
	/// while it is set quits the application.
	/// </summary>
	bool ifquit;

	/// <summary>
	/// Looks the name up in QualitySettings.names and switches only if the name is found and
	/// differs from the current level. An unknown name leaves the level unchanged. Passing false
	/// skips applying the expensive changes.
	/// </summary>
	private void SetQualityByName(string name)
	{
		for(int i = 0; i < QualitySettings.names.Length; i++)
		{
			if(QualitySettings.names[i] == name)
			{
				if(QualitySettings.GetQualityLevel() != i)
				{
					QualitySettings.SetQualityLevel(i, false);
				}
				break;
			}
		}
	}

	private void SetupDefaultQualitySettings()
	{
		float avgTime = averageTime * 1000.0f;
		string message = string.Format("Average frame time is : {0:0.00} using quality setting: {1} ",avgTime,QualitySettings.GetQualityLevel());
		Debug.Log(message);
		
		// An average above 18 ms picks the lighter level. For example, an average of 0.020 s
		// becomes 20.00 ms and picks "Fastest". The result is saved under "Quality" before the
		// player model is rebuilt.
		if(avgTime > 18.0f)
		{
			SetQualityByName("Fastest");
		}
		else
		{
			SetQualityByName("Beautiful");
		}
		Debug.Log("Switching quality to: " + QualitySettings.GetQualityLevel());
		PlayerPrefs.SetInt("Quality", QualitySettings.GetQualityLevel());
		PlayerPrefs.Save();
		OnQualitySettingsChanged();
	}

	/// <summary>
	/// Start this instance.
	/// </summary>
	public override void Start ()
	{	
		base.Start ();
		
		ifquit = false;
		testingPerformance = (QualitySettings.names[QualitySettings.GetQualityLevel()]).Equals("Testing");

        Singleton<GameManager>.Instance.TransitionWipe.GetComponent<TransitionMonitor>().TransitionsEnabled = true;

		SocialPanel.SetActive(false);
		GoRacePanel.SetActive(false);
		
		m_inventoryPlayer = Singleton<GameManager>.Instance.SessionData.InventoryPlayerObject;
		m_inventoryPlayer.SetActive(true);
		m_inventoryPlayer.transform.position = m_playerPosition.position;
		m_inventoryPlayer.transform.rotation = m_playerPosition.rotation;
		
		// Until transitionScreen has set "dontUseDisplayGear", the player wears the rules'
		// "displayGear" loot. After that, it wears the gear equipped in the saved inventory.
		List<string> playerSPS = null;
		
		if (PlayerPrefs.HasKey("dontUseDisplayGear"))
			playerSPS = CommonInventoryManager.ExtractListOfEquippedGear(Singleton<GameManager>.Instance.SavedData.PersistentPlayerData.inventory);
		else
			playerSPS = RulesManager.instance.GetByName<Loot>("displayGear", true).rewards;

		GameLogicFunctions.EquipPlayerObject(m_gameManager.SessionData.InventoryPlayerObject, playerSPS, true);
		m_inventoryPlayer.GetComponent<AnimationController>().ForceInput("PreRacePage", false);
		m_inventoryPlayer.GetComponent<AnimationController>().ForceInput("InventoryPage", false);
		m_inventoryPlayer.GetComponent<AnimationController>().ForceInput("LandingPage", true);

		Singleton<OnlineManager>.Instance.logState();

		UIEventListener.Get(OptionsButton).onClick += OptionsButtonCallback;

		numFramerateSamples = 0;
		averageTime = 0;
		if(Singleton<GameManager>.Instance.lastSceneName == "campaign_screen")
		{
			Singleton<ChartboostZalbeniaManager>.Instance.ShowInterstitial("Campaign_To_Landing", 1f);
		}
		Singleton<GameManager>.Instance.OnPreTransitionScene += preTransitionScreen;	
		Singleton<GameManager>.Instance.OnTransitionScene += transitionScreen;
		
		SettingsPopupController.OnQualitySettingsChanged += OnQualitySettingsChanged;

		// Any stored "unlocks" value other than 1108 starts the tutorial, including a missing key,
		// which reads as 0.
		if(PlayerPrefs.GetInt("unlocks") != 1108) {
			Singleton<TutorialManager>.Instance.StartTutorial();
		}

		// The main tutorial branch counts as not begun when it has no entry or its progress is 0.
		// The tutorial button replaces the play button only in that case, and only if the unlocks
		// check also passes and TutorialComplete is still locked.
		bool tutOn = false;
		if(!Singleton<TutorialManager>.Instance.BranchProgression.ContainsKey("mainTutorialBranch") || Singleton<TutorialManager>.Instance.BranchProgression["mainTutorialBranch"] == 0) {
			tutOn = true;
		}

		if(PlayerPrefs.GetInt("unlocks") != 1108 && tutOn && !Singleton<TutorialManager>.Instance.IsUnlocked(UnlockType.TutorialComplete.ToString()))
		{
			tutOn = true;
			StartTutorialButton.SetActive(true);
			PlayButton.SetActive(false);
		}
		else {
			StartTutorialButton.SetActive(false);
			PlayButton.SetActive(true);
		}

		if (!PlayerPrefs.HasKey("UGC_UserName")) {
			openSelfcenter();
		}
	}

	void CheckClientVersion()
	{
		if (Singleton<OnlineManager>.Instance.m_clientVersion > DataObjectVersions.MasterLocalClientVersion)
		{
			m_popupValidator.m_popupManager.GetPopupByName("client_out_of_date").SetActive(true);
		}
	}

	/// <summary>
	/// Before leaving, reports progress for every achievement not marked invisible. It fires
	/// "exit_scene" to the audio controller's rules and to this screen only if an audio controller
	/// exists. Unsubscribing at the end makes this run once per visit.
	/// </summary>
	void preTransitionScreen()
	{		
		Dictionary<string, Achievement.AchievementInstance> achievementInstances = Singleton<Achievement.AchievementManager>.Instance.AchievementInstances;
		foreach(Achievement.AchievementInstance inst in achievementInstances.Values)
		{
			if(!inst.description.invisible)
			{
				Singleton<OnlineManager>.Instance.ReportAchievementProgress(inst);
			}
		}
		if(SingletonMonoBehaviour<AudioController>.DoesInstanceExist())
		{
			(SingletonMonoBehaviour<AudioController>.Instance.gameObject.GetComponent<RulesHandle>())
			.FireEvent("exit_scene");
			FireScreenEvent("exit_scene");
		}
		Singleton<GameManager>.Instance.OnPreTransitionScene -= preTransitionScreen;
	}

	/// <summary>
	/// On the first departure only, dresses the model in the saved inventory gear in place of the
	/// display gear. It then sets "dontUseDisplayGear" so that Start uses the saved gear from then
	/// on.
	/// </summary>
	void transitionScreen()
	{
		if (!PlayerPrefs.HasKey("dontUseDisplayGear"))
			GameLogicFunctions.EquipPlayerObject(m_inventoryPlayer, 
			                                     CommonInventoryManager.ExtractListOfEquippedGear(Singleton<GameManager>.Instance.SavedData.PersistentPlayerData.inventory) , 
			                                     true);
		
		PlayerPrefs.SetInt("dontUseDisplayGear", 1);
		m_gameManager.OnTransitionScene -= transitionScreen;
	}
	
	/// <summary>
	/// Update this instance.
	/// </summary>
	public override void Update( )
	{
		base.Update();
		
		// Each frame halves the distance to the new delta: an average of 0.016 s with a 0.020 s
		// frame becomes 0.018 s. The first frame seeds the average directly.
		if(averageTime != 0)
		{
			averageTime = (Time.deltaTime + averageTime)*0.5f;
		}
		else
		{
			averageTime = Time.deltaTime;
		}
		
		numFramerateSamples++;
		
		// The counter keeps rising, so this block runs once per visit, after 30 frames. This is
		// also when the social and race panels first appear.
		if(numFramerateSamples == 30)
		{
			if(testingPerformance)
				SetupDefaultQualitySettings();
			
			UpdateArtState();
		}
		
		// While a positive delay is set, it counts down. When it runs out, the model is
		// reactivated, the panels are refreshed and the animator is put back into the landing
		// pose.
		if(modelRefreshTimer > 0.0f)
		{
			modelRefreshTimer -= Time.deltaTime;
			if(modelRefreshTimer <= 0.0f)
			{
				Debug.Log("here refush the twice");
				m_inventoryPlayer.SetActive(true);				
				UpdateArtState();				
				m_inventoryPlayer.GetComponent<AnimationController>().ForceInput("PreRacePage", false);
				m_inventoryPlayer.GetComponent<AnimationController>().ForceInput("InventoryPage", false);
				m_inventoryPlayer.GetComponent<AnimationController>().ForceInput("LandingPage", true);	
			}
		}

		doquit();
	}

	void doquit () 
	{
		if( Input.GetKeyDown(KeyCode.Escape) ) 
		{
			if(ifquit) 
			{
				Application.Quit();
			} 
			else 
			{
				// The first press asks the current Android activity to show a toast and starts a
				// two-second window in which a second press quits.
				AndroidJavaClass jc = new AndroidJavaClass("com.unity3d.player.UnityPlayer");
				AndroidJavaObject jo = jc.GetStatic<AndroidJavaObject>("currentActivity");
				jo.Call("showToast");			
				StartCoroutine ("waitforquit");
			}
			ifquit = true;
		}
	}

	IEnumerator waitforquit()
	{
		yield return new WaitForSeconds(2);
		ifquit = false;
	}

	void OnQualitySettingsChanged()
	{	
		// Removes this screen's game manager handlers, then rebuilds and re-equips the inventory
		// player. It records "LandingScreen" in the garbage collector scene setup and loads that
		// scene directly.
		m_gameManager.OnPreTransitionScene -= preTransitionScreen;
		m_gameManager.OnPreTransitionScene -= transitionSceneEvent_OnPreTransitionScene;
		m_gameManager.OnTransitionScene -= transitionScreen;
		m_gameManager.SessionData.CreateInventoryPlayer();
		GameLogicFunctions.EquipPlayerObjectFromWargearManager(m_gameManager.SessionData.InventoryPlayerObject, true);
		m_gameManager.SessionData.garbageCollectorSceneSetup.sceneName = "LandingScreen";
		Application.LoadLevel("garbage_collector_screen");
	}

	public void OnDestroy()
	{
		Singleton<OnlineManager>.Instance.loginSucceededEvent -= OnOnlineLoginSucceeded;
		Singleton<OnlineManager>.Instance.socialNetworkLogin -= OnSocialNetworkLogin;
		Singleton<OnlineManager>.Instance.socialNetworkLogout -= OnSocialNetworkLogout;
	}
	
	/// <summary>
	/// Shows the social and race panels and the options button, and hides all three network
	/// buttons. It sets the Facebook and Google Play indicators from the online manager's
	/// connection state.
	/// </summary>
	public void UpdateArtState()
	{
		Singleton<OnlineManager>.Instance.logState();
		
		SocialPanel.SetActive(true);
		GoRacePanel.SetActive(true);
		OptionsButton.SetActive(true);
		FacebookButton.SetActive(false);
		GooglePlayButton.SetActive(false);
		GameCenterButton.SetActive(false);
						
		FacebookEnabled.SetActive(Singleton<OnlineManager>.Instance.SocialNetworkConnected("f"));
		
		//Google play button has to be turned off for launch
		GooglePlayButton.SetActive(false);
		GooglePlayEnabled.SetActive(Singleton<OnlineManager>.Instance.SocialNetworkConnected("o"));

	}

	public void HideArt()
	{
		OptionsButton.SetActive(false);
		FacebookButton.SetActive(false);
		GooglePlayButton.SetActive(false);
		GameCenterButton.SetActive(false);
	}

	public void LocalLoginCallback()
	{
		HideArt();
	}

	bool _initSwrve = false;
	/// <summary>
	/// Runs once per instance, guarded by _initSwrve. The Swrve ID is the saved one, or the device
	/// identifier if none is saved. When the server is connected and its user data holds a
	/// different non-empty ID, that ID replaces the local one and is saved. When offline, the
	/// online manager is switched to offline before Swrve starts. In both cases the currency, loot
	/// and ticket limit are sent as user properties.
	/// </summary>
	public void InitSwrve()
	{
		if (_initSwrve)
			return;

		_initSwrve = true;

		string swrveID = PlayerPrefs.GetString("SwrveID", SystemInfo.deviceUniqueIdentifier);

		if (Singleton<OnlineManager>.Instance.ServerConnected())
		{
			this.ReadyToLoad(null, 0);
			
			if (Singleton<OnlineManager>.Instance.mUserRawData.ContainsKey("SwrveID"))
			{
				string tmpSwrveID = Singleton<OnlineManager>.Instance.mUserRawData["SwrveID"] as string;
				if (!string.IsNullOrEmpty(tmpSwrveID) && swrveID != tmpSwrveID)
				{
					swrveID = tmpSwrveID;
					
					PlayerPrefs.SetString("SwrveID", swrveID);
					PlayerPrefs.Save();
				}
			}
			
			Singleton<SwrveAnalyticsWrapper>.Instance.InitSwrve(swrveID, FRSOnlineManager.FRSInstance.isProduction);
			Singleton<SwrveABTest>.Instance.RequestABTestData();
		}
		else
		{
			Singleton<OnlineManager>.Instance.Offline();

			Singleton<SwrveAnalyticsWrapper>.Instance.InitSwrve(swrveID, FRSOnlineManager.FRSInstance.isProduction);
			Singleton<SwrveABTest>.Instance.RequestABTestData();

			this.ReadyToLoad(null, 0);
		}

		PlayerData pd = Singleton<GameManager>.Instance.SavedData.PersistentPlayerData;
		Dictionary<string, string> kvps = new Dictionary<string, string>();
		kvps.Add("gold_balance", pd.premiumCurrency.ToString());
		kvps.Add("cred_balance", pd.loot.ToString());
		kvps.Add("max_tickets", pd.maxTicketCount.ToString());
		Singleton<SwrveAnalyticsWrapper>.Instance.UserUpdate(kvps);
	}
	
	public void OptionsButtonCallback(GameObject go)
	{
	}
	
	public void FacebookLoginCallback(GameObject go)
	{
		if(!Singleton<OnlineManager>.Instance.SocialNetworkConnected())
		{
			PlayerPrefs.SetInt("Logout",0);
			Singleton<OnlineManager>.Instance.Login(typeof(FacebookSN));
		}
	}
	
	public void GooglePlayButtonCallback(GameObject go)
	{
		System.Type networkType = typeof(GooglePlayGameSocialNetwork);
		if(!Singleton<OnlineManager>.Instance.SocialNetworkConnected(networkType) )
		{
			Singleton<OnlineManager>.Instance.Login(networkType);
		}
		else
		{
			Singleton<OnlineManager>.Instance.ShowAchievementsUI(networkType);
		}
	}
	
	public void GameCenterButtonCallback(GameObject go)
	{
		//check network connection
		if(Singleton<OnlineManager>.Instance.State == SocialWrapper.OnlineState.ONLINE)
		{
			Social.ShowAchievementsUI();
			//mark the achievements as seen
			Singleton<Achievement.AchievementManager>.Instance.MarkAllUnlockedAchievementsViewed();
		}
	}
	
	void OnOnlineLoginSucceeded(object response, int error)
	{
		Singleton<GameManager>.Instance.TransitionScene(Application.loadedLevelName, false);
		InitSwrve();
	}
	
	void OnSocialNetworkLogin(string identifier, bool success)
	{
		UpdateArtState();		
		InitSwrve();
	}
	
	void OnSocialNetworkLogout(string identifier, bool success)
	{
		if (Singleton<OnlineManager>.Instance.State == SocialWrapper.OnlineState.OFFLINE)
		{
			Singleton<GameManager>.Instance.TransitionScene(Application.loadedLevelName, false);
		}
		else
		{
			UpdateArtState();
		}
	}

	/// <summary>
	/// Executes the "selfcontrols" popup rule, then calls onOpen on the AutoCtril component of the
	/// object named "AutoControl", which it expects to find in the scene.
	/// </summary>
	void openSelfcenter()
	{
		Rules.Popup popup = RulesManager.Instance().GetByName<Rules.Popup>("selfcontrols", true);
		popup.Execute();
		GameObject.Find("AutoControl").GetComponent<AutoCtril>().onOpen();
	}

	void OpenOptions()
	{
		Rules.Popup popup = RulesManager.Instance().GetByName<Rules.Popup>("frontEndOptions", true);
		popup.Execute();
	}
	void StartTutorial()
	{
		Singleton<TutorialManager>.Instance.SendEvent("tutorial_start");
	}
	public override void TransitionScreen(GameObject source)
	{
		LocalLoginCallback();
		base.TransitionScreen(source);
	}
	
	void ReadyToLoad(object response, int error)
	{		
	}
}
