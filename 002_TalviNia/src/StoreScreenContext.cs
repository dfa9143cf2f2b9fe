/*
 * Runs the store screen. Start hides the player model, shows a loading indicator and waits for the
 * in-app purchase utility to load. When loading finishes, StoreSetupComplete builds the shared
 * CommonInventoryManager over the saved inventory, with one category per categoryInfo entry, and
 * this class then serves as the manager's callback target for statuses, buttons and per-state
 * selection handlers. Button callbacks turn the pressed GameObject into an index and pass it to
 * the manager. Buying goes through pay, which hands a numeric item code to the Android activity,
 * and successpay, which converts gold to creds locally or starts a store purchase. m_manager stays
 * null until setup completes.
 */
using UnityEngine;
using System.Collections.Generic;
using System;
using Rules;
using TalviNia;

public class StoreScreenContext : CommonInventoryCallbacks
{
	public UIDraggablePanel						m_categoryPanel;
	public UIGrid								m_categoryGrid;
	public GameObject							m_categoryPrefab;
	
	public UIDraggablePanel						m_itemsPanel;
	public UIGrid								m_itemsGrid;
	public GameObject							m_itemPrefab;

	public UIAtlas								m_itemsAtlas;
	public GameObject							m_loadingIndicator;
	public GameObject							m_resultPopup;

	/// <summary>
	/// Built from categoryInfo in array order, so index i here matches categoryInfo[i] and
	/// m_categoryButtons[i].
	/// </summary>
	private List<string>						AvailableCategories;

	public GameObject				m_selectedItemButton;
	/// <summary>
	/// Indexed by category index throughout, both for button creation and for the label, icon and
	/// description shown on selection.
	/// </summary>
	public CategoryInfoHelper[]		categoryInfo;
	private List<ButtonSpriteController> m_categoryButtons;
	/// <summary>
	/// Kept across category changes. AddItemButton reuses grid children by index and only appends,
	/// so the list can grow but never shrinks.
	/// </summary>
	private List<ButtonSpriteController> m_itemButtons;

	private CommonInventoryManager	m_manager			= null;
	StoreManager m_storeManager;

	// Player model
	private GameObject				m_playerModel;

	/// <summary>
	/// Each member's name is turned into a string and passed to GetElement, so it must match the
	/// name of a UI element on this screen.
	/// </summary>
	public enum Elements
	{
		cost_icon,
		label_cost_num,
		img_item_action,
		label_item_action,
		locked_status,
		img_category_type,
		label_category,
		label_category_description,
	}

	public override void Start()
	{
		base.Start();

		// Setup player model
		m_playerModel = GameManager.Instance.SessionData.InventoryPlayerObject;
		m_playerModel.SetActive(false);

		// Passing null hides every element listed in Elements and shows none.
		SetElementStatus( null );

		// Stays visible until StoreSetupComplete hides it.
		m_loadingIndicator.SetActive( true );

		// Get a reference to the StoreManager
		m_storeManager = StoreManager.Instance;

		FRSInAppPurchaseUtility inAppUtility;
		if( FRSInAppPurchaseUtility.Exists )
		{
			inAppUtility = FRSInAppPurchaseUtility.Instance;
		}
		else
		{
			// wait for item manager to Load
			inAppUtility = FRSInAppPurchaseUtility.Create();
		}
		
		// If the store is already loaded, setup runs at once inside Start. Otherwise the handler
		// is subscribed before LoadStore is called, so a completion raised during that call is
		// still received.
		if( inAppUtility.isLoaded )
		{
			StoreSetupComplete( FRSInAppPurchaseUtility.Instance );
		}
		else
		{
			inAppUtility.onSetupComplete +=	new FRSInAppPurchaseUtility.InAppStoreEvent( StoreSetupComplete );
			
			inAppUtility.LoadStore();
		}

		if ( SwrveAnalyticsWrapper.Exists )
		{
			Dictionary<string, string> eventParams = new Dictionary< string, string >();
			// Campaign progress is zero-padded to four digits, so progress 12 gives the event name
			// "Screen.Store.Entry0012". The parameter dictionary is empty.
			SwrveAnalyticsWrapper.Instance.NamedEvent("Screen.Store.Entry" + GameManager.Instance.SavedData.CampaignData.myCampaignProgress.ToString("D4"), eventParams );
		}
		// Calls a Java method on the current Android activity. The using block disposes the
		// AndroidJavaClass wrapper afterwards.
		using (AndroidJavaClass UnityPlayer = new AndroidJavaClass("com.unity3d.player.UnityPlayer")) {  
			AndroidJavaObject activity = UnityPlayer.GetStatic<AndroidJavaObject>("currentActivity");  
			activity.Call ("UGC_inshop_times","code");  
		}  

	}

