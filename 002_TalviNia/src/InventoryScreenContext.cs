/*
 * Drives the gear inventory screen. It acts as the callback set of a shared inventory manager: it
 * builds the category and item buttons, decides each item's purchase state from the player's
 * campaign level and owned gear, and shows attributes, costs and delivery timers for the selected
 * item. Start creates the manager with this object. The manager then calls back into
 * PopulateCategories, PopulateItems, DetermineItemStatuses and the per-state select and invoke
 * handlers returned by GetItemStateInfo. Button presses arrive as rule events and screen messages,
 * reach CategorySelected, ItemSelected or the manager, and come back as state changes that
 * SetItemIconStates redraws. Leaving the screen stores the campaign level as the last viewed gear
 * tier, and on the next visit that tier decides which items count as new.
 */
using System;
using System.Collections.Generic;
using Rules;
using UnityEngine;
using TalviNia;
using Utilities;
using GameConst;
using Tutorial;
using Achievement;

public class InventoryScreenContext : TalviNia.CommonInventoryCallbacks
{ 
    public InventoryCostDisplayModule m_displayCostModule;
    /// <summary>
    /// Indexed by category position, in step with categoryLocIDs. AddCategoryButton and
    /// AddItemButton read both arrays by index, so each needs at least as many entries as there are
    /// categories.
    /// </summary>
    public UnityEngine.Texture[] categoryIcons;

    /// <summary>
    /// One entry per category, in the order PopulateCategories created them. It is only filled
    /// there, so Start and RefreshCategoryButtonStates, which index it, need that call to have run
    /// first.
    /// </summary>
    private List<ButtonSpriteController> m_categoryButtons;
    /// <summary>
    /// Each member name doubles as the element name that SetElementStatus looks up through
    /// GetElement, so renaming a member changes which object is found.
    /// </summary>
    public enum Elements
    {
        cost_icon,
        equipped_status,
        label_cost_num,
        label_rent_uses,
        rented_status,
        label_time,
        locked_status,
        delivery_cost_icon,
        label_delivery_cost_num,
        label_item_action,
        next_button
    }

    public UIGrid m_categoryGrid;
    public GameObject m_categoryPrefab;

    public UITableHacked m_itemsGrid;
    /// <summary>
    /// While true, Update stops asking the item table to reposition every frame; the
    /// LOCK_ITEMS_TABLE and UNLOCK_ITEMS_TABLE screen messages toggle it.
    /// </summary>
    private bool m_itemsGridIsLocked;

    public UIDragObject m_UIDragObject;
    private Bounds m_itemPanelBounds;
    private Vector2 m_itemSize;
    private float m_SpringStrength = 10f;

    public GameObject m_itemPrefab;
    public GameObject m_selectedItem;
    /// <summary>
    /// Pool of item buttons reused across categories. PopulateItems fills the first entries and
    /// hides the rest, and index i here lines up with index i of the current category's statuses.
    /// </summary>
    private List<GameObject> m_itemButtons;
    /// <summary>
    /// Captured in Awake and restored by PopulateItems, so every newly shown list starts at its
    /// initial scroll position.
    /// </summary>
    private Vector3 m_itemsGridIntialPosition;

    /// <summary>
    /// Handed to the manager in Start as the categories to show.
    /// </summary>
    public List<string> AvailableCategories;
    /// <summary>
    /// Names parsed into Rules.ModifierType by GetGearModifiers; names with no matching member are
    /// logged and dropped.
    /// </summary>
    public List<string> ValidModifiers;
    public string[] categoryLocIDs;

    private CommonInventoryManager m_manager;

    private GameObject m_playerModel;

    /// <summary>
    /// Seconds of delivery bought per premium unit, read from the first GameTuningData entry in
    /// Start; it is the divisor of the deliver-now price.
    /// </summary>
    private float m_timeReductionPerPremium = 0f;
    /// <summary>
    /// Written by OnSelectedInDelivery and charged by OnInvokedInDelivery, so an in-delivery item
    /// has to be selected before its action is invoked.
    /// </summary>
    private int m_currentDeliverNowCost = 0;

    public PopupUIManager m_popupManager;

    /// <summary>
    /// Level used for every unlock test on this screen. It is the saved campaign progress unless
    /// the session's inventory setup overrides it.
    /// </summary>
    private int m_playerCampaignLevel;

    private string[] m_modelDisplayGear = new string[0];

    public float m_modelRefreshCooldownTime = 1f;
    private float m_modelRefreshCooldownTimer;
    private bool m_modelRefreshQueued = false;

    /// <summary>
    /// Names of item buttons whose NewlyAvailable state was already viewed; such buttons are drawn
    /// as Purchaseable. The list lives only in memory for this screen instance.
    /// </summary>
    private List<string> m_viewedNewItems = new List<string>();

    /// <summary>
    /// Lets RefreshCategoryButtonStates do its work a single time: the flag is cleared on the first
    /// pass and nothing here sets it again.
    /// </summary>
    private bool m_refreshCategoryButtonStates = true;

    /// <summary>
    /// The item and category prefabs are templates that get cloned into the grids later. Moving
    /// them under the grids' parents and deactivating them keeps the templates out of the grid
    /// layout and out of view.
    /// </summary>
    public override void Awake()
    {
        base.Awake();
        Bounds bounds = NGUIMath.CalculateRelativeWidgetBounds(m_itemPrefab.transform);
        m_itemSize = new Vector2(bounds.size.x, bounds.size.y);
        // Item size is the prefab's widget bounds plus the table padding, e.g. a 200x80 widget
        // with 10x5 padding gives 210x85.
        m_itemSize += m_itemsGrid.padding;

        m_itemPrefab.transform.parent = m_itemsGrid.transform.parent;
        m_itemPrefab.SetActive(false);

        m_categoryPrefab.transform.parent = m_categoryGrid.transform.parent;
        m_categoryPrefab.SetActive(false);

        m_itemsGridIntialPosition = m_itemsGrid.transform.localPosition;
    }

