/*
 * Holds the player's saved state: currencies, tickets, boosts, gear inventory and view counters.
 * The constructor stamps the current version. PopulateWithDefaultData then fills a first-time
 * player with default values, boosts and starting gear. OnLoadPersistentData instead fills it from
 * a string-keyed dictionary of saved values and rejects any version other than the current one.
 * Both paths call AddDefaultBoosts so the six standard boosts exist, and ReturnBestGearRating
 * scores the strongest gear against the rules data.
 */
using System;
using System.Collections.Generic;

using Rules;

using TalviNia;
using static TalviNia.PersistenceManager;

public class PlayerData : IPersistentDataObject
{
	/// <summary>
	/// The constructor overwrites this initializer value with the current PlayerDataVersion.
	/// </summary>
	public float		versionNumber = 1f;
	
	public int			ticketCount = 1;
	public int			premiumCurrency;
	public int			loot;
	public int			maxTicketCount;
	public bool			hasPurchasedSeasonOpener;
	
	public DateTime		lastTicketArrival;	// Time that the last ticket arrived
	
	/// <summary>
	/// Keyed by short codes such as "rw" and "f"; AddDefaultBoosts maps each code to a gear name.
	/// </summary>
	public Dictionary<string, Boost> boosts	= new Dictionary<string, Boost>();
	public int freeTicketCount = 1;
	
	public List<CommonInventoryManager.ItemStatus>	inventory;
	
	public int		nextMedalGate = 10;		// This is the loot threshold (star count) at which we unlock the next medal category
	public int		lastViewedGearTier;		// The most recently awarded Gear tier that the user has viewed
	public string	lastViewedGearNews;		// The most recently awarded Gear ID that the user has viewed (for M skidz, where stars aren't a Gear tier)
	public int    	lastViewedGearCount;	// How many new Gears the user has viewed in their detailGear record (needed for going into the store to buy something)
	public int		numPurchases;
	public int		numStoreVisits;
	
	public int			saveNumber; //this could be useful in determining the odds of a "back-up" save going through (if json is saved and (presumably) opened at the same time... this can be used in the PerformBackupHealthCheck routine

	public string	localNotifications;
	
	public bool  SavedDataExists;
	public int   sessionNumber;

	/// <summary>
	/// Best score seen so far for one equipment slot.
	/// </summary>
	private class GearRatingHelper
	{
		public Wargear gear;
		public float   rating;
	}
	
	public PlayerData()
	{
		this.versionNumber = DataObjectVersions.PlayerDataVersion;
	}

	public float ReturnBestGearRating()
	{
		// Each item scores the sum of the TopSpeed, TurnAcceleration and JumpAcceleration
		// modifiers on its first status. Only the top score for each first slot is kept, and the
		// slot tops are summed. Two items in one slot scoring 3 and 5, plus one elsewhere scoring
		// 2, give 7.
		Dictionary<EquipmentSlot, GearRatingHelper> bestGearInEachSlot = new Dictionary<EquipmentSlot, GearRatingHelper>();

		foreach (CommonInventoryManager.ItemStatus item in inventory)
		{
			Wargear gear       = RulesManager.Instance().GetByName<Wargear>(item.name);
			// Inventory names unknown to the rules are logged and skipped.
			if (gear == null)
			{
				UnityEngine.Debug.LogError(item.name + " was not found as an equipment piece");
				continue;
			}
			Status  gearStatus = gear.statusList[0]; // checking against status[0] of the wargear
			float   gearScore = 0;
			foreach (Modifier gearModifiers in gearStatus.modifierList) {
				switch (gearModifiers.type) {
				case ModifierType.TopSpeed:
				case ModifierType.TurnAcceleration:
				case ModifierType.JumpAcceleration:
					gearScore+=gearModifiers.value;
					break;
				default:
					break;
				}
			}

			if (!bestGearInEachSlot.ContainsKey(gear.slots[0]))
			{
				bestGearInEachSlot[gear.slots[0]] = new GearRatingHelper();
			}

			// A new slot entry starts at rating 0, so a slot whose scores are all negative adds 0.
			// On a tie, the later item replaces the earlier one.
			if (bestGearInEachSlot[gear.slots[0]].rating <= gearScore)
			{
				bestGearInEachSlot[gear.slots[0]].rating = gearScore;
				bestGearInEachSlot[gear.slots[0]].gear   = gear;
			}
			
		}
		float bestGearRating = 0f;

		foreach (KeyValuePair<EquipmentSlot, GearRatingHelper> bestGear in bestGearInEachSlot)
		{
			bestGearRating += bestGear.Value.rating;
		}
		return bestGearRating;
	}

