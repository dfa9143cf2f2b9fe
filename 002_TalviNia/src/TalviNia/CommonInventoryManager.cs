using UnityEngine;
using System.Collections.Generic;
using Rules;

namespace TalviNia
{
	public class CommonInventoryManager : Singleton<CommonInventoryManager>
	{
		#region Constants
		/// <summary>
		/// Each value is stored in ItemStatus.state as an int and used directly as an index into
		/// the state info array, so the order here must match that array and the numbered list on
		/// ItemStatus.
		/// </summary>
		public enum InventoryStates {
			Locked,
			NewlyAvailable,
			Purchaseable,
			Rentable,
			InDelivery,
			NewlyDelivered,
			Owned,
			Equipped,
			/// <summary>
			/// Count sentinel, not a real state; Initialize compares the state info array length
			/// against it.
			/// </summary>
			NumStates,
		};

		/// <summary>
		/// Saved states of granted gear: the starting kit ("freeGear") is worn, reward gear
		/// ("playerGear") is owned.
		/// </summary>
		public enum ItemState {
			NORMAL_STATE = InventoryStates.Equipped,
			REWARD_STATE = InventoryStates.Owned,
		};
		#endregion

		#region Inner Classes
		[System.Serializable]
		public class ItemStateInfo
		{
			public delegate void ItemStateHandler();

			public InventoryStates name;
			public ItemStateHandler OnSelected            = delegate {};
			public ItemStateHandler OnInvoked     = delegate {};
			
			//for example: newlyavailable
			//onSelected: dialog
			//onInvoked: setliststate (to purchaseable
		}

		[System.Serializable]
		public class ItemStatus
		{
			public delegate void ItemStatusHandler(ItemStatus item);
			//which item
			public string name;
			//determines the state its in
			//0 = locked not ready yet
			//1 = newly available
			//2 = purchaseable
			//3 = rentable
			//4 = in delivery
			//5 = newly delivered
			//6 = owned, not equipped
			//7 = owned and equipped
			public int state;
			private System.DateTime m_timeToDeliverStart;
			private System.DateTime m_timeToDeliverEnd;
			//uses is parsed as retrieved, default is -1
			//>0 is amount of uses left
			//-1 is permanently owned
			//0 is permanently locked
			public int uses;

			public System.DateTime TimeToDeliverStart {
				get { return m_timeToDeliverStart; }
				set { m_timeToDeliverStart = value; }
			}

			public System.DateTime TimeToDeliverEnd {
				get { return m_timeToDeliverEnd; }
				set { m_timeToDeliverEnd = value; }
			}
			
			/// <summary>
			/// Copies every field, so the new record shares no state field with the category list
			/// entry it came from.
			/// </summary>
			public void Clone(ItemStatus original) {
				name = original.name;
				state = original.state;
				TimeToDeliverStart = original.TimeToDeliverStart;
				TimeToDeliverEnd = original.TimeToDeliverEnd;
				uses = original.uses;
			}
		}
		
		[System.Serializable]
		public class Attribute
		{
			public ModifierType type;
			public float originalValue;
			public float adjustedValue;
		}
		#endregion
		
		#region Private Member Variables
		private ItemStateInfo[] m_itemStateInfo;

		private int m_currentCategory;

		private List<ItemStatus> m_categoryItemStatuses;

		private Dictionary<string, List<Wargear> > m_categorizedGear = new Dictionary<string, List<Wargear> >();
		private RulesMixin m_characterRules;
		private CommonInventoryCallbacks m_inventoryCallbacks;

		private List<ModifierType> m_gearModifiers;
		private List<Attribute> m_characterAttributes;
		//Callback for registering onItemObtained
		public ItemStatus.ItemStatusHandler OnItemObtained           = delegate {};

		private int m_currentItem;
		#endregion

		//member functions

		public List<ItemStatus> GetCategoryItemStatuses() {
			return m_categoryItemStatuses;
		}
		