	/// <summary>
	/// Setup runs in a fixed order: create and initialize the manager, then call SetupInitialState.
	/// The pending shop request below indexes m_categoryButtons, which only PopulateCategories
	/// fills, so that method must already have run during Initialize or SetupInitialState.
	/// </summary>
	private void StoreSetupComplete( FRSInAppPurchaseUtility inAppUtility )
	{
		// Setup InventoryManager
		AvailableCategories = new List<string>();
		foreach (CategoryInfoHelper CIH in categoryInfo)
		{
			AvailableCategories.Add(CIH.CategoryName);
		}

		CommonInventoryManager.Create();
		CommonInventoryManager.Instance.Initialize(this, m_playerModel, GameManager.Instance.SavedData.PersistentPlayerData.inventory, AvailableCategories);
		
		m_manager = CommonInventoryManager.Instance;
		m_manager.SetupInitialState();

		// Hides the model again, whatever manager setup did to it.
		m_playerModel.SetActive(false);

		m_loadingIndicator.SetActive( false );

		PlayerData pd	= GameManager.Instance.SavedData.PersistentPlayerData;
		// Counts one visit per completed setup. The value is not saved here.
		pd.numStoreVisits++;

		// Another screen can ask the store to open on a given category and item. The request is
		// used once and then cleared.
		if( m_gameManager.SessionData.itemShopScreenSetup != null )
		{
			int category = m_manager.GetCategoryIndex( m_gameManager.SessionData.itemShopScreenSetup.category );
			// Button 0 is reset first and the target is marked tapped afterwards. For category 0
			// the second call wins, so that button ends up tapped.
			m_categoryButtons[0].SetButtonSpriteState( ButtonSpriteState.DEFAULT_FORCED );
			m_categoryButtons[category].SetButtonSpriteState( ButtonSpriteState.TAPPED );
			m_manager.SetCategory(category, m_gameManager.SessionData.itemShopScreenSetup.index);

			m_gameManager.SessionData.itemShopScreenSetup = null;
		}
	}

	void OnDestroy()
	{
		if( FRSInAppPurchaseUtility.Exists )
		{
			// Removing a new delegate built from the same method and target unsubscribes the one
			// added in Start.
			FRSInAppPurchaseUtility.Instance.onSetupComplete -= new FRSInAppPurchaseUtility.InAppStoreEvent( StoreSetupComplete );
		}
		CommonInventoryManager.Destroy();
	}

	/// <summary>
	/// Shows the indicator and asks for unfinished transactions to be checked. A false return means
	/// nothing is pending. Otherwise RevalidationComplete runs later and calls this again, which
	/// repeats until the check returns false.
	/// </summary>
	private void CheckForUnfinishedTransactions()
	{
		m_loadingIndicator.SetActive( true );

		if( !GameManager.Instance.SavedData.StoredTransactionData.CheckForUnfinishedTransactions( RevalidationComplete ) )
		{
			Debug.Log( "No more transactions to finish" ); 

			m_loadingIndicator.SetActive( false );
		}
	}

	private void RevalidationComplete()
	{
		Debug.Log( "Transaction revalidation complete" );
		CheckForUnfinishedTransactions();
	}


#region Inventory Mgr CB
	/// <summary>
	/// Returns one entry per inventory state, placed at the index of that state's enum value, so
	/// the enum values must lie in 0 to 7. Only Purchaseable (select and invoke) and Locked
	/// (select) get handlers. The other six entries carry only their name.
	/// </summary>
	public override CommonInventoryManager.ItemStateInfo[] GetItemStateInfo()
	{
		CommonInventoryManager.ItemStateInfo[] stateInfo = new CommonInventoryManager.ItemStateInfo[8];
		CommonInventoryManager.ItemStateInfo newState = new CommonInventoryManager.ItemStateInfo();

		newState = new CommonInventoryManager.ItemStateInfo();
		newState.name = CommonInventoryManager.InventoryStates.Purchaseable;
		newState.OnSelected += OnSelectedPurchaseable;
		newState.OnInvoked += pay;
		stateInfo[(int)CommonInventoryManager.InventoryStates.Purchaseable] = newState;

		newState = new CommonInventoryManager.ItemStateInfo();
		newState.name = CommonInventoryManager.InventoryStates.Locked;
		stateInfo[(int)CommonInventoryManager.InventoryStates.Locked] = newState;
		newState.OnSelected += OnSelectedLocked;

		newState = new CommonInventoryManager.ItemStateInfo();
		newState.name = CommonInventoryManager.InventoryStates.NewlyAvailable;
		stateInfo[(int)CommonInventoryManager.InventoryStates.NewlyAvailable] = newState;

		newState = new CommonInventoryManager.ItemStateInfo();
		newState.name = CommonInventoryManager.InventoryStates.Rentable;
		stateInfo[(int)CommonInventoryManager.InventoryStates.Rentable] = newState;

		newState = new CommonInventoryManager.ItemStateInfo();
		newState.name = CommonInventoryManager.InventoryStates.InDelivery;
		stateInfo[(int)CommonInventoryManager.InventoryStates.InDelivery] = newState;

		newState = new CommonInventoryManager.ItemStateInfo();
		newState.name = CommonInventoryManager.InventoryStates.NewlyDelivered;
		stateInfo[(int)CommonInventoryManager.InventoryStates.NewlyDelivered] = newState;

		newState = new CommonInventoryManager.ItemStateInfo();
		newState.name = CommonInventoryManager.InventoryStates.Owned;
		stateInfo[(int)CommonInventoryManager.InventoryStates.Owned] = newState;

		newState = new CommonInventoryManager.ItemStateInfo();
		newState.name = CommonInventoryManager.InventoryStates.Equipped;
		stateInfo[(int)CommonInventoryManager.InventoryStates.Equipped] = newState;

		return stateInfo;
	}
	
