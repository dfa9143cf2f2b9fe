/*
 * Checks the rules layer against the shipped data: records are looked up by name and id, rules
 * fire on events behind conditions, statuses add tags and modifiers for as long as they last,
 * conditions read saved progress, and ease spans produce values. Most tests start from Load, which
 * resets the engine and reads every include that Init lists. The one condition test boots the
 * whole game instead, because its conditions read GameManager's saved data. The ease tests call
 * Load only to get the rules data in place and do not use the returned manager.
 */
using System.Collections.Generic;
using Rules;
using TalviNia;
using UnityEngine;
using UnityEngine.StandIn;
using Xunit;

public class RulesTests
{
	/// <summary>
	/// Keeps the argument of every Hit message it receives, so a test can see whether a rule's
	/// SendMessage reached this object and which source it passed.
	/// </summary>
	public class Receiver : MonoBehaviour
	{
		public List<object> calls = new List<object>();

		public void Hit(GameObject source)
		{
			calls.Add(source);
		}
	}

	// Rules start-up as GameLoader runs it: Init reads Data/files.xml, then each include in turn.
	static RulesManager Load()
	{
		// Reset comes before Init, so every test reads the rules into a freshly reset engine.
		Engine.Reset();
		RulesSystemCallbacks.Init();
		// This list is filled by Init, so the loop has to come after it; each include's href is
		// read in list order.
		foreach (IncludeFile inc in RulesSystemCallbacks.rulesIncludeFilesToProcess)
		{
			RulesSystemCallbacks.RulesManager.ReadXMLFile(inc.href);
		}
		return RulesSystemCallbacks.RulesManager;
	}

	[Fact]
	public void RecordsAreReadFromTheShippedDataByNameAndId()
	{
		RulesManager rm = Load();

		Wargear ski = rm.GetByName<Wargear>("ski_F_Ullr");
		// Assert.Same shows that the name and id lookups return the same record instance, not two
		// equal copies.
		Assert.Same(ski, rm.GetByID<Wargear>(ski.id));
		Assert.Equal("ski", ski.slots[0].slot);
		// The two skis share one slot record, which is why the equip test can only ever hold one
		// of them.
		Assert.Same(rm.GetByName<Wargear>("ski_starter").slots[0], ski.slots[0]);
		Assert.Equal(ModifierType.TopSpeed, ski.statusList[0].modifierList[0].type);
		// With false as the second argument, a name that is not found gives null.
		Assert.Null(rm.GetByName<Wargear>("no_such_gear", false));

		TuningRange perfect = rm.GetAllOfType<GameTuningData>()[0].jumpTuning.tuningRange[0];
		Assert.Equal("perfect", perfect.id);
		Assert.Equal("feedback_perfect", perfect.popup.popupType);

		ChallengeTracks.TrackData track = rm.GetByID<ChallengeTracks.TrackData>(2);
		List<string> gear;
		List<ComplexLootResult> prize;
		// The track with id 2 names its Loot by lootID; running it with a null target still fills
		// the prize list.
		rm.GetByName<Loot>(track.lootID).Execute(0, null, out gear, out prize);
		Assert.Equal("PremiumCurrency", prize[0].rewards[0].key);
		// Given the userCharacter object, freeGear fills the gear out-list with six entries.
		rm.GetByName<Loot>("freeGear").Execute(0, rm.GetByName<Rules.Object>("userCharacter"), out gear, out prize);
		Assert.Equal(6, gear.Count);

		Scene scene = rm.GetByName<Scene>(track.scene);
		// Running the scene's first layer gives its nodes in order, from the start prefab through
		// to the finish prefab.
		List<SceneNodeDescription> nodes = scene.ExecuteLayer(scene.GetLayers()[0]);
		Assert.Equal("track_start", nodes[0].prefabName);
		Assert.Equal("track_finish", nodes[nodes.Count - 1].prefabName);
		Assert.Equal("1", scene.data.GetByType("ullrRewards", "Ticket"));
		// The second node is one shared instance across both campaigns.
		Assert.Same(rm.GetByName<Campaign>("ForgeWorld").nodeList[1], rm.GetByName<Campaign>("Campaign").nodeList[1]);
	}

