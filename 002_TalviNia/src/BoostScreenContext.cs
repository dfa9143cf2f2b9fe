/*
 * Runs a shop screen where the player buys consumable boosts with premium currency, acting as the
 * screen-side callbacks for a shared inventory manager singleton. Start creates and initialises
 * that manager with this object. The manager then drives the category and item lists through the
 * overridden Populate and Determine methods. Item selection and invocation go through per-state
 * delegates built in GetItemStateInfo. A purchase charges the premium price, adds the item's use
 * count to the player's boost counter under a short key, and refreshes the quantity badges.
 * Category and item buttons live as children of the two grids, so their child order must match the
 * manager's category and item indices.
 */
using UnityEngine;
using System;
using Utilities;
using Rules;
using System.Collections.Generic;
using GameConst;
using TalviNia;

public class BoostScreenContext : TalviNia.CommonInventoryCallbacks 
{
	/// <summary>
	/// Names of UI elements toggled by SetElementStatus; each name's ToString is used as the
	/// element tag, so it must match a tagged object on the screen.
	/// </summary>
	public enum Elements
	{
		cost_icon, 
		label_cost_num, 
		label_item_action, 
		locked_status, 
	}

	public UIDraggablePanel m_categoryPanel;
	public UIGrid m_categoryGrid;
	public GameObject m_categoryPrefab;
	
	public UIDraggablePanel m_itemsPanel;
	public UIGrid m_itemsGrid;
	public GameObject m_itemPrefab;

	/// <summary>
	/// Category names in grid order; RefreshBoostQuantities maps each one to a boost key, so only
	/// Flow, Rewind, Restart and Wax give a quantity.
	/// </summary>
	public List<string> AvailableCategories;
	
	public GameObject m_selectedItemButton;
	
	// boosts uses different loc strings to other inventory things (inventory items are named so they get named properly automatically)
	public string[] categoryLocIDs;
	/// <summary>
	/// Indexed by category index, like categoryLocIDs and categoryIcons, so each array needs at
	/// least as many entries as there are categories.
	/// </summary>
	public string[] categoryDescriptionIDs;
	public Texture[] categoryIcons;

	/// <summary>
	/// Filled by PopulateCategories, one per category in grid order, and must exist before Start's
	/// item-shop branch indexes into it.
	/// </summary>
	List<ButtonSpriteController> m_categoryButtons;
	/// <summary>
	/// Created on first use and kept across categories; it only grows when AddItemButton creates a
	/// new grid child, so its indices stay aligned with the item grid's children.
	/// </summary>
	List<ButtonSpriteController> m_itemButtons;

	CommonInventoryManager m_manager;

	GameObject m_playerModel;
	
	public override void Start() 
	{
		base.Start();
		
		// don't show the boost popup when we enter the pre race screen
		m_gameManager.SessionData.preRaceScreenSetupData.displayBoostPopup = false;

		m_playerModel = Singleton<GameManager>.Instance.SessionData.InventoryPlayerObject;

		// The manager is created and given this object as its callbacks before SetupInitialState,
		// because setup calls back into the Populate and Determine overrides here.
		Singleton<CommonInventoryManager>.Create();
		Singleton<CommonInventoryManager>.Instance.Initialize(this, m_playerModel, Singleton<GameManager>.Instance.SavedData.PersistentPlayerData.inventory, AvailableCategories);
		m_manager = Singleton<CommonInventoryManager>.Instance;
		m_manager.SetupInitialState();

		// The shared player model is hidden once initialisation is done, since this screen shows
		// boosts rather than gear on the model.
		m_playerModel.SetActive(false);

		m_rulesHandle = this.gameObject.GetComponent<RulesHandle>();
		if (m_rulesHandle == null)
		{
			m_rulesHandle = this.gameObject.AddComponent<RulesHandle>();
		}

		// do we have an inventory screen setup for the item shop
		if (m_gameManager.SessionData.itemShopScreenSetup != null) {
			// Relies on m_categoryButtons already being filled during SetupInitialState; the first
			// button is reset and the requested category is then shown as tapped and opened at the
			// saved item index. The setup is cleared so it applies only once.
			var category = m_manager.GetCategoryIndex(m_gameManager.SessionData.itemShopScreenSetup.category);
			m_categoryButtons[0].SetButtonSpriteState(ButtonSpriteState.DEFAULT_FORCED);
				m_categoryButtons[category].SetButtonSpriteState(ButtonSpriteState.TAPPED);
				m_manager.SetCategory (category, m_gameManager.SessionData.itemShopScreenSetup.index);
				m_gameManager.SessionData.itemShopScreenSetup = null;
			}

        if (Singleton<SwrveAnalyticsWrapper>.Exists) {
            Dictionary<string, string> payload = new Dictionary<string, string>();
            // D4 pads campaign progress to four digits, so progress 7 sends
            // "Screen.Boosts.Entry0007".
            Singleton<SwrveAnalyticsWrapper>.Instance.NamedEvent("Screen.Boosts.Entry" + Singleton<GameManager>.Instance.SavedData.CampaignData.myCampaignProgress.ToString("D4"), payload);
        }

	}