	/// <summary>
	/// Hides every Elements entry first and then shows only the requested ones, so each call fully
	/// replaces the previous visibility set.
	/// </summary>
	private void SetElementStatus( Elements[] elementsToShow )
	{
		// Hide all
		foreach( Elements e in Utilities.EnumHelper.EnumToList<Elements>() )
		{
			GetElement( e.ToString() ).SetActive( false );
		}

		if( elementsToShow != null )
		{
			foreach( Elements e in elementsToShow )
			{
				GetElement( e.ToString() ).SetActive( true );
			}
		}
	}
#region state actions
	/// <summary>
	/// Shows price and description for a buyable item. Cash price is checked before premium price,
	/// so an item with both shows the store price. A cash item with no product info from the
	/// StoreManager shows the localized "unavailable" text.
	/// </summary>
	private void OnSelectedPurchaseable()
	{
		Wargear	currentItem = m_manager.GetCurrentItem();
		int category = m_manager.GetCurrentCategory();
 
		if (currentItem.cashprice != 0.0f )
		{
			SetElementStatus( new Elements[] { Elements.label_cost_num, Elements.label_item_action, 
				Elements.img_item_action, Elements.label_category, Elements.label_category_description, 
				Elements.img_category_type } );
			StoreManager.StoreProduct product = m_storeManager.GetProductInfo(currentItem.name);
			if (product == null)
			{
				SetText("label_cost_num", LocManager.Instance.GetLocString("unavailable_id"));
			}
			else
			{
				SetText("label_cost_num", product.price);
			}
		}
		else if( currentItem.premiumprice != 0 )
		{
			SetElementStatus( new Elements[] { Elements.cost_icon, Elements.label_cost_num, Elements.label_item_action,
			Elements.img_item_action, Elements.label_category, Elements.label_category_description, Elements.img_category_type } );
			SetText("label_cost_num", currentItem.premiumprice.ToString());
			SetImage("cost_icon","icon_gold");
		}
		else
		{
			Debug.LogError( "Does the store screen have an item that is purchaseable by creds/loot: " + currentItem.name );
		}

		SetTextLocID("label_item_action", "buy_id", ScreenContext.TextCaseFormat.Upper );
		//Populate Desc
		SetTextLocID("label_category", categoryInfo[category].CategoryLocID, ScreenContext.TextCaseFormat.Upper );
		SetImage("img_category_type", categoryInfo[category].CategoryIcon.name);
		string descstring = categoryInfo[category].CategoryDescriptionID;
		// These item names replace the category's default description key. Any other name keeps
		// the default.
		switch (currentItem.name)
		{
			case "wax_package": { descstring = "WAX_Package_descript_id"; break; }
			case "freeride_prime": { descstring = "Package_one_Descripe_id"; break; }
			case "season_opener": { descstring = "Package_two_Descripe_id"; break; }
			case "package_three": { descstring = "Package_three_Descripe_id"; break; }
			case "ullr_3_summons": { descstring = "ullr_summons_description_id"; break; }
			case "season_opener111": { descstring = "season_opener_description_id"; break; }
			case "freeride_prime11": { descstring = "freeride_prime_description_id"; break; }
			case "tickets_refill": { descstring = "freeride_ticket_refill_description_id"; break; }
			case "tickets_max20": { descstring = "freeride_ticket_upgrade1_description_id"; break; }
			case "tickets_max40": { descstring = "freeride_ticket_upgrade2_description_id"; break; }
			case "gold_s": { descstring = "gold_s_description_id"; break; }
			case "gold_m": { descstring = "gold_m_description_id"; break; }
			case "gold_l": { descstring = "gold_l_description_id"; break; }
			case "gold_xl": { descstring = "gold_xl_description_id"; break; }
			case "gold_xxl": { descstring = "gold_xxl_description_id"; break; }
			case "creds_1000": { descstring = "creds_1000_description_id"; break; }
			case "creds_5000": { descstring = "creds_5000_description_id"; break; }
			case "creds_10000": { descstring = "creds_10000_description_id"; break; }
			case "creds_25000": { descstring = "creds_25000_description_id"; break; }
			case "creds_100000": { descstring = "creds_100000_description_id"; break; }
		}

		SetTextLocID("label_category_description", descstring, ScreenContext.TextCaseFormat.Normal );
		
		// The grid child at the current item index is that item's button, because AddItemButton
		// places item i at child i.
		int curItemIndex = m_manager.GetCurrentItemIndex();
		GameObject curitemObj = m_itemsGrid.transform.GetChild(curItemIndex).gameObject;
		InventoryItemModule curitem = curitemObj.GetComponent<InventoryItemModule>();
		curitem.SetState(CommonInventoryManager.InventoryStates.Purchaseable);
		m_selectedItemButton.SetActive(true);			
	}