		#region Private Member Variables

		private RulesHandle m_playerEquipmentProxy;
		private WargearManager m_playerWargearManager;
		private List<ItemStatus> m_playerOwnedGear;
		private List<string> m_categories;
		#endregion
		public List<ItemStatus> PlayerOwnedGear {
			get { return m_playerOwnedGear; }
		}

		public Dictionary<string, List<Wargear>> CategorizedGear {
			get { return m_categorizedGear; }
		}
		
		/// <summary>
		/// Initialize the specified inventoryCallbacks and characterRules.
		/// </summary>
		/// <param name='inventoryCallbacks'>
		/// Inventory callbacks provide virtual functions that the game implements to give specific behavior.
		/// </param>
		/// <param name='proxyPlayer'>
		///   A copy of the player from the game, which we can allow to wear the gear, but isn't directly manipulated, in the case of the showrooms, this is a cloned instance
		/// </param>

		public void Initialize (CommonInventoryCallbacks inventoryCallbacks, GameObject proxyPlayer, List<ItemStatus> playerGear, List<string> categories)
		{
			m_playerOwnedGear = playerGear;
			m_inventoryCallbacks = inventoryCallbacks;
			m_itemStateInfo = m_inventoryCallbacks.GetItemStateInfo();

			if (m_itemStateInfo.Length != (int)InventoryStates.NumStates)
			{
				Debug.LogError("The screen context needs to provide state info for all inventory states, even if the particular game, doesn't use them");
			}

			VerifyCategories(categories);

			// Created before SetupProxyPlayer, which fills it with one entry per gear modifier, in
			// the same order as m_gearModifiers.
			m_characterAttributes = new List<Attribute>();
			
			SetupProxyPlayer(proxyPlayer);
		}
		
		private void SetupProxyPlayer(GameObject proxyPlayer) {
			m_playerEquipmentProxy = proxyPlayer.GetComponent<RulesHandle>();
			m_playerWargearManager = proxyPlayer.GetComponent<WargearManager>();
			
			//populate a list of Rules.Attribute from the list of modifiers
			m_gearModifiers = m_inventoryCallbacks.GetGearModifiers();
			if (m_gearModifiers != null)
			{
				foreach (ModifierType mt in m_gearModifiers)
				{
					Attribute attr = new Attribute();
					attr.type = mt;
					attr.originalValue = m_playerEquipmentProxy.RulesMixin.GetModifier(mt);
					attr.adjustedValue = 0.0f;
					m_characterAttributes.Add(attr);
				}
			}
		}
		
		/// <summary>
		/// Uses category 0 unless m_currentCategory was already set, since the field starts at
		/// zero.
		/// </summary>
		public void SetupInitialState()
		{
			m_inventoryCallbacks.PopulateCategories(m_categories, m_currentCategory);
			
			SetCategory(m_currentCategory);	

			m_inventoryCallbacks.PopulateAttributes(m_characterAttributes);
		}
		
		/// <summary>
		/// Verify that the list of categories we're provided, match up with the actual gear categories
		/// </summary>
		private void VerifyCategories(List<string> desiredCategories) {
			// Only gear with exactly one slot and at least one model is sorted; the single slot
			// name is the category. A category with no such gear gets no dictionary key, and
			// SetCategory will then throw for it.
			List<Wargear> gearList = RulesManager.Instance().GetAllOfType<Wargear>();
			
			foreach (Wargear gear in gearList) {
				if ((gear.slots.Count == 1) && (gear.modelDataList.Count > 0)) {
					string slotName = gear.slots[0].slot;
					
					if (desiredCategories.Contains(slotName)) {
						//we've got a match
						if (!m_categorizedGear.ContainsKey(slotName)) {
							m_categorizedGear.Add(slotName, new List<Wargear>());
						}
						
						m_categorizedGear[slotName].Add(gear);
					}
				}
			}
			
			// Compares only counts, and duplicate names in desiredCategories make them differ even
			// when every category has gear.
			if (m_categorizedGear.Count != desiredCategories.Count)
			{
				Debug.LogError ("There was not wargear found for all desired categories");
			}
			
			m_categories = desiredCategories;
		}
		