	public void Update()
	{
	}

	/// <summary>
	/// Builds one state entry for each of the eight indices 0 to 7, filled out of order. Only
	/// Purchaseable (2) and Locked (0) get selection handlers, and only Purchaseable gets an invoke
	/// handler, so items in the other states do nothing when chosen here.
	/// </summary>
	public override CommonInventoryManager.ItemStateInfo[] GetItemStateInfo()
	{
		CommonInventoryManager.ItemStateInfo[] stateInfo = new CommonInventoryManager.ItemStateInfo[8];
		
		CommonInventoryManager.ItemStateInfo newstate = new CommonInventoryManager.ItemStateInfo();
		newstate.name = CommonInventoryManager.InventoryStates.Purchaseable;
		newstate.OnSelected += OnSelectedPurchaseable;
		newstate.OnInvoked += OnInvokedPurchaseable;
		stateInfo[2] = newstate;
		
		newstate = new CommonInventoryManager.ItemStateInfo();
		newstate.name = CommonInventoryManager.InventoryStates.Locked;
		stateInfo[0] = newstate;
		newstate.OnSelected += OnSelectedLocked;
		
		newstate = new CommonInventoryManager.ItemStateInfo();
		newstate.name = CommonInventoryManager.InventoryStates.NewlyAvailable;
		stateInfo[1] = newstate;
		
		newstate = new CommonInventoryManager.ItemStateInfo();
		newstate.name = CommonInventoryManager.InventoryStates.Rentable;
		stateInfo[3] = newstate;
		
		newstate = new CommonInventoryManager.ItemStateInfo();
		newstate.name = CommonInventoryManager.InventoryStates.InDelivery;
		stateInfo[4] = newstate;
		
		newstate = new CommonInventoryManager.ItemStateInfo();
		newstate.name = CommonInventoryManager.InventoryStates.NewlyDelivered;
		stateInfo[5] = newstate;
		
		newstate = new CommonInventoryManager.ItemStateInfo();
		newstate.name = CommonInventoryManager.InventoryStates.Owned;
		stateInfo[6] = newstate;
		
		newstate = new CommonInventoryManager.ItemStateInfo();
		newstate.name = CommonInventoryManager.InventoryStates.Equipped;
		stateInfo[7] = newstate;
		
		return stateInfo;
	}

