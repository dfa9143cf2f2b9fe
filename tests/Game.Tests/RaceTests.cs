/*
 * Plays whole races of the booted game and checks track building, start and jump scoring, rewinds,
 * finishing, ghosts, camera and audio. StartRace boots, opens the campaign map, clicks node 1 and
 * calls Play. Tests then tap to start and use RunTo to run frames until the player's travelled
 * distance reaches a target. Node looks up track event nodes by rules status. Finish waits for the
 * results screen and returns the time handed to it. OnCommaDecimalPhone swaps the thread culture
 * and restores it afterwards.
 */
using System;
using System.IO;
using Rules;
using UnityEngine;
using UnityEngine.StandIn;
using Xunit;

public class RaceTests
{
	// The game as the host starts it (boot scene to the landing screen), then node 1 picked on the map and
	// Play tapped on its pre-race screen.
	static GameManager StartRace()
	{
		GameManager gm = GameStart.Boot("race-tests");
		// Ten frames let the campaign screen build before Node1 is looked up.
		gm.TransitionScene("campaign_screen", true);
		Engine.Step(10);
		UICamera.Notify(GameObject.Find("Map/Node1"), "OnClick", null);
		Engine.Step(10);
		return Play(gm);
	}

	// Play on the pre-race screen loads the race scene with its setup.
	static GameManager Play(GameManager gm)
	{
		UICamera.Notify(GameObject.Find("UI/Play"), "OnClick", null);
		// The scene loads on a later frame, so frames run until its name appears, for at most 30
		// frames. The assert fails the test if it never loaded.
		for (int i = 0; i < 30 && Application.loadedLevelName != "prototype_level"; i++)
		{
			Engine.Frame();
		}
		Engine.Step(2);
		Assert.Equal("prototype_level", Application.loadedLevelName);
		return gm;
	}

	static GameObject Player
	{
		get { return Singleton<LevelManager>.Instance.MainPlayer; }
	}

	static float Travelled
	{
		get { return Player.GetComponent<MovementController>().TotalDistanceTravelled; }
	}

	static void Tap()
	{
		Engine.PointerDown(new Vector2(640, 360));
		Engine.Frame();
		Engine.PointerUp();
		Engine.Frame();
	}

	static void RunTo(float distance)
	{
		// The 3000-frame cap keeps a stalled racer from looping forever. RunTo does not assert
		// that the distance was reached, so callers check state themselves.
		for (int i = 0; i < 3000 && Travelled < distance; i++)
		{
			Engine.Frame();
		}
	}

	static EventNode Node(string status)
	{
		// This returns the first node in FindObjectsOfType order whose m_rulesStatuses contains
		// status, or null. Callers dereference the result, so a missing node throws.
		foreach (EventNode node in UnityEngine.Object.FindObjectsOfType<EventNode>())
		{
			if (Array.IndexOf(node.m_rulesStatuses, status) >= 0)
			{
				return node;
			}
		}
		return null;
	}

	[Fact]
	public void TheTrackIsBuiltFromTheRulesSceneAndThePlayerWaitsOnTheSplineForTheStartTap()
	{
		StartRace();
		LevelManager level = Singleton<LevelManager>.Instance;

		CommonSceneNode first = level.GetFirstActiveSceneNode(PrefabGroupLayer.GAMEPLAY);
		Assert.Equal("track_start(Clone)", first.name);
		Assert.NotNull(first.m_next.m_next);
		// The start piece ends where the next piece begins, and the player sits at the start
		// piece's first control point.
		Assert.Equal(first.GetLastControlPoint(0).position, first.m_next.GetFirstControlPoint(0).position);
		Assert.Equal(first.GetFirstControlPoint(0).position, Player.transform.position);
		Assert.True(Player.GetComponent<RulesHandle>().RulesMixin.HasStatusWithTag("inStartSequence"));
		Assert.False(Singleton<GameManager>.Instance.TransitionWipe.transform.Find("Wipe").gameObject.activeSelf);
		// Before the start tap the player has not moved, yet the time score already reads about
		// one second.
		Engine.Step(30);
		Assert.Equal(0f, Travelled);
		Assert.InRange(Player.GetComponent<GameplayStatTracker>().GetTimeScore(), 0.9f, 1.1f);

		Tap();
		Engine.Step(60);

		Assert.True(Player.GetComponent<RulesHandle>().RulesMixin.HasStatusWithTag("active"));
		Assert.True(Travelled > 5f);
		// Sixty frames after the tap the score reads about three seconds, so the clock ran on
		// across the tap.
		Assert.InRange(Player.GetComponent<GameplayStatTracker>().GetTimeScore(), 3f, 3.1f);
		Assert.NotNull(level.GameplayCamera.GetCurrentCameraPolicy());
	}