	[Fact]
	public void RuleFiresOnItsEventOnlyWhenItsConditionsHold()
	{
		RulesManager rm = Load();
		// Popup requests are cleared first, so the overlay checks below only see what this test's
		// rule asked for.
		PopupManager.Instance.ClearAllRequests();
		// The component list uses RulesTests+Receiver, the nested-type form of the name, so that
		// Receiver is attached alongside RulesHandle.
		GameObject go = Engine.BuildFromText("Racer : RulesHandle, RulesTests+Receiver\n");
		Rule rule = new Rule { eventName = "tap_action", affect = "SendMessage", message = "Hit" };
		rule.popups.Add(rm.GetByName<Rules.Popup>("challengeSentFailed"));
		// The rule only passes when the value sent with the event for the variable oneButtonMode
		// equals "1".
		rule.conditions = new ConditionList { new Condition { type = "ValueEquals", value = "1" } };
		rule.conditions[0].datas.Add(new KeyValue("variable", "oneButtonMode"));
		Status status = new Status();
		status.ruleList.Add(rule);
		RulesHandle handle = go.GetComponent<RulesHandle>();
		handle.RulesMixin.AddStatus(status, go, go);

		// An argument of 0 fails the condition, and release_action is not the rule's event, so
		// neither call sends Hit or asks for the popup.
		handle.FireEventWithArg("tap_action", go, go, "oneButtonMode", 0f);
		handle.FireEvent("release_action", go, go);
		Assert.Empty(go.GetComponent<Receiver>().calls);
		Assert.False(PopupManager.Instance.WasOverlayRequested(null));

		// 1f meets the "1" condition, so Hit gets go as its source and the rule's popup is
		// requested by its name.
		handle.FireEventWithArg("tap_action", go, go, "oneButtonMode", 1f);
		Assert.Equal(new List<object> { go }, go.GetComponent<Receiver>().calls);
		Assert.True(PopupManager.Instance.WasOverlayRequested("challengeSentFailed"));
	}

	[Fact]
	public void StatusesAddTheirTagsAndModifiersUntilRemoved()
	{
		RulesManager rm = Load();
		// objectName ties this handle to the userCharacter rules object, whose statuses react to
		// level_start and tap_start.
		GameObject go = Engine.BuildFromText("Racer : RulesHandle\nRacer.RulesHandle.objectName = userCharacter\n");
		RulesMixin mixin = go.GetComponent<RulesHandle>().RulesMixin;

		go.GetComponent<RulesHandle>().FireEvent("level_start");
		Assert.True(mixin.HasStatusWithTag("inStartSequence"));
		go.GetComponent<RulesHandle>().FireEvent("tap_start");
		Assert.False(mixin.HasStatusWithTag("inStartSequence"));
		Assert.True(mixin.HasStatusWithTag("active"));

		EquipmentModule gear = new EquipmentModule(go, mixin, null);
		// Both skis use the "ski" slot, so equipping the second one replaces the first, and only
		// ski_F_Ullr is left.
		gear.Equip("ski_starter");
		gear.Equip("ski_F_Ullr");
		Assert.Equal(new[] { "ski_F_Ullr" }, gear.GetEquipmentList());
		// The 25 comes from ski_F_Ullr's TopSpeed modifier and drops back to 0 once the ski is
		// unequipped.
		Assert.Equal(25f, mixin.GetModifier(ModifierType.TopSpeed));
		gear.UnEquip("ski_F_Ullr");
		Assert.Equal(0f, mixin.GetModifier(ModifierType.TopSpeed));

		// The status has a duration of 1 and the inAir tag: it is still there after 20 steps and
		// gone after 40.
		Status timed = new Status { duration = 1f };
		timed.tags.Add("inAir");
		mixin.AddStatus(timed, go, go);
		Engine.Step(20);
		Assert.True(mixin.HasStatusWithTag("inAir"));
		Engine.Step(20);
		Assert.False(mixin.HasStatusWithTag("inAir"));
	}