	private void SetElementStatus(Elements[] elementsToShow)
	{
	// Hides every Elements value first and then shows only the requested ones; passing null leaves
	// all four hidden.
	foreach(Elements tag in EnumHelper.EnumToList<Elements>())
	{
		GetElement(tag.ToString()).SetActive(false);
	}
	if (elementsToShow != null)
	{
		foreach( Elements tag in elementsToShow)
		{
			GetElement(tag.ToString()).SetActive(true);
		}
	}
	}

	
	void OnSelectedPurchaseable()
	{
		// Quantities are refreshed first so the badges are current before the price and buy label
		// are shown for the selected item.
		RefreshBoostQuantities();
		Wargear item = m_manager.GetCurrentItem();
		int category = m_manager.GetCurrentCategory();
		SetElementStatus(new Elements[]{Elements.cost_icon,Elements.label_cost_num,Elements.label_item_action});
		SetText("label_cost_num",item.premiumprice.ToString());
		SetTextLocID("label_item_action", "buy_id", ScreenContext.TextCaseFormat.Upper, string.Empty);

		// fire the event for this category
		FireScreenEvent( "category_" + category + "_selected");
		
		// fire the event for this item
		FireScreenEvent( "item_"+item.name.ToString().ToLower().Replace(' ','_')+"_selected");

		// refresh the state of the selected item
		int itemIndex = m_manager.GetCurrentItemIndex();
		// Uses the manager's item index as the grid child index, which holds because PopulateItems
		// places item n at child n.
		GameObject button = m_itemsGrid.transform.GetChild(itemIndex).gameObject;
		InventoryItemModule inventoryItemModule = button.GetComponent<InventoryItemModule>();
		inventoryItemModule.SetState(CommonInventoryManager.InventoryStates.Purchaseable);
		
		m_selectedItemButton.SetActive(true);
	}

	
	/// <summary>
	/// Charges the item's premium price only after CostCheck passes. On failure, the first failed
	/// check picks the label text, for example a fail type named X uses loc ID "x_id", and popups
	/// are shown for all of them.
	/// </summary>
	void OnInvokedPurchaseable()
	{
		PlayerData playerData = Singleton<GameManager>.Instance.SavedData.PersistentPlayerData;

		Wargear item = m_manager.GetCurrentItem();

		KeyValueData cost = new KeyValueData("cost", "type");
		GameLogicFunctions.AppendPremiumCurrencyToKeyValueData(ref cost, item.premiumprice);

		// check we have enough currency for this purchase
		int category = m_manager.GetCurrentCategory();
		List<GameLogicFunctions.CostFailType> failedChecks;
		if (GameLogicFunctions.CostCheck(cost, out failedChecks))
		{
			// pay for it
			GameLogicFunctions.ApplyCosts(cost);
			((ModuleContext.GetModule("PlayerBar", true) as PlayerBarModule )).RefreshPlayerStats();

			// Add boosts

			PlayerData data = Singleton<GameManager>.Instance.SavedData.PersistentPlayerData;

			// The slot name maps to the same short boost keys that RefreshBoostQuantities reads,
			// so both switches must be kept in step when a boost is added.
			switch (item.slots[0].slot)
			{
			case "Flow":
				data.boosts["f"].Num += item.numUses;
				break;

			case "Rewind":
				data.boosts["rw"].Num += item.numUses;
				break;

			case "Restart":
				data.boosts["rs"].Num += item.numUses;
				break;

			case "Wax":
				data.boosts["w"].Num += item.numUses;
				break;
			default:
				Debug.LogError("Have we added a new boost "+item.slots[0].slot);
				break;
			}

			RefreshBoostQuantities();

			// The popup title comes from loc ID purchase_id, and its icon is the current
			// category's texture name.
			PurchaseResultsPopup(LocManager.Instance.GetLocString("purchase_id"),item.locName.text,item.locDescription.text, categoryIcons[category].name);

			// purchased the item, fire the rules events
			FireScreenEvent(item.slots[0].slot.ToString().ToLower()+"_purchased");
			// Rule events fire as the lowercased slot plus "_purchased", followed by a generic
			// purchase_succeeded.
			FireScreenEvent("purchase_succeeded");
          
          // Reports the first entry of the cost data, with its value converted to an int and a
          // quantity of 1.
          Singleton<SwrveAnalyticsWrapper>.Instance.Purchase("BoostBuy_"+item.name, cost[0].key,Convert.ToInt32( cost[0].value), 1);
		}
		else
		{
			GetElement("label_item_action").SetActive(true);
			SetTextLocID("label_item_action", failedChecks[0].ToString().ToLower()+"_id", ScreenContext.TextCaseFormat.Normal, string.Empty);

			// show errors
			GameLogicFunctions.ApplyCostFailPopups(failedChecks);
		
			FireScreenEvent("purchase_failed");
		}
	}
	