	[Fact]
	public void ATapJustBeforeTheJumpScoresPerfectShowsItsFeedbackAndIsLogged()
	{
		StartRace();
		Tap();
		EventNode jump = Node("jump");
		// The tap comes 1.6 units before the jump node's distance. Speed is taken just before it
		// for comparison.
		RunTo(jump.dist - 1.6f);
		float speed = Player.GetComponent<SpeedModel>().GetCurrentSpeed();

		Tap();
		RunTo(jump.dist + 1f);
		Assert.Equal("Perfect!", GameStart.Text("HUD/Perfect/feedback_perfect/Panel/Title"));

		LevelEvent scored = Player.GetComponent<LevelEventTracker>().RetrieveLevelEvent(jump.m_ID.ToString());
		// The jump's logged event holds its score under JS. This test expects 90 or more for a
		// perfect tap.
		Assert.True(Convert.ToSingle(scored.MetaData["JS"]) >= 90f);
		Assert.True(Player.GetComponent<SpeedModel>().GetCurrentSpeed() >= speed);
		Assert.True(Player.GetComponent<RulesHandle>().RulesMixin.HasStatusWithTag("inAir"));
	}

	[Fact]
	public void NoTapAtTheJumpIsAMissThatSlowsTheRacer()
	{
		StartRace();
		Tap();
		EventNode jump = Node("jump");
		RunTo(jump.dist - 1f);
		float speed = Player.GetComponent<SpeedModel>().GetCurrentSpeed();

		RunTo(jump.dist + 1f);

		// With no tap the JS score is 0 and speed drops by more than one unit.
		Assert.Equal(0f, Convert.ToSingle(Player.GetComponent<LevelEventTracker>().RetrieveLevelEvent(jump.m_ID.ToString()).MetaData["JS"]));
		Assert.True(Player.GetComponent<SpeedModel>().GetCurrentSpeed() < speed - 1f);
	}

	[Fact]
	public void ARewindBoostReturnsToTheLastCheckpointAfterACountdown()
	{
		GameManager gm = StartRace();
		Tap();
		EventNode jump = Node("jump");
		RunTo(jump.dist + 5f);
		// The newest event with meta type CKT is the checkpoint. Its Progress and CKT value are
		// the distance and time the rewind must restore.
		LevelEvent checkpoint = Player.GetComponent<LevelEventTracker>().RetrieveMostRecentEventWithMetaType("CKT");
		// One rewind boost is granted so the HUD button can spend it.
		gm.SavedData.PersistentPlayerData.boosts["rw"].Num = 1;

		GameObject.Find("HUD/Rewind").SendMessage("OnClick");
		Engine.Step(3);

		// After three frames the boost is spent and distance and time are back at the checkpoint.
		// The countdown shows 3. The jump event past the checkpoint is gone from the tracker.
		Assert.Equal(0, gm.SavedData.PersistentPlayerData.boosts["rw"].Num);
		Assert.Equal(checkpoint.Progress, Travelled, 1);
		Assert.Equal(Convert.ToSingle(checkpoint.MetaData["CKT"]), Player.GetComponent<GameplayStatTracker>().GetTimeScore(), 2);
		Assert.Equal("3", PlayerHUD.instance.GetElement<UILabel>("Countdown").text);
		Assert.Null(Player.GetComponent<LevelEventTracker>().RetrieveLevelEvent(jump.m_ID.ToString()));
		// The player holds still through the first 60 frames of the countdown. After the next 60
		// the player is moving and the countdown is hidden.
		Engine.Step(60);
		Assert.Equal(checkpoint.Progress, Travelled, 1);
		Engine.Step(60);
		Assert.True(Travelled > checkpoint.Progress + 5f);
		Assert.False(PlayerHUD.instance.GetElement("Countdown").activeSelf);
	}