    public override void Start()
    {
        base.Start();

        UIPanel parentPanel = m_itemsGrid.transform.parent.GetComponent<UIPanel>();
        m_itemPanelBounds = new Bounds(new Vector3(parentPanel.clipRange.x, parentPanel.clipRange.y, 0f), new Vector3(parentPanel.clipRange.w, parentPanel.clipRange.z, 0f));
        // Saved progress is the default; the session's inventory setup, when present, replaces it
        // just below.
        m_playerCampaignLevel = m_gameManager.SavedData.CampaignData.myCampaignProgress;

        if (m_gameManager.SessionData.inventoryScreenSetup != null)
        {
            m_playerCampaignLevel = m_gameManager.SessionData.inventoryScreenSetup.campaignLevel;
        }

        m_playerModel = Singleton<GameManager>.Instance.SessionData.InventoryPlayerObject;
        
        // Initialize passes this object as the callback set, so the manager calls the overrides
        // below. GetGearNews runs after SetupInitialState because it reads CategorizedGear and
        // PlayerOwnedGear from the manager.
        Singleton<CommonInventoryManager>.Create();
        Singleton<CommonInventoryManager>.Instance.Initialize(this, m_playerModel, Singleton<GameManager>.Instance.SavedData.PersistentPlayerData.inventory, AvailableCategories);
        m_manager = Singleton<CommonInventoryManager>.Instance;
        m_manager.SetupInitialState();
        GetGearNews();
        
        GameLogicFunctions.EquipPlayerObjectFromWargearManager(m_playerModel, true);
        PlayerPrefs.SetInt("dontUseDisplayGear", 1);

        m_playerModel.transform.position = Vector3.zero;
        // The camera's forward direction rotated 180 degrees around Y points back toward the
        // camera, so the model ends up facing the viewer.
        Vector3 cameraForward = Camera.mainCamera.transform.forward;
        Vector3 modelForward =
            Quaternion.Euler(0, 180, 0)*cameraForward;
        m_playerModel.transform.forward = modelForward;
        m_playerModel.SetActive(true);
        // The landing and pre-race page flags are cleared and the inventory flag set, so only the
        // inventory page input is on.
        m_playerModel.GetComponent<AnimationController>().ForceInput<bool>("LandingPage", false);
        m_playerModel.GetComponent<AnimationController>().ForceInput<bool>("PreRacePage", false);
        m_playerModel.GetComponent<AnimationController>().ForceInput<bool>("InventoryPage", true);

        var tuningData = Rules.RulesManager.Instance().GetAllOfType<Rules.GameTuningData>();
        // Only the first tuning entry is read. A zero value is logged because OnSelectedInDelivery
        // divides by this number.
        m_timeReductionPerPremium = tuningData[0].gameplayData.deliverNowTimePerPremiumUnit;
        if (m_timeReductionPerPremium == 0f)
        {
            Debug.LogError("There was no Deliver Now Time Per Premium Unit set, this will cause calculation issues with delivery time");
        }
        GameObject boostButton = GetElement("Boost_Button");
        boostButton.GetComponent<BoostButtonModule>().RefreshButton();
        m_manager.OnItemObtained += OnItemObtainedCallback;

        // A pending item-shop request opens a given category and item. Button 0 is forced back to
        // its default sprite, the requested button is shown tapped, and the request is nulled so
        // it applies only once. This indexes m_categoryButtons, which PopulateCategories must
        // already have filled.
        if (m_gameManager.SessionData.itemShopScreenSetup != null)
        {
            int index = m_manager.GetCategoryIndex(m_gameManager.SessionData.itemShopScreenSetup.category);
            m_categoryButtons[0].SetButtonSpriteState(ButtonSpriteState.DEFAULT_FORCED);
            m_categoryButtons[index].SetButtonSpriteState(ButtonSpriteState.TAPPED);
            m_manager.SetCategory(index, m_gameManager.SessionData.itemShopScreenSetup.index);
            m_gameManager.SessionData.itemShopScreenSetup = null;
        }

        if (Singleton<SwrveAnalyticsWrapper>.Exists)
        {
            Dictionary<string, string> eventPayload = new Dictionary<string, string>();
            // The level is zero-padded to four digits, so level 7 sends the event
            // Screen.Inventory.Entry0007.
            Singleton<SwrveAnalyticsWrapper>.Instance.NamedEvent("Screen.Inventory.Entry" + m_playerCampaignLevel.ToString("D4"), eventPayload);
        }
        
        // Achievement export stays off while this screen is open; preTransitionScreen turns it
        // back on.
        Singleton<AchievementManager>.Instance.DisableExportAchievements();
        
        Singleton<GameManager>.Instance.OnPreTransitionScene += preTransitionScreen;
    }

    /// <summary>
    /// Runs before the next scene change. It re-enables achievement export and unsubscribes itself,
    /// so later transitions don't call it again.
    /// </summary>
    private void preTransitionScreen()
    {
        Singleton<AchievementManager>.Instance.EnableExportAchievements();
        
        Singleton<GameManager>.Instance.OnPreTransitionScene -= preTransitionScreen;
    }

    void OnItemObtainedCallback(CommonInventoryManager.ItemStatus item)
    {
        FireScreenEvent("item_obtained", gameObject);
    }

    public void SetGridLockStatus(bool status)
    {
        m_itemsGridIsLocked = status;
    }

    /// <summary>
    /// Each frame the manager updates item statuses, the category badges are refreshed (only on the
    /// first frame, see m_refreshCategoryButtonStates), and the table is asked to lay out again
    /// unless it is locked.
    /// </summary>
    public void Update()
    {
        m_manager.UpdateInventoryStatuses();
        RefreshCategoryButtonStates();

        if (!m_itemsGridIsLocked)
        {
            m_itemsGrid.repositionNow = true;
        }
    }

    /// <summary>
    /// Builds the eight state descriptors the manager works with. OnSelected handlers fill the item
    /// drawer for that state; OnInvoked handlers carry the item's action, such as buy, deliver now
    /// or equip. Locked, NewlyDelivered and Equipped get only a select handler. The array slot
    /// order follows the order written here.
    /// </summary>
    public override CommonInventoryManager.ItemStateInfo[] GetItemStateInfo()
    {
        CommonInventoryManager.ItemStateInfo[] stateInfos = new CommonInventoryManager.ItemStateInfo[8];

        // Locked
        CommonInventoryManager.ItemStateInfo state = new CommonInventoryManager.ItemStateInfo();
        state.name = CommonInventoryManager.InventoryStates.Locked;
        state.OnSelected += OnSelectedLocked;
        stateInfos[0] = state;

        // NewlyAvailable
        state = new CommonInventoryManager.ItemStateInfo();
        state.name = CommonInventoryManager.InventoryStates.NewlyAvailable;
        state.OnSelected += OnSelectedNewlyAvailable;
        state.OnInvoked += OnInvokedNewlyAvailable;
        stateInfos[1] = state;

        // Purchaseable
        state = new CommonInventoryManager.ItemStateInfo();
        state.name = CommonInventoryManager.InventoryStates.Purchaseable;
        state.OnSelected += OnSelectedPurchaseable;
        state.OnInvoked += OnInvokedPurchaseable;
        stateInfos[2] = state;

        // Rentable
        state = new CommonInventoryManager.ItemStateInfo();
        state.name = CommonInventoryManager.InventoryStates.Rentable;
        state.OnSelected += OnSelectedRentable;
        state.OnInvoked += OnInvokedRentable;
        stateInfos[3] = state;

        // InDelivery
        state = new CommonInventoryManager.ItemStateInfo();
        state.name = CommonInventoryManager.InventoryStates.InDelivery;
        state.OnSelected += OnSelectedInDelivery;
        state.OnInvoked += OnInvokedInDelivery;
        stateInfos[4] = state;

        // NewlyDelivered
        state = new CommonInventoryManager.ItemStateInfo();
        state.name = CommonInventoryManager.InventoryStates.NewlyDelivered;
        state.OnSelected += OnSelectedNewlyDelivered;
        stateInfos[5] = state;

        // Owned
        state = new CommonInventoryManager.ItemStateInfo();
        state.name = CommonInventoryManager.InventoryStates.Owned;
        state.OnSelected += OnSelectedOwned;
        state.OnInvoked += OnInvokedOwned;
        stateInfos[6] = state;

        // Equipped
        state = new CommonInventoryManager.ItemStateInfo();
        state.name = CommonInventoryManager.InventoryStates.Equipped;
        state.OnSelected += OnSelectedEquipped;
        stateInfos[7] = state;

        return stateInfos;
    }