	void OnSelectedLocked()
	{
		Wargear item = m_manager.GetCurrentItem();
		// The item's level is appended after a space to the track_id text, so level 12 adds " 12";
		// the buy button is hidden because locked items can't be bought.
		SetTextLocID("label_track_num", "track_id", ScreenContext.TextCaseFormat.Normal, " "+item.level);
		m_selectedItemButton.SetActive(false);
		SetElementStatus(new Elements[]{Elements.locked_status});
	}

	/// <summary>
	/// Pushes each status's state onto the matching item grid child, relying on statuses and grid
	/// children sharing the same order.
	/// </summary>
	void SetItemIconStates()
	{

		List<CommonInventoryManager.ItemStatus> statuses = m_manager.GetCategoryItemStatuses();
		for (int i = 0; i < statuses.Count; i++)
		{
			CommonInventoryManager.InventoryStates state = (CommonInventoryManager.InventoryStates)statuses[i].state;

			
			GameObject button = m_itemsGrid.transform.GetChild(i).gameObject;
			InventoryItemModule inventoryItemModule = button.GetComponent<InventoryItemModule>();
			inventoryItemModule.SetState(state);

		}

	}


	// return a list of InventoryItemStatus
	public override List<CommonInventoryManager.ItemStatus> DetermineItemStatuses(List<Wargear> availabelGear, List<CommonInventoryManager.ItemStatus> playerOwnedGear)
	{
		// setup state object
		List<CommonInventoryManager.ItemStatus> itemStatuses = new List<CommonInventoryManager.ItemStatus>();


		// get the overall player tier
		int playerTier = Singleton<GameManager>.Instance.SavedData.LevelProgress();
		
		// Every available item gets a new status whatever playerOwnedGear holds. Uses stays at -1,
		// and both delivery times are set to now.
		foreach (Wargear item in availabelGear)
		{
			// determine the item state
			CommonInventoryManager.ItemStatus aStatus = null;
			
			if (aStatus == null)
			{
				aStatus = new CommonInventoryManager.ItemStatus();
				aStatus.name = item.name;
				aStatus.TimeToDeliverStart = DateTime.Now;
				aStatus.TimeToDeliverEnd = DateTime.Now;
				
				aStatus.uses = -1;
				
				
				// is the item locked?
				aStatus.state = (int)CommonInventoryManager.InventoryStates.Locked;
				// An item unlocks once its level is at or below the player's level progress. With
				// progress 3, a level 3 item is Purchaseable and a level 4 item stays Locked.
				if (item.level <= playerTier)
				{
					// unlocked
					aStatus.state = (int)CommonInventoryManager.InventoryStates.Purchaseable;
				}		
				
			}
			itemStatuses.Add(aStatus);
		}
		
		return itemStatuses;
	}
	
	public override List<Rules.ModifierType> GetGearModifiers() { return null;  }


	public override void PopulateCategories(List<string> categories, int currentCategory)
	{

		// The list is rebuilt on each call, and AddCategoryButton appends to it in index order, so
		// list positions match category indices.
		m_categoryButtons = new List<ButtonSpriteController>(categories.Count);
		
		for (int index = 0; index < categories.Count; index++)
		{


			AddCategoryButton(index);
		}

		// select the current category
		m_categoryButtons[currentCategory].SetButtonSpriteState(ButtonSpriteState.ON_FORCED);

		//fit the grid items
		m_categoryGrid.Reposition();
		m_categoryPanel.ResetPosition();

		RefreshBoostQuantities();
	}


	
	public override void RefreshModel()
	{

	}
	

	/// <summary>
	/// Always opens the category on its first item.
	/// </summary>
	public override int DetermineCurrentItem(List<CommonInventoryManager.ItemStatus> items)
	{
		// select the first item
		return 0;
	}
	