	/// <summary>
	/// Runs when a purchaseable item is invoked. Items the player already holds, or cannot add to,
	/// show an "already owned" popup instead. For example, "tickets_refill" is refused when
	/// ticketCount equals maxTicketCount, and "tickets_max20" is refused once maxTicketCount is 20
	/// or more. Names are compared case-insensitively here, but the switch below is case-sensitive.
	/// </summary>
	public void pay()
	{
		m_loadingIndicator.SetActive(false);
		PlayerData pd = m_gameManager.SavedData.PersistentPlayerData;
		Wargear currentItem = m_manager.GetCurrentItem();
		if ((m_gameManager.SavedData.PersistentPlayerData.maxTicketCount >= 20 && currentItem.name.Equals("tickets_max20",StringComparison.OrdinalIgnoreCase))|| (m_gameManager.SavedData.PersistentPlayerData.maxTicketCount == 40 && currentItem.name.Equals("tickets_max40",StringComparison.OrdinalIgnoreCase))
			|| (PlayerPrefs.GetInt("Package_One") == 1100 && currentItem.name.Equals("freeride_prime", StringComparison.OrdinalIgnoreCase) || (PlayerPrefs.GetInt("Package_Two") == 2200 && currentItem.name.Equals("season_opener", StringComparison.OrdinalIgnoreCase) || (PlayerPrefs.GetInt("Package_Three") == 3300 && currentItem.name.Equals("package_three", StringComparison.OrdinalIgnoreCase))|| (m_gameManager.SavedData.PersistentPlayerData.ticketCount == m_gameManager.SavedData.PersistentPlayerData.maxTicketCount && currentItem.name.Equals("tickets_refill", StringComparison.OrdinalIgnoreCase)))))
		{
			FireScreenEvent( "purchase_failed" );
			PurchaseResultsPopup(LocManager.Instance.GetLocString("already_owned_id"), currentItem.locName.id, currentItem.locDescription.id, currentItem.icon);
			return;
		}
		// Maps each known item name to a code from 1 to 18, which is passed to the activity's
		// "Pay" method as a string. Any other name leaves the code at 0 and returns before any
		// Java call.
		int money_number = 0;
		switch(currentItem.name)
		{
			case "gold_s":
				Debug.Log("pay1"); 
				money_number = 1;
				break;
			case "gold_m":
				Debug.Log("pay2");  
				money_number = 2;
				break;
			case "gold_l":
				Debug.Log("pay3");
				money_number = 3;
				break;
			case "gold_xl":
				Debug.Log("pay4");
				money_number = 4;
				break;
			case "gold_xxl":
				Debug.Log("pay5");
				money_number = 5;
				break;
			case "tickets_refill":
				Debug.Log("pay6");
				money_number = 6;
				break;
			case "tickets_max20":
				money_number = 7;
				Debug.Log("pay7");
				break;
			case "tickets_max40":
				Debug.Log("pay8");  
				money_number = 8;
				break;
			case "creds_1000":
				Debug.Log("pay9"); 
				money_number = 9;
				break;
			case "creds_5000":
				Debug.Log("pay10"); 
				money_number = 10;
				break;
			case "creds_10000":
				money_number = 11;
				Debug.Log("pay11");
				break;
			case "creds_25000":
				money_number = 12;
				Debug.Log("pay12");
				break;
			case "creds_100000":
				money_number = 13;
				Debug.Log("pay13");
				break;
			case "ullr_3_summons":
				money_number = 14;
				Debug.Log("pay14"); 
				break;
			case "wax_package":
				Debug.Log("pay15"); 
				money_number = 15;
				break;
			case "freeride_prime":
				money_number = 16;
				Debug.Log("pay16");  
				break;
			case "season_opener":
				Debug.Log("pay17"); 
				money_number = 17;
				break;
			case "package_three":
				money_number = 18;
				Debug.Log("pay18");  
				break;
		}
		if (money_number == 0)
			return;
		// Unlike the call in Start, these Java wrappers are not placed in a using block.
		AndroidJavaClass UnityPlayer = new AndroidJavaClass("com.unity3d.player.UnityPlayer");  
		AndroidJavaObject activity = UnityPlayer.GetStatic<AndroidJavaObject>("currentActivity");  
		activity.Call ("Pay", ""+money_number);  
	}

