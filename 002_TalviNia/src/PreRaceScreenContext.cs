using UnityEngine;
using System;
using System.Collections.Generic;
using Utilities;

public class PreRaceScreenContext : ScreenContext
{
    public LocaliseLabel m_title;

    public UIToggleButton m_waxButton;
    
    public LeaderboardManager m_leaderboardManager;
    public Texture m_ticketIconSprite;
    public Texture m_currencyIconSprite;
    public Texture m_premiumCurrencyIconSprite;
    public Texture m_avatarPicture;

    public ModuleContext m_medalContainerModule;
    public ModuleContext m_timeToBeat;
    public ModuleContext m_prizeModule;
    
    SessionData.RaceSetupData m_raceSetupData;

    public Transform m_playerPosition;

    int m_targetMissionID;
    public GameObject m_freerideLogo;

    public LastCallBoostsModule m_lastCallBoostsModule;

    public override void Start()
    {
        base.Start();
        
        //Logic to set up character data
        GameObject player = GameManager.Instance.SessionData.InventoryPlayerObject;
        player.SetActive(true);
        player.transform.position = m_playerPosition.position;
        player.transform.rotation = m_playerPosition.rotation;

        GameLogicFunctions.EquipPlayerObjectFromWargearManager(player, true);
        PlayerPrefs.SetInt("dontUseDisplayGear", 1);

        player.GetComponent<AnimationController>().ForceInput("InventoryPage", false);
        player.GetComponent<AnimationController>().ForceInput("LandingPage", false);
        player.GetComponent<AnimationController>().ForceInput("PreRacePage", true);

        //Reset the Boost Data
        m_raceSetupData = new SessionData.RaceSetupData();
        m_raceSetupData.type = SessionData.RaceSetupData.RaceType.Campaign;
        GameManager.Instance.SessionData.raceSetupData = m_raceSetupData;

        if (m_leaderboardManager.gameObject.activeInHierarchy)
        {
            m_leaderboardManager.EnableButtonCallbacks(gameObject, "SelectGhost");
            m_leaderboardManager.OnLeaderboardPopulated += OnLeaderboardPopulated;
            m_leaderboardManager.LeaderboardItemSetup += LeaderBoardItemSetup;
        }

        PopulateUIWithGameData();

        if (m_leaderboardManager.gameObject.activeInHierarchy)
            m_leaderboardManager.Refresh();

		GameObject boost_button = GetElement("Boost_Button");
        boost_button.GetComponent<BoostButtonModule>().RefreshButton();

		boost_button = GetElement ("Ullr_Button");
        bool active = m_gameManager.SavedData.PersistentPlayerData.boosts["u"].Num > 0;

        UILabel label = boost_button.GetComponent<ModuleContext>().GetElement<UILabel>("number");
        label.text = GameManager.Instance.SavedData.PersistentPlayerData.boosts["u"].Num.ToString();
		boost_button.SetActive (active);

        //wax
        bool waxAvailiable = m_gameManager.SavedData.PersistentPlayerData.boosts["w"].Num > 0;
        //show wax ui button
        GetElement("WaxToggleButton").SetActive(true);
        m_waxButton.SetEnabled(waxAvailiable);
        
        m_waxButton.OnEnable += new UIToggleButton.ButtonEvent(SetWaxOnCallback);
        m_waxButton.OnDisable += new UIToggleButton.ButtonEvent(SetWaxOffCallback);

        if (!waxAvailiable)
        {
            m_waxButton.GetComponent<ModuleContext>().GetElement("TEXT").GetComponent<LocaliseLabel>().DoLocaliseLabel("buy_wax_id");
        }

        //Swrve interactions
        if (SwrveAnalyticsWrapper.Exists)
        {
            var properties = new Dictionary<string, string>();
            SwrveAnalyticsWrapper.Instance.NamedEvent(
                "Screen.Prerace." + StringHelper.PadIntegerInString(GameManager.Instance.SessionData.currentNode.name, 4), properties);
        }
    }

    //LEADERBOARD
    void OnLeaderboardPopulated()
    {
        PopulateUIWithGameData();
    }