		/// <summary>
		/// Return the list of Modifier attributes
		/// </summary>
		public List<Attribute> GetAttributes() {
			return m_characterAttributes;
		}
		
		/// <summary>
		/// Rebuilds the statuses for the category and lets the callbacks pick the current item,
		/// unlike the overload below, which takes the index as given.
		/// </summary>
		public void SetCategory(int category) {
			m_currentCategory = category;
			
			// Throws if category is out of range or the category had no gear.
			List<Wargear> gearList = m_categorizedGear[m_categories[m_currentCategory]];
			
			m_categoryItemStatuses = m_inventoryCallbacks.DetermineItemStatuses(gearList, m_playerOwnedGear);
			
			m_currentItem = m_inventoryCallbacks.DetermineCurrentItem(m_categoryItemStatuses);
			
			//now that we have info on all the gear for the category, populate the item list
			m_inventoryCallbacks.PopulateItems(m_categoryItemStatuses, m_currentItem);
		}

		public void SetCategory(int category, int index) {
			m_currentCategory = category;
			
			List<Wargear> gearList = m_categorizedGear[m_categories[m_currentCategory]];
			
			m_categoryItemStatuses = m_inventoryCallbacks.DetermineItemStatuses(gearList, m_playerOwnedGear);
			
			m_currentItem = index;
			
			//now that we have info on all the gear for the category, populate the item list
			m_inventoryCallbacks.PopulateItems(m_categoryItemStatuses, m_currentItem);
		}

		
		/// <summary>
		/// An unknown name returns 0, the first category, not an error value.
		/// </summary>
		public int GetCategoryIndex(string categoryName) {
			int numCategories = m_categories.Count;
			
			for (var i = 0; i < numCategories; i++) {
				if (m_categories[i].Equals(categoryName, System.StringComparison.Ordinal)) {
					return i;
				}
			}
			
			return 0;
		}

		/// <summary>
		/// Given a piece of wargear and modifiertype, add that total modifier up
		/// </summary>
		private float DetermineModifierValueOfGear(Wargear gear, ModifierType mt) {
			float modValue = 0.0f;
			
			foreach (Status status in gear.statusList) {
				foreach (Modifier modifier in status.modifierList) {
					if (modifier.type == mt) {
						modValue += modifier.value;
					}
				}
			}
			
			return modValue;
		}

		/// <summary>
		/// The preview equips the gear on the proxy and restores it, so it runs before the state
		/// handler, which may show a dialog or act on the new stats.
		/// </summary>
		public void SetCurrentItem(int item) {

			m_currentItem = item;

			//depending on whether the gear is owned, purchasable, or rentable
			GenerateAttributesAndModelForSelectedItem();
			
			var itemState = m_categoryItemStatuses[item].state;

			// The int state indexes the handler array straight away; a value outside the array
			// throws.
			m_itemStateInfo[itemState].OnSelected();
		}