	/// <summary>
	/// Sets the "ugcfirstpay" preference key the first time it runs, and sends one extra activity
	/// call at that point. Every call then continues to OnInvokedPurchaseable.
	/// </summary>
	public void successpay(string values)
	{
		
		if(!PlayerPrefs.HasKey("ugcfirstpay"))
		{
			PlayerPrefs.SetInt("ugcfirstpay", 1);
			
			AndroidJavaClass UnityPlayer = new AndroidJavaClass("com.unity3d.player.UnityPlayer");  
			AndroidJavaObject activity = UnityPlayer.GetStatic<AndroidJavaObject>("currentActivity");  
			activity.Call ("UGC_paynumber","111");  
		} 
		OnInvokedPurchaseable();
	}
	/// <summary>
	/// Reads the first slot of the current item, so the item needs at least one slot. A
	/// "CredsPurchase" slot converts gold to creds inside the game. Any other slot starts a store
	/// purchase, and the loading indicator stays on until StorePurchaseCallback runs.
	/// </summary>
	private void OnInvokedPurchaseable()
	{
		PlayerData pd	= m_gameManager.SavedData.PersistentPlayerData;
		Wargear currentItem = m_manager.GetCurrentItem();
		
		if (currentItem.slots[0].slot.Equals("CredsPurchase"))
		{
			MakeCredsPurchase(pd, currentItem);
		}
		else
		{
			m_loadingIndicator.SetActive(true);

			// Hot Fix #5 - Regular in app purchase
			FRSInAppPurchaseUtility.Instance.PurchaseItem(currentItem, StorePurchaseCallback);
		}
	}
#endregion

	public void RestorePurchases()
	{
		FRSInAppPurchaseUtility.Instance.RestorePurchases( RestorePurchasesCallback );
	}

	/// <summary>
	/// On success or already-owned, the current item is set back to Purchaseable. Other responses
	/// only hide the indicator.
	/// </summary>
	public void StorePurchaseCallback( string uniqueid, StoreManager.PurchaseState response )
	{
		m_loadingIndicator.SetActive( false );

		if( response == StoreManager.PurchaseState.Successful || response == StoreManager.PurchaseState.AlreadyOwned )
		{
			m_manager.SetCurrentItemState(CommonInventoryManager.InventoryStates.Purchaseable);
		}
	}

	/// <summary>
	/// Saves player data whatever the restore result was. The null argument is ignored by
	/// SavePlayerOwnedGear.
	/// </summary>
	void RestorePurchasesCallback( StoreManager.PurchaseState response )
	{
		m_loadingIndicator.SetActive( false );
		
		SavePlayerOwnedGear( null );
	}

	/// <summary>
	/// Builds a premium-currency cost from premiumprice. If the player can afford it, the cost is
	/// deducted and numUses is given as regular currency. For example, premiumprice 50 and numUses
	/// 5000 take 50 gold and give 5000 creds, then save, refresh the player bar, show a popup and
	/// log analytics.
	/// </summary>
	private void MakeCredsPurchase(PlayerData pd, Wargear curItem)
	{
		KeyValueData goldCost = new KeyValueData("cost", "type" );

		GameLogicFunctions.AppendPremiumCurrencyToKeyValueData( ref goldCost, curItem.premiumprice );

		List<GameLogicFunctions.CostFailType> failtypes;

		if( GameLogicFunctions.CostCheck( goldCost, out failtypes ) )
		{
			GameLogicFunctions.ApplyCosts( goldCost );

			KeyValueData creds = new KeyValueData("cost", "type" );
			GameLogicFunctions.AppendCurrencyToKeyValueData( ref creds, curItem.numUses );

			GameLogicFunctions.GiveCurrency (creds);
			GameManager.Instance.Save();
		    
			ModuleContext.GetModule("PlayerBar", true).GetComponent<PlayerBarModule>().AutoPopulate();
			PurchaseResultsPopup(LocManager.Instance.GetLocString("gold_converted_to_creds_id"), curItem.locName.id, curItem.locDescription.id, curItem.icon);

			// goldCost[0] is the single entry appended above, so it holds the currency key and the
			// amount spent.
			SwrveAnalyticsWrapper.Instance.Purchase( "StoreBuy_" + curItem.name, goldCost[0].key, Convert.ToInt32(goldCost[0].value), 1 );
			SwrveAnalyticsWrapper.Instance.CurrencyGiven( "Currency", curItem.numUses );
		}
		else
		{
			GetElement("label_item_action").SetActive(true);
			// The first failure reason, lowercased with "_id" appended, is used as the
			// localization key for the action label.
			SetTextLocID("label_item_action", failtypes[0].ToString().ToLower() + "_id" );

			GameLogicFunctions.ApplyCostFailPopups( failtypes );
		}
	}
    