	/// <summary>
	/// Returns the colour of the first tier, in list order, whose maxlevel is at or above the
	/// level. With maxlevels 5 then 10, level 7 gets the second tier's colour. A level above every
	/// tier logs an error and falls back to black.
	/// </summary>
	Color DetermineTierColourOfItem(int level)
	{
		// determine the correct tier colour
		foreach(GearTier t in Singleton<GameplayTuningManager>.Instance.GearTiers)
		{
			if (level <= t.maxlevel)
			{
				return t.colour.unityColour;
			}
		}
		
		Debug.LogError("Has we added a new tier? "); 
		return Color.black;
	}

	public override void PopulateItems(List<CommonInventoryManager.ItemStatus> items, int currentItem)
	{
		if (m_itemButtons == null)
		{
			m_itemButtons = new List<ButtonSpriteController>();
		}

		List<Wargear> wargear = m_manager.GetCategoryWargearList();
		
		int index = 0;
		
		foreach (CommonInventoryManager.ItemStatus item in items)
		{
			Color tier = DetermineTierColourOfItem(wargear[index].level);

            // Loot price is checked before premium price, so an item with both is labelled with
            // the standard currency icon.
            GameConst.Enums.CurrencyTypes type = GameConst.Enums.CurrencyTypes.None;
            if (wargear[index].lootprice > 0)
            {
                type = GameConst.Enums.CurrencyTypes.Currency;
            }
            else if (wargear[index].premiumprice > 0)
            {
                type = GameConst.Enums.CurrencyTypes.PremiumCurrency;
            }

			// The post-increment both passes the item's position and leaves index equal to the
			// item count, which the hiding loop below starts from.
			AddItemButton(wargear[index].locName, wargear[index].locDescription, tier, m_manager.GetCurrentCategory(), index++, type);
		}
		
		// The manager's item is set only after all buttons exist, because state handlers look up
		// grid children by the current index.
		m_manager.SetCurrentItem(currentItem); // now that the input buttons have been added, choose the first item;
		m_itemButtons[currentItem].SetButtonSpriteState(ButtonSpriteState.TAPPED); // tap the first button in the grid, but dont choose it

		
		// remove any excess items
		for (int i = index; i < m_itemsGrid.transform.GetChildCount(); i++)
		{
			m_itemsGrid.transform.GetChild(i).gameObject.SetActive(false);
		}
		
		//fit the grid items
		m_itemsGrid.Reposition();
		m_itemsPanel.ResetPosition();
		
		// Scrolls the panel in proportion to the selected item, so item 2 of 8 gives a drag amount
		// of 0.25.
		m_itemsPanel.SetDragAmount((Convert.ToSingle(currentItem) / Convert.ToSingle(items.Count)), 0.0f, false);
		
		SetItemIconStates();

		
		int categoryIndex = m_manager.GetCurrentCategory();
		
		SetTextLocID("label_boost", categoryLocIDs[categoryIndex] , ScreenContext.TextCaseFormat.Upper, string.Empty);
		SetImage("img_boost_type",  categoryIcons[categoryIndex].name);
		SetTextLocID("label_boost_description", categoryDescriptionIDs[categoryIndex], ScreenContext.TextCaseFormat.Normal, string.Empty);
	}
	
	/// <summary>
	/// Refreshes the category badges and then re-applies item states, in the same order
	/// OnSelectedPurchaseable uses.
	/// </summary>
	public override void RefreshItemStatuses()
	{
        RefreshBoostQuantities();
		SetItemIconStates();
	}


	public override void PopulateAttributes(List<CommonInventoryManager.Attribute> attributes)
	{

	}
	