		public void SetCurrentItemState(InventoryStates state) {
			Debug.LogError(" 开始的时候进行的初始化操作");
			//first see if this item is already on our list
			m_categoryItemStatuses[m_currentItem].state = (int)state;
			
			Wargear currentGear = m_categorizedGear[m_categories[m_currentCategory]][m_currentItem];
			
			WargearManager wargearManager = m_playerWargearManager;
			List<string> currentGearList = new List<string>();
			// A snapshot of what the proxy wears now, used to demote stale Equipped records to
			// Owned.
			currentGearList.AddRange(wargearManager.EquipmentModule.GetEquipmentList());

			//see if the item is in our owned gear dictionary
			ItemStatus newlyAvailableItem = null;
			foreach (ItemStatus status in m_playerOwnedGear) {
				if (status.name.Equals(m_categoryItemStatuses[m_currentItem].name)) {
					//update the newly purchased item to equipped status
					status.state = (int)state;
					newlyAvailableItem = status;
				}
				
				//check for any obsolete statuses that are equipped, but aren't current
				if (status.state == (int)InventoryStates.Equipped) {
					if (!currentGearList.Contains(status.name)) {
						status.state = (int)InventoryStates.Owned;
					}
				}
			}
			
			// First time the item is obtained: a copy, not the category entry, goes into owned
			// gear, because the category list is rebuilt below. OnItemObtained runs before the
			// copy is added.
			if (newlyAvailableItem == null) {
				ItemStatus item = new ItemStatus();
				item.Clone(m_categoryItemStatuses[m_currentItem]);
				OnItemObtained(item);
				Debug.Log (item.name);
				m_playerOwnedGear.Add(item);
				newlyAvailableItem = item;
			}
			
			//if it is in delivery
			if ((state == InventoryStates.InDelivery) && (currentGear.deliverytime > 0)) {
				//set timetodeliver based on delivery time on gear
				newlyAvailableItem.TimeToDeliverStart = System.DateTime.Now;
				newlyAvailableItem.TimeToDeliverEnd = System.DateTime.Now.AddSeconds(currentGear.deliverytime);
			}

			// Rebuilt from the changed owned gear so the category list matches what is saved next.
			m_categoryItemStatuses = m_inventoryCallbacks.DetermineItemStatuses(m_categorizedGear[m_categories[m_currentCategory]], m_playerOwnedGear);
			
			m_inventoryCallbacks.RefreshItemStatuses();
			m_inventoryCallbacks.SavePlayerOwnedGear(m_playerOwnedGear);
		}
		
		public int GetCurrentCategory() {
			return m_currentCategory;
		}
		
		public int GetCurrentItemIndex() {
			return m_currentItem;
		}
		
		/// <summary>
		/// return the current wargear item
		/// </summary>
		public Wargear GetCurrentItem() {
			return m_categorizedGear[m_categories[m_currentCategory]][m_currentItem];
		}
		
		/// <summary>
		/// Return the status of the current item.  Note there is no getter for last current
		/// </summary>
		public ItemStatus GetCurrentItemStatus() {
			return m_categoryItemStatuses[m_currentItem];
		}
		
		//accessor functions
		/// <summary>
		/// Return the list of wargear in the currently selected category
		/// </summary>
		public List<Wargear> GetCategoryWargearList() {
			return m_categorizedGear[m_categories[m_currentCategory]];
		}
		
		/// <summary>
		/// Equips the current item on the player proxy.  It's the game instance's responsibility to
		/// call this (and others) to equip the item on the actual player
		/// </summary>
		public void EquipCurrentItem() {
			Wargear item = m_categorizedGear[m_categories[m_currentCategory]][m_currentItem];
			WargearManager wargearManager = m_playerWargearManager;
			wargearManager.EquipmentModule.Equip(item.name);

			SetCurrentItem(m_currentItem);
		}
		
		/// <summary>
		/// basically sets the current item again
		/// </summary>
		public void RefreshCurrentItem() {
			SetCurrentItem(m_currentItem);
		}

		/// <summary>
		/// Invoke the OnItemSelected for the item's current state
		/// </summary>
		public void CurrentItemActivated()
		{
			var itemState = m_categoryItemStatuses[m_currentItem].state;
			m_itemStateInfo[itemState].OnInvoked();
		}