	/// <summary>
	/// Shows only the locked status and hides the action button. The track label is set directly,
	/// because it is not one of the Elements that SetElementStatus toggles.
	/// </summary>
	private void OnSelectedLocked()
	{
		Wargear	currentItem = m_manager.GetCurrentItem();
		SetTextLocID("label_track_num", "track_id", ScreenContext.TextCaseFormat.Normal, " " + currentItem.level );
		m_selectedItemButton.SetActive(false);
		
		SetElementStatus( new Elements[] { Elements.locked_status } );
	}

	/// <summary>
	/// Applies status i to grid child i. The grid must have at least as many children as the
	/// current category has statuses.
	/// </summary>
	private void SetItemIconStates()
	{
		List<CommonInventoryManager.ItemStatus> changingitems = m_manager.GetCategoryItemStatuses();
		for (int i = 0; i < changingitems.Count; ++i)
		{
			CommonInventoryManager.InventoryStates state = (CommonInventoryManager.InventoryStates)changingitems[i].state;
			GameObject itemObj = m_itemsGrid.transform.GetChild(i).gameObject;
			InventoryItemModule item = itemObj.GetComponent<InventoryItemModule>();
			item.SetState( state );
		}
	}
#endregion

#region Inventory Manager List Handling Functions

	/// <summary>
	/// Ignores playerOwnedGear and derives each status only from level. Gear at or below the saved
	/// level progress is Purchaseable and the rest is Locked; with progress 3, level 3 is
	/// Purchaseable and level 4 is Locked. Uses is -1, and both delivery times are set to now.
	/// </summary>
	public override List<CommonInventoryManager.ItemStatus> DetermineItemStatuses( List<Wargear> availabelGear, List<CommonInventoryManager.ItemStatus> playerOwnedGear )
	{

		List<CommonInventoryManager.ItemStatus> statuses = new List<CommonInventoryManager.ItemStatus>();

		int levelprogress = GameManager.Instance.SavedData.LevelProgress();

		foreach( Wargear wargear in availabelGear )
		{
			CommonInventoryManager.ItemStatus status = null;

			if( status == null )
			{
				status = new CommonInventoryManager.ItemStatus();

				status.name = wargear.name;
				status.TimeToDeliverStart = DateTime.Now;
				status.TimeToDeliverEnd = DateTime.Now;
				status.uses = -1;

				status.state = (int)CommonInventoryManager.InventoryStates.Locked;

				if( wargear.level <= levelprogress )
				{
					status.state = (int)CommonInventoryManager.InventoryStates.Purchaseable;
				}
			}

			statuses.Add( status );
		}

		return statuses;
	}

	public override List<ModifierType> GetGearModifiers()
	{
		return null;
	}
#endregion

#region Inventory Manager UI Handling Functions

	/// <summary>
	/// Rebuilds the button list each call and creates one button per category from categoryInfo[i],
	/// so categoryInfo needs at least categories.Count entries.
	/// </summary>
	public override void PopulateCategories( List<string> categories, int currentCategory )
	{
		m_categoryButtons = new List<ButtonSpriteController>( categories.Count );

		for( int i = 0; i < categories.Count; ++i )
        {
			AddCategoryButton( i );
        }

		m_categoryButtons[currentCategory].SetButtonSpriteState( ButtonSpriteState.ON_FORCED );

		m_categoryGrid.Reposition();
		m_categoryPanel.ResetPosition();
	}

	public override void RefreshModel()
	{
	}
	
	/// <summary>
	/// Always selects the first item, whatever the statuses are.
	/// </summary>
	public override int DetermineCurrentItem( List<CommonInventoryManager.ItemStatus> items )
	{
		int currentItem = 0;

		return currentItem;
	}
	
	/// <summary>
	/// Returns the colour of the first tier whose maxlevel is at least the given level, so
	/// GearTiers must be in ascending order. With tiers capped at 5 and 10, level 7 gets the second
	/// tier's colour. A level above every cap gives black.
	/// </summary>
	private Color DetermineTierColourOfItem( int level )
	{
		foreach( GearTier tier in Singleton<GameplayTuningManager>.Instance.GearTiers )
		{
			if( level <= tier.maxlevel )
			{
				return tier.colour.unityColour;
			}
		}

		Debug.LogError( "Has we added a new tier? " );
		return Color.black;
	}

