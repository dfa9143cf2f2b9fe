/*
 * Runs the Host assembly's Program.Main in-process with scripted commands and checks the text it
 * prints. Host points Console input at the joined commands and captures Console output, then
 * restores both in a finally block even if Main throws. Each test gets its own GAME_DATA_DIR,
 * which Dispose deletes with everything in it. One test can call Host twice so the second run
 * reads data left by the first.
 */
using System;
using System.IO;
using System.Reflection;
using UnityEngine.StandIn;
using Xunit;

// The start as a player drives it: commands on standard input, the screen as text on standard output.
public class HostTests : IDisposable
{
	readonly string m_DataDir = Path.Combine(Path.GetTempPath(), "host-tests-" + Guid.NewGuid());

	public HostTests()
	{
		Environment.SetEnvironmentVariable("GAME_DATA_DIR", m_DataDir);
	}

	public void Dispose()
	{
		Directory.Delete(m_DataDir, true);
	}

	/// <summary>
	/// Clears popup requests and the ad manager, both kept in statics between calls. It then finds
	/// Main by reflection as a non-public static method and passes an empty argument array.
	/// </summary>
	static string Host(params string[] commands)
	{
		TalviNia.PopupManager.Instance.ClearAllRequests();
		GameStart.ForgetAdManager();
		TextReader input = Console.In;
		TextWriter output = Console.Out;
		StringWriter screen = new StringWriter();
		// The trailing newline makes the last command a complete input line.
		Console.SetIn(new StringReader(string.Join("\n", commands) + "\n"));
		Console.SetOut(screen);
		try
		{
			Assembly.Load("Host").GetType("Program").GetMethod("Main", BindingFlags.Static | BindingFlags.NonPublic).Invoke(null, new object[] { new string[0] });
		}
		finally
		{
			Console.SetIn(input);
			Console.SetOut(output);
		}
		return screen.ToString();
	}

	[Fact]
	public void StoreCategoryTappedByItsIndexPaysOnTheDeviceAndTheRaceIsKeptAfterQuitAndPause()
	{
		string run = Host("step 400", "tap UI/Popups/selfcontrols/Panel/Ok", "tap UI/GoRace/Tutorial", "step 60", "tap Map/Node1", "step 60",
			"tap UI/Play", "step 120", "down", "up", "step 900", "tap UI/Retry", "step 60", "tap UI/WaxToggleButton", "step 60",
			"tap UI/PlayerBar/BuyGold", "step 60", "tap UI/Categories/Grid/ShopCategory(Clone) 3", "look", "tap UI/Selected/Buy", "step 120", "quit");

		// "look" prints each UI path with its label text, which these lines match.
		Assert.Contains("  UI/Categories/Grid/ShopCategory(Clone)#3/label_category: Creds", run);
		Assert.Contains("  UI/Selected/label_category: CREDS", run);
		Assert.Contains("Android: Pay(9)", run);

		// A second Main run in the same data folder. Premium and loot are then read from the
		// GameManager this run leaves behind.
		run = Host("step 400", "pause", "resume", "quit");
		PlayerData player = Singleton<GameManager>.Instance.SavedData.PersistentPlayerData;
		Assert.Equal(new[] { 2, 250 }, new[] { player.premiumCurrency, player.loot });
		// The backreference \1 requires that the same notification number is first scheduled and
		// later cancelled in this run.
		Assert.Matches(@"Notification (\d+) scheduled[\s\S]*Notification \1 cancelled", run);
	}

	[Fact]
	public void StaticInterstitialAfterARaceClosesByItsCloseImageOnTheWayToTheGearShop()
	{
		string run = Host("step 400", "tap UI/Popups/selfcontrols/Panel/Ok", "tap UI/GoRace/Tutorial", "step 60", "tap Map/Node1", "step 60",
			"tap UI/Play", "step 120", "down", "up", "step 900", "tap UI/Continue", "step 200", "down 1000 560", "up", "step 60", "look", "quit");

		// An impression with 0 must come before the inventory screen scene line. No impression
		// with 2 and no opened URL may appear, so the tap at 1000,560 closed the ad without
		// following it.
		Assert.Matches(@"impression \S+ 0[\s\S]*scene: inventory_screen", run);
		Assert.DoesNotMatch(@"impression \S+ 2", run);
		Assert.DoesNotContain("Open URL", run);
	}
}