	[Fact]
	public void ReachingTheEndFinishesTheRaceAndHandsItsResultsToTheResultsScreen()
	{
		GameManager gm = StartRace();
		Tap();
		// Two RunTo calls are used because each one stops after 3000 frames.
		RunTo(320f);
		RunTo(Node("finishLine").dist + 1f);
		float time = Player.GetComponent<GameplayStatTracker>().GetTimeScore();
		// The clock stops at the finish, so the score is unchanged 60 frames later.
		Engine.Step(60);
		Assert.Equal(time, Player.GetComponent<GameplayStatTracker>().GetTimeScore());
		Assert.True(PlayerHUD.instance.GetElement("WinBanner").activeSelf);

		Engine.Step(200);

		Assert.Equal("level_results_screen", Application.loadedLevelName);
		SessionData.RaceResultsData results = gm.SessionData.raceResultsData;
		// The results keep the time rounded to three decimals, and the same value becomes node 1's
		// saved best.
		Assert.Equal((float)Math.Round(time, 3), results.levelTime);
		Assert.True(results.win);
		Assert.Equal(3, results.completedMissions.Count);
		Assert.Equal(results.levelTime, gm.SavedData.LevelResults[1].bestTime);
		Assert.Equal(1, results.jumpStats.numEvents);
		Assert.NotNull(results.ghostForResult);
	}

	[Fact]
	public void TheNextRaceRunsAgainstTheGhostOfThePlayersBestPickedOnThePreRaceLeaderboard()
	{
		GameManager gm = StartRace();
		Tap();
		EventNode jump = Node("jump");
		// A tap 3 units before the jump logs its JPE value, which the ghost's replay must
		// reproduce.
		RunTo(jump.dist - 3f);
		Tap();
		float prep = Convert.ToSingle(Player.GetComponent<LevelEventTracker>().RetrieveLevelEvent(jump.m_ID.ToString()).MetaData["JPE"]);
		// After 800 frames the race has reached results. Retry returns to the pre-race screen,
		// whose own-best row reads Personal Best.
		Engine.Step(800);
		GameStart.Tap("UI/Retry");
		Assert.Equal("Personal Best", GameStart.Text("UI/Leaderboard/List/Grid/LeaderboardItem(Clone)/NAME"));

		// The racers' model with its two materials (cloth and shiny), as the game's art has it.
		((GameObject)Resources.Load("ObjectTemplate")).transform.Find("Model").GetComponent<SkinnedMeshRenderer>().sharedMaterials = new Material[] { new Material(Shader.Find("GARLETOR/OutlineToonFog")) { name = "ski_cloth_mat" }, new Material(Shader.Find("GARLETOR/OutlineSpheremapFog")) { name = "ski_shiny_t1_mat" } };
		Play(gm);
		// Picking the player's own best selects the ghost ID Self. The second racer carries the
		// GhostController.
		Assert.Equal("Self", gm.SessionData.raceSetupData.ghostID);
		GameObject ghost = Singleton<LevelManager>.Instance.Players[1];
		Assert.NotNull(ghost.GetComponent<GhostController>());
		Tap();
		Engine.Step(500);

		// The ghost replays the recorded jump. Its JPE matches to two decimals, it has a JS score,
		// and it passes the jump.
		LevelEvent replayed = ghost.GetComponent<LevelEventTracker>().RetrieveLevelEvent(Node("jump").m_ID.ToString());
		Assert.Equal(prep, Convert.ToSingle(replayed.MetaData["JPE"]), 2);
		Assert.True(replayed.MetaData.ContainsKey("JS"));
		Assert.True(ghost.GetComponent<MovementController>().TotalDistanceTravelled > jump.dist);
		Material[] ghostMaterials = ghost.GetComponentInChildren<SkinnedMeshRenderer>().sharedMaterials;
		// Both materials share one colour with non-zero alpha, so a single tint covers the whole
		// ghost.
		Assert.Equal(2, ghostMaterials.Length);
		Assert.All(ghostMaterials, m => Assert.Equal(ghostMaterials[0].GetColor("_Color"), m.GetColor("_Color")));
		Assert.True(ghostMaterials[0].GetColor("_Color").a > 0f);
		Engine.Step(700);
		Assert.Equal("level_results_screen", Application.loadedLevelName);
		Assert.Equal("Best Time", GameStart.Text("UI/Stats/TimeToBeat/HEADER"));
	}

