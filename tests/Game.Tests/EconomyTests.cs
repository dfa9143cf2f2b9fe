/*
 * Checks the game's economy: cost checks and spending on KeyValueData costs, rewards held by the
 * ticket cap, buys in the gear, boost and store screens made through NGUI clicks, and ticket
 * regeneration shown on the player bar. Most tests boot a fresh save with Boot, set PlayerData
 * fields directly, enter a screen with Enter, and read results from PlayerData and UILabel texts.
 * The first two tests do not boot. They reset the engine and create a GameManager with a blank
 * PlayerData by hand, so they exercise only GameLogicFunctions.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Rules;
using TalviNia;
using UnityEngine;
using UnityEngine.StandIn;
using Xunit;
using static GameStart;

public class EconomyTests
{
	/// <summary>
	/// Returns the live save's PlayerData, so writes to the result change what the screens later
	/// show.
	/// </summary>
	static PlayerData Boot()
	{
		return GameStart.Boot("econ-tests").SavedData.PersistentPlayerData;
	}

	// Items of level 1 unlock once one track has a medal.
	static void FinishFirstTrack()
	{
		// Writes the saved result in place, so it needs a booted GameManager whose LevelResults
		// already has index 1.
		Singleton<GameManager>.Instance.SavedData.LevelResults[1].ratingAchieved = 1;
	}

	/// <summary>
	/// Unlike GameStart.Enter, this returns the scene's context cast to T. The cast throws if the
	/// scene's ScreenContext is of another type.
	/// </summary>
	static T Enter<T>(string scene) where T : ScreenContext
	{
		Singleton<GameManager>.Instance.TransitionScene(scene, true);
		Engine.Step(10);
		Assert.Equal(scene, Application.loadedLevelName);
		return (T)ScreenContext.Instance;
	}

	/// <summary>
	/// Picks a child by sibling index, so index 1 is the second row under the given path.
	/// </summary>
	static GameObject Child(string path, int index)
	{
		return GameObject.Find(path).transform.GetChild(index).gameObject;
	}

	static void Click(GameObject go)
	{
		// NGUI's OnClick is sent, then only one frame runs, where GameStart.Tap runs ten. Callers
		// that need the screen to settle step more themselves.
		UICamera.Notify(go, "OnClick", null);
		Engine.Frame();
	}

	static bool Shown(string popup)
	{
		// A popup counts as shown when its Panel child is active; the popup object itself is not
		// checked.
		return GameObject.Find("UI/Popups/" + popup).transform.Find("Panel").gameObject.activeSelf;
	}

	[Fact]
	public void CostCheckNamesWhatIsShortAndSpendsOnlyWhenEnough()
	{
		Engine.Reset();
		// Clears requests left by earlier tests so that GetRequestedOverlay below sees only this
		// one.
		PopupManager.Instance.ClearAllRequests();
		GameManager manager = Singleton<GameManager>.Create();
		manager.Initialize();
		PlayerData player = manager.SavedData.PersistentPlayerData = new PlayerData();
		player.ticketCount = 1;
		player.loot = 100;
		player.premiumCurrency = 5;
		KeyValueData cost = new KeyValueData("cost", "type");
		// The cost asks for 2 tickets and 60 currency. Against 1 ticket, 100 loot and 5 premium,
		// only tickets are short.
		GameLogicFunctions.AppendTicketsToKeyValueData(ref cost, 2);
		GameLogicFunctions.AppendCurrencyToKeyValueData(ref cost, 60);
		List<GameLogicFunctions.CostFailType> fails;

		Assert.False(GameLogicFunctions.CostCheck(cost, out fails));
		Assert.Equal(new[] { GameLogicFunctions.CostFailType.NotEnoughTickets }, fails);
		GameLogicFunctions.ApplyCostFailPopups(fails);
		Assert.Equal("notenoughtickets_id", PopupManager.Instance.GetRequestedOverlay(GameLogicFunctions.COST_FAIL_POPUP).title);
		// A failed check spends nothing, so the single ticket is still there.
		Assert.Equal(1, player.ticketCount);

		player.ticketCount = 2;
		Assert.True(GameLogicFunctions.CostCheck(cost, out fails));
		// With 2 tickets the cost fits. ApplyCosts takes 2 tickets and 60 loot, leaving 0 and 40,
		// so the appended currency is paid in loot, not premium.
		GameLogicFunctions.ApplyCosts(cost);
		Assert.Equal(0, player.ticketCount);
		Assert.Equal(40, player.loot);
		// Now 0 tickets and 40 loot are both below the cost, so both fail types come back, tickets
		// first.
		Assert.False(GameLogicFunctions.CostCheck(cost, out fails));
		Assert.Equal(new[] { GameLogicFunctions.CostFailType.NotEnoughTickets, GameLogicFunctions.CostFailType.NotEnoughCurrency }, fails);
	}

	[Fact]
	public void GivenTicketsStopAtTheCapWhileCurrenciesAddUp()
	{
		Engine.Reset();
		GameManager manager = Singleton<GameManager>.Create();
		manager.Initialize();
		PlayerData player = manager.SavedData.PersistentPlayerData = new PlayerData();
		player.ticketCount = 8;
		player.maxTicketCount = 10;
		KeyValueData reward = new KeyValueData("reward", "types");
		GameLogicFunctions.AppendTicketsToKeyValueData(ref reward, 5);
		GameLogicFunctions.AppendCurrencyToKeyValueData(ref reward, 150);
		GameLogicFunctions.AppendPremiumCurrencyToKeyValueData(ref reward, 3);

		// 8 tickets plus 5 would make 13, but GiveCurrency stops at maxTicketCount 10. Loot 0+150
		// and premium 0+3 have no cap.
		GameLogicFunctions.GiveCurrency(reward);

		Assert.Equal(10, player.ticketCount);
		Assert.Equal(150, player.loot);
		Assert.Equal(3, player.premiumCurrency);
	}

	[Fact]
	public void GearShopBuysWithCredsDeliversForGoldAndEquipsThePlayerModel()
	{
		PlayerData player = Boot();
		// The delivery buy takes 900 of the 1000 loot. Rushing the delivery later takes all 6
		// premium.
		player.loot = 1000;
		player.premiumCurrency = 6;
		Singleton<GameManager>.Instance.SavedData.CampaignData.myCampaignProgress = 3;
		Enter<InventoryScreenContext>("inventory_screen");
		GameObject ullr = Child("UI/Items/ItemsTable", 1);
		// The first click opens the row's drawer; the next click hits the delivery buy button
		// inside it.
		Click(ullr);

		Click(ullr.transform.Find("drawer/state_buy_delivery/Button").gameObject);
		// bought is the live inventory entry, so its state can be read again after each later
		// click.
		CommonInventoryManager.ItemStatus bought = player.inventory.Find(delegate(CommonInventoryManager.ItemStatus s) { return s.name == "ski_F_Ullr"; });
		Assert.Equal((int)CommonInventoryManager.InventoryStates.InDelivery, bought.state);
		Assert.Equal(100, player.loot);
		Assert.Equal(6, player.premiumCurrency);
		// The in-delivery drawer prices finishing the delivery now at 6 premium.
		Assert.Equal("6", ullr.transform.Find("drawer/state_indelivery/Cost/VALUE_TEXT").GetComponent<UILabel>().text);
		Engine.Pause(true);
		// Pausing is followed by a scheduled delivered notification about an hour away; 3600 to
		// 3630 seconds allows for the frames already run.
		Assert.InRange(EtceteraAndroid.scheduled.Find(n => n.subtitle == LocManager.Instance.GetLocString("GearDeliveredNotificationTitle")).secondsFromNow, 3600, 3630);
		Engine.Pause(false);

		// Paying from the in-delivery drawer spends the 6 premium and makes the item Owned.
		Click(ullr.transform.Find("drawer/state_indelivery/Button").gameObject);
		Engine.Step(2);
		Assert.Equal(0, player.premiumCurrency);
		Assert.Equal((int)CommonInventoryManager.InventoryStates.Owned, bought.state);

		Click(ullr.transform.Find("drawer/state_owned/Button").gameObject);
		// Equipping swaps the model's ski: the new item is in the equipment list and ski_starter
		// is gone.
		Assert.Equal((int)CommonInventoryManager.InventoryStates.Equipped, bought.state);
		WargearManager model = Singleton<GameManager>.Instance.SessionData.InventoryPlayerObject.GetComponent<WargearManager>();
		Assert.Contains("ski_F_Ullr", model.EquipmentModule.GetEquipmentList());
		Assert.DoesNotContain("ski_starter", model.EquipmentModule.GetEquipmentList());
	}

	[Fact]
	public void GearShopTableLaysItsRowsOutAgainOnceUnlocked()
	{
		Boot();
		InventoryScreenContext screen = Enter<InventoryScreenContext>("inventory_screen");
		// Locking and then unlocking the table comes first, so the category switch below must lay
		// the rows out after an unlock.
		screen.ScreenMessageReciever("LOCK_ITEMS_TABLE");
		screen.ScreenMessageReciever("UNLOCK_ITEMS_TABLE");

		Click(Child("UI/Categories/Grid", 3));
		Engine.Step(2);

		Assert.Equal(3, GameObject.Find("UI/Items/ItemsTable").transform.childCount);
		// Three rows, with row 2 lower in local y than row 1, show the rows were positioned again.
		Assert.True(Child("UI/Items/ItemsTable", 2).transform.localPosition.y < Child("UI/Items/ItemsTable", 1).transform.localPosition.y);
	}

	[Fact]
	public void NewPlayersRewardGearIsInTheInventoryOnce()
	{
		PlayerData player = Boot();
		Loot playerGear = RulesManager.Instance().GetByName<Loot>("playerGear");
		// The rules' playerGear loot is changed for this test only: Ullr is added before
		// PopulateWithDefaultData, and the list is cleared right after.
		playerGear.rewards.Add("ski_F_Ullr");

		player.PopulateWithDefaultData();
		playerGear.rewards.Clear();

		// Each item appears once: the reward ski and the starter ski each have one entry.
		Assert.Single(player.inventory.FindAll(s => s.name == "ski_F_Ullr"));
		Assert.Single(player.inventory.FindAll(s => s.name == "ski_starter"));
	}

	[Fact]
	public void GearShopWithTooFewCredsShowsTheCostFailPopupAndSpendsNothing()
	{
		PlayerData player = Boot();
		// 899 is one short of the 900 that the delivery buy takes in the gear shop test.
		player.loot = 899;
		Singleton<GameManager>.Instance.SavedData.CampaignData.myCampaignProgress = 3;
		Enter<InventoryScreenContext>("inventory_screen");
		GameObject ullr = Child("UI/Items/ItemsTable", 1);
		Click(ullr);

		Click(ullr.transform.Find("drawer/state_buy_delivery/Button").gameObject);
		Engine.Step(2);

		Assert.Equal(899, player.loot);
		Assert.Null(player.inventory.Find(delegate(CommonInventoryManager.ItemStatus s) { return s.name == "ski_F_Ullr"; }));
		Assert.True(Shown("cost_fail"));
		Assert.Equal(LocManager.Instance.GetLocString("notenoughcurrency_id"), Text("UI/Popups/cost_fail/Panel/Title"));
	}

	[Fact]
	public void BoostShopBuysAWaxWithGoldAndShowsTheNewCount()
	{
		PlayerData player = Boot();
		FinishFirstTrack();
		// 4 premium becomes 1 after one wax, so a wax costs 3. The second Buy, with only 1 left,
		// changes neither premium nor the count.
		player.premiumCurrency = 4;
		int wax = player.boosts["w"].Num;
		Enter<BoostScreenContext>("boost_screen");
		GameObject waxCategory = Child("UI/Categories/Grid", 3);
		Click(waxCategory);

		Click(GameObject.Find("UI/Selected/Buy"));
		Engine.Step(2);
		Assert.Equal(1, player.premiumCurrency);
		Assert.Equal(wax + 1, player.boosts["w"].Num);
		// The wax category's own quantity label is updated to the new count as well.
		Assert.Equal((wax + 1).ToString(), waxCategory.transform.Find("label_quantity").GetComponent<UILabel>().text);
		Assert.True(Shown("boost_confirmation"));

		Click(GameObject.Find("UI/Selected/Buy"));
		Assert.Equal(1, player.premiumCurrency);
		Assert.Equal(wax + 1, player.boosts["w"].Num);
	}

	[Fact]
	public void StoreRealMoneyBuyWaitsForTheDeviceUntilItReportsThePayment()
	{
		PlayerData player = Boot();
		FinishFirstTrack();
		Engine.Step(90);
		player.premiumCurrency = 0;
		StoreScreenContext store = Enter<StoreScreenContext>("store_screen");
		Assert.Equal("0.99元", Text("UI/Selected/label_cost_num"));

		// Buy only sends Pay(1) to the Android side. Premium stays 0 until successpay reports the
		// payment.
		Click(GameObject.Find("UI/Selected/Buy"));
		Engine.Step(120);
		Assert.Contains("Pay(1)", Engine.AndroidCalls);
		Assert.Equal(0, player.premiumCurrency);

		// successpay is called as the device would call back with id 1. It adds 50 premium and
		// shows the confirmation popup.
		store.successpay("1");
		Engine.Step(3);
		Assert.Equal(50, player.premiumCurrency);
		Assert.True(Shown("store_confirmation"));
	}

	[Fact]
	public void StoreConvertsGoldToCredsOncePaid()
	{
		PlayerData player = Boot();
		FinishFirstTrack();
		Engine.Step(90);
		player.premiumCurrency = 12;
		player.loot = 0;
		StoreScreenContext store = Enter<StoreScreenContext>("store_screen");
		// The third category, index 2, trades premium for loot: 12 premium becomes 2 and 0 loot
		// becomes 1000 once successpay with 9 arrives.
		Click(Child("UI/Categories/Grid", 2));

		Click(GameObject.Find("UI/Selected/Buy"));
		store.successpay("9");
		Engine.Step(2);

		Assert.Equal(2, player.premiumCurrency);
		Assert.Equal(1000, player.loot);
	}

	[Fact]
	public void PlayerBarGrantsATicketForEachRegenerationTick()
	{
		PlayerData player = Boot();
		player.ticketCount = 3;
		// The last arrival was 1230 seconds ago, which is two full 600-second ticks plus 30
		// seconds. So 3 tickets become 5, and lastTicketArrival moves to within a minute of now.
		player.lastTicketArrival = DateTime.Now.AddSeconds(-(2 * 600 + 30));
		Enter<BoostScreenContext>("boost_screen");

		Assert.Equal(5, player.ticketCount);
		Assert.Equal("5/" + player.maxTicketCount, Text("UI/PlayerBar/Tickets/TICKET_COUNT"));
		Assert.True((DateTime.Now - player.lastTicketArrival).TotalSeconds < 60);
	}
}