	/// <summary>
	/// Category index n pads to three digits in the object name, so index 2 with loc ID abc becomes
	/// "002_abcCategoryButton"; the lowercased loc ID also forms the rule event the button fires.
	/// </summary>
	void AddCategoryButton(int index)
	{
		
		// the tier of the item
		Texture icon = categoryIcons[index];
		string name = categoryLocIDs[index];
		
		GameObject button = NGUITools.AddChild(m_categoryGrid.gameObject, m_categoryPrefab);
		
		// Name the button appropriately 
		button.name = index.ToString("D3")+"_"+name+"CategoryButton";
		button.AddComponent<UIElementTag>();

		InventoryCategoryModule inventoryModule = button.GetComponent<InventoryCategoryModule>();
		inventoryModule.SetCategoryIcon(icon);
		inventoryModule.SetCategoryName(name);
		// Starts at zero; the real quantity is set by RefreshBoostQuantities at the end of
		// PopulateCategories.
		inventoryModule.SetCategoryQuantity(0);


		GenericButtonCallback callback = button.GetComponent<GenericButtonCallback>();
		callback.m_sceneController = this.gameObject;
		callback.m_ruleEventToTrigger = name.ToLower()+"_category_button_pressed";



		m_categoryButtons.Add(button.GetComponent<ButtonSpriteController>());
		
	}
	
	void AddItemButton(LocString name, LocString brand, Color tierColour, int categoryIcon, int  index, GameConst.Enums.CurrencyTypes currencyType)
	{
		GameObject button = null;
		// Reuses the grid child at this index when one exists. Otherwise it creates one, wires its
		// callback and registers its sprite controller, so m_itemButtons[index] is valid in both
		// cases.
		if (index < m_itemsGrid.transform.GetChildCount())
		{
			button = m_itemsGrid.transform.GetChild(index).gameObject;
		}
		else
		{
			button = NGUITools.AddChild(m_itemsGrid.gameObject, m_itemPrefab);
			
			UIElementTag elementTag = button.AddComponent<UIElementTag>();
			elementTag.utilityValue = 0.5f;
			
			GenericButtonCallback genericButtonCallback = button.GetComponent<GenericButtonCallback>();
			genericButtonCallback.m_sceneController = this.gameObject;
			genericButtonCallback.m_ruleEventToTrigger = "item_button_pressed";
			
			m_itemButtons.Add(button.GetComponent<ButtonSpriteController>());
		}
		
		// Name the button appropriately 
		string trimmedItemName = name.text;
		
		// Spaces become underscores and the text is lowercased, so "Big Wax" at index 2 becomes
		// "002_big_wax_item_button".
		trimmedItemName = trimmedItemName.Replace(' ', '_');
		trimmedItemName = trimmedItemName.ToLower();
		trimmedItemName += "_item_button";

		button.name = index.ToString("D3")+"_"+trimmedItemName;
		button.GetComponent<UIElementTag>().Refresh();


		m_itemButtons[index].SetButtonSpriteState(ButtonSpriteState.DEFAULT_FORCED);

		// Reactivates the button, because an earlier category with fewer items may have hidden it.
		button.SetActive(true);
		
		InventoryItemModule inventoryItemModule = button.GetComponent<InventoryItemModule>();
		inventoryItemModule.SetItemName(name);
		inventoryItemModule.SetBrandName(brand);





		// The icon follows the currency type PopulateItems picked; None and any other value show
		// no currency icon.
		switch (currencyType)
		{
		case GameConst.Enums.CurrencyTypes.Currency:
            inventoryItemModule.SetCurrencyTypeCreds();
			break;

		case GameConst.Enums.CurrencyTypes.PremiumCurrency:
			inventoryItemModule.SetCurrencyTypeGold();
			break;


		default:
			inventoryItemModule.SetCurrencyTypeNone();
			break;
		}


		inventoryItemModule.SetCategoryIcon(categoryIcons[categoryIcon]);
		inventoryItemModule.SetTierColour(tierColour);
	}