    /// <summary>
    /// Hides every element named in Elements, then shows only the ones passed in. A null argument
    /// leaves all of them hidden. Every name must resolve through GetElement.
    /// </summary>
    void SetElementStatus(Elements[] elementsToShow)
    {
        foreach (Elements element in EnumHelper.EnumToList<Elements>())
        {
            GameObject go = GetElement(element.ToString());
            go.SetActive(false);
        }

        if (elementsToShow != null)
        {
            foreach (Elements element in elementsToShow)
            {
                GameObject go = GetElement(element.ToString());
                go.SetActive(true);
            }
        }
    }

    /// <summary>
    /// Shows the required level after the localized unlock text, e.g. a gear level of 12 gives that
    /// text followed by " 12".
    /// </summary>
    private void OnSelectedLocked()
    {
        PopulateAttributes(m_manager.GetAttributes());
        Rules.Wargear itemData = m_manager.GetCurrentItem();

        InventoryItemModule module = m_selectedItem.GetComponent<InventoryItemModule>();
        ModuleContext cntxt = module.GetCurrentDrawerModule();

        UILabel statusText = cntxt.GetElement<UILabel>("Status");
        string unlockText = LocManager.Instance.GetLocString("track_id");
        string reqRank = itemData.level.ToString();
        statusText.text = unlockText + " " + reqRank;
    }

    /// <summary>
    /// Only the button is switched to Purchaseable and its name remembered as viewed; the manager's
    /// state stays NewlyAvailable. SetItemIconStates keeps drawing the button as Purchaseable by
    /// checking m_viewedNewItems.
    /// </summary>
    private void OnSelectedNewlyAvailable()
    {
        InventoryItemModule module = m_selectedItem.GetComponent<InventoryItemModule>();
        module.SetState(CommonInventoryManager.InventoryStates.Purchaseable);
        if (!m_viewedNewItems.Contains(m_selectedItem.name))
        {
            m_viewedNewItems.Add(m_selectedItem.name);
        }
        OnSelectedPurchaseable();
    }

    private void OnInvokedNewlyAvailable()
    {
        OnInvokedPurchaseable();
    }

    /// <summary>
    /// The loot price is shown when it is set. The premium price is shown only when loot is zero,
    /// and with both prices zero no cost is displayed. The delivery time label is optional in the
    /// drawer, so it is looked up with TryGetElement.
    /// </summary>
    private void OnSelectedPurchaseable()
    {
        PopulateAttributes(m_manager.GetAttributes());

        Rules.Wargear itemData = m_manager.GetCurrentItem();

        InventoryItemModule module = m_selectedItem.GetComponent<InventoryItemModule>();
        ModuleContext cntxt = module.GetCurrentDrawerModule();
        InventoryCostDisplayModule costModule = cntxt.GetElementComponent<InventoryCostDisplayModule>("Cost");

        if (itemData.lootprice != 0)
        {
            costModule.Display(InventoryCostDisplayModule.CurrencyType.Loot, itemData.lootprice);
        }
        else if(itemData.premiumprice != 0)
        {
            costModule.Display(InventoryCostDisplayModule.CurrencyType.Gold, itemData.premiumprice);
        }

        if (itemData.deliverytime > 0)
        {
            UILabel timeText = cntxt.TryGetElement<UILabel>("Delivery_Time");
            if(timeText != null)
            {
                timeText.text = CountdownTimerWidget.FormatTimeString(itemData.deliverytime);
            }
        }

        // Points the drawer's action button at the Buy rules object.
        RulesButton buttonModule = cntxt.GetElementComponent<RulesButton>("Button");
        buttonModule.SetRulesObjectName("Buy");

        Debug.LogError("wwwww11111111111111111");
    }

    /// <summary>
    /// Both prices are added to one cost record, which CostCheck tests and ApplyCosts later deducts
    /// in a single step.
    /// </summary>
    private void OnInvokedPurchaseable()
    {
        PlayerData playerData = Singleton<GameManager>.Instance.SavedData.PersistentPlayerData;
        Rules.Wargear itemData = m_manager.GetCurrentItem();
        Rules.KeyValueData costData = new Rules.KeyValueData("cost", "type");
        GameLogicFunctions.AppendCurrencyToKeyValueData(ref costData, itemData.lootprice);
        GameLogicFunctions.AppendPremiumCurrencyToKeyValueData(ref costData, itemData.premiumprice);

        List<GameLogicFunctions.CostFailType> failTypes;
        // On success the item is first moved to InDelivery, then the costs are deducted, the
        // player bar and icons refresh, and the first cost entry is reported to analytics. On
        // failure only the fail popups and the purchase_failed event fire, and the item state and
        // currencies are left as they were.
        if (GameLogicFunctions.CostCheck(costData, out failTypes))
        {
            m_manager.SetCurrentItemState(CommonInventoryManager.InventoryStates.InDelivery);
            
            // When the count of the "fp" boost is exactly 1, the delivery end is set to now, so no
            // waiting time remains.
            if (playerData.boosts["fp"].Num == 1)
            {
                CommonInventoryManager.ItemStatus status = m_manager.GetCurrentItemStatus();
                status.TimeToDeliverEnd = DateTime.Now;
            }
            m_manager.RefreshCurrentItem();

            GameLogicFunctions.ApplyCosts(costData);
            (ModuleContext.GetModule("PlayerBar", true) as PlayerBarModule).RefreshPlayerStats();
            SetItemIconStates();

            Singleton<SwrveAnalyticsWrapper>.Instance.Purchase("InventoryBuy." + itemData.name,
                costData[0].key, Convert.ToInt32(costData[0].value), 1);

            FireScreenEvent("item_bought");
            FireScreenEvent("purchase_succeeded");
        }
        else
        {
            GameLogicFunctions.ApplyCostFailPopups(failTypes);
            FireScreenEvent("purchase_failed");
        }
    }

    private void OnSelectedRentable()
    {
        Debug.Log("REMOVE ME: non-implemented");
    }

    private void OnInvokedRentable()
    {
        Debug.Log("REMOVE ME: non-implemented");
    }