	[Fact]
	public void TheGamesConditionsAnswerFromTheSavedData()
	{
		// Conditions read their values from the booted game's saved data and session, so this test
		// boots the full game rather than calling Load.
		GameManager gm = GameStart.Boot("rules-tests");
		RulesManager rm = RulesSystemCallbacks.RulesManager;
		gm.SessionData.currentCampaign = rm.GetByName<Campaign>("ForgeWorld");
		Node second = rm.GetByName<Node>("2");
		// The first condition needs a "Flow" boost count of at least 2; the second needs one gold
		// medal.
		ConditionList boostsAndGold = new ConditionList
		{
			new Condition { type = "PlayerBoostCount", value = "Flow", comparison = Comparison.GTE, compareTo = 2 },
			new Condition { type = "MedalCount" },
		};
		boostsAndGold[1].datas.Add(new KeyValue("GoldMedals", "1"));
		// Neither list passes on fresh saves.
		Assert.False(second.conditions.Evaluate("node 2", second, second));
		Assert.False(boostsAndGold.Evaluate("boosts", null, null));

		// A rating of 3 on level result 1, together with two boosts under key "f", makes both
		// lists pass.
		gm.SavedData.LevelResults[1].ratingAchieved = 3;
		gm.SavedData.PersistentPlayerData.boosts["f"].Num = 2;
		Assert.True(second.conditions.Evaluate("node 2", second, second));
		Assert.True(boostsAndGold.Evaluate("boosts", null, null));
		// One boost fails the GTE 2 test, so the list evaluates false again.
		gm.SavedData.PersistentPlayerData.boosts["f"].Num = 1;
		Assert.False(boostsAndGold.Evaluate("boosts", null, null));
	}

	[Fact]
	public void EaseSpansFollowTheirNamedEaseFunction()
	{
		Load();
		EaseHelper ease = new EaseHelper();
		// Each span runs from a start value to an end value over a duration in seconds and uses
		// the named ease.
		ease.AddSpan(0f, 10f, 1f, "easeInQuad");
		ease.AddSpan(10f, 20f, 1f, "unknownEase");
		ease.Update(0.5f);
		Assert.Equal(0f, ease.Value);
		ease.Update(0.6f);
		// 2.5 is 10 × 0.5², the ease-in-quad value halfway through the first span.
		Assert.Equal(2.5f, ease.Value, 3);
		ease.Update(0.5f);
		Assert.Equal(10f, ease.Value, 3);
		ease.Update(0.5f);
		// 15 is halfway between 10 and 20, so an unknown ease name still moves the value through
		// its span.
		Assert.Equal(15f, ease.Value, 3);
	}

	[Fact]
	public void AZeroSpanJumpsToItsTargetAndTheLastSpanEndsOnIt()
	{
		Load();
		EaseHelper ease = new EaseHelper();
		bool done = false;
		ease.AddCallbackOnSequenceComplete(delegate { done = true; });
		// A zero-length span makes the first update jump straight to its end value of 5.
		ease.AddSpan(0f, 5f, 0f, "easeInQuad");
		ease.AddSpan(5f, 10f, 1f, "easeOutQuad");
		ease.Update(0.3f);
		Assert.Equal(5f, ease.Value);
		// Updates continue until the completion callback sets done, and the value then rests on
		// the last span's end value.
		while (!done)
		{
			ease.Update(0.3f);
		}
		Assert.Equal(10f, ease.Value, 3);
	}

	[Fact]
	public void MissingIncludeFileIsReportedAndGivesNoRecords()
	{
		RulesManager rm = Load();
		// Reading a missing file still gives a RulesFile back, with no includes, and the error is
		// written to the engine log.
		RulesFile missing = rm.ReadXMLFile("Data/no_such_file.xml");
		Assert.Empty(missing.includes);
		Assert.Contains("Error: RULES ERROR: Rules file not found: Data/no_such_file.xml", Engine.Log);
	}
}