    void PopulateUIWithGameData()
    {
        //populate player bar
        ModuleContext module = ModuleContext.GetModule("PlayerBar", true);
        module.GetComponent<PlayerBarModule>().AutoPopulate();

        Rules.Node node = GameManager.Instance.SessionData.currentNode;
        //header
        if (node.locName == null)
        {
            Debug.LogError("<!> There was no localization name entry for : " + node.name);
        }
        else
        {
            m_title.locID = node.locName.id;
            m_title.DoLocaliseLabel();
        }

        if (node.costs.Count > 0)
        {
            Rules.KeyValue pair = node.costs[0];
            Debug.Log(pair);
            this.SetCostUI(GetCurrencySpriteIcon(pair.key), System.Convert.ToSingle(pair.value));
        }
        else
        {
            ClearCostUI();
        }

        Rules.Mission mission = null;
        LevelResultsStats stats = GameManager.Instance.SavedData.LevelResults[node.id];

        int nodeMissionCount = node.missionList.Count;
        int completedCount = 0;
        for (int i = 0; i < nodeMissionCount; i++)
        {
            Rules.Mission missionTemp = node.missionList[i];

            if (missionTemp.showConditions.Evaluate("PreRaceScreenContext.InitializeWithGameData", missionTemp, missionTemp))
            {
                bool complete = stats.ratingAchieved > i;
                GameObject medal = ModuleContext.GetModule("MedalContainerModule", true).GetComponent<MedalContainerModule>().GetMedal(i);
                if (medal != null)
                {
                    SpriteController sprites = medal.GetComponent<SpriteController>();
                    sprites.SetSprite(complete ? "ACTIVE" : "DEACTIVE");
                }

                if (complete)
                    ++completedCount;

                if (mission == null)
                {
                    if (!complete)
                    {
                        m_targetMissionID = i;
                        mission = missionTemp;
                    }
                    else if (complete && missionTemp.tags.Contains("bonus"))
                    {
                        m_targetMissionID = i;
                        mission = missionTemp;
                    }
                }
            }
        }

        //ullr
        if (m_medalContainerModule == null)
        {
            m_medalContainerModule = ModuleContext.GetModule("MedalContainerModule", true).GetComponent<MedalContainerModule>();
        }

        bool ullr_complete = stats.perfectUllr;
        SpriteController perfectUllrMedal = m_medalContainerModule.GetSpriteController("ULLR");
        perfectUllrMedal.SetSprite(ullr_complete ? "ACTIVE" : "DEACTIVE");


        DisplayMissionDetails(m_targetMissionID);
    }

    void SetGoalUI(string goalType, float goalValue)
    {
        string decoratedGoal = string.Empty;

        //if the mission is time based
        if (goalType.Contains("Time"))
        {
            decoratedGoal = MathHelper.FormatToDecimalPlace(goalValue, 3);
        }
        else
        {
            decoratedGoal = MathHelper.FormatToDecimalPlace(goalValue, 2) + "%";
        }

        this.SetText("label_goal_value", decoratedGoal);
    }
    void SetCostUI(string costIcon, float costValue)
    {
        this.SetImage("img_track_cost_icon", costIcon);
        this.SetTextLocID("label_track_cost_title", "cost_id", ScreenContext.TextCaseFormat.Upper, string.Empty);
        this.SetText("label_track_cost", costValue.ToString());
    }
    void ClearCostUI()
    {
        this.SetImage("img_track_cost_icon", string.Empty);
        this.SetText("label_track_cost_title", string.Empty);
        this.SetText("label_track_cost", string.Empty);
    }
    string GetCurrencySpriteIcon(string type)
    {
        string value = string.Empty;
        switch (type)
        {
            case "Ticket":
                value = this.m_ticketIconSprite.name;
                break;
            case "PremiumCurrency":
                value = this.m_premiumCurrencyIconSprite.name;
                break;
            case "Currency":
                value = this.m_currencyIconSprite.name;
                break;
        }
        return value;
    }

    public void ReturnToPreviousScreen()
    {
        GameManager.Instance.SessionData.raceSetupData.type = SessionData.RaceSetupData.RaceType.NoneSelected;
        GameManager.Instance.TransitionScene("campaign_screen", false);
    }

    public void EnterStoreScreen()
    {
        Debug.Log("No store screen currently implemented");
    }

    public void TryDisplayBoostPopup()
    {
        List<GameLogicFunctions.CostFailType> _causes;
        if(GameLogicFunctions.CostCheck(m_gameManager.SessionData.currentNode.costs, out _causes))
        {
            if(m_gameManager.SessionData.preRaceScreenSetupData.displayBoostPopup && m_lastCallBoostsModule.TryDisplay())
            {
            }
            else
            {
                m_gameManager.SessionData.preRaceScreenSetupData.displayBoostPopup = false;
                EnterRace ();
            }
        }
        else
        {
           GameLogicFunctions.ApplyCostFailPopups(_causes);
        }
    }