    private void OnSelectedInDelivery()
    {
        PopulateAttributes(m_manager.GetAttributes());

        InventoryItemModule module = m_selectedItem.GetComponent<InventoryItemModule>();
        ModuleContext cntxt = module.GetCurrentDrawerModule();
        InventoryCostDisplayModule costModule = cntxt.GetElementComponent<InventoryCostDisplayModule>("Cost");
        // The generic cost widget is set to zero; the deliver-now price is written into the
        // VALUE_TEXT label below instead.
        costModule.Display(InventoryCostDisplayModule.CurrencyType.Gold, 0);
        CommonInventoryManager.ItemStatus status = m_manager.GetCurrentItemStatus();
        TimeSpan timeLeft = status.TimeToDeliverEnd.Subtract(DateTime.Now);
        double seconds = timeLeft.TotalSeconds;
        // Deliver-now price is the seconds left divided by the seconds per premium unit, rounded
        // up. Example: 125 s left at 60 s per unit gives 2.08, charged as 3. The value is kept for
        // OnInvokedInDelivery.
        m_currentDeliverNowCost = Convert.ToInt32(Mathf.Ceil((float)(seconds / m_timeReductionPerPremium)));

        UILabel moduleText = module.GetModuleContext("drawer").GetModuleContext("state_indelivery").GetModuleContext("Cost").GetElement<UILabel>("VALUE_TEXT");
        moduleText.text = m_currentDeliverNowCost.ToString();

        // The countdown gets the same remaining time that the price was computed from.
        CountdownTimerWidget countdown = cntxt.GetElementComponent<CountdownTimerWidget>("Countdown");
        countdown.SetSecondsRemaining(timeLeft.TotalSeconds);

        RulesButton buttonModule = cntxt.GetElementComponent<RulesButton>("Button");
        buttonModule.SetRulesObjectName("Deliver");
    }

    /// <summary>
    /// Charges the stored deliver-now price in premium currency. On success the delivery end is set
    /// to now, leaving no remaining time, and only the premium count in the player bar is
    /// refreshed. On failure the fail popups are shown and the status is untouched.
    /// </summary>
    private void OnInvokedInDelivery()
    {
        PlayerData playerData = Singleton<GameManager>.Instance.SavedData.PersistentPlayerData;
        Rules.KeyValueData costData = new Rules.KeyValueData("cost", "type");
        GameLogicFunctions.AppendPremiumCurrencyToKeyValueData(ref costData, m_currentDeliverNowCost);

        List<GameLogicFunctions.CostFailType> failTypes;
        if (GameLogicFunctions.CostCheck(costData, out failTypes))
        {
            GameLogicFunctions.ApplyCosts(costData);
            (ModuleContext.GetModule("PlayerBar", true) as PlayerBarModule).SetPremiumCount(playerData.premiumCurrency);
            CommonInventoryManager.ItemStatus status = m_manager.GetCurrentItemStatus();
            status.TimeToDeliverEnd = DateTime.Now;
            Singleton<SwrveAnalyticsWrapper>.Instance.Purchase("InventoryDeliverNow",
                costData[0].key, Convert.ToInt32(costData[0].value), 1);
        }
        else
        {
            GameLogicFunctions.ApplyCostFailPopups(failTypes);
        }
    }

    /// <summary>
    /// The first selection of a delivered item promotes it to Owned, after which it is shown with
    /// the owned display.
    /// </summary>
    private void OnSelectedNewlyDelivered()
    {
        m_manager.SetCurrentItemState(CommonInventoryManager.InventoryStates.Owned);
        OnSelectedOwned();
    }

    /// <summary>
    /// The player rating is saved and pushed to the player bar before the owned display is built.
    /// The action button then points at Equip.
    /// </summary>
    private void OnSelectedOwned()
    {
        Singleton<GameManager>.Instance.SavedData.SavePlayerRating();
        (ModuleContext.GetModule("PlayerBar", true).GetComponent<PlayerBarModule>()).SetRating((Singleton<OnlineManager>.Instance.User as FRSOnlineUser).Rating);
        PopulateAttributes(m_manager.GetAttributes());

        InventoryItemModule module = m_selectedItem.GetComponent<InventoryItemModule>();
        ModuleContext cntxt = module.GetCurrentDrawerModule();
        RulesButton buttonModule = cntxt.GetElementComponent<RulesButton>("Button");
        buttonModule.SetRulesObjectName("Equip");

        SetItemIconStates();
    }

    /// <summary>
    /// Equipping goes through the manager first; then the state is set to Equipped and the
    /// attribute panel and all icons refresh.
    /// </summary>
    private void OnInvokedOwned()
    {
        m_manager.EquipCurrentItem();
        m_manager.SetCurrentItemState(CommonInventoryManager.InventoryStates.Equipped);
        OnSelectedEquipped();
        SetItemIconStates();
    }

    private void OnSelectedEquipped()
    {
        PopulateAttributes(m_manager.GetAttributes());
    }

    /// <summary>
    /// Returns one status per gear entry, in order. Gear the player already has reuses the saved
    /// status, matched by name. Otherwise a new status is made with equal delivery start and end
    /// times and uses set to -1. A gear with level -1 ends the scan, so it and every entry after it
    /// get no status.
    /// </summary>
    public override List<CommonInventoryManager.ItemStatus> DetermineItemStatuses(List<Rules.Wargear> availabelGear, List<CommonInventoryManager.ItemStatus> playerOwnedGear)
    {
        List<CommonInventoryManager.ItemStatus> results = new List<CommonInventoryManager.ItemStatus>();
        int playerCampaignLevel = m_playerCampaignLevel;
        foreach (Rules.Wargear gear in availabelGear)
        {
            CommonInventoryManager.ItemStatus status = null;

            if (gear.level == -1)
            {
                break;
            }

            foreach (CommonInventoryManager.ItemStatus ownedGear in playerOwnedGear)
            {
                
                if (ownedGear.name.Equals(gear.name))
                {
                    status = ownedGear;
                    break;
                }
            }

            if (status == null)
            {
                status = new CommonInventoryManager.ItemStatus();
                status.name = gear.name;
                status.TimeToDeliverStart = DateTime.Now;
                status.TimeToDeliverEnd = DateTime.Now;
                status.uses = -1;

                // Specific stored PlayerPrefs values make these named items start as Owned instead
                // of Locked.
                if (PlayerPrefs.GetInt("Package_One") == 1100 && (String.Compare(status.name, "pant_NAT_CHN") == 0 || String.Compare(status.name, "jack_NAT_CHN") == 0 || String.Compare(status.name, "helm_NAT_CHN") == 0))
                {
                    status.state = (int)CommonInventoryManager.InventoryStates.Owned;
                }
                else if (PlayerPrefs.GetInt("Package_Two") == 2200 && (String.Compare(status.name, "helm_F_ToloPro") == 0 || String.Compare(status.name, "pant_HEAD_Race") == 0 || String.Compare(status.name, "jack_HEAD_Race") == 0))
                {
                    status.state = (int)CommonInventoryManager.InventoryStates.Owned;
                }
                else if (PlayerPrefs.GetInt("Package_Three") == 3300 && (String.Compare(status.name, "ski_F_Ullr") == 0 || String.Compare(status.name, "boot_HEAD_RaptorB2") == 0 || String.Compare(status.name, "bind_Marker_rMotion16R") == 0))
                {
                    status.state = (int)CommonInventoryManager.InventoryStates.Owned;
                }
                else
                {
                    status.state = (int)CommonInventoryManager.InventoryStates.Locked;
                }

                
                    // This runs after the checks above and replaces their result whenever the
                    // level is reached. Free gear becomes NewlyDelivered, priced gear above the
                    // last viewed tier becomes NewlyAvailable, and other priced gear becomes
                    // Purchaseable. Example with campaign 5 and last viewed tier 3: priced level 4
                    // gives NewlyAvailable, priced level 2 gives Purchaseable, and level 6 keeps
                    // the state set above.
                    if(gear.level <=playerCampaignLevel)
                {   
                    if (gear.lootprice == 0 && gear.premiumprice == 0)
                    {
                        status.state = (int)CommonInventoryManager.InventoryStates.NewlyDelivered;
                    }
                    else if (gear.level > Singleton<GameManager>.Instance.SavedData.PersistentPlayerData.lastViewedGearTier)
                    {
                        status.state = (int)CommonInventoryManager.InventoryStates.NewlyAvailable;
                    }
                    else
                    {
                        status.state = (int)CommonInventoryManager.InventoryStates.Purchaseable;
                    }
                }

            }
            results.Add(status);
        }

        return results;
    }