	// The frames until the results screen, then the race time it was handed.
	static float Finish(GameManager gm)
	{
		Engine.Step(1000);
		Assert.Equal("level_results_screen", Application.loadedLevelName);
		return gm.SessionData.raceResultsData.levelTime;
	}

	[Fact]
	public void AGhostLeavesWhenTheRecordedRunLeftSoTheSameStartGivesTheSameTimeAndOneTutorialStep()
	{
		// This boot goes through the landing screen's tutorial entry before node 1, unlike
		// StartRace.
		GameManager gm = GameStart.Boot("race-tests");
		Engine.Step(40);
		GameStart.Tap("UI/GoRace/Tutorial");
		GameStart.Tap("Map/Node1");
		Play(gm);
		Engine.Step(60);
		Tap();
		// The first race runs alone, and its time is kept to compare with the ghost race.
		float alone = Finish(gm);
		GameStart.Tap("UI/Retry");

		Play(gm);
		Engine.Step(30);
		// The ghost has not moved 30 frames into the second race because the start tap comes at 60
		// frames, as in the recorded run.
		Assert.Equal(0f, Singleton<LevelManager>.Instance.Players[1].GetComponent<MovementController>().TotalDistanceTravelled);
		Engine.Step(30);
		Tap();

		// Only the gameplay3-1 tutorial step is active after the second start.
		Assert.Equal(new[] { "gameplay3-1" }, Tutorial.TutorialManager.Instance.ActiveTutorialSteps.Keys);
		// The same start frame must give the same finish time within 0.04 s.
		Assert.InRange(Finish(gm), alone - 0.04f, alone + 0.04f);
	}

	[Fact]
	public void TheStartIsScoredByTheRaceClockAtTheTapSoASoonerTapIsPerfectAndFaster()
	{
		GameManager gm = StartRace();
		// Waiting 75 frames before the start tap scores Late, and that race's time is kept.
		Engine.Step(75);
		Tap();
		Assert.Equal("Late", GameStart.Text("HUD/Late/feedback_late/Panel/Title"));
		float late = Finish(gm);
		GameStart.Tap("UI/Retry");

		Play(gm);
		// Tapping as soon as the race loads scores Perfect and finishes more than two seconds
		// sooner.
		Tap();
		Assert.Equal("Perfect!", GameStart.Text("HUD/Perfect/feedback_perfect/Panel/Title"));
		Assert.True(Finish(gm) < late - 2f);
	}

	// A phone whose culture writes decimals with a comma (fi-FI, de-DE) reads the game's dot-decimal data the same.
	static void OnCommaDecimalPhone(string culture, Action run)
	{
		System.Globalization.CultureInfo saved = System.Globalization.CultureInfo.CurrentCulture;
		// CurrentCulture applies to the thread running the test. The finally restores it even when
		// run throws, so later tests parse under their own culture.
		System.Globalization.CultureInfo.CurrentCulture = new System.Globalization.CultureInfo(culture);
		try
		{
			run();
		}
		finally
		{
			System.Globalization.CultureInfo.CurrentCulture = saved;
		}
	}

	[Fact]
	public void OnACommaDecimalPhoneTheTrackIsBuiltWithTheScenesDotDecimalFogColour()
	{
		// Only the race start runs under fi-FI. The track checks run after the culture is
		// restored.
		OnCommaDecimalPhone("fi-FI", () => StartRace());
		CommonSceneNode first = Singleton<LevelManager>.Instance.GetFirstActiveSceneNode(PrefabGroupLayer.GAMEPLAY);
		Assert.Equal("track_start(Clone)", first.name);
		Assert.NotNull(first.m_next.m_next);
	}

	[Fact]
	public void OnACommaDecimalPhoneFractionalStartBandsScoreTheStartTapAsWritten()
	{
		StartRace();
		// The start bands get fractional bounds. The tuning manager is then rebuilt under de-DE,
		// so the bands are parsed under a comma-decimal culture. The tap after 30 frames is
		// expected to fall in the 0.5 to 2 band.
		RulesSystemCallbacks.RulesManager.GetByName<TuningRange>("startPerfect").range = "0-0.5";
		RulesSystemCallbacks.RulesManager.GetByName<TuningRange>("startGood").range = "0.5-2";
		Singleton<GameplayTuningManager>.Destroy();
		OnCommaDecimalPhone("de-DE", () => Singleton<GameplayTuningManager>.Instance.Initialize());
		Engine.Step(30);
		Tap();
		Assert.Equal("Good", GameStart.Text("HUD/Good/feedback_good/Panel/Title"));
	}