	/// <summary>
	/// Lays out buttons for the current category. The season-opener entry is removed from both
	/// lists together so their indexes stay aligned.
	/// </summary>
	public override void PopulateItems( List<CommonInventoryManager.ItemStatus> items, int currentItem )
	{
		// Get a list of ready wargear
		if( m_itemButtons == null )
		{
			m_itemButtons = new List<ButtonSpriteController>();
		}

		List<Wargear> wargearList = m_manager.GetCategoryWargearList();
		PlayerData pd = GameManager.Instance.SavedData.PersistentPlayerData;
		if (pd.hasPurchasedSeasonOpener)
		{
			RemoveSeasonOpener(wargearList, items);
		}

		int itemIndex = 0;

		foreach( CommonInventoryManager.ItemStatus status in items )
		{
			Color tierColour = DetermineTierColourOfItem( wargearList[itemIndex].level );

			GameConst.Enums.CurrencyTypes currencyType = GameConst.Enums.CurrencyTypes.None;

			// Loot price is checked first, so an item priced in both currencies is shown as creds.
			if( wargearList[itemIndex].lootprice > 0 )
			{
				currencyType = GameConst.Enums.CurrencyTypes.Currency;
			}
			else if( wargearList[itemIndex].premiumprice > 0 )
			{
				currencyType = GameConst.Enums.CurrencyTypes.PremiumCurrency;
			}

			AddItemButton( wargearList[itemIndex].locName, wargearList[itemIndex].locDescription, tierColour, wargearList[itemIndex].icon, itemIndex++, currencyType);
			// Stops once every wargear entry has a button, even if statuses remain.
			if( itemIndex >= wargearList.Count )
			{
				Debug.Log( "There are more item statuses than gear!" );
				break;
			}
		}

		m_manager.SetCurrentItem( currentItem );
		// currentItem must be below the number of buttons, or this indexing fails.
		m_itemButtons[currentItem].SetButtonSpriteState( ButtonSpriteState.TAPPED );
		
		// hide excess
		for( int i = itemIndex; i < m_itemsGrid.transform.childCount; ++i )
		{
			m_itemsGrid.transform.GetChild( i ).gameObject.SetActive( false );
		}
		
		m_itemsGrid.Reposition();
		m_itemsPanel.ResetPosition();
		// Scrolls in proportion to the selection. Item 3 of 12 gives a drag amount of 0.25.
		m_itemsPanel.SetDragAmount( Convert.ToSingle(currentItem) / Convert.ToSingle(items.Count), 0.0f, false );

		SetItemIconStates();
	}
    
	/// <summary>
	/// Removes the first "season_opener111" from each list separately. A list without that entry is
	/// left unchanged.
	/// </summary>
	private void RemoveSeasonOpener(List<Wargear> wargearList, List<CommonInventoryManager.ItemStatus> items)
	{
		int index = -1;
		for (int i = 0; i < wargearList.Count; ++i)
		{
			if (wargearList[i].name == "season_opener111")
			{
				index = i;
				break;
			}
		}
		
		if (index >= 0)
			wargearList.RemoveAt(index);

		index = -1;
		for (int i = 0; i < items.Count; ++i)
		{
			if (items[i].name == "season_opener111")
			{
				index = i;
				break;
			}
		}

		if (index >= 0)
			items.RemoveAt(index);
	}
	
	public override void RefreshItemStatuses()
	{
		SetItemIconStates();
	}
#endregion

#region Inventory Manager Attribute Functions


	public override void PopulateAttributes( List<CommonInventoryManager.Attribute> attributes )
	{
		return;
	}

#endregion

	/// <summary>
	/// Ignores the passed list and saves the whole persistent player data: first to its .dat file,
	/// then through SavePlayerData(false), then with a full game save.
	/// </summary>
	public override void SavePlayerOwnedGear( List<CommonInventoryManager.ItemStatus> playerGear )
	{
		PlayerData pd						= GameManager.Instance.SavedData.PersistentPlayerData;

		PersistenceManager.Instance.SaveObject (  PersistenceManager.Instance.GetPath() + "PersistentPlayerData.dat", pd );

		GameManager.Instance.SavedData.SavePlayerData( false );

		GameManager.Instance.Save();
	}
#region UI Element Creation Functions
	private void AddCategoryButton( int index )
	{
        // With no grid, nothing is added, so m_categoryButtons ends up shorter than the category
        // count.
        if (m_categoryGrid == null)
        {
            Debug.LogError("Why is category grid NULL?");
            return;
        }

		Texture			categoryTexture	= categoryInfo[index].CategoryIcon;
		string categoryName = categoryInfo[index].CategoryLocID;

        GameObject newCategoryObj = NGUITools.AddChild(m_categoryGrid.gameObject, m_categoryPrefab);
        InventoryCategoryModule newCategory = newCategoryObj.GetComponent<InventoryCategoryModule>();

        newCategory.SetCategoryIcon(categoryTexture);
        newCategory.SetCategoryName(categoryName);
        newCategory.SetCategoryQuantity(0);
		
		newCategoryObj.GetComponent<GenericButtonCallback>().m_sceneController = this.gameObject;

		m_categoryButtons.Add( newCategoryObj.GetComponent<ButtonSpriteController>() );
	}