    /// <summary>
    /// Badges categories that hold gear which is unlocked, above the last viewed tier and not yet
    /// owned. The first such category in enumeration order has its flag cleared and is selected at
    /// the end; every other matching category gets the new badge.
    /// </summary>
    private void RefreshCategoryButtonStates()
    {
        if (m_refreshCategoryButtonStates)
        {
            m_refreshCategoryButtonStates = false;
            
            int playerCampaignLevel = m_playerCampaignLevel;
            bool onFirst = true;
            int currentCategory = 0;
            int onFirstIndex = -1;
            int firstIndex = -1;

            foreach (var kvp in m_manager.CategorizedGear)
            {
                bool containsNew = false;

                int currentItem = 0;
                foreach (Rules.Wargear gear in kvp.Value)
                {
                    currentItem++;
                    // Gear counts as new when its level is at most the campaign level and greater
                    // than the last viewed tier. A single unowned hit is enough to mark the
                    // category, so the inner loop stops there.
                    if (gear.level <= playerCampaignLevel && gear.level > Singleton<GameManager>.Instance.SavedData.PersistentPlayerData.lastViewedGearTier)
                    {
                        bool found = false;
                        foreach (CommonInventoryManager.ItemStatus ownedGear in m_manager.PlayerOwnedGear)
                        {
                            if (ownedGear.name.Equals(gear.name))
                            {
                                found = true;
                                break;
                            }
                        }
                        if (!found)
                        {
                            if (firstIndex < 0)
                            {
                                firstIndex = currentItem - 1;
                            }
                            containsNew = true;
                            break;
                        }
                    }
                }

                if (containsNew && onFirst)
                {
                    onFirstIndex = currentCategory;
                    onFirst = false;
                    containsNew = false;
                }

                m_categoryButtons[m_manager.GetCategoryIndex(kvp.Key)].GetComponent<InventoryCategoryModule>().SetNew(containsNew);
                currentCategory++;
            }
            if (onFirstIndex >= 0)
            {
                CategorySelected(m_categoryButtons[onFirstIndex].gameObject);
            }
        }
    }

    /// <summary>
    /// Enum.IsDefined needs an exact, case-sensitive member name, so strings in ValidModifiers must
    /// match the enum spelling.
    /// </summary>
    public override List<Rules.ModifierType> GetGearModifiers()
    {
        List<Rules.ModifierType> results = new List<ModifierType>();
        foreach (string st in ValidModifiers)
        {
            if (Enum.IsDefined(typeof(Rules.ModifierType), st))
            {
                results.Add(ReflectionCache.Instance.StringToEnum<Rules.ModifierType>(st));
            }
            else
            {
                Debug.LogError("There is no Rules.ModifierType for : " + st);
            }
        }

        return results;
    }

    /// <summary>
    /// Creates one button per category. Each index needs entries in categoryIcons and
    /// categoryLocIDs. The current category is forced on, and sorting by the zero-padded names
    /// keeps the grid order equal to the index order.
    /// </summary>
    public override void PopulateCategories(List<string> categories, int currentCategory)
    {
        m_categoryButtons = new List<ButtonSpriteController>(categories.Count);

        for (int index = 0; index < categories.Count; ++index)
        {
            AddCategoryButton(index);
        }
        m_categoryButtons[currentCategory].SetButtonSpriteState(ButtonSpriteState.ON_FORCED);

        m_categoryGrid.sorted = true;
        m_categoryGrid.Reposition();
    }

    public override void RefreshModel()
    {
        GameLogicFunctions.EquipPlayerObjectFromWargearManager(m_playerModel, true);
    }

    /// <summary>
    /// Scans from the end, so the last equipped item wins; with none equipped the first item is
    /// chosen.
    /// </summary>
    public override int DetermineCurrentItem(List<CommonInventoryManager.ItemStatus> items)
    {
        for (int index = items.Count - 1; index > -1; --index)
        {
            CommonInventoryManager.ItemStatus status = items[index];
            if (status.state == (int)CommonInventoryManager.InventoryStates.Equipped)
            { 
                return index;
            }
        }

        return 0;
    }

    /// <summary>
    /// Tier ranges are inclusive at both ends, and later tiers overwrite earlier matches. A level
    /// that falls in no tier stays black.
    /// </summary>
    private Color DetermineTierColourOfItem(int level)
    {
        List<Rules.GearTier> gearTiers = Singleton<GameplayTuningManager>.Instance.GearTiers;
        Color colour = Color.black;
        foreach(Rules.GearTier tier in gearTiers)
        {
            if (level >= tier.minlevel && level <= tier.maxlevel)
            {
                colour = tier.colour.unityColour;
            }
        }
        return colour;
    }