		/// <summary>
		/// Does nothing when the callbacks gave no modifiers. Otherwise it reads each stat, puts
		/// the gear on the proxy, reads it again and puts the old gear back. Example: armour 10
		/// before and 14 with the item gives originalValue 10 and adjustedValue 14.
		/// </summary>
		private void GenerateAttributesAndModelForSelectedItem()
		{
			// early out
			if (m_gearModifiers == null) {
				return;
			}
			
			Wargear gear = m_categorizedGear[m_categories[m_currentCategory]][m_currentItem];
			WargearManager wargearManager = m_playerWargearManager;
			
			int i = 0;
			ModifierType mt = ModifierType.None;
			//record the original value of the modifiers we're trying to track
			for (i = 0; i < m_gearModifiers.Count; i++)
			{
				mt = m_gearModifiers[i];
				// m_characterAttributes[i] belongs to m_gearModifiers[i], the order in which
				// SetupProxyPlayer built both lists.
				Attribute playerAttribute = m_characterAttributes[i];
				playerAttribute.originalValue = m_playerEquipmentProxy.RulesMixin.GetModifier(mt);
			}
			
			//cache the currently worn gear on the proxy
			wargearManager.CacheCurrentWargear();
			
			//now equip the current gear we want the stats for
			wargearManager.EquipmentModule.Equip(gear.name);
			m_inventoryCallbacks.RefreshModel();
			
			i = 0;
			//now record the difference the current gear gave the attribute
			for (i = 0; i < m_gearModifiers.Count; i++)
			{
				mt = m_gearModifiers[i];
				Attribute playerAttribute = m_characterAttributes[i];
				playerAttribute.adjustedValue = m_playerEquipmentProxy.RulesMixin.GetModifier(mt);
			}
			
			//restore the proxy to whatever it was originally wearing
			wargearManager.RestoreCachedWargear();
		}
		
		//helper functions outside of the instance
		public static List<string> ExtractListOfEquippedGear(List<ItemStatus> itemStatusses) {
			List<string> equippedGear = new List<string>();
						
			foreach (ItemStatus itemStatus in itemStatusses) {
				if (itemStatus.state == (int)InventoryStates.Equipped) {
					equippedGear.Add (itemStatus.name);
				}				
			}
			return equippedGear;
		}

		/// <summary>
		/// Walks through the inventory and finds any items that were in delivery and are now newly available.
		/// </summary>
		public void UpdateInventoryStatuses()
		{
			//we only want to fetch the delivered inventory once
			bool fetchedDeliveredInventory = false;
			foreach (ItemStatus itemStatus in m_playerOwnedGear) {
				
				//find all the items that are in delivery, then see if their delivery timer as expired
				if ((itemStatus.state == (int)InventoryStates.InDelivery) && (itemStatus.TimeToDeliverEnd <= System.DateTime.Now)) {
					fetchedDeliveredInventory = true;
					
					// Only a delivered item that is also the selected one is handled at once; any
					// other one becomes NewlyDelivered so the list can mark it.
					if (m_categoryItemStatuses[m_currentItem].name.Equals(itemStatus.name)) {
						// For the current item a delivery time of 0 means equip at once, and any
						// other value means Owned.
						if (GetCurrentItem().deliverytime == 0) {
							//if it was on the current object, equip it and set it to equipped
							EquipCurrentItem();		
							// This also saves and refreshes, and rebuilds m_categoryItemStatuses
							// while this loop is still going over m_playerOwnedGear.
							SetCurrentItemState(InventoryStates.Equipped); // This will cause a manager refresh
						} else {
							itemStatus.state =	(int)InventoryStates.Owned;
						}
						RefreshCurrentItem();
						
						
					} else {
						//otherwise, set it to newly delivered - so it will show a new item marker
						itemStatus.state = (int)InventoryStates.NewlyDelivered;
					}
				}
			}
			
			//if we found any items that were newly delivered, save it out to disk, and refresh the statuses
			if (fetchedDeliveredInventory == true) {
				m_inventoryCallbacks.RefreshItemStatuses();
				m_inventoryCallbacks.SavePlayerOwnedGear(m_playerOwnedGear);
			}
		}
	}
}