    public void EnterRace()
    {
        //Event to UGC
        #if UNITY_ANDROID
        using (AndroidJavaClass jc = new AndroidJavaClass("com.unity3d.player.UnityPlayer"))
        {
            AndroidJavaObject jo = jc.GetStatic<AndroidJavaObject>("currentActivity");
            if (GameManager.Instance.SessionData.currentNode.locName != null)
            {
                jo.Call("UGCOnstart_chapter",GameManager.Instance.SessionData.currentNode.locName.id);
            }
        }
        #endif

        GameObject audioGO = SingletonMonoBehaviour<AudioController>.Instance.gameObject;
        audioGO.GetComponent<RulesHandle>().FireEvent("stop_screen_music",audioGO,audioGO);

        // Init race setup data
        m_gameManager.SessionData.raceSetupData.usingWax = this.m_waxButton.IsEnabled();

        if (m_leaderboardManager.gameObject.activeInHierarchy)
        {
            m_raceSetupData.enableGhost = true;
            m_raceSetupData.ghostID = m_leaderboardManager.FindGhostIdentifier();
        }

        m_gameManager.SessionData.ClearCharacterData();
        m_gameManager.SessionData.SetCharacterData("main_player", "userCharacter");

        if(!string.IsNullOrEmpty(m_raceSetupData.ghostID))
            m_gameManager.SessionData.SetCharacterData("ghost", "ghostCharacter");
        else
            m_raceSetupData.enableGhost = false;

        SendSwrveRaceStartEvent();

        if(m_gameManager.SessionData.raceSetupData.usingWax)
        {
            m_gameManager.SavedData.PersistentPlayerData.boosts["w"].Num--;
        }
        if(m_gameManager.SessionData.raceSetupData.usingUllr)
        {
            m_gameManager.SavedData.PersistentPlayerData.boosts["u"].Num--;
        }

        GameLogicFunctions.ApplyCosts(m_gameManager.SessionData.currentNode.costs);

        FireScreenEvent("enter_race");

        Singleton<GameManager>.Instance.TransitionWipe.GetComponent<TransitionMonitor>().UseManualStartEnterTrigger();
        GameManager.Instance.TransitionScene("prototype_level", false);
    }

    void SelectGhost(GameObject go) //Is being used by the leaderboard button callback
    {
        if(!m_leaderboardManager.gameObject.activeInHierarchy)
            return;

        GameObject previousGhostButton = m_leaderboardManager.FindGhostObject();
        if(previousGhostButton != null)
        {
            previousGhostButton.GetComponent<UIToggleButton>().SetEnabled(false);
            previousGhostButton.GetComponent<ModuleContext>().GetElement("GHOST").SetActive(false);
        }

        m_leaderboardManager.SetCurrentGhost(go);
    }

    void ActivateUllr()
    {
        if(GameManager.Instance.SessionData.raceSetupData.usingUllr)
        {
            GameManager.Instance.SessionData.raceSetupData.usingUllr = false;
            GetElement("Ullr_Button").GetComponent<ModuleContext>().SetElementActive("checkmark", false);
        }
        else
        {
            if(GameManager.Instance.SavedData.PersistentPlayerData.boosts["u"].Num > 0) 
			{
                GameManager.Instance.SessionData.raceSetupData.usingUllr = true;
                FireScreenEvent("uller_activated");
				GetElement ("Ullr_Button").GetComponent<ModuleContext> ().SetElementActive ("checkmark", true);
            }
            else
            {
                Debug.Log("TAKE THEM TO THE STORE TO BUY ULLR");
            }

        }
    }

    //Medal
    public void MedalButtonPressed(GameObject source)
    {
        SelectableMedalWidget medalWidget = source.GetComponent<SelectableMedalWidget>();
        DisplayMissionDetails(medalWidget.m_missionID);
    }

    public void MedalButtonReleased(GameObject source)
    {
        DisplayMissionDetails(m_targetMissionID);
    }