    /// <summary>
    /// The items and the category's wargear list are read by the same index, so the gear list needs
    /// at least as many entries as the items list. Buttons are reused from the pool by that index.
    /// </summary>
    public override void PopulateItems(List<CommonInventoryManager.ItemStatus> items, int currentItem)
    {
        if (m_itemButtons == null)
        {
            m_itemButtons = new List<GameObject>();
        }

        List<Rules.Wargear> allGear = m_manager.GetCategoryWargearList();

        int count = -1;
        foreach (CommonInventoryManager.ItemStatus status in items)
        {
            count++;
            Color tierColour = DetermineTierColourOfItem(allGear[count].level);
            GameConst.Enums.CurrencyTypes currencyType = GameConst.Enums.CurrencyTypes.None;
            if(allGear[count].lootprice > 0)
            {
                currencyType = GameConst.Enums.CurrencyTypes.Currency;
            }
            else if (allGear[count].premiumprice > 0)
            {
                currencyType = GameConst.Enums.CurrencyTypes.PremiumCurrency;
            }

            AddItemButton(allGear[count], tierColour, m_manager.GetCurrentCategory(), count, currencyType);
        }
        Debug.Log("<color=blue>" + count.ToString()+ ":" + m_itemButtons.Count.ToString() + "</color>");
        // After the loop, count holds the last used index, and pooled buttons past it are hidden.
        // Example: 3 items with 5 pooled buttons leaves indices 3 and 4 hidden.
        for (int index = m_itemButtons.Count - 1; index > count; --index)
        {
            m_itemButtons[index].SetActive(false);
        }

        // A current item of 0, or any index not above 0, falls back to the first pooled button
        // when the pool is not empty.
        if (currentItem > 0)
        {
            ItemSelected(m_itemButtons[currentItem]);
        }
        else if (m_itemButtons.Count > 0)
        {
            ItemSelected(m_itemButtons[0]);
        }

        // The table is moved back to the position captured in Awake, so the new list starts
        // unscrolled.
        m_itemsGrid.sorted = true;
        m_itemsGrid.transform.localPosition = m_itemsGridIntialPosition;

        SetItemIconStates();
    }

    public override void RefreshItemStatuses()
    {
        SetItemIconStates();
    }

    /// <summary>
    /// Shows each known attribute's base value and the change the selected item makes. Example:
    /// original 5 and adjusted 7 show 5 and a delta of 2; an adjusted value of exactly zero is
    /// taken as no change and shows a delta of 0. Convert.ToInt32 rounds to the nearest integer,
    /// with halves going to even. Types without a stat element are skipped.
    /// </summary>
    public override void PopulateAttributes(List<CommonInventoryManager.Attribute> attributes)
    {
        foreach (CommonInventoryManager.Attribute attribute in attributes)
        {
            float delta = attribute.adjustedValue - attribute.originalValue;
            if (attribute.adjustedValue == 0f)
            {
                delta = 0f;
            }

            GameObject attributeObj = null;

            switch (attribute.type)
            {
                case ModifierType.TopSpeed:
                    attributeObj = GetElement("stat_top_speed");
                    break;
                case ModifierType.JumpAcceleration:
                    attributeObj = GetElement("stat_jump_acceleration");
                    break;
                case ModifierType.JumpAssist:
                    attributeObj = GetElement("stat_jump_assist");
                    break;
                case ModifierType.TurnAcceleration:
                    attributeObj = GetElement("stat_turn_acceleration");
                    break;
                case ModifierType.TurnAssist:
                    attributeObj = GetElement("stat_turn_assist");
                    break;
            }

            if (attributeObj != null)
            {
                AttributeBarModule module = attributeObj.GetComponent<AttributeBarModule>();

                module.SetActualLabel(Convert.ToInt32(attribute.originalValue));
                module.SetDeltaLabel(Convert.ToInt32(delta));
            }
        }

    }

    /// <summary>
    /// Replaces the saved inventory with the given list and writes the whole player data object to
    /// PersistentPlayerData.dat under the persistence path.
    /// </summary>
    public override void SavePlayerOwnedGear(List<CommonInventoryManager.ItemStatus> playerGear)
    {
        PlayerData playerData = Singleton<GameManager>.Instance.SavedData.PersistentPlayerData;
        playerData.inventory = playerGear;
        PersistenceManager.Instance.SaveObject(PersistenceManager.Instance.GetPath() + "PersistentPlayerData.dat", playerData);
    }

    /// <summary>
    /// Clones the category template and names it by zero-padded index so the sorted grid keeps that
    /// order; index 3 gives "003_" plus the loc ID plus "CategoryButton". A press is routed to this
    /// screen as the rule event formed from the lowercased loc ID plus "_category_button_pressed".
    /// </summary>
    void AddCategoryButton(int index)
    {
        var icon = categoryIcons[index];
        var locID = categoryLocIDs[index];

        GameObject go = NGUITools.AddChild(m_categoryGrid.gameObject, m_categoryPrefab);
        go.SetActive(true);
        go.name = index.ToString("D3") + "_" + locID + "CategoryButton";

        UIElementTag tag = go.GetComponent<UIElementTag>();
        tag.Refresh();

        InventoryCategoryModule invCat = go.GetComponent<InventoryCategoryModule>();
        invCat.SetCategoryIcon(icon);
        invCat.SetCategoryName(locID);
        invCat.SetNew(false);

        GenericButtonCallback buttonModule = go.GetComponent<GenericButtonCallback>();
        buttonModule.m_sceneController = this.gameObject;
        buttonModule.m_ruleEventToTrigger = locID.ToLower() + "_category_button_pressed";

        m_categoryButtons.Add(go.GetComponent<ButtonSpriteController>());
    }

    /// <summary>
    /// Reuses the pooled button at this index, or clones the template when the pool is too short.
    /// PopulateItems passes indices in rising order, so the pool grows by one button at a time.
    /// </summary>
    void AddItemButton(Rules.Wargear wargear, Color tierColour, int categoryIcon, int index, GameConst.Enums.CurrencyTypes currencyType)
    {
        GameObject go = null;
        if (index >= m_itemButtons.Count)
        {
            go = NGUITools.AddChild(m_itemsGrid.gameObject, m_itemPrefab);
            m_itemButtons.Add(go);
        }
        else
        {
            go = m_itemButtons[index];
        }

        // The name is built from the localized name text: spaces become underscores, the text is
        // lowercased and a suffix is added. Example: index 2 and "Red Helmet" give
        // "002_red_helmet_item_button". m_viewedNewItems is keyed on this name.
        string locID = wargear.locName.text;

        locID = locID.Replace(' ', '_');
        locID = locID.ToLower();
        locID += "_item_button";

        go.SetActive(true);
        go.name = index.ToString("D3") + "_" + locID;
        UIElementTag tag = go.GetComponent<UIElementTag>();
        tag.Refresh();

        GenericButtonCallback buttonModule = go.GetComponent<GenericButtonCallback>();
        buttonModule.m_sceneController = this.gameObject;
        buttonModule.m_ruleEventToTrigger = "inventory_item_button_pressed";

        InventoryItemModule module = go.GetComponent<InventoryItemModule>();
        module.SetItemName(wargear.locName);
        module.SetBrandName(wargear.locDescription);
        module.SetWargear(wargear);
        // The currency badge follows the choice made in PopulateItems: Creds for a loot price,
        // Gold for a premium price, none for free gear.
        switch (currencyType)
        {
            case GameConst.Enums.CurrencyTypes.Currency:
                module.SetCurrencyTypeCreds();
                break;

            case GameConst.Enums.CurrencyTypes.PremiumCurrency:
                module.SetCurrencyTypeGold();
                break;

            default:
                module.SetCurrencyTypeNone();
                break;
        }
        // categoryIcon is the manager's current category index, used to pick the entry in
        // categoryIcons.
        module.SetCategoryIcon(categoryIcons[categoryIcon]);
        module.SetTierColour(tierColour);
    }

