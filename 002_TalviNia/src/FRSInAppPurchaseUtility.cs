/*
 * Connects wargear rules data to the platform store manager. On Start it gathers every Wargear
 * rule, registers each one with a nonzero cash price as a product, and initializes the store with
 * an EditorStore component as the platform callbacks, plus hooks that persist transactions in
 * saved game data. A purchase goes through PurchaseItem, which records the item and the caller's
 * callback; StorePurchaseCallback then shows a popup, grants currency, tickets or special rewards
 * based on the item's first slot, refreshes the player bar and forwards the result. Restores
 * reapply only the non-consumable grants. The callback reads the shared m_curItem, so it must be
 * set before the store reports.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using TalviNia;

public class FRSInAppPurchaseUtility : Singleton<FRSInAppPurchaseUtility>
{
	#region Constants
	/// <summary>
	/// Ticket caps for the tickets_max40 and tickets_max20 products; the season-opener values feed
	/// the special-purchase grants, and the wax amount is reused by wax_package.
	/// </summary>
	private const int MAX_40_TICKET_COUNT = 40;
	private const int MAX_20_TICKER_COUNT = 20;
	private const int SEASON_OPENER_WAXES = 50;
	private const int SEASON_OPENER_PREMIUM_CURRENCY = 250;
	private const int SEASON_OPENER_TICKET_COUNT = 15;
	#endregion

	#region Status enum
	/// <summary>
	/// LoadStore proceeds only from NotLoaded; a setup that finds zero products drops back to
	/// NotLoaded, so LoadStore can be called again.
	/// </summary>
	private enum FRSStoreStatus
	{
		NotLoaded,
		Loading,
		Loaded
	};
	#endregion

	#region Delegates and Callbacks
	public delegate void InAppStoreEvent( FRSInAppPurchaseUtility inAppUtility );
	/// <summary>
	/// Raised after every setup completion, whether or not products were found, so listeners should
	/// check isLoaded.
	/// </summary>
	public InAppStoreEvent onSetupComplete;
	#endregion
	
	#region Members
	/// <summary>
	/// Filled in Start from the rules; GetProductsList reads it, so building a product list before
	/// Start yields an empty list.
	/// </summary>
	List<Rules.Wargear>						wargear = new List<Rules.Wargear>();
	FRSStoreStatus							m_loaded;
	TalviNia.StoreManager					m_storeManager;
	TalviNia.StoreManager.PurchaseProductCallback	m_purchaseCallback;
	TalviNia.StoreCallbacks.AllProductsRestoredCallback	m_purchasesRestoredCallback;
	/// <summary>
	/// The item of the purchase in flight. StorePurchaseCallback reads its name, slots, loc ids and
	/// icon, so it must be set before the store reports a result.
	/// </summary>
	Rules.Wargear							m_curItem;
	#endregion
	
	#region Properties
	public bool isLoaded					{ get {return m_loaded == FRSStoreStatus.Loaded;} }
	#endregion			
	
	#region Methods
	/// <summary>
	/// Order matters: wargear must be loaded before LoadStore builds the product list from it.
	/// </summary>
	public void Start()
	{
		wargear = Rules.RulesManager.Instance().GetAllOfType<Rules.Wargear>();
		LoadStore();
	}
	
	public void LoadStore()
	{
		if ( m_loaded != FRSStoreStatus.NotLoaded)
			return;

		string[] productsList = GetProductsList();
		TalviNia.StoreCallbacks platformCallbacks = null;
		
		m_storeManager = Singleton<StoreManager>.Instance;
		// Reuses an EditorStore already on the store manager's object and adds one only when
		// absent, so repeated loads do not stack components.
		platformCallbacks = Singleton<StoreManager>.Instance.GetComponent<EditorStore>();
		if( platformCallbacks == null )
		{
			platformCallbacks = Singleton<StoreManager>.Instance.gameObject.AddComponent<EditorStore>();
		}
		Singleton<TalviNia.StoreManager>.Instance.Initialize(platformCallbacks, productsList, StoreSetupComplete );
		// These four hooks add a transaction, update a transaction's state by id, save, and
		// prepare for revalidation, all against the saved game data.
		Singleton<TalviNia.StoreManager>.Instance.InitializeTransactionDataCallbacks(StoreTransactionData, UpdateTransactionData, SaveTransactionData, SetupForTransactionRevalidation);
	}

	private void StoreTransactionData(StoredTransaction trans)
	{
		Singleton<GameManager>.Instance.SavedData.StoredTransactionData.AddTransaction(trans);
	}

	private void UpdateTransactionData(string transactionId, StoredTransactionState newState)
	{
		Singleton<GameManager>.Instance.SavedData.StoredTransactionData.UpdateTransaction(transactionId, newState);
	}

	private void SaveTransactionData()
	{
		Singleton<GameManager>.Instance.SavedData.StoredTransactionData.AttemptSave();
	}

	/// <summary>
	/// Searches each store screen category in order for wargear whose name equals itemId and
	/// selects the first match, both in m_curItem and in the inventory manager. It requires a
	/// GameObject named ScreenContext with a StoreScreenContext. Results are then routed to
	/// StorePurchaseCallback.
	/// </summary>
	private void SetupForTransactionRevalidation(string itemId)
	{
		GameObject o = GameObject.Find("ScreenContext");
		StoreScreenContext sss = o.GetComponent<StoreScreenContext>();

		// Set the item
		bool bFound = false;
		int screenOldCategory = Singleton<CommonInventoryManager>.Instance.GetCurrentCategory();
		for (int i = 0, categoryCount = sss.categoryInfo.Length; i < categoryCount; i++)
		{
			Singleton<CommonInventoryManager>.Instance.SetCategory(i);
			List<Rules.Wargear> categoryWargearList =  Singleton<CommonInventoryManager>.Instance.GetCategoryWargearList();
			for (int itr = 0, itrCount = categoryWargearList.Count; itr < itrCount; ++itr)
			{
				Rules.Wargear wargear = categoryWargearList[itr];
				if (wargear.name == itemId)
				{
					m_curItem = wargear;
					Singleton<CommonInventoryManager>.Instance.SetCurrentItem( itr );
					bFound = true;
					break;
				}
			}
			if (bFound)
				break;
		}

		// Set the callback
		m_storeManager.SetPurchaseCallback(StorePurchaseCallback);
		// With no caller callback, StorePurchaseCallback ends by setting the current inventory
		// item's state to Purchaseable.
		m_purchaseCallback = null; 
	}
	
	/// <summary>
	/// The item and callback are stored before calling the store because the result arrives later
	/// through StorePurchaseCallback; starting a second purchase before the first reports
	/// overwrites both.
	/// </summary>
	public void PurchaseItem(Rules.Wargear item, TalviNia.StoreManager.PurchaseProductCallback callback)
	{
		m_purchaseCallback = callback;
		m_curItem = item;
		m_storeManager.PurchaseProduct(item.name, StorePurchaseCallback);
	}
	
	/// <summary>
	/// When no wargear has this id, nothing happens and the callback is never invoked.
	/// </summary>
	public void PurchaseItem( int id, TalviNia.StoreManager.PurchaseProductCallback callback)
	{
		Rules.Wargear item = Rules.RulesManager.instance.GetByID<Rules.Wargear>( id );
		if( item != null)
			PurchaseItem(item, callback);
	}
	
	/// <summary>
	/// The same as the id overload, but the lookup is by name; an unmatched name also leaves the
	/// callback uninvoked.
	/// </summary>
	public void PurchaseItem( string itemName, TalviNia.StoreManager.PurchaseProductCallback callback)
	{
		Rules.Wargear item = Rules.RulesManager.instance.GetByName<Rules.Wargear>( itemName, true);
		if( item != null)
			PurchaseItem(item, callback);

	}

	/// <summary>
	/// Each restored product is passed to RestorePurchaseCallback; completion goes through
	/// PurchasesRestored to the callback stored here.
	/// </summary>
	public void RestorePurchases(TalviNia.StoreCallbacks.AllProductsRestoredCallback callback)
	{
		m_purchasesRestoredCallback = callback;
		m_storeManager.RestoreAllProductPurchases(GetProductsList(), RestorePurchaseCallback, PurchasesRestored);
	}
	
	#endregion
	
	#region Callbacks
	/// <summary>
	/// For example, 0 products logs an error and resets to NotLoaded, while 5 products marks the
	/// store Loaded.
	/// </summary>
	private void StoreSetupComplete(int numProductsFound)
	{
		if (numProductsFound == 0)
		{
			Debug.LogError("No products were retrieved from store");
			m_loaded = FRSStoreStatus.NotLoaded;
		}
		else
		{
			m_loaded = FRSStoreStatus.Loaded;
		}
		
		if( onSetupComplete != null )
			onSetupComplete( this );
	}
	
	private void StorePurchaseCallback(string uniqueid, StoreManager.PurchaseState response)
	{
		Debug.Log("here buy store become infactuniqueid : " + uniqueid);
		
		// Successful and AlreadyOwned both grant rewards; only the popup title differs.
		if (response == StoreManager.PurchaseState.Successful || response == StoreManager.PurchaseState.AlreadyOwned)
		{
			//if we just bought the item, then it wasn't an owned item, so override the message sent from the platform
			if (response == StoreManager.PurchaseState.AlreadyOwned)
			{
				PurchaseResultsPopup(LocManager.Instance.GetLocString("already_owned_id"), m_curItem.locName.id, m_curItem.locDescription.id, m_curItem.icon);
			}
			else
			{
				Debug.LogError(LocManager.Instance.GetLocString("purchase_id") + "       " + m_curItem.locName.id + "\t\t\t\t" + m_curItem.locDescription.id);
				PurchaseResultsPopup(LocManager.Instance.GetLocString("purchase_id"), m_curItem.locName.id, m_curItem.locDescription.id, m_curItem.icon);
			}
			
			// The store id is compared case-insensitively with the current item's name. A mismatch
			// is only logged, and rewards are still taken from m_curItem.
			if (!string.IsNullOrEmpty(uniqueid) && !string.Equals(m_curItem.name, uniqueid, System.StringComparison.OrdinalIgnoreCase))
			{
				Debug.LogError("User switched item mid-transaction - should prevent this");
			}

			StoreManager.StoreProduct curProd = Singleton<StoreManager>.Instance.GetProductInfo(uniqueid);
			// Rewards are routed by the first slot's name. GoldPurchase adds numUses as premium
			// currency (numUses 500 adds 500). TicketsPurchase and SpecialPurchase dispatch by
			// item name, and any other slot only counts the purchase. Every successful branch
			// increments numPurchases.
			if (m_curItem.slots[0].slot.Equals("GoldPurchase"))
			{
				PlayerData myPlayerData = Singleton<GameManager>.Instance.SavedData.PersistentPlayerData;
				myPlayerData.premiumCurrency += (int)m_curItem.numUses;
				myPlayerData.numPurchases++;
			}
			else
			{
				if (m_curItem.slots[0].slot.Equals("TicketsPurchase")) 
				{
					HandleTicketPurchase(m_curItem.name);
				}
				else if (m_curItem.slots[0].slot.Equals("SpecialPurchase"))
				{
					HandleSpecialPurchase(m_curItem.name);
				}
				PlayerData myPlayerData = Singleton<GameManager>.Instance.SavedData.PersistentPlayerData;
				myPlayerData.numPurchases++;
			}
			Component playerBar = ModuleContext.GetModule("PlayerBar", true) as Component;
			playerBar.GetComponent<PlayerBarModule>().AutoPopulate();
		}
		else
		{
			string sReturn = response.ToString();

			if (Application.internetReachability == NetworkReachability.NotReachable)
			{
				sReturn = LocManager.Instance.GetLocString("transaction_failed_noInternet");
			}

			PurchaseResultsPopup(LocManager.Instance.GetLocString("transaction_failed_id"), m_curItem.locName.id, m_curItem.locDescription.id, m_curItem.icon);
		}		
		
		// A caller callback receives the raw store result after all grants; without one, the
		// current inventory item is reset to Purchaseable.
		if (m_purchaseCallback != null)
		{
			m_purchaseCallback(uniqueid, response);
		}
		else
		{
			Singleton<CommonInventoryManager>.Instance.SetCurrentItemState(CommonInventoryManager.InventoryStates.Purchaseable);
		}
	}
		
	/// <summary>
	/// Runs only when the analytics wrapper singleton exists. It sends two named events with the
	/// same data: Purchase plus numPurchases zero-padded to four digits (7 gives "Purchase.0007"),
	/// and ItemPurchase plus the item name.
	/// </summary>
	private void SendSwrvePurchaseEvent(Rules.Wargear item)
	{
		if(Singleton<SwrveAnalyticsWrapper>.Exists)
		{
			Dictionary<string, string> eventData = new Dictionary<string, string>();
			eventData.Add("itemPurchased", item.name);
			eventData.Add("campaignLevel", Singleton<GameManager>.Instance.SavedData.CampaignData.myCampaignProgress.ToString());
			eventData.Add("entryPoint", Singleton<GameManager>.Instance.lastSceneName);
			eventData.Add("purchaseNumber", Singleton<GameManager>.Instance.SavedData.PersistentPlayerData.numPurchases.ToString());
			eventData.Add("numStoreVisits", Singleton<GameManager>.Instance.SavedData.PersistentPlayerData.numStoreVisits.ToString());
			eventData.Add("rating", ((FRSOnlineUser)Singleton<OnlineManager>.Instance.User).Rating.ToString());

			Singleton<SwrveAnalyticsWrapper>.Instance.NamedEvent("Purchase." + Singleton<GameManager>.Instance.SavedData.PersistentPlayerData.numPurchases.ToString("D4"), eventData);
			Singleton<SwrveAnalyticsWrapper>.Instance.NamedEvent("ItemPurchase." + item.name, eventData);
		}
	}
	
	private void StoreConsumeCallback(string uniqueid, bool consumed)
	{

	}
	
	/// <summary>
	/// Only tickets_refill counts as consumable here; it sets the ticket count to the current
	/// maximum. Returns whether the id matched.
	/// </summary>
	private bool ProcessConsumableTicketPurchase(string id)
	{
		PlayerData myPlayerData = Singleton<GameManager>.Instance.SavedData.PersistentPlayerData;
		bool foundTicketConsumable = false;
		switch (id) 
		{
			case "tickets_refill":
				myPlayerData.ticketCount = myPlayerData.maxTicketCount;
				foundTicketConsumable = true;
				break;
		}

		return foundTicketConsumable;
	}
	
	/// <summary>
	/// Raises the cap without ever lowering it, then refills. For example, a cap of 20 plus
	/// tickets_max40 gives a cap of 40 and 40 tickets. Buying tickets_max20 with a cap already at
	/// 40 keeps 40 and still refills to 40.
	/// </summary>
	private bool ProcessNonConsumableTicketPurchase(string id)
	{
		PlayerData myPlayerData = Singleton<GameManager>.Instance.SavedData.PersistentPlayerData;
		bool foundTicketSet = false;
		switch (id)
		{
			case "tickets_max20":
				myPlayerData.maxTicketCount = Mathf.Max(MAX_20_TICKER_COUNT, myPlayerData.maxTicketCount);
				myPlayerData.ticketCount = myPlayerData.maxTicketCount;
				foundTicketSet = true;
				break;
			case "tickets_max40":
				myPlayerData.maxTicketCount = Mathf.Max(MAX_40_TICKET_COUNT, myPlayerData.maxTicketCount);
				myPlayerData.ticketCount = myPlayerData.maxTicketCount;
				foundTicketSet = true;
				break;
		}

		return foundTicketSet;
	}

	/// <summary>
	/// The non-consumable path runs only when the consumable path matched nothing. An unknown id
	/// logs an error, but the player bar is still refreshed.
	/// </summary>
	private void HandleTicketPurchase(string id)
	{
		if(ProcessConsumableTicketPurchase(id) == false)
		{
			//only process nonconsumables if not consumable
			if(ProcessNonConsumableTicketPurchase(id) == false)
				Debug.LogError("There was no purchaseable type found for : " + id);
		}
		Component playerBar = ModuleContext.GetModule("PlayerBar", true) as Component;
		playerBar.GetComponent<PlayerBarModule>().AutoPopulate();
	}

	/// <summary>
	/// Consumable grants keyed by item name. Boost entries "u" and "w" must already exist in
	/// boosts, and the ullr grant uses m_curItem.numUses. The package ids set a PlayerPrefs integer
	/// and start waitforchange.
	/// </summary>
	private bool ProcessConsumableSpecialPurchase(string id)
	{
		PlayerData myPlayerData = Singleton<GameManager>.Instance.SavedData.PersistentPlayerData;
		bool foundConsumable = false;
		switch (id)
		{
			case "ullr_3_summons":
				myPlayerData.boosts["u"].Num += m_curItem.numUses;
				foundConsumable = true;
				break;
			case "season_opener111":
				Debug.LogError("here the package ONE buy item");
				myPlayerData.boosts["w"].Num += SEASON_OPENER_WAXES;
				myPlayerData.premiumCurrency += (int)SEASON_OPENER_PREMIUM_CURRENCY;
				Singleton<SwrveAnalyticsWrapper>.Instance.CurrencyGiven("PremiumCurrency", 250.0);
				// Raises tickets to at least 15 rather than adding them: 4 becomes 15, and 20
				// stays 20.
				myPlayerData.ticketCount = Mathf.Max(SEASON_OPENER_TICKET_COUNT, myPlayerData.ticketCount);
				foundConsumable = true;
				break;
			case "wax_package":
				myPlayerData.boosts["w"].Num += SEASON_OPENER_WAXES;
				foundConsumable = true;
				break;
			case "freeride_prime":
				PlayerPrefs.SetInt("Package_One",1100);
				StartCoroutine(waitforchange());
				foundConsumable = true;
				break;
			case "season_opener":
				PlayerPrefs.SetInt("Package_Two",2200);
				foundConsumable = true;
				StartCoroutine(waitforchange());
				break;
			case "package_three":
				PlayerPrefs.SetInt("Package_Three",3300);
				foundConsumable = true;
				StartCoroutine(waitforchange());
				break;
		}

		return foundConsumable;
	}
	
	/// <summary>
	/// Waits two seconds, then changes to inventory_screen. Because it runs as a coroutine on this
	/// component, it stops if the component's GameObject is deactivated or destroyed first.
	/// </summary>
	IEnumerator waitforchange()
	{
		yield return new WaitForSeconds(2);
		Singleton<GameManager>.Instance.TransitionScene("inventory_screen",false);
	}
	
	/// <summary>
	/// These grants are also reapplied on restore. The fp boost is assigned rather than added, so
	/// reapplying it leaves the same value.
	/// </summary>
	private bool ProcessNonConsumableSpecialPurchase(string id)
	{
		PlayerData myPlayerData = Singleton<GameManager>.Instance.SavedData.PersistentPlayerData;
		bool foundNonConsumable = false;
		switch (id)
		{
			case "season_opener111":
				myPlayerData.maxTicketCount = Mathf.Max(SEASON_OPENER_TICKET_COUNT, myPlayerData.maxTicketCount);
				foundNonConsumable = true;
				break;
			
			case "freeride_prime11":
				myPlayerData.boosts["fp"].Num = 1;

				foundNonConsumable = true;
				break;
		}

		return foundNonConsumable;
	}

	/// <summary>
	/// Unlike HandleTicketPurchase, both paths always run, so an id matched by both
	/// (season_opener111) receives both grants.
	/// </summary>
	private void HandleSpecialPurchase(string id)
	{
		bool purchaseProcessed = false;
		if(ProcessConsumableSpecialPurchase(id))
			purchaseProcessed = true;
		if(ProcessNonConsumableSpecialPurchase(id))
			purchaseProcessed = true;
		
		if(!purchaseProcessed)
		{
			Debug.Log("Is there a new special purchaseble type : " + id);
		}
		Component playerBar = ModuleContext.GetModule("PlayerBar", true) as Component;
		playerBar.GetComponent<PlayerBarModule>().AutoPopulate();
	}
	
	/// <summary>
	/// The caller passes an already localized title, while description and extrainfo are loc ids
	/// translated here.
	/// </summary>
	private void PurchaseResultsPopup(string title, string description, string extrainfo, string icon)
	{
		string locdesc = LocManager.Instance.GetLocString(description);
		string locextra = LocManager.Instance.GetLocString(extrainfo);
		PopupManager.PopupInfo info = new PopupManager.PopupInfo("store_confirmation", title, locdesc, locextra, 100, 100, false, false, false, 3.0f, -1.0f, string.Empty, "loc_id", PopupManager.ButtonsEnabled.NONE, icon);
		PopupManager.Instance.RequestPopup(info);
	}
	
	/// <summary>
	/// Reapplies only non-consumable grants, so a restore never hands out consumables again. The
	/// response value is not read.
	/// </summary>
	private void RestorePurchaseCallback(string uniqueid, TalviNia.StoreManager.PurchaseState response)
	{
		ProcessNonConsumableTicketPurchase(uniqueid);
		ProcessNonConsumableSpecialPurchase(uniqueid);
		Component playerBar = ModuleContext.GetModule("PlayerBar", true) as Component;
		playerBar.GetComponent<PlayerBarModule>().AutoPopulate();

		Debug.LogError("What type of purchase are we trying to restore: " + uniqueid);
	}
	
	/// <summary>
	/// Relies on RestorePurchases having stored m_purchasesRestoredCallback first.
	/// </summary>
	private void PurchasesRestored(TalviNia.StoreManager.PurchaseState state)
	{
		m_purchasesRestoredCallback(state);
	}

	/// <summary>
	/// Product ids are the names of wargear with a nonzero cash price, in rules order; free items
	/// are excluded.
	/// </summary>
	private string[] GetProductsList()
	{
		List<string> item_name_list = new List<string>();

		foreach( Rules.Wargear gear in wargear )
		{
			if( gear.cashprice != 0f )
			{
				item_name_list.Add( gear.name );
			}
		}

		return item_name_list.ToArray();
	}

	#endregion
}