    void DisplayMissionDetails(int missionID)
    {
        Rules.Mission mission = m_gameManager.SessionData.currentNode.missionList[missionID];
        Rules.Node node = GameManager.Instance.SessionData.currentNode;
        LevelResultsStats stats = GameManager.Instance.SavedData.LevelResults[node.id];
        
        //get if you are beating friend or not
        float opponentGhost = mission.value;
        OnlineUser opponent = null;

        if (m_leaderboardManager.gameObject.activeInHierarchy && mission.tags.Contains("bonus"))
        {
            int placement = m_leaderboardManager.GetPlacement("Self");
            if (m_leaderboardManager.GetLeaderboardItemsCount() <= 1 || placement == 0) //if you are #1 or you have no one in your contacts, set to the user data
            {
                opponentGhost = stats.bestTime;
                opponent = Singleton<OnlineManager>.Instance.User;
            }
            else
            {
				LeaderboardManager.LeaderboardItem item = m_leaderboardManager.GetLeaderboardItem(placement - 1);

				opponent = item.user;
				opponentGhost = item.score;
            }
        }

        //TIME TO BEAT
        string timeToBeat = string.Empty;
        int hours, minutes, seconds;
        int milliseconds = 0;
        TimeHelper.GetTimeFormat(opponentGhost, out hours, out minutes, out seconds, out milliseconds, out timeToBeat, new System.Text.StringBuilder(12));
        m_timeToBeat.GetElement<UILabel>("VALUE").text = timeToBeat;

        GameConst.Enums.MissionTypes goalType = GameConst.Enums.MissionTypes.Other;
        UITexture texture = m_timeToBeat.GetElement<UITexture>("AVATAR");
        SpriteController sprites = m_timeToBeat.GetSpriteController("MEDAL");
        if (opponent != null)
        {
            texture.enabled = true;
            opponent.GetPicture(texture);
            sprites.HideAllSprites();
        }
        else
        {
            string medalType = "PLAYER";
            switch (missionID)
            {
                case 0:
                    medalType = "BRONZE";
                    goalType = GameConst.Enums.MissionTypes.Bronze;
                    break;
                case 1:
                    medalType = "SILVER";
                    goalType = GameConst.Enums.MissionTypes.Silver;
                    break;
                case 2:
                    medalType = "GOLD";
                    goalType = GameConst.Enums.MissionTypes.Gold;
                    break;
            }
            texture.enabled = false;
            sprites.SetSprite(medalType);
        }

        //PRIZE VALUE
        SpriteController prizeMedal = m_prizeModule.GetSpriteController("ICON");
        prizeMedal.SetSprite(mission.rewards[0].key);
        m_prizeModule.GetElement<UILabel>("VALUE").text = mission.rewards[0].value;

        m_raceSetupData.targetGoal.goalValue = opponentGhost;
        m_raceSetupData.targetGoal.mission = mission;
        m_raceSetupData.targetGoal.opponent = opponent;
        m_raceSetupData.targetGoal.missionType = goalType;
    }

    static void SendSwrveRaceStartEvent()
    {
        if (SwrveAnalyticsWrapper.Exists)
        {
            SessionData manager = GameManager.Instance.SessionData;
            Dictionary<string, string> properties = new Dictionary<string, string>();
            properties.Add("usingWax", manager.raceSetupData.usingWax ? "true" : "false");
            properties.Add("usingUllr", manager.raceSetupData.usingUllr ? "true" : "false");
            properties.Add("usingRestart", manager.raceSetupData.usingRestart ? "true" : "false");
            SwrveAnalyticsWrapper.Instance.NamedEvent("RaceStarted", properties);
            SwrveAnalyticsWrapper.Instance.NamedEvent("RaceCompleted." + StringHelper.PadIntegerInString(manager.currentNode.name, 4) + "start", properties);
        }
    }

    //Wax
    void SetWaxOnCallback(UIToggleButton button)
    {
        bool waxAvailiable = m_gameManager.SavedData.PersistentPlayerData.boosts["w"].Num > 0;
        if (waxAvailiable)
            FireScreenEvent("wax_on");
        else
        {
            Debug.Log("wochao ni mei de ");
            m_waxButton.SetEnabled(false);
            FireScreenEvent("transitioning_scene");
            
            SessionData.ItemShopScreenSetup info = new SessionData.ItemShopScreenSetup();
            info.category = "Wax";
            info.index = 0;
            m_gameManager.SessionData.itemShopScreenSetup = info;

            m_gameManager.TransitionScene("boost_screen", false);
        }
    }

    void SetWaxOffCallback(UIToggleButton button)
    {
        FireScreenEvent("wax_off"); //removes wax
    }

    public override void ScreenMessageReciever(string message)
    {
        base.ScreenMessageReciever(message);

        switch(message) {
            case "TOGGLE_WAX_BUTTON":
                m_waxButton.SetEnabled(!m_waxButton.IsEnabled());
                break;
            default:
                Debug.LogError("Was not expecting ["+message+"] to be recieved");
                break;
        }
    }

    public void refillTicket(string sts) {
        Singleton<FRSInAppPurchaseUtility>.Instance.PurchaseItem("tickets_refill", null);
    }

    public override void Update()
    {
        base.Update();
        m_freerideLogo.SetActive(!m_leaderboardManager.gameObject.activeInHierarchy);
    }

    public void LeaderBoardItemSetup(LeaderboardManager.LeaderboardItem item) //Used to setup the medal for the item
    {
        ModuleContext context = item.itemGo.GetComponent<ModuleContext>();

        Rules.Node node = GameManager.Instance.SessionData.currentNode;
        int nodeMissionCount = node.missionList.Count;

        //find where the user with be within the mission list
        int i = 0;
        for (int max = nodeMissionCount ; i < max ; ++i)
        {
            if(item.score > node.missionList[i].value)
                break;
        }

        switch(i)
        {
            case 0:
                context.GetSpriteController("MEDAL").SetSprite("EMPTY");
                break;
            case 1:
                context.GetSpriteController("MEDAL").SetSprite("BRONZE");
                break;
            case 2:
                context.GetSpriteController("MEDAL").SetSprite("SILVER");
                break;
            case 3:
                context.GetSpriteController("MEDAL").SetSprite("GOLD");
                break;
        }
    }
}