    /// <summary>
    /// Pushes each status of the current category onto the pooled button at the same index, so the
    /// pool must be at least as long as the status list. A button without InventoryItemModule stops
    /// the loop, which also skips the final repositionNow request.
    /// </summary>
    void SetItemIconStates()
    {
        List<CommonInventoryManager.ItemStatus> statuses = m_manager.GetCategoryItemStatuses();

        int buttons = m_itemsGrid.transform.GetChildCount();
        if (statuses.Count > buttons)
        {
            Debug.LogError("Why are there more statuses than items");
        }
        for (int index = 0; index < statuses.Count; ++index)
        {
            CommonInventoryManager.InventoryStates state = (CommonInventoryManager.InventoryStates)statuses[index].state;

            GameObject go = m_itemButtons[index];
            InventoryItemModule module = go.GetComponent<InventoryItemModule>();
            if (module == null)
            {
                Debug.LogError(go.name + " does not have an InventoryItemModule component");
                return;
            }

            // NewlyAvailable items that were already viewed are drawn as Purchaseable; others keep
            // the state from the manager.
            if (state == CommonInventoryManager.InventoryStates.NewlyAvailable)
            {
                if (m_viewedNewItems.Contains(go.name))
                {
                    module.SetState(CommonInventoryManager.InventoryStates.Purchaseable);
                }
                else
                {
                    module.SetState(state);
                }
            }
            else
            {
                module.SetState(state);
            }
        }

        m_itemsGrid.repositionNow = true;
    }

    /// <summary>
    /// Shows the pressed button as tapped and forces all others to default. Any open drawer is
    /// closed and the selection cleared before SetCategory, so no drawer from the old list stays
    /// open. The category's new badge is then cleared.
    /// </summary>
    void CategorySelected(GameObject button)
    {
        int i = 0;
        foreach (ButtonSpriteController btn in m_categoryButtons)
        {
            if (btn.gameObject == button)
            {
                btn.SetButtonSpriteState(ButtonSpriteState.TAPPED);
                if (m_selectedItem != null)
                {
                    var itemModule = m_selectedItem.GetComponent<InventoryItemModule>();
                    GameObject drawer = itemModule.GetElement("drawer");
                    drawer.SetActive(false);
                }
                m_selectedItem = null;
                m_manager.SetCategory(i);
                button.GetComponent<InventoryCategoryModule>().SetNew(false);
            }
            else
            {
                btn.SetButtonSpriteState(ButtonSpriteState.DEFAULT_FORCED);
            }
            i++;
        }
    }

    /// <summary>
    /// Pressing the already selected item changes nothing. Otherwise the previous drawer closes,
    /// the new one opens, and the manager's current item becomes the button's pool index, which
    /// matches its status index.
    /// </summary>
    void ItemSelected(GameObject button)
    {
        if (button == m_selectedItem)
        {
            return;
        }

        if (m_selectedItem != null)
        {
            InventoryItemModule module = m_selectedItem.GetComponent<InventoryItemModule>();
            GameObject drawer = module.GetElement("drawer");
            drawer.SetActive(false);
        }

        if (m_selectedItem != button)
        {
            m_selectedItem = button;
            var itemModule = button.GetComponent<InventoryItemModule>();
            GameObject drawer = itemModule.GetElement("drawer");
            drawer.SetActive(true);
            m_manager.SetCurrentItem(m_itemButtons.IndexOf(button));
        }
        else
        {
            m_selectedItem = null;
        }

        m_itemsGrid.Reposition();

        //temp hack for SpringPosition and UITableHacked locking directives
        if (gameObject.GetComponent<SpringPosition>() != null)
        {
            // Uses the strength of a SpringPosition on this object when one exists; otherwise it
            // keeps the last stored value, which starts at 10.
            m_SpringStrength = gameObject.GetComponent<SpringPosition>().strength;

        }
        CenterItemTable(button, m_SpringStrength);
        //end temp hack
    }

    /// <summary>
    /// Scroll target is the button's distance from the table origin minus its height, never below
    /// 0. Example: a button at y -300 with height 120 gives 180, while a button at -80 gives 0.
    /// </summary>
    private void CenterItemTable(GameObject button, float springStrength)
    {
        float buttonHeight = button.GetComponent<BoxCollider>().size.y;
        Vector3 tableLocalPostion = m_itemsGrid.transform.localPosition;

        tableLocalPostion.y = Mathf.Abs(button.transform.localPosition.y) - buttonHeight;

        if (tableLocalPostion.y < 0)
        {
            tableLocalPostion.y = 0f;
        }

        SpringPosition.Begin(m_itemsGrid.gameObject, tableLocalPostion, springStrength);
    }

    /// <summary>
    /// Handles screen messages that toggle drag scrolling, restart the highlight camera, and lock
    /// or unlock the item table; any other message is ignored here after the base class has handled
    /// it.
    /// </summary>
    public override void ScreenMessageReciever(string message)
    {
        base.ScreenMessageReciever(message);
        GameObject itTable = GameObject.Find("ItemsTable");

        switch (message)
        {
            case "ENABLE_INVENTORY_SCROLLING":
                m_itemsGrid.gameObject.GetComponent<UIDragObject>().enabled = true;
                break;
            case "DISABLE_INVENTORY_SCROLLING":
                m_itemsGrid.gameObject.GetComponent<UIDragObject>().enabled = false;
                break;
            case "REFRESH_HIGHLIGHT_CAMERA":
                 CullingCamera cc = FindObjectOfType(typeof(CullingCamera)) as CullingCamera;
                if (cc == null)
                {
                    Debug.LogError("There is no culling camera set for this screen");
                    return;
                }
                // Turning the camera object off and on again makes Unity run its OnDisable and
                // OnEnable steps once more.
                cc.gameObject.SetActive(false);
                cc.gameObject.SetActive(true);
                break;
            // Locking sets both the table's own lock and m_itemsGridIsLocked, which stops Update's
            // reposition request. The flag is set even when no ItemsTable object is found.
            case "LOCK_ITEMS_TABLE":
                if (itTable != null)
                {
                    UITableHacked tableModule = itTable.GetComponent<UITableHacked>();
                    tableModule.SetItemLock(true);
                }
                SetGridLockStatus(true);
                break;
            case "UNLOCK_ITEMS_TABLE":
                if (itTable != null)
                {
                    UITableHacked tableModule = itTable.GetComponent<UITableHacked>();
                    tableModule.SetItemLock(false);
                }
                SetGridLockStatus(false);
                break;
            default:
                break;
        }
    }