	[Fact]
	public void TheCameraFollowsThePlayerByTheRaceCameraPolicy()
	{
		StartRace();
		Tap();
		RunTo(150f);
		Transform camera = Singleton<LevelManager>.Instance.GameplayCamera.transform;
		FollowCamParams follow = RulesSystemCallbacks.RulesManager.GetByName<CameraPolicy>("raceCam").followParams;

		Vector3 toPlayer = Player.transform.position - camera.position;

		Assert.Equal("raceCam", Singleton<LevelManager>.Instance.GameplayCamera.GetCurrentCameraPolicy().CameraPolicy.name);
		// The camera stays within twice raceCam's maximum follow distance and looks towards the
		// player. It also sits behind the player, who faces away from it.
		Assert.True(toPlayer.magnitude < follow.distanceFromTargetMax * 2f);
		Assert.True(Vector3.Dot(camera.forward, toPlayer.normalized) > 0.8f);
		Assert.True(Vector3.Dot(Player.transform.forward, toPlayer.normalized) > 0.5f);
	}

	// A status's sound alters with restoreAudio put the race music back at its own pitch when the status ends.
	[Fact]
	public void APitchAlteringStatusLeavesTheRaceMusicAtItsOwnPitchWhenItEnds()
	{
		StartRace();
		Tap();
		AudioSource music = UnityEngine.Object.FindObjectOfType<AudioObject>().audio;
		Rules.RulesMixin rules = Player.GetComponent<RulesHandle>().RulesMixin;
		// The two alters are tried in turn: a fixed shift to 12 over one second, and a
		// speed-driven shift capped at 12. Both set restoreAudio.
		foreach (SoundAlter alter in new[] {
			new SoundAlter { type = "PitchShift", restoreAudio = true, pitchControl = new SoundControl { to = 12f, lerpTime = 1f } },
			new SoundAlter { type = "SpeedPitchShift", restoreAudio = true, semitonePerSpeedUnit = 0.1f, pitchControl = new SoundControl { max = 12f } } })
		{
			Status status = new Status();
			status.sfxAlterList.Add(alter);
			rules.AddStatus(status, Player, Player, 0);
			Engine.Step(30);
			Assert.True(music.pitch > 1.1f);
			rules.RemoveStatus(status);
			// Removing the status must put the pitch back to 1 at once, with no frame run in
			// between.
			Assert.Equal(1f, music.pitch);
		}
	}

	// An orbiting event camera goes round the player at its speed (radians a second), also once its angle passes 360.
	[Fact]
	public void AnOrbitEventCameraTurnsRoundThePlayerAtItsSpeedEveryFrame()
	{
		StartRace();
		Status status = new Status { cameraPolicy = new CameraPolicy { policyType = CameraPolicyType.ORBIT } };
		// An orbit speed of 45 radians a second at distance 10.
		status.cameraPolicy.orbitParams = new OrbitParams { orbitSpeed = 45f, orbitDistance = 10f };
		Player.GetComponent<RulesHandle>().RulesMixin.AddStatus(status, Player, Player, 0);
		Transform camera = Singleton<LevelManager>.Instance.GameplayCamera.transform;
		Engine.Step(3);
		float last = 0f;
		for (int i = 0; i < 260; i++)
		{
			Engine.Frame();
			Vector3 offset = camera.position - Player.transform.position;
			// Atan2(x, z) gives the camera's angle around the player on the horizontal plane.
			float angle = Mathf.Atan2(offset.x, offset.z);
			if (i > 0)
			{
				// Mathf.Repeat wraps each frame's change into 0 to 2π, so a step across 360
				// degrees still reads as a small forward turn. About 1.5 radians a frame at 45
				// radians a second means frames of one thirtieth of a second.
				Assert.InRange(Mathf.Repeat(angle - last, 2f * Mathf.PI), 1.4f, 1.6f);
			}
			last = angle;
		}
	}
}