	// This is a class for storing the extra, per-session boosts (aka blenders, flow)
	public class Boost
	{
		public int Num;
		public string GearID;

		public Boost(int num, string gearID)
		{
			Num = num;
			GearID = gearID;
			Wargear g = RulesManager.Instance().GetByName<Wargear>(gearID);
			// A missing gear name is only logged; the boost is still built.
			if (g == null)
				UnityEngine.Debug.LogError("Boost Error: corresponding wargear name doesn't exist");
		}

		private Boost(){}
	}

	public void AddDefaultBoosts()
	{
		// Each default is added only when its key is absent, with a count of 0, so existing counts
		// survive.
		if (!boosts.ContainsKey("rw"))
		{
			boosts.Add("rw", new Boost(0, "rewind_single"));
		}
		if (!boosts.ContainsKey("rs"))
		{
			boosts.Add("rs", new Boost(0, "restart_once"));
		}
		if (!boosts.ContainsKey("f"))
		{
			boosts.Add("f", new Boost(0, "flow_single_use"));
		}
		if (!boosts.ContainsKey("w"))
		{
			boosts.Add("w", new Boost(0, "wax_single_race"));
		}
		if (!boosts.ContainsKey("u"))
		{
			boosts.Add("u", new Boost(0, "ullr_3_summons"));
		}
		if (!boosts.ContainsKey("fp"))
		{
			boosts.Add("fp", new Boost(0, "freeride_prime"));
		}
	}
	public void PopulateWithDefaultData()
	{
		KeyValueData 	data	= new KeyValueData("reward", "types");
		
		// Builds a reward of 10 tickets and zero of both currencies, which GiveCurrency processes
		// below.
		GameLogicFunctions.AppendTicketsToKeyValueData(ref data, 10);
		GameLogicFunctions.AppendPremiumCurrencyToKeyValueData(ref data, 0);
		GameLogicFunctions.AppendCurrencyToKeyValueData(ref data, 0);
		
		List<GameTuningData> gts = RulesManager.Instance().GetAllOfType<GameTuningData>();
		// Taken from the first GameTuningData, so at least one must exist.
		maxTicketCount = gts[0].gameplayData.initialTicketCount;
		
		GameLogicFunctions.GiveCurrency(data);

		AddDefaultBoosts();
		lastViewedGearTier	= 0;
		versionNumber		= DataObjectVersions.PlayerDataVersion;
		inventory           = new List<CommonInventoryManager.ItemStatus>();
		lastTicketArrival   = DateTime.Now;
		lastViewedGearNews	= String.Empty;
		lastViewedGearCount = 0;
		numPurchases        = 0;
		numStoreVisits 		= 0;
		hasPurchasedSeasonOpener	= false;
		nextMedalGate       = 10;
		
		// Maps each gear name to its inventory entry, so a name that appears twice gets a single
		// entry.
		Dictionary<string, CommonInventoryManager.ItemStatus> names = new Dictionary<string, CommonInventoryManager.ItemStatus>();

		//give the player default gear inventory! from the loot freeGear
		List<string> 			gear		= null;
		List<ComplexLootResult>	comboResult	= null;
		// Runs the freeGear loot for the userCharacter object; the names it yields become
		// normal-state items.
		RulesManager.instance.GetByName<Loot>("freeGear").Execute(0, RulesManager.Instance().GetByName<Rules.Object>("userCharacter"), out gear, out comboResult);
		
		foreach (string s in gear)
		{
			CommonInventoryManager.ItemStatus work = null;
			
			if (!names.ContainsKey(s))
			{
				work = new CommonInventoryManager.ItemStatus();
				
				names.Add(s, work);
				
				inventory.Add(work);
			}
			// Either the new entry or the one already stored; its fields are reset either way.
			work					= names[s];
			work.name				= s;
			work.state				= (int)CommonInventoryManager.ItemState.NORMAL_STATE;
			work.TimeToDeliverStart = DateTime.Now;
			work.TimeToDeliverEnd 	= DateTime.Now;
			work.uses				= 0;
		}
		
		List<Loot> loot = RulesManager.Instance().GetAllOfType<Loot>();
		foreach (Loot l in loot)
		{
			if (l.name.Equals("playerGear"))
			{
				// A playerGear reward that was also free gear reuses the same entry, so it ends in
				// the reward state.
				foreach (string s in l.rewards)
				{
					CommonInventoryManager.ItemStatus work = null;
					
					if (!names.ContainsKey(s))
					{
						work = new CommonInventoryManager.ItemStatus();
						
						names.Add(s, work);
						
						inventory.Add(work);
					}
					work					= names[s];
					work.name				= s;
					work.state				= (int)CommonInventoryManager.ItemState.REWARD_STATE;
					work.TimeToDeliverStart = DateTime.Now;
					work.TimeToDeliverEnd 	= DateTime.Now;
					work.uses				= 0;
				}
			}
		}
		
		saveNumber			= 0;
		
		sessionNumber = 0;
	}