    private void SelectedItemAction(GameObject button)
    {
        m_manager.CurrentItemActivated();
    }

    /// <summary>
    /// Does the same bookkeeping as TransitionScreen before loading LandingScreen. The session
    /// setup is dropped and the campaign level becomes the last viewed gear tier, so gear seen now
    /// no longer counts as NewlyAvailable on the next visit.
    /// </summary>
    public void GoToLandingScreen() //note: This function exists so we can reference it in code
    {
        m_gameManager.SessionData.inventoryScreenSetup = null;
        m_gameManager.SavedData.PersistentPlayerData.lastViewedGearTier = m_playerCampaignLevel;
        m_gameManager.SavedData.SavePlayerData(false);
        m_gameManager.TransitionScene("LandingScreen", false);
    }

    public override void TransitionScreen(GameObject source)
    {
        m_gameManager.SessionData.inventoryScreenSetup = null;     
        m_gameManager.SavedData.PersistentPlayerData.lastViewedGearTier = m_playerCampaignLevel;
        m_gameManager.SavedData.SavePlayerData(false);
        base.TransitionScreen(source);
    }

    /// <summary>
    /// Builds the new-gear popup. Only unowned gear with a model is counted. Free gear unlocked by
    /// level counts as delivered, and priced gear above the last viewed tier counts as available,
    /// both tallied per category. For gear still above the campaign level, the smallest level gap
    /// is kept as the next tier.
    /// </summary>
    private void GetGearNews()
    {
        Singleton<GameManager>.Instance.ifnewshow = true;
        //no tutorial do not show new gear message
        if (!Singleton<Tutorial.TutorialManager>.Instance.IsUnlocked(UnlockType.NewGearNotification.ToString()))
        {
            // Without the new-gear notification unlock, no counting or popup happens; ifnewshow
            // has already been set above.
            return;
        }
        int playerCampaignLevel = m_playerCampaignLevel;
        int lastViewedGearLVL = m_gameManager.SavedData.PersistentPlayerData.lastViewedGearTier;

        Dictionary<string, int> categoriesAvailable = new Dictionary<string, int>();
        Dictionary<string, int> categoriesDelivered = new Dictionary<string, int>();
        int nextTier = -1;

        //first lets get all of the gear
        foreach (string category in m_manager.CategorizedGear.Keys)
        {
            List<Rules.Wargear> gears = m_manager.CategorizedGear[category];
            foreach (Rules.Wargear gear in gears)
            {
                bool found = false;
                foreach (CommonInventoryManager.ItemStatus ownedGear in m_manager.PlayerOwnedGear)
                {
                    if (ownedGear.name.Equals(gear.name))
                    {
                        found = true;
                        break;
                    }
                }
                if (!found)
                {
                    if (gear.modelDataList != null && gear.modelDataList.Count > 0 && !string.IsNullOrEmpty(gear.modelDataList[0].model))
                    {
                        //This is a locked gear we need a messages about
                        if (gear.level >= 0 && gear.level <= playerCampaignLevel)
                        {
                            if (gear.lootprice == 0 && gear.premiumprice == 0) // this is a default item
                            {
                                if (!categoriesDelivered.ContainsKey(category))
                                {
                                    categoriesDelivered.Add(category, 0);
                                }

                                categoriesDelivered[category]++;
                            }
                            else if (gear.level > lastViewedGearLVL)
                            {
                                if (!categoriesAvailable.ContainsKey(category))
                                {
                                    categoriesAvailable.Add(category, 0);
                                }

                                categoriesAvailable[category]++;
                            }
                        }
                        // Example: campaign 5 with unowned gear at levels 8 and 7 gives a nextTier
                        // of 2.
                        if (gear.level > playerCampaignLevel)
                        {
                            int level = gear.level - playerCampaignLevel;

                            if (nextTier == -1)
                            {
                                nextTier = level;
                            }
                            else if (level < nextTier)
                            {
                                nextTier = level;
                            }
                        }
                    }
                }
            }
        }

        // One line per category, delivered lines first. categories keeps the first key that
        // produced a line, and that category is the one selected below.
        string fullMessage = string.Empty;
        string categories = string.Empty;
        int currently = m_manager.PlayerOwnedGear.Count;

        foreach (string key in categoriesDelivered.Keys)
        {
            currently += categoriesDelivered[key];
            if (!string.IsNullOrEmpty(fullMessage))
            {
                fullMessage += "\n";
            }
            else
            {
                categories = key;
            }

            fullMessage += categoriesDelivered[key] + " " + LocManager.Instance.GetLocString("gear_update_" + key.ToLower() + "_delivered_id");
        }

        foreach (string key in categoriesAvailable.Keys)
        {
            currently += categoriesAvailable[key];
            if (!string.IsNullOrEmpty(fullMessage))
            {
                fullMessage += "\n";
            }
            else
            {
                categories = key;
            }

            fullMessage += categoriesAvailable[key] + " " + LocManager.Instance.GetLocString("gear_update_" + key.ToLower() + "_unlocked_id");
        }

        // With no lines at all, the next-tier message is used; it reads -1 when no unowned gear
        // above the level exists.
        if (string.IsNullOrEmpty(fullMessage))
        {
            fullMessage += "New gear in " + nextTier + " tracks";
        }

        // The popup appears only when owned plus counted items exceed the saved count. Example: 10
        // owned, 2 delivered and 1 available give 13. A saved count of 12 shows the popup and
        // stores 13, so it does not repeat until the total grows.
        if (currently > Singleton<GameManager>.Instance.SavedData.PersistentPlayerData.lastViewedGearCount)
        {
            int index = 0;
            foreach (string key in m_manager.CategorizedGear.Keys)
            {
                if (key == categories)
                {
                    m_manager.SetCategory(index);
                    break;
                }
                index++;
            }

            Singleton<GameManager>.Instance.SavedData.PersistentPlayerData.lastViewedGearCount = currently;
            Singleton<GameManager>.Instance.SavedData.SavePlayerData(false);

            string title = "WELCOME TO THE GEAR SHOP";
            string desc = "Use your Creds to buy Gear";
            // A pending overlay's title and description replace the defaults, and the overlay is
            // removed, so one popup carries both the overlay text and the gear list.
            if (PopupManager.Instance.WasOverlayRequested(null))
            {
                PopupManager.PopupInfo info = PopupManager.Instance.GetRequestedOverlay(null);
                PopupManager.Instance.RemoveOverlay(info.name);

                title = info.title;
                desc = info.description;
            }

            PopupManager.PopupInfo newGearInfo = new PopupManager.PopupInfo("new_gear_message", title, desc, fullMessage,
                100, 100, false, false, false, -1f, -1f,
                string.Empty, "loc_id", PopupManager.ButtonsEnabled.CLOSE, null, null);
            PopupManager.Instance.RequestPopup(newGearInfo);
        }
    }
}