	/// <summary>
	/// Reuses the grid child at index if one exists. Otherwise it creates one, wires it to this
	/// scene and records its button, so m_itemButtons must stay in step with the grid's children.
	/// </summary>
	private void AddItemButton( LocString name, LocString brand, Color tierColour, string icon, int index, GameConst.Enums.CurrencyTypes currencyType )
	{
		GameObject newItemObj = null;
		
		if( index < m_itemsGrid.transform.childCount )
		{
			newItemObj = m_itemsGrid.transform.GetChild( index ).gameObject;
		}
		else
		{
			newItemObj = NGUITools.AddChild( m_itemsGrid.gameObject, m_itemPrefab );
			newItemObj.GetComponent<GenericButtonCallback>().m_sceneController = this.gameObject;
			m_itemButtons.Add( newItemObj.GetComponent<ButtonSpriteController>() );
		}

		m_itemButtons[index].SetButtonSpriteState( ButtonSpriteState.DEFAULT_FORCED );
		newItemObj.SetActive( true );

		InventoryItemModule newItem = newItemObj.GetComponent<InventoryItemModule>();

		newItem.SetItemName( name );
		newItem.SetBrandName( brand );
		
		switch( currencyType )
		{
		case GameConst.Enums.CurrencyTypes.Currency:
			newItem.SetCurrencyTypeCreds();
			break;
		case GameConst.Enums.CurrencyTypes.PremiumCurrency:
			newItem.SetCurrencyTypeGold();
			break;
		default:
			newItem.SetCurrencyTypeNone();
			break;
		}

		newItem.SetCategoryIcon( icon, m_itemsAtlas );
		newItem.SetTierColour( tierColour );
	}
#endregion

#region Inventory Manager UI Callbacks
	/// <summary>
	/// The loop position of the pressed button is used as the category index. This holds because
	/// category buttons are added in category order.
	/// </summary>
	private void CategorySelected( GameObject button )
	{
		int i = 0;

		foreach( ButtonSpriteController categoryButton in m_categoryButtons )
		{
			if( categoryButton.gameObject == button )
			{
				categoryButton.SetButtonSpriteState( ButtonSpriteState.TAPPED );
				m_manager.SetCategory(i);
			}
			else
			{
				categoryButton.SetButtonSpriteState( ButtonSpriteState.DEFAULT_FORCED );
			}

			i++;
		}
	}

	/// <summary>
	/// The loop position in m_itemButtons is used as the item index. Every other button is reset to
	/// its default sprite.
	/// </summary>
	private void ItemSelected( GameObject button )
	{
		int i = 0;

		foreach( ButtonSpriteController itemButton in m_itemButtons )
		{
			if( itemButton.gameObject == button )
			{
				itemButton.SetButtonSpriteState( ButtonSpriteState.TAPPED );
				m_manager.SetCurrentItem(i);
			}
			else
			{
				itemButton.SetButtonSpriteState( ButtonSpriteState.DEFAULT_FORCED );
			}

			i++;
		}
		
	}

	private void SelectedItemAction( GameObject button )
	{
		m_manager.CurrentItemActivated();
	}
#endregion

    /// <summary>
    /// The title must already be localized. The description and extra-info arguments are
    /// localization ids resolved here.
    /// </summary>
    public void PurchaseResultsPopup(string title, string description, string extrainfo, string icon)
	{
		
		string descstring = LocManager.Instance.GetLocString(description);
		string extrainfostring = LocManager.Instance.GetLocString(extrainfo);
		PopupManager.PopupInfo Info = new PopupManager.PopupInfo("store_confirmation",	// Name
			title,		// Title
			descstring,// description
			extrainfostring,
                100, 100, // Width and Height
                false, false,	// Optional close and cancel buttons
                false,			// Looping
                3.0f, -1.0f,		// durrations
                string.Empty,		// no special interface actions
                "loc_id",
                PopupManager.ButtonsEnabled.NONE,
                icon,
                null );
        
		PopupManager.Instance.RequestPopup( Info ); 
	}
	
	public void ReturnToScreenCallback()
	{
		// Records the current level progress as the last viewed gear tier before returning to the
		// previous scene.
		GameManager.Instance.SavedData.PersistentPlayerData.lastViewedGearTier = GameManager.Instance.SavedData.LevelProgress();
		GameManager.Instance.TransitionToPreviousScene(false);
	}

	public static void DummyProductsInitializedCallback( int numProductsFound )
	{ 
	}

    public static void AllProductsRestored(StoreManager.PurchaseState state)
	{ 
	}
}
