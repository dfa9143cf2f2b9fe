/*
 * Tests the shared systems the screens rely on: singletons, scene transitions behind the wipe,
 * screen and module element lookup, localisation, encrypted saves, sound and quality settings, and
 * the popup queue. Start points GAME_DATA_DIR at a new temporary folder, resets the engine and
 * clears queued popups. Each test then builds only the objects it needs, many from the engine's
 * text descriptions, where a line is either "path : components" or "path.Component.field = value".
 * The last test instead boots the whole game and walks through screens to check that a popup left
 * on one screen does not show on the next.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using TalviNia;
using UnityEngine;
using UnityEngine.StandIn;
using Xunit;

public class CoreTests
{
	/// <summary>
	/// A small save object: SaveObject writes its fields as JSON, and OnLoadPersistentData gets
	/// them back as a dictionary.
	/// </summary>
	public class SavedRecord : PersistenceManager.IPersistentDataObject
	{
		public float versionNumber = 2f;
		public int tickets;
		public List<string> gear = new List<string>();

		public void OnLoadPersistentData(object data, int version)
		{
			Dictionary<string, object> fields = (Dictionary<string, object>)data;
			// Any saved versionNumber other than 2 throws OldVersionException, and the test below
			// expects LoadObject to let it through.
			if (Convert.ToSingle(fields["versionNumber"]) != 2f)
			{
				throw new PersistenceManager.OldVersionException(Convert.ToSingle(fields["versionNumber"]), 2f);
			}
			// Direct casts: the loader must hand back tickets as an int and gear as a string
			// array, or these lines throw.
			tickets = (int)fields["tickets"];
			gear = new List<string>((string[])fields["gear"]);
		}
	}

	static void Start()
	{
		// A new GUID folder on each call keeps one test from reading another's saves.
		Environment.SetEnvironmentVariable("GAME_DATA_DIR", Path.Combine(Path.GetTempPath(), "core-tests-" + Guid.NewGuid()));
		Engine.Reset();
		PopupManager.Instance.ClearAllRequests();
	}

	[Fact]
	public void SingletonKeepsOneLiveInstancePerTypeUntilDestroyed()
	{
		Start();
		AssetHistory history = Singleton<AssetHistory>.Create();

		Assert.Same(history, Singleton<AssetHistory>.Instance);
		// Create returns the live instance when one exists, and AttemptCreatePrefab keeps it too;
		// each type keeps its own game object.
		Assert.Same(history, Singleton<AssetHistory>.Create());
		Assert.Equal("AssetHistory", history.gameObject.name);
		Assert.NotSame(history.gameObject, Singleton<VFXManager>.Instance.gameObject);
		Singleton<AssetHistory>.AttemptCreatePrefab();
		Assert.Same(history, Singleton<AssetHistory>.Instance);

		Singleton<AssetHistory>.Destroy();
		// Exists turns false only after the frame that follows Destroy. Unity's overloaded == then
		// makes the destroyed component equal null, and reading Instance makes a new one.
		Engine.Frame();

		Assert.False(Singleton<AssetHistory>.Exists);
		Assert.True(history == null);
		Assert.NotSame(history, Singleton<AssetHistory>.Instance);
		Assert.True(Singleton<VFXManager>.Exists);
	}

	[Fact]
	public void TransitionSceneLoadsBehindTheWipeRaisingBothEventsAndRemembersTheLastScene()
	{
		Start();
		Engine.Scenes["core_a"] = "ScreenA : ScreenContext";
		Engine.Scenes["core_b"] = "ScreenB : ScreenContext";
		GameManager manager = Singleton<GameManager>.Create();
		// Keeps the manager and its wipe alive across the scene loads below.
		UnityEngine.Object.DontDestroyOnLoad(manager);
		manager.UseTransitionWipe("Transition_wipe", "Misc/");
		manager.TransitionWipe.GetComponent<TransitionMonitor>().TransitionsEnabled = true;
		GameObject wipe = manager.TransitionWipe.transform.Find("Wipe").gameObject;
		Engine.LoadScene("core_a");
		List<string> events = new List<string>();
		// The pre handler runs while core_a is still loaded; the post handler sees the new scene
		// and its screen.
		manager.OnPreTransitionScene += delegate { events.Add("pre " + Application.loadedLevelName); };
		manager.OnTransitionScene += delegate { events.Add("post " + Application.loadedLevelName + " " + ScreenContext.Instance.name); };

		manager.TransitionScene("core_b", false);

		// At first TransitionScene has only raised the pre event and shown the wipe. Five frames
		// finish the load, raise the post event, hide the wipe and record core_a as the last
		// scene.
		Assert.Equal(new[] { "pre core_a" }, events);
		Assert.True(wipe.activeSelf);
		Engine.Step(5);
		Assert.Equal("core_b", Application.loadedLevelName);
		Assert.Equal(new[] { "pre core_a", "post core_b ScreenB" }, events);
		Assert.Equal("core_a", manager.lastSceneName);
		Assert.False(wipe.activeSelf);
		Assert.True(manager != null);

		// With a manual enter trigger, the scene changes back within six frames but the wipe stays
		// shown until StartEnter; lastSceneName becomes core_b.
		manager.TransitionWipe.GetComponent<TransitionMonitor>().UseManualStartEnterTrigger();
		manager.TransitionToPreviousScene(false);
		Engine.Step(6);

		Assert.Equal("core_a", Application.loadedLevelName);
		Assert.Equal("core_b", manager.lastSceneName);
		Assert.Equal(4, events.Count);
		Assert.True(wipe.activeSelf);
		manager.TransitionWipe.GetComponent<TransitionMonitor>().StartEnter();
		Assert.False(wipe.activeSelf);
	}

	[Fact]
	public void ScreenFindsNamedElementsSetsLocalisedTextAndFiresScreenEvents()
	{
		Start();
		Engine.Scenes["core_screen"] = string.Join("\n",
			"Screen : ScreenContext",
			"Screen/Panel/Title : UILabel",
			"Screen/Panel/Icon : UISprite",
			"Screen/Panel.GameObject.active = false",
			"Ui/PlayerBar : ModuleContext",
			"Ui/PlayerBar/Rows/COUNT : UILabel",
			"Ui/Hint : UILabel");
		// Panel starts inactive, so the lookups below must also reach elements under an inactive
		// object.
		Engine.LoadScene("core_screen");
		ScreenContext screen = ScreenContext.Instance;

		// Upper case plus the "!" suffix turns Play into PLAY!.
		screen.SetTextLocID("Title", "play_id", ScreenContext.TextCaseFormat.Upper, "!");
		screen.SetImage("Icon", "icon_gold");
		screen.SetText("Hint", "hello");
		screen.FireScreenEvent("enter_race");

		Assert.Equal("Screen", screen.name);
		Assert.Equal("PLAY!", screen.GetElement("Title").GetComponent<UILabel>().text);
		Assert.Equal("icon_gold", screen.GetElement("Icon").GetComponent<UISprite>().spriteName);
		Assert.Equal("hello", screen.GetElement("Hint").GetComponent<UILabel>().text);
		// The fired event is counted under the scene's name.
		Assert.Equal(1, RulesEventsTracker.GetEventCount("core_screen", "enter_race"));
		ModuleContext bar = ModuleContext.GetModule("PlayerBar", true);
		Assert.Same(bar, ModuleContext.GetModule<ModuleContext>("PlayerBar"));
		Assert.Equal("COUNT", bar.GetElement<UILabel>("COUNT").name);
		// A module looks only among its own children, so the screen's Title is not found from the
		// bar.
		Assert.Null(bar.TryGetElement("Title"));
	}

	[Fact]
	public void LocManagerSwitchesLanguageAndFallsBackToEnglish()
	{
		Start();
		LocManager loc = LocManager.Create();
		loc.Initialize();
		// The label takes its text from its locID when built, in the current language.
		GameObject label = Engine.BuildFromText("Label : UILabel, LocaliseLabel\nLabel.LocaliseLabel.locID = play_id");

		Assert.Equal("Play", label.GetComponent<UILabel>().text);
		loc.SelectLanguage(LanguageCode.FR);
		// OnSetLanguage refreshes existing labels after SelectLanguage.
		new GameObject("Settings").AddComponent<SettingsController>().OnSetLanguage();

		Assert.Equal("Jouer", label.GetComponent<UILabel>().text);
		// Each listed token is replaced by the value at the same index.
		Assert.Equal("Vous avez réussi Piste 7 !", loc.GetSubstitutedLocString("passed_id", new[] { "${trackName}" }, new[] { "Piste 7" }));
		Assert.Equal("DNF", loc.GetLocString("dnf_id"));
		// An id with no entry comes back as itself, and German falls back to the English text.
		Assert.Equal("no_such_id", loc.GetLocString("no_such_id"));
		loc.SelectLanguage(LanguageCode.DE);
		Assert.Equal("Play", loc.GetLocString("play_id"));
	}

	[Fact]
	public void SavesAreEncryptedOnDiskAndReadBackOrRejected()
	{
		Start();
		PersistenceManager persistence = PersistenceManager.Create();
		persistence.Initialize();
		PersistenceManager.UseEncryption(true, false, "ENCRYPTION_KEY_PLACEHOLDER", "SALT_PLACEHOLDER");
		string path = persistence.GetPath() + "Record.dat";
		SavedRecord saved = new SavedRecord();
		saved.tickets = 7;
		saved.gear.Add("ski_starter");

		// SaveObject returns the plain JSON, wrapped with a versionInfo header. The file on disk
		// holds only the encrypted form, so the gear name does not appear in it.
		string json = Encoding.UTF8.GetString(persistence.SaveObject(path, saved));
		// Flushing makes LoadObject read the file and not a cached object.
		persistence.FlushCache();
		SavedRecord loaded = new SavedRecord();

		Assert.Equal("{\"versionInfo\":{\"version\":1},\"saveObject\":{\"versionNumber\":2.0,\"tickets\":7,\"gear\":[\"ski_starter\"]}}", json);
		Assert.DoesNotContain("ski_starter", Encoding.UTF8.GetString(File.ReadAllBytes(path)));
		Assert.True(persistence.LoadObject(path, loaded));
		Assert.Equal(7, loaded.tickets);
		Assert.Equal(new[] { "ski_starter" }, loaded.gear);
		// A missing file returns false rather than throwing.
		Assert.False(persistence.LoadObject(persistence.GetPath() + "Missing.dat", loaded));
		saved.versionNumber = 1f;
		// A record saved as version 1 fails the check in OnLoadPersistentData on load.
		persistence.SaveObject(path, saved);
		Assert.Throws<PersistenceManager.OldVersionException>(() => persistence.LoadObject(path, loaded));
		persistence.FlushCache();
		PersistenceManager.UseEncryption(false, false, null, null);
		// With encryption off, the encrypted file is not read back and LoadObject returns false.
		Assert.False(persistence.LoadObject(path, loaded));
	}

	[Fact]
	public void SettingsSwitchSoundIntoTheAudioCategoriesAndRaiseQualityChanges()
	{
		Start();
		PlayerPrefs.SetInt("Music", 1);
		PlayerPrefs.SetInt("Sfx", 1);
		Engine.BuildFromText("AudioController : AudioController, AudioControllerHelper");
		SettingsController settings = new GameObject("Settings").AddComponent<SettingsController>();
		int qualityChanges = 0;
		settings.OnQualitySettingsChanged += delegate { qualityChanges++; };
		AudioController audio = SingletonMonoBehaviour<AudioController>.Instance;
		// The Sfx pref of 1 is already applied: Ski is at full volume.
		Assert.Equal(1f, audio._GetCategory("Ski").Volume);

		// ToggleSfx flips the pref to 0 and mutes Ski and Environment but leaves Music on.
		settings.ToggleSfx();

		Assert.Equal(0, PlayerPrefs.GetInt("Sfx"));
		Assert.Equal(0f, audio._GetCategory("Ski").Volume);
		Assert.Equal(0f, audio._GetCategory("Environment").Volume);
		Assert.Equal(1f, audio._GetCategory("Music").Volume);
		// From level 3, the first QualityFastest changes quality and raises the event. The second
		// finds it already at the fastest level and raises nothing, so the count is 1.
		QualitySettings.SetQualityLevel(3, false);
		settings.QualityFastest();
		settings.QualityFastest();
		Assert.Equal(1, qualityChanges);
		Assert.Equal(0, PlayerPrefs.GetInt("Quality"));
	}

	[Fact]
	public void PopupRequestShowsItsTextInTheScreensWindowAndClosesOnOk()
	{
		Start();
		Engine.BuildFromText(string.Join("\n",
			"Popups : PopupUIManager",
			"Popups/store_confirmation : Popup",
			"Popups/store_confirmation/Title : UILabel",
			"Popups/store_confirmation/Description : UILabel",
			"Popups/store_confirmation/Ok : UIButton",
			"Popups/store_confirmation.Popup.Title = @Popups/store_confirmation/Title",
			"Popups/store_confirmation.Popup.Description = @Popups/store_confirmation/Description",
			"Popups/store_confirmation.Popup.Ok = @Popups/store_confirmation/Ok",
			"Popups/store_confirmation.GameObject.active = false"));
		GameObject window = PopupUIManager.GlobalUIPopupManagers[0].GetPopupByName("store_confirmation");
		int oks = 0;
		Popup.PopupOkButtonPressed += delegate { oks++; };

		// The first request names another popup, which is held as the requested overlay; the
		// second fills this window with a title id and a long body.
		PopupManager.Instance.RequestPopup(new PopupManager.PopupInfo("elsewhere"));
		PopupManager.Instance.RequestPopup(new PopupManager.PopupInfo("store_confirmation", "best_time_id", "Bought! Your new skis wait at the lodge, waxed and ready.", string.Empty, 20, 30, false, false, false, -1f, -1f, string.Empty, "loc_id", PopupManager.ButtonsEnabled.CLOSE));
		Engine.Step(2);

		Assert.True(window.activeSelf);
		Assert.Equal("Best Time", window.transform.Find("Title").GetComponent<UILabel>().text);
		// The body is wrapped and split into pages, and this first page ends at "the". OK moves to
		// the next page, and only the press on the last page closes the window, so OK fires twice.
		Assert.Equal("Bought! Your new skis\nwait at the", window.transform.Find("Description").GetComponent<UILabel>().text);
		// Passing null asks about any overlay, and the first request is the one still held.
		Assert.True(PopupManager.Instance.WasOverlayRequested(null));
		Assert.Equal("elsewhere", PopupManager.Instance.GetRequestedOverlay(null).name);

		window.transform.Find("Ok").gameObject.SendMessage("OnClick");
		Engine.Frame();

		Assert.True(window.activeSelf);
		Assert.Equal("lodge, waxed\nand ready.", window.transform.Find("Description").GetComponent<UILabel>().text.Trim());
		window.transform.Find("Ok").gameObject.SendMessage("OnClick");
		Engine.Frame();

		Assert.Equal(2, oks);
		Assert.False(window.activeSelf);
		PopupManager.Instance.ClearAllRequests();
	}

	public class ExpireCounter : MonoBehaviour
	{
		public int expired;

		public void Expired()
		{
			expired++;
		}
	}

	[Fact]
	public void APopupReachingItsLifetimeExpiresOnceAndClosesThroughItsTransition()
	{
		Start();
		RulesSystemCallbacks.Init();
		Engine.BuildFromText(string.Join("\n",
			"Popups : PopupUIManager",
			"Popups/hint : Popup",
			"Popups/hint.Popup.transitionTime = 0.5",
			"Popups/hint.GameObject.active = false"));
		GameObject window = PopupUIManager.GlobalUIPopupManagers[0].GetPopupByName("hint");
		ExpireCounter counter = window.AddComponent<ExpireCounter>();
		// A rules popup with a one-second lifetime. Its rule sends Expired to the window when the
		// popup_life_expire event fires.
		Rules.Popup hint = new Rules.Popup { name = "hintSoon", popupType = "hint", lifetime = 1f };
		hint.rulesList.Add(new Rules.Rule { eventName = "popup_life_expire", affect = "SendMessage", message = "Expired" });

		PopupManager.Instance.RequestPopup(new PopupManager.PopupInfo(hint));
		Engine.Step(2);
		Assert.True(window.activeSelf);
		// The 120 frames run past the lifetime, so the window closes and the expire event has
		// fired exactly once.
		Engine.Step(120);

		Assert.False(window.activeSelf);
		Assert.Equal(1, counter.expired);
		// Clears any requests this test left queued.
		PopupManager.Instance.ClearAllRequests();
	}

	[Fact]
	public void APopupLeftUnshownOnItsScreenDoesNotShowOnTheNext()
	{
		GameStart.Boot("core-tests");
		// Unlocking the gear notification and running feedbackLate queues that popup on the
		// landing screen.
		Tutorial.TutorialManager.Instance.Unlock("NewGearNotification");
		Rules.RulesManager.Instance().GetByName<Rules.Popup>("feedbackLate", true).Execute();
		Engine.Step(2);
		Assert.True(PopupManager.Instance.WasOverlayRequested("feedbackLate"));

		GameStart.Enter("inventory_screen");

		// The inventory screen shows its own gear welcome and not the popup left on the landing
		// screen.
		Assert.Equal("WELCOME TO THE GEAR SHOP", GameStart.Text("UI/Popups/new_gear_message/Panel/Title"));

		Singleton<GameManager>.Instance.SavedData.LevelResults[1].ratingAchieved = 1;
		GameStart.Enter("boost_screen");
		// Buying without enough gold on the boost screen shows cost_fail, again with nothing
		// carried over.
		GameStart.Tap("UI/Selected/Buy");

		Assert.Equal("Not enough Gold", GameStart.Text("UI/Popups/cost_fail/Panel/Title"));
	}
}