	void RefreshBoostQuantities()
	{

		PlayerData data = Singleton<GameManager>.Instance.SavedData.PersistentPlayerData;

		// Assumes the category grid's children are in the same order as AvailableCategories. An
		// unrecognised name logs an error and shows zero.
		for (int index = 0; index < AvailableCategories.Count; index++)
		{
			string categoryName = AvailableCategories[index];
			int quantity = 0;
				switch (categoryName)
				{
				case "Flow":
					quantity = data.boosts["f"].Num;
					break;
					
				case "Rewind":
					quantity = data.boosts["rw"].Num;
					break;
					
				case "Restart":
					quantity = data.boosts["rs"].Num;
					break;
					
				case "Wax":
					quantity = data.boosts["w"].Num;
					break;
				default:
					Debug.LogError("Have we added a new boost "+categoryName);
					break;
				}
				
			GameObject button = m_categoryGrid.gameObject.transform.GetChild(index).gameObject;
			InventoryCategoryModule inventoryCategoryModule = button.GetComponent<InventoryCategoryModule>();
			inventoryCategoryModule.SetCategoryQuantity(quantity);
		}
	}
	
	/// <summary>
	/// Matches the pressed button by scanning the list, taps it and tells the manager its position;
	/// all other buttons are reset. If no button matches, everything is reset and the category is
	/// left unchanged.
	/// </summary>
	void CategorySelected(GameObject button)
	{
		int count = 0;
		foreach (ButtonSpriteController b in m_categoryButtons)
		{
			if (b.gameObject == button)
			{
				b.SetButtonSpriteState(ButtonSpriteState.TAPPED);
				m_manager.SetCategory(count);
			}
			else
			{
				
				b.SetButtonSpriteState(ButtonSpriteState.DEFAULT_FORCED);
			}
			
			count++;
		}
	}
	
	/// <summary>
	/// Same scan as CategorySelected, but for items; a matched position becomes the manager's
	/// current item, which fires that state's selection handler.
	/// </summary>
	void ItemSelected(GameObject button)
	{
		int count = 0;
		foreach (ButtonSpriteController b in m_itemButtons)
		{
			if (b.gameObject == button)
			{
				b.SetButtonSpriteState(ButtonSpriteState.TAPPED);
				
				m_manager.SetCurrentItem(count);
			}
			else
			{
				b.SetButtonSpriteState(ButtonSpriteState.DEFAULT_FORCED);
			}
			
			count++;
		}
	}
	
	void SelectedItemAction(GameObject button)
	{
		// Hands the press to the manager, which runs the invoke handler of the current item's
		// state, OnInvokedPurchaseable for buyable items.
		m_manager.CurrentItemActivated();
		
	}

	public void PurchaseResultsPopup(string title, string description, string extrainfo, string icon)
	{
		// Builds an auto-closing confirmation popup with no buttons, shown for 3 seconds and using
		// the given icon name.
		PopupManager.PopupInfo info = new PopupManager.PopupInfo("boost_confirmation", title, description, extrainfo, 100, 100, false,false, true,3.0f, -1.0f, string.Empty, "loc_id", PopupManager.ButtonsEnabled.NONE, icon);
		PopupManager.Instance.RequestPopup(info);
	}
    	
	public override void TransitionScreen(GameObject source)
	{
		// Records the current level progress as the last viewed gear tier and saves it before the
		// base transition leaves the screen.
		Singleton<GameManager>.Instance.SavedData.PersistentPlayerData.lastViewedGearTier = Singleton<GameManager>.Instance.SavedData.LevelProgress();
		Singleton<GameManager>.Instance.SavedData.SavePlayerData();
		
		base.TransitionScreen(source);
	}
	public override void ScreenMessageReciever(string message)
	{
		base.ScreenMessageReciever(message);
	}
	
    /// <summary>
    /// Ignores playerGear and saves the whole persistent player data, which includes the boost
    /// counts changed by purchases.
    /// </summary>
    public override void SavePlayerOwnedGear(List<CommonInventoryManager.ItemStatus> playerGear)
	{
		
		PlayerData data = Singleton<GameManager>.Instance.SavedData.PersistentPlayerData;
		PersistenceManager.Instance.SaveObject(PersistenceManager.Instance.GetPath() + "PersistentPlayerData.dat", data);
        



	}
	
}
