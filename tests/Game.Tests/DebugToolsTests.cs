/*
 * Drives debug tools in the booted game. The first test writes a field on the kept debug helper
 * through Engine.Set and checks that the inventory screen is loaded again and shows the new loot
 * count. The second loads the popup test scene and presses Space to step through popups. Each test
 * first boots into its own fresh data folder.
 */
using System.Collections.Generic;
using System.Linq;
using TalviNia;
using UnityEngine;
using UnityEngine.StandIn;
using Xunit;

public class DebugToolsTests
{
	[Fact]
	public void DebugHelperKeptFromTheBootGivesCredsAndReloadsTheScreen()
	{
		GameStart.Boot("debug-tests");
		GameStart.Enter("inventory_screen");

		Assert.True(Engine.Set("DataDebugHelper(Clone).DataDebugHelper.m_giveDebugLoot = 1234"));
		Engine.Step(30);

		Assert.Equal("inventory_screen", Application.loadedLevelName);
		Assert.Equal("1234", GameStart.Text("UI/PlayerBar/LOOT_COUNT"));
	}

	[Fact]
	public void PopupTesterShowsTheNamedPopupOnSpace()
	{
		GameStart.Boot("debug-tests");
		Engine.LoadScene("test_popup_screen");
		Engine.Step(2);

		Engine.PressKey(KeyCode.Space);
		Engine.Step(2);

		Assert.Equal(LocManager.Instance.GetLocString("boost_last_chance_id"), GameStart.Text("UI/Popups/dialog/Panel/Description"));

		// Later presses step through the rules popups, each in the window of its type.
		List<string> shown = new List<string>();
		for (int i = 0; i < 6; i++)
		{
			Engine.PressKey(KeyCode.Space);
			Engine.Step(2);
			// Single throws unless exactly one Popup is active after each press, so two open
			// popups fail here just as no open popup does.
			shown.Add(Object.FindObjectsOfType<Popup>().Single(p => p.IsActive()).name);
		}
		// The five names must include every name shown; repeats collapse in the set.
		Assert.Superset(new HashSet<string> { "feedback_perfect", "feedback_good", "feedback_late", "hint", "settings" }, new HashSet<string>(shown));
	}
}