	#region IPersitentDataObject Methods
	public void OnLoadPersistentData(object data, int version)
	{
		// Anything other than a string-keyed dictionary leaves every other field as it was and
		// only marks that no saved data exists.
		var playerData = data as Dictionary<string, object>;
		if(playerData != null)
		{
			if(playerData.ContainsKey("versionNumber"))
			{
				versionNumber   = Convert.ToSingle(playerData["versionNumber"]);
				// The comparison is exact: any stored version other than the current one throws
				// before other fields are read.
				if (versionNumber != DataObjectVersions.PlayerDataVersion)
				{
					throw new TalviNia.PersistenceManager.OldVersionException(versionNumber, DataObjectVersions.PlayerDataVersion);
				}
				
				SavedDataExists = true;
				
				// ticketCount, premiumCurrency, loot, lastTicketArrival, lastViewedGearTier,
				// inventory and saveNumber are read without a key check, so a record missing one
				// throws KeyNotFoundException. The other keys are optional and keep their current
				// values when absent.
				ticketCount     = Convert.ToInt32(playerData["ticketCount"]);
				
				premiumCurrency = Convert.ToInt32(playerData["premiumCurrency"]);

				loot            = Convert.ToInt32(playerData["loot"]);

				if (playerData.ContainsKey("maxTicketCount"))
				{
					maxTicketCount = Convert.ToInt32(playerData["maxTicketCount"]);
				}
				else
				{
					//base it off of the defaults
					List<GameTuningData> gts = RulesManager.Instance().GetAllOfType<GameTuningData>();
					maxTicketCount = gts[0].gameplayData.initialTicketCount;
				}

				if (playerData.ContainsKey("boosts"))
				{
					Dictionary<string, object> wblocks = playerData["boosts"] as Dictionary<string, object>;

					// Stored boosts replace the current set. The direct casts need Num to be a
					// boxed int and GearID a string.
					boosts = new Dictionary<string, Boost>();
					
					foreach (KeyValuePair<string, object> k in wblocks)
					{
						Dictionary<string, object> boostValues = k.Value as Dictionary<string, object>;
						boosts.Add(k.Key, new Boost((int)boostValues["Num"], (string)boostValues["GearID"]));
					}
				}

				if (playerData.ContainsKey("localNotifications"))
				{
					localNotifications = playerData["localNotifications"] as string;
				}

				if (playerData.ContainsKey("numPurchases"))
				{
					numPurchases = Convert.ToInt32(playerData["numPurchases"]);
				}

				if (playerData.ContainsKey("freeTicketCount"))
				{
					freeTicketCount = Convert.ToInt32(playerData["freeTicketCount"]);
				}

				if (playerData.ContainsKey("hasPurchasedSeasonOpener"))
				{
					if (Convert.ToBoolean(playerData["hasPurchasedSeasonOpener"]))
						hasPurchasedSeasonOpener = true;
					else
						hasPurchasedSeasonOpener = false;
				}

				if (playerData.ContainsKey("nextMedalGate"))
				{
					nextMedalGate = Convert.ToInt32(playerData["nextMedalGate"]);
				}

				if (playerData.ContainsKey("numStoreVisits"))
				{
					numStoreVisits = Convert.ToInt32(playerData["numStoreVisits"]);
				}

				
				// Restores, at count 0, any standard boost that the stored set lacks.
				AddDefaultBoosts();


				// On failure, TryParse sets DateTime.MinValue.
				DateTime.TryParse(Convert.ToString(playerData["lastTicketArrival"]), out lastTicketArrival); // tries to parse, fails to forget if it can't

				lastViewedGearTier	= Convert.ToInt32(playerData["lastViewedGearTier"]);

				if (playerData.ContainsKey("lastViewedGearNews"))
				{
					lastViewedGearNews = playerData["lastViewedGearNews"] as string;
				}

				// Each element must be a string-keyed dictionary holding name, state,
				// TimeToDeliverStart, TimeToDeliverEnd and uses.
				object[] blocks		= playerData["inventory"] as object[];
				inventory           = new List<CommonInventoryManager.ItemStatus>();
				foreach (object o in blocks)
				{
					//need to convert here... this is now of object type reference
					var item = o as Dictionary<string, object>;
					
					CommonInventoryManager.ItemStatus inventoryItem = new CommonInventoryManager.ItemStatus();
					
					inventoryItem.name  								= Convert.ToString(item["name"]);
					inventoryItem.state 								= Convert.ToInt32(item["state"]);

					DateTime inventoryDateTime;
					// TryParse always assigns its out value, with MinValue on failure, so one
					// variable serves both dates without carrying a value over.
					DateTime.TryParse(Convert.ToString(item["TimeToDeliverStart"]), out inventoryDateTime);
					inventoryItem.TimeToDeliverStart =  inventoryDateTime;

					DateTime.TryParse(Convert.ToString(item["TimeToDeliverEnd"]), out inventoryDateTime);
					inventoryItem.TimeToDeliverEnd		= inventoryDateTime;
					inventoryItem.uses  								= Convert.ToInt32(item["uses"]);
					inventory.Add(inventoryItem);
				}
				saveNumber						= Convert.ToInt32(playerData["saveNumber"]);
				if (playerData.ContainsKey("sessionNumber"))
				{
					sessionNumber						= Convert.ToInt32(playerData["sessionNumber"]);
				}
				if (playerData.ContainsKey("lastViewedGearCount"))
				{
					lastViewedGearCount = Convert.ToInt32(playerData["lastViewedGearCount"]);
				}
			}
			else
			{
				SavedDataExists = false;
				// A dictionary with no versionNumber key is treated as an unversioned save and
				// reported as version -1.
				throw new TalviNia.PersistenceManager.OldVersionException(-1f, DataObjectVersions.PlayerDataVersion);
			}

		}
		else
		{
			SavedDataExists = false;
		}
	}
	#endregion
}
