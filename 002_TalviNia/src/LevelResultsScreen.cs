/*
 * Builds the post-race results screen from the session's race results. Start saves new best
 * results and the player rating, then records the currency totals. PopulateWithGameData grants
 * medal, bonus, perfect and Ullr rewards at once, but only queues the steps that reveal them on a
 * UIAnimationSequencer added at runtime: showing objects, setting sprites, updating labels and
 * firing rules events. The player bar then gets before and after totals. Medal sprites, mission
 * details and the medal loop share the three-name medal map, indexed by mission position. The
 * cached campaign level, raised on a new bronze, goes to the inventory screen on transition.
 */
using UnityEngine;
using Rules;
using TalviNia;
using Utilities;

using Tutorial;


/// <summary>
/// Uses m_gameManager, m_rulesHandle, FireScreenEvent and TransitionScreen from its ScreenContext
/// base.
/// </summary>
public class LevelResultsScreen : ScreenContext
{
	// -----------------------------------------------
	// MEMBER VARIABLES
	// -----------------------------------------------
	[Header("Labels")]
	public UILabel						m_trackPassStatusLabel;						/// Congratulations label.

	[Header("Leaderboard")]
	public LeaderboardManager			m_leaderboardManager;						/// Reference to the leaderboard manager for this board.	

	[Header("Top Bar Containers")]
	public ModuleContext				m_medalContainer;							/// Medals module.
	public ModuleContext				m_perfectContainer;							/// Perfect module.
	/// <summary>
	/// Shows the Ullr reward amount, and is filled only when the PerfectRace unlock is active.
	/// </summary>
	public ModuleContext				m_perfectRaceContainer;						/// Perfect module.
	public ModuleContext				m_prizeContainer;							/// Prize module.
	public ModuleContext				m_timeContainer;							/// Time module.
	/// <summary>
	/// Shows the selected medal's time, the ghost target time or the stored best time, depending on
	/// which branch PopulateWithGameData takes.
	/// </summary>
	public ModuleContext				m_timeToBeatContainer;						/// Time module.
	public ModuleContext				m_leaderboardModule;						/// Leaderboard Module.
	public ResultsBannerModule			m_bannerModule;								/// Banner module.

	[Header("Callouts")]
	public GameObject					m_newBestTimeCallout;						/// The prefab for the new best time callout.

	[Header("UI Transition錨點")]
	public GameObject					m_leaderboardContainer;						/// The leaderboard container root.
	public GameObject					m_contentContainer;							/// The transitioning portion of the content.
	public GameObject					m_statsContainer;							/// The transitioning stats portion of the screen.
	/// <summary>
	/// Only the world x of this point is used, so both containers keep their own y and z when
	/// sliding.
	/// </summary>
	public Transform					m_centerPoint;								/// The center for the stage.

	[Header("Layout")]
	public float						m_medalDelay					= 1.0f;		/// The delay before the medal sequence starts.

	// New Animations
	private UIAnimationSequencer		m_animationSequencer;
	/// <summary>
	/// Index 0, 1 and 2 match race IDs 0 to 2 and positions in the node's mission list. The names
	/// double as sprite states, and in lower case as loc key prefixes such as "gold_time_id".
	/// </summary>
	private string[]					m_medalToMissionMap				= new [] {"BRONZE", "SILVER", "GOLD"};

	// Cache
	private int							m_potentialCampaignLevel;
	/// <summary>
	/// Captured before any leaderboard tween runs, so CloseLeaderboard can send the containers back
	/// to where the layout placed them.
	/// </summary>
	private Vector3						m_leaderboardContainer_StartPos;
	private Vector3						m_statsContainer_StartPos;
	
	
	// -----------------------------------------------
	// UTILITIES
	// -----------------------------------------------
	public override void Start()
	{
		base.Start();

		// Setup
		m_potentialCampaignLevel = m_gameManager.SavedData.CampaignData.myCampaignProgress;

		// Save game data
		SessionData.RaceResultsData data = m_gameManager.SessionData.raceResultsData;
		// Nothing is saved for an errored result. Level results are saved only on a new best time
		// or skill, while the rating is saved on every non-error result.
		if(!data.error)
		{
			if(data.setBestTime || data.setBestSkill)
			{
				m_gameManager.SavedData.SaveLevelResults(m_gameManager.SessionData.currentNode.id, m_gameManager.SessionData.raceResultsData.ghostForResult, false);
			}

			m_gameManager.SavedData.SavePlayerRating();
		}
		
		// Setup module
		var playerBarModule = ModuleContext.GetModule<PlayerBarModule>("PlayerBar");
		// The player bar is filled from current data before any rewards below change the totals.
		playerBarModule.AutoPopulate();

		// Cache information before changes.
		int previousLootTotal		= m_gameManager.SavedData.PersistentPlayerData.loot;
		// Both totals are read before PopulateWithGameData grants currency through GiveCurrency,
		// so the counters can animate from old to new. The sequencer is added next, before that
		// call, because all of its steps are queued on it there.
		int previousPremiumTotal	= m_gameManager.SavedData.PersistentPlayerData.premiumCurrency;

		// Animation
		m_animationSequencer = this.gameObject.AddComponent<UIAnimationSequencer>();

		// Automatically play
		PopulateWithGameData();

		// Update values
		playerBarModule.SetLootCount(previousLootTotal, m_gameManager.SavedData.PersistentPlayerData.loot);
		// The handler registered next is called for each leaderboard row, and sets that row's
		// medal sprite.
		playerBarModule.SetPremiumCount(previousPremiumTotal, m_gameManager.SavedData.PersistentPlayerData.premiumCurrency);

		// Register delegates
		m_leaderboardManager.LeaderboardItemSetup += LeaderBoardItemSetup;
	}

	/// <summary>
	/// Appends headerText to the existing header rather than replacing it, so a second call repeats
	/// it. The value and the icon state are replaced. A null or empty argument leaves that part
	/// untouched.
	/// </summary>
	private void SetupStatsContainer(ModuleContext module, string headerText, string value, string iconState)
	{
		if(!string.IsNullOrEmpty(headerText))
		{
			module.GetElement<UILabel>("HEADER").text += headerText;
		}

		if(!string.IsNullOrEmpty(value))
		{
			module.GetElement<UILabel>("VALUE").text = value;
		}

		if(!string.IsNullOrEmpty(iconState))
		{
			module.GetComponent<SpriteController>().SetSprite(iconState);
		}
	}
	
	// -----------------------------------------------
	// UI
	// -----------------------------------------------
	private void PopulateWithGameData()
	{
		// Get data.
		SessionData.RaceResultsData raceResultsData = m_gameManager.SessionData.raceResultsData;
		
		// Get details.
		Scene raceSceneData		= RulesManager.Instance().GetByName<Scene>(m_gameManager.SessionData.currentNode.missionList[0].content, true);
		// Without both a current campaign and a current mission, index 0 is used, so stats then
		// comes from the first saved level entry.
		int nodeIndex			= (m_gameManager.SessionData.currentCampaign != null && m_gameManager.SessionData.currentMission != null) ? m_gameManager.SessionData.currentNode.id : 0;
		// stats.ratingAchieved decides which old medals show as OBTAINED, and stats.perfectUllr
		// decides whether the Ullr reward can still be earned.
		LevelResultsStats stats	= Singleton<GameManager>.Instance.SavedData.LevelResults[nodeIndex];

		// Perfect status.
		bool perfect_run			= raceResultsData.levelSkillAverage				== 100;

		// Medal status.
		bool has_bronze_medal		= raceResultsData.completedRaceIDs.Contains(0);
		// Race IDs 0, 1 and 2 line up with BRONZE, SILVER and GOLD in m_medalToMissionMap.
		bool has_silver_medal		= raceResultsData.completedRaceIDs.Contains(1);
		bool has_gold_medal			= raceResultsData.completedRaceIDs.Contains(2);

		// Ghost status.
		bool has_ghost_now			= raceResultsData.defeatedGhost;
		// True when any race was newly completed this run. defeated_ghost fires only when this and
		// defeatedGhost both hold.
		bool has_ghost_before		= raceResultsData.newCompletedRaceIDs.Count > 0;

		// Fire events based on medal status.
		if(has_gold_medal && raceResultsData.newCompletedRaceIDs.Contains(2))
		{
			// Each medal event fires only for a medal newly completed in this run, in the order
			// gold, silver, bronze.
			FireScreenEvent("win_gold");
		}
		if(has_silver_medal && raceResultsData.newCompletedRaceIDs.Contains(1))
		{
			FireScreenEvent("win_silver");
		}
		if(has_bronze_medal && raceResultsData.newCompletedRaceIDs.Contains(0))
		{
			FireScreenEvent("win_bronze");
		}
		if(perfect_run)
		{
			FireScreenEvent("perfect_run");
			// Once the Gold unlock is active, a perfect run also fires this second event.
			if(Singleton<TutorialManager>.Instance.IsUnlocked(UnlockType.Gold.ToString()))
			{
				FireScreenEvent("perfect_run_post_gold");
			}
		}
		if(has_ghost_now)
		{
			if(has_ghost_before)
			{
				FireScreenEvent("defeated_ghost");
			}
		}
		/// Update UGC
		if(m_gameManager.SessionData.raceResultsData.win)
		{
			// On a win, calls a Java method on the current Android activity through UnityPlayer,
			// passing the node's loc name id. The using block disposes the class wrapper.
			using(AndroidJavaClass jc = new AndroidJavaClass("com.unity3d.player.UnityPlayer")) 
			{
				AndroidJavaObject jo = jc.GetStatic<AndroidJavaObject>("currentActivity"); 
				jo.Call("UGCOnEventPass_chapeter", Singleton<GameManager>.Instance.SessionData.currentNode.locName.id);
			}
			// The audio controller's object is passed, so the win or lose event is raised with it
			// as the source.
			FireScreenEvent("on_win", AudioController.Instance.gameObject);
		}
		else
		{
			FireScreenEvent("on_lose", AudioController.Instance.gameObject);
		}

		// Medal button animation
		MedalButtonReleased();

		// Start
		m_animationSequencer.AddStep(null, null, null, 1.0f);

		// Handle the TPE labels.
		string	time_text		= string.Empty;
		int		hours			= 0;
		int		minutes			= 0;
		int		seconds			= 0;
		int		milliseconds	= 0;
		float	time			= raceResultsData.levelTime;
		// Only time_text is used afterwards; the split hour, minute, second and millisecond values
		// are discarded.
		TimeHelper.GetTimeFormat(time, out hours, out minutes, out seconds, out milliseconds, out time_text, new System.Text.StringBuilder(12));
		// Hidden now so that the queued SetActive step reveals it in sequence.
		m_timeContainer.gameObject.SetActive(false);
		m_timeContainer.GetElement<UILabel>("VALUE").text	= time_text;
		// Each panel follows the same pattern: a SetActive step, a named sequence event, then
		// "invoke", both fired on the target's rules list through FireRulesEvent.
		m_animationSequencer.AddStep(UIAnimationSequencer.StepTypes.SetActive,	true,						m_timeContainer.gameObject,	0.5f);
		m_animationSequencer.AddStep(FireRulesEvent,							"time_sequence",			m_timeContainer.gameObject);
		m_animationSequencer.AddStep(FireRulesEvent,							"invoke",					m_timeContainer.gameObject);
		// A tie with the best time does not count. These callout events are queued again after the
		// time-to-beat panel.
		if(raceResultsData.levelTime < raceResultsData.levelBestTime)
		{
			m_animationSequencer.AddStep(UIAnimationSequencer.StepTypes.SetActive,	true,						m_newBestTimeCallout,	0.5f);
			m_animationSequencer.AddStep(FireRulesEvent,							"new_best_time_sequence",	m_newBestTimeCallout.gameObject);
			m_animationSequencer.AddStep(FireRulesEvent,							"invoke",					m_newBestTimeCallout.gameObject);
		}

		// Handle prizes.
		KeyValueData reward_sum			= new KeyValueData("reward", "types");
		UILabel reward_label			= m_prizeContainer.GetElement<UILabel>("VALUE");
		// Starts at "0"; each UpdateLabel step raises it to the running total of one currency
		// type.
		reward_label.text				= "0";
		int reward_ticket_accumulator	= 0;
		int reward_creds_accumulator	= 0;
		int reward_gems_accumulator		= 0;
		// Holds each lookup so that the test and the conversion share one expression; a missing or
		// empty reward counts as 0.
		string reward_value				= null;

		// Handle medals.
		bool first_failure				= true;
		// Stays -1 when no mission's details should be shown. Otherwise it holds the highest newly
		// earned medal or, if nothing was newly completed, the first medal not yet earned.
		// Example: with ratingAchieved 1 and nothing new, bronze is OBTAINED, silver becomes the
		// target, and gold is only greyed out.
		int medal_completion_index		= -1;
		for(int medal_index = 0; medal_index < m_medalToMissionMap.Length; medal_index++)
		{
			// Default
			SpriteController medal = m_medalContainer.GetSpriteController(m_medalToMissionMap[medal_index]);
			// Every medal starts hidden and is revealed by its queued SetActive step.
			medal.gameObject.SetActive(false);
			
			// Animate each medal to appear if it's new.
			if(raceResultsData.newCompletedRaceIDs.Contains(medal_index))
			{
				// Get the completed mission in question.
				int index			= raceResultsData.newCompletedRaceIDs.IndexOf(medal_index);
				// newCompletedRaceIDs and newCompletedMissions are filled together, so the index
				// picks the same mission.
				Mission mission		= raceResultsData.newCompletedMissions[index];
				// A newly earned medal is revealed, switched to ACTIVE, then gets its
				// medal_sequence and invoke events.
				m_animationSequencer.AddStep(UIAnimationSequencer.StepTypes.SetActive,	true,				medal.gameObject);
				m_animationSequencer.AddStep(SetSpriteController,						"ACTIVE",			medal.gameObject, 0.5f);
				m_animationSequencer.AddStep(FireRulesEvent,							"medal_sequence",	medal.gameObject);
				m_animationSequencer.AddStep(FireRulesEvent,							"invoke",			medal.gameObject);
				
				// Update the sum.
				int reward_ticket			= !string.IsNullOrEmpty(reward_value = mission.rewards.GetMaybe("Ticket"))				? System.Convert.ToInt32(reward_value) : 0;
				int reward_creds			= !string.IsNullOrEmpty(reward_value = mission.rewards.GetMaybe("Currency"))			? System.Convert.ToInt32(reward_value) : 0;
				int reward_gems				= !string.IsNullOrEmpty(reward_value = mission.rewards.GetMaybe("PremiumCurrency"))		? System.Convert.ToInt32(reward_value) : 0;
				reward_ticket_accumulator	+= reward_ticket;
				reward_creds_accumulator	+= reward_creds;
				reward_gems_accumulator		+= reward_gems;
				if(reward_ticket > 0)
				{
					m_animationSequencer.AddStep(SetSpriteController,				"Ticket",				m_prizeContainer.gameObject);
					m_animationSequencer.AddStep(UIAnimationSequencer.StepTypes.UpdateLabel,			reward_ticket_accumulator.ToString(),	reward_label.gameObject);
				}
				else if(reward_creds > 0)
				{
					m_animationSequencer.AddStep(SetSpriteController,				"Currency",				m_prizeContainer.gameObject);
					m_animationSequencer.AddStep(UIAnimationSequencer.StepTypes.UpdateLabel,			reward_creds_accumulator.ToString(),	reward_label.gameObject);
				}
				else if(reward_gems > 0)
				{
					m_animationSequencer.AddStep(SetSpriteController,				"PremiumCurrency",		m_prizeContainer.gameObject);
					m_animationSequencer.AddStep(UIAnimationSequencer.StepTypes.UpdateLabel,			reward_gems_accumulator.ToString(),		reward_label.gameObject);
				}

				// Update medal completion index
				medal_completion_index = medal_index;
			}
			// If not new, but already achieved.
			else if(stats.ratingAchieved > medal_index)
			{
				// ratingAchieved above the index means the medal was already held. For example,
				// rating 2 covers bronze and silver. The OBTAINED sprite is set now, not as a
				// queued step.
				m_animationSequencer.AddStep(UIAnimationSequencer.StepTypes.SetActive,	true,				medal.gameObject, 1.0f);
				m_animationSequencer.AddStep(FireRulesEvent,							"medal_sequence",	medal.gameObject);
				medal.SetSprite("OBTAINED");
			}
			// Otherwise just show greyed-out version of medal.
			else
			{
				// Setup
				m_animationSequencer.AddStep(UIAnimationSequencer.StepTypes.SetActive,	true,				medal.gameObject, 1.0f);
				m_animationSequencer.AddStep(FireRulesEvent,							"medal_sequence",	medal.gameObject);
				// Set immediately, so the medal already shows DEACTIVE when its queued SetActive
				// step reveals it.
				medal.SetSprite("DEACTIVE");

				// Log the first failed attempt
				if(first_failure)
				{
					// Only when no missions were newly completed does the first missing medal
					// become the detail target. The flag ensures that later missing medals cannot
					// take over.
					if(raceResultsData.newCompletedMissions.Count == 0)
					{
						medal_completion_index = medal_index;
					}
					first_failure = false;
				}
			}
		}

		// Do bonus race if player deserves it.
		if(stats.ratingAchieved >= 3 && has_ghost_now && raceResultsData.bonusMission != null)
		{
			// Determine rewards based on rules.
			Mission mission				= raceResultsData.bonusMission;
			// The bonus race pays only with all three medals held (rating 3 or more), the ghost
			// defeated and a bonus mission present. The same first-positive-type rule picks the
			// icon.
			int reward_ticket			= !string.IsNullOrEmpty(reward_value = mission.rewards.GetMaybe("Ticket"))				? System.Convert.ToInt32(reward_value) : 0;
			int reward_creds			= !string.IsNullOrEmpty(reward_value = mission.rewards.GetMaybe("Currency"))			? System.Convert.ToInt32(reward_value) : 0;
			int reward_gems				= !string.IsNullOrEmpty(reward_value = mission.rewards.GetMaybe("PremiumCurrency"))		? System.Convert.ToInt32(reward_value) : 0;
			reward_ticket_accumulator	+= reward_ticket;
			reward_creds_accumulator	+= reward_creds;
			reward_gems_accumulator		+= reward_gems;
			if(reward_ticket > 0)
			{
				m_animationSequencer.AddStep(SetSpriteController,				"Ticket",				m_prizeContainer.gameObject);
				m_animationSequencer.AddStep(UIAnimationSequencer.StepTypes.UpdateLabel,			reward_ticket_accumulator.ToString(),	reward_label.gameObject);
			}
			else if(reward_creds > 0)
			{
				m_animationSequencer.AddStep(SetSpriteController,				"Currency",				m_prizeContainer.gameObject);
				m_animationSequencer.AddStep(UIAnimationSequencer.StepTypes.UpdateLabel,			reward_creds_accumulator.ToString(),	reward_label.gameObject);
			}
			else if(reward_gems > 0)
			{
				m_animationSequencer.AddStep(SetSpriteController,				"PremiumCurrency",		m_prizeContainer.gameObject);
				m_animationSequencer.AddStep(UIAnimationSequencer.StepTypes.UpdateLabel,			reward_gems_accumulator.ToString(),		reward_label.gameObject);
			}
		}

		// Handle trackpass status
		if(medal_completion_index != -1)
		{
			// Shows the chosen medal's time in the time-to-beat panel. The status uses "passed_id"
			// on a win and "passed_not_id" otherwise, with ${trackName} replaced by the node's
			// localized name.
			DisplayMissionDetails(medal_completion_index);
			m_trackPassStatusLabel.text = LocManager.Instance.GetSubstitutedLocString(raceResultsData.win ? "passed_id" : "passed_not_id", new string[] {"${trackName}"}, new string[] {LocManager.Instance.GetLocString(m_gameManager.SessionData.currentNode.locName.id)});
		}
		else if(m_gameManager.SessionData.raceSetupData.enableGhost && m_gameManager.SessionData.raceSetupData.targetGoal.opponent != null)
		{
			// With no medal target but an active ghost opponent, the ghost's goal time is shown.
			// The header reads best time when the opponent is the signed-in user, and friend time
			// otherwise.
			m_timeToBeatContainer.GetElement<UILabel>("VALUE").text = FormatTimeString(m_gameManager.SessionData.raceSetupData.targetGoal.goalValue);
			if(m_gameManager.SessionData.raceSetupData.targetGoal.opponent.socialID == Singleton<OnlineManager>.Instance.User.socialID)
			{
				m_timeToBeatContainer.GetElement<UILabel>("HEADER").text = LocManager.Instance.GetLocString("best_time_id");
			}
			else
			{
				m_timeToBeatContainer.GetElement<UILabel>("HEADER").text = LocManager.Instance.GetLocString("friend_time_id");
			}

			UITexture avatar = m_timeToBeatContainer.GetElement<UITexture>("AVATAR");
			m_gameManager.SessionData.raceSetupData.targetGoal.opponent.GetPicture(avatar);
			// The ghost counts as beaten only when its goal is strictly greater than the level
			// time, so a tie uses the lost title.
			m_trackPassStatusLabel.text = LocManager.Instance.GetSubstitutedLocString(m_gameManager.SessionData.raceSetupData.targetGoal.goalValue > raceResultsData.levelTime ? "ghost_won_title_id" : "ghost_lost_title_id", new string[] {"${trackName}"}, new string[] {LocManager.Instance.GetLocString(m_gameManager.SessionData.currentNode.locName.id)});
		}
		else
		{
			// Fallback: the stored best time for this level, with the plain passed status.
			m_timeToBeatContainer.GetElement<UILabel>("VALUE").text = FormatTimeString(stats.bestTime);
			m_timeToBeatContainer.GetElement<UILabel>("HEADER").text = LocManager.Instance.GetLocString("best_time_id");
			m_trackPassStatusLabel.text = LocManager.Instance.GetSubstitutedLocString("passed_id", new string[] {"${trackName}"}, new string[] {LocManager.Instance.GetLocString(m_gameManager.SessionData.currentNode.locName.id)});
		}

		// Best time and time-to-beat.
		m_animationSequencer.AddStep(null, null, null, 1.0f);
		// Queued after a step with no action and a time of 1.0; the panel is hidden until its
		// SetActive step runs.
		m_timeToBeatContainer.gameObject.SetActive(false);
		m_animationSequencer.AddStep(UIAnimationSequencer.StepTypes.SetActive,	true,							m_timeToBeatContainer.gameObject,	0.5f);
		m_animationSequencer.AddStep(FireRulesEvent,							"time_to_beat_sequence",		m_timeToBeatContainer.gameObject);
		m_animationSequencer.AddStep(FireRulesEvent,							"invoke",						m_timeToBeatContainer.gameObject);
		// A step with no action whose callback fires "medal_sequence_complete" at this point in
		// the sequence.
		m_animationSequencer.AddStep(null, null, null, 0.0f, MedalSequenceComplete);
		// The same condition as above, so the best-time callout's events are fired a second time
		// here.
		if(raceResultsData.levelTime < raceResultsData.levelBestTime)
		{
			m_animationSequencer.AddStep(FireRulesEvent,							"new_best_time_sequence",		m_newBestTimeCallout.gameObject);
			m_animationSequencer.AddStep(FireRulesEvent,							"invoke",						m_newBestTimeCallout.gameObject);
		}

		// Animate prize number
		m_prizeContainer.gameObject.SetActive(false);
		// PrizeSequenceComplete is attached to this SetActive step and fires the
		// "prize_sequence_complete" screen event.
		m_animationSequencer.AddStep(UIAnimationSequencer.StepTypes.SetActive,	true,							m_prizeContainer.gameObject,	0.5f, PrizeSequenceComplete);
		m_animationSequencer.AddStep(FireRulesEvent,								"prize_sequence_complete",					m_prizeContainer.gameObject);
		m_animationSequencer.AddStep(FireRulesEvent,								"invoke",									m_prizeContainer.gameObject);

		// Award prize
		GameLogicFunctions.AppendTicketsToKeyValueData(ref reward_sum, reward_ticket_accumulator);
		GameLogicFunctions.AppendCurrencyToKeyValueData(ref reward_sum, reward_creds_accumulator);
		GameLogicFunctions.AppendPremiumCurrencyToKeyValueData(ref reward_sum, reward_gems_accumulator);
		// Currency is granted now, before any animation plays. Because of this, Start reads the
		// new totals right after this method returns.
		GameLogicFunctions.GiveCurrency(reward_sum);

		// Play contentContainer if user unlocked creds.
		if(Singleton<TutorialManager>.Instance.IsUnlocked(UnlockType.Creds.ToString()))
		{
			// The content container animation is queued only after the Creds unlock.
			m_animationSequencer.AddStep(UIAnimationSequencer.StepTypes.PlayAnimation,	null,		m_contentContainer);
		}

		// Play perfect rewards if user unlocked creds.
		KeyValueData reward_sum_perfect = new KeyValueData("reward", "types");
		// Perfect rewards need the Creds unlock. They are the scene's per-event perfectRewards
		// rate multiplied by the successful obstacle events. Example: 4 events at a Currency rate
		// of 25 give 100 creds.
		if(Singleton<TutorialManager>.Instance.IsUnlocked(UnlockType.Creds.ToString()))
		{
			// Calculate ticket count.
			int num_perfect_events			= raceResultsData.allObstacleStats.numSuccessfulEvents;
			int reward_perfect_ticket		= num_perfect_events * (!string.IsNullOrEmpty(reward_value = raceSceneData.data.GetByType("perfectRewards", "Ticket"))				? System.Convert.ToInt32(reward_value) : 0);
			int reward_perfect_creds		= num_perfect_events * (!string.IsNullOrEmpty(reward_value = raceSceneData.data.GetByType("perfectRewards", "Currency"))			? System.Convert.ToInt32(reward_value) : 0);
			int reward_perfect_gems			= num_perfect_events * (!string.IsNullOrEmpty(reward_value = raceSceneData.data.GetByType("perfectRewards", "PremiumCurrency"))	? System.Convert.ToInt32(reward_value) : 0);
			
			// Label
			UILabel perfect_reward_label	= m_perfectContainer.GetElement<UILabel>("VALUE");
			perfect_reward_label.text		= "0";

			// Perfect Rewards
			if(reward_perfect_ticket > 0)
			{
				m_animationSequencer.AddStep(SetSpriteController,				"Ticket",			m_perfectContainer.gameObject);
				m_animationSequencer.AddStep(UIAnimationSequencer.StepTypes.UpdateLabel,			reward_perfect_ticket.ToString(),		perfect_reward_label.gameObject);
			}
			else if(reward_perfect_creds > 0)
			{
				m_animationSequencer.AddStep(SetSpriteController,				"Currency",			m_perfectContainer.gameObject);
				m_animationSequencer.AddStep(UIAnimationSequencer.StepTypes.UpdateLabel,			reward_perfect_creds.ToString(),		perfect_reward_label.gameObject);
			}
			else if(reward_perfect_gems > 0)
			{
				m_animationSequencer.AddStep(SetSpriteController,				"PremiumCurrency",	m_perfectContainer.gameObject);
				m_animationSequencer.AddStep(UIAnimationSequencer.StepTypes.UpdateLabel,			reward_perfect_gems.ToString(),			perfect_reward_label.gameObject);
			}

			// Perfect event counter.
			UILabel perfect_reward_counter	= m_perfectContainer.GetElement<UILabel>("COUNTER");
			// Set directly rather than queued, as successful over total, for example "4/6".
			perfect_reward_counter.text		= raceResultsData.allObstacleStats.numSuccessfulEvents + "/" + raceResultsData.allObstacleStats.numEvents;
			
			// Multiplier.
			UILabel perfect_reward_multiplier = m_perfectContainer.GetElement<UILabel>("MULTIPLIER");
			// The multiplier text substitutes ${multiplier} with the successful event count.
			m_animationSequencer.AddStep(UIAnimationSequencer.StepTypes.UpdateLabel, LocManager.Instance.GetSubstitutedLocString("results_perfects_multiplier_id", new string[] {"${multiplier}"}, new string[] {num_perfect_events.ToString()}), perfect_reward_multiplier.gameObject);
			
			// Play animation.
			m_animationSequencer.AddStep(UIAnimationSequencer.StepTypes.SetActive,	true,				m_perfectContainer.gameObject,		0.5f);
			m_animationSequencer.AddStep(FireRulesEvent,							"perfect_rewards_sequence",	m_perfectContainer.gameObject);
			m_animationSequencer.AddStep(FireRulesEvent,							"invoke",			m_perfectContainer.gameObject);

			// Deliver the prizes.
			GameLogicFunctions.AppendTicketsToKeyValueData(ref reward_sum_perfect, reward_perfect_ticket);
			GameLogicFunctions.AppendPremiumCurrencyToKeyValueData(ref reward_sum_perfect, reward_perfect_gems);
			GameLogicFunctions.AppendCurrencyToKeyValueData(ref reward_sum_perfect, reward_perfect_creds);
			// Granted in its own GiveCurrency call, apart from the medal rewards.
			GameLogicFunctions.GiveCurrency(reward_sum_perfect);
		}

		// Handle Ullr
		KeyValueData reward_sum_ullr = new KeyValueData("reward", "types");
		// The ULLR medal exists only after the PerfectRace unlock. It is hidden here and revealed
		// by a queued step further down.
		if(Singleton<TutorialManager>.Instance.IsUnlocked(UnlockType.PerfectRace.ToString()))
		{
			SpriteController perfect_ullr			= m_medalContainer.GetSpriteController("ULLR");
			perfect_ullr.gameObject.SetActive(false);

			// Label
			UILabel perfect_ullr_reward_label	= m_perfectRaceContainer.GetElement<UILabel>("VALUE");
			perfect_ullr_reward_label.text		= "0";

			// Is this a perfect race or has player already got the ULLR
			if(perfect_run && !stats.perfectUllr)
			{
				// Player doesn't have it but is earning it now.
				stats.perfectUllr = true;
				// When perfectUllr is already true, this branch is skipped and no Ullr reward is
				// granted again.
				Singleton<GameManager>.Instance.SavedData.SaveLevelResults(m_gameManager.SessionData.currentNode.id, m_gameManager.SessionData.raceResultsData.ghostForResult, false);

				// Rewards from Ullr
				int reward_ullr_ticket			= !string.IsNullOrEmpty(reward_value = raceSceneData.data.GetByType("ullrRewards", "Ticket"))				? System.Convert.ToInt32(reward_value) : 0;
				int reward_ullr_creds			= !string.IsNullOrEmpty(reward_value = raceSceneData.data.GetByType("ullrRewards", "Currency"))				? System.Convert.ToInt32(reward_value) : 0;
				int reward_ullr_gems			= !string.IsNullOrEmpty(reward_value = raceSceneData.data.GetByType("ullrRewards", "PremiumCurrency"))		? System.Convert.ToInt32(reward_value) : 0;
				
				if(reward_ullr_ticket > 0)
				{
					m_animationSequencer.AddStep(SetSpriteController,				"Ticket",				m_perfectRaceContainer.gameObject);
					m_animationSequencer.AddStep(UIAnimationSequencer.StepTypes.UpdateLabel,			reward_ullr_ticket.ToString(),			perfect_ullr_reward_label.gameObject);
				}
				else if(reward_ullr_creds > 0)
				{
					m_animationSequencer.AddStep(SetSpriteController,				"Currency",				m_perfectRaceContainer.gameObject);
					m_animationSequencer.AddStep(UIAnimationSequencer.StepTypes.UpdateLabel,			reward_ullr_creds.ToString(),			perfect_ullr_reward_label.gameObject);
				}
				else if(reward_ullr_gems > 0)
				{
					m_animationSequencer.AddStep(SetSpriteController,				"PremiumCurrency",		m_perfectRaceContainer.gameObject);
					m_animationSequencer.AddStep(UIAnimationSequencer.StepTypes.UpdateLabel,			reward_ullr_gems.ToString(),			perfect_ullr_reward_label.gameObject);
				}

				// Deliver the rewards
				GameLogicFunctions.AppendTicketsToKeyValueData(ref reward_sum_ullr, reward_ullr_ticket);
				GameLogicFunctions.AppendPremiumCurrencyToKeyValueData(ref reward_sum_ullr, reward_ullr_gems);
				GameLogicFunctions.AppendCurrencyToKeyValueData(ref reward_sum_ullr, reward_ullr_creds);
				GameLogicFunctions.GiveCurrency(reward_sum_ullr);

				// Play animation
				m_animationSequencer.AddStep(FireRulesEvent,							"invoke",				perfect_ullr.gameObject);
				// The ACTIVE sprite is set immediately; only the invoke event is queued.
				perfect_ullr.SetSprite("ACTIVE");
			}
			else if(stats.perfectUllr)
			{
				// Player has unlocked ULLR already.
				perfect_ullr.SetSprite("OBTAINED");
			}
			else
			{
				// Player has not yet unlocked ULLR.
				perfect_ullr.SetSprite("DEACTIVE");
			}

			// Activate
			m_animationSequencer.AddStep(UIAnimationSequencer.StepTypes.SetActive,	true,				perfect_ullr.gameObject);

			// Animate
			m_animationSequencer.AddStep(UIAnimationSequencer.StepTypes.SetActive,	true,				m_perfectRaceContainer.gameObject,	0.5f);
			// Unlike the other panels, only the sequence event is queued here, with no following
			// "invoke".
			m_animationSequencer.AddStep(FireRulesEvent,							"ullr_rewards_sequence",	m_perfectRaceContainer.gameObject);
		}

		// Handle leaderboard
		m_leaderboardContainer_StartPos = m_leaderboardContainer.transform.localPosition;
		// Captured before any tween moves these containers; OpenLeaderboard and CloseLeaderboard
		// depend on this order.
		m_statsContainer_StartPos		= m_statsContainer.transform.localPosition;
		m_leaderboardModule.gameObject.SetActive(false);
		m_animationSequencer.AddStep(UIAnimationSequencer.StepTypes.SetActive,		true,				m_leaderboardModule.gameObject);
		GameObject manager				= m_leaderboardModule.GetElement("MANAGER");
		// The leaderboard is refreshed through a queued step, so it loads after the module's
		// SetActive step.
		m_animationSequencer.AddStep(RefreshLeaderboard,						null,				manager);
		GameObject toggle				= m_leaderboardModule.GetElement("TOGGLE");
		var childBtnClick				= toggle.GetComponent<UIEventListener>();
		// Lets the player slide the leaderboard in and out at any time.
		childBtnClick.onClick += OnLeaderboardToggle;

		// Tutorial
		if(Singleton<TutorialManager>.Instance.IsUnlocked(UnlockType.Leaderboards.ToString()) && !Singleton<TutorialManager>.Instance.ActiveTutorialSteps.ContainsKey("facebookLeaderboard"))
		{
			// Opens the leaderboard automatically only after the Leaderboards unlock, and only
			// while no "facebookLeaderboard" tutorial step is active.
			m_animationSequencer.AddStep(ShowLeaderboard,							null);
		}

		// reward_sum_ullr gains entries only inside the Ullr-earned branch above, so this fires
		// only for a first perfect Ullr.
		if(perfect_run && reward_sum_ullr.Count > 0)
		{
			FireScreenEvent("perfect_medal");
		}

		// Figure out the player's new campaign level progress.
		if(raceResultsData.newCompletedRaceIDs.Contains(0))
		{
			// A newly completed bronze tells the campaign screen to play the node-unlock
			// animation. It also raises the level handed to the inventory screen.
			m_gameManager.SessionData.campaignScreenSetup					= new SessionData.CampaignScreenSetup();
			m_gameManager.SessionData.campaignScreenSetup.playUnlockedNewNodeAnimation = true;
			m_potentialCampaignLevel++;
		}
	}

	public void MedalButtonPressed(GameObject source)
	{
		// The widget's m_missionID is used directly as an index into the node's mission list.
		DisplayMissionDetails(source.GetComponent<SelectableMedalWidget>().m_missionID);
	}

	public void MedalButtonReleased()
	{
		// Finds the position of the race's target mission and shows its details. If nothing
		// matches, nothing changes. PopulateWithGameData calls this first, then its own branches
		// overwrite the panel.
		for(int i = 0; i < m_gameManager.SessionData.currentNode.missionList.Count; i++)
		{
			if(m_gameManager.SessionData.currentNode.missionList[i] == m_gameManager.SessionData.raceSetupData.targetGoal.mission)
			{
				DisplayMissionDetails(i);
				break;
			}
		}
	}

	private void DisplayMissionDetails(int missionID)
	{
		// Figure out the time for the medal.
		Mission targetMission = m_gameManager.SessionData.currentNode.missionList[missionID];
		// A mission tagged "bonus" shows the ghost goal time and the opponent's picture instead of
		// its own value and a medal sprite. The header is left unchanged in that case.
		bool showBonusRace = targetMission.tags.Contains("bonus");
		float medalTime = targetMission.value;
		if(showBonusRace)
		{
			medalTime = m_gameManager.SessionData.raceSetupData.targetGoal.goalValue;
		}
		
		// Handle the TPE labels.
		string	medal_time_text	= string.Empty;
		int		hours			= 0;
		int		minutes			= 0;
		int		seconds			= 0;
		int		milliseconds	= 0;
		TimeHelper.GetTimeFormat(medalTime, out hours, out minutes, out seconds, out milliseconds, out medal_time_text, new System.Text.StringBuilder(12));
		m_timeToBeatContainer.GetElement<UILabel>("VALUE").text	= medal_time_text;
		UITexture avatar = m_timeToBeatContainer.GetElement<UITexture>("AVATAR");
		SpriteController spriteController = m_timeToBeatContainer.GetComponent<SpriteController>();

		if(showBonusRace)
		{
			avatar.enabled = true;
			m_gameManager.SessionData.raceSetupData.targetGoal.opponent.GetPicture(avatar);
			spriteController.HideAllSprites();
		}
		else
		{
			avatar.enabled = false;
			// Without the bonus tag, missionID must be 0 to 2 to index the medal map. For example,
			// 1 gives the SILVER sprite and the "silver_time_id" header.
			spriteController.SetSprite(m_medalToMissionMap[missionID]);
			m_timeToBeatContainer.GetElement<UILabel>("HEADER").text = LocManager.Instance.GetLocString(m_medalToMissionMap[missionID].ToLower() + "_time_id");
		}
	}

	/// Go to the inventory screen.
	public override void TransitionScreen(GameObject source)
	{
		// Hands the cached, possibly raised campaign level to the inventory screen before the base
		// transition runs.
		m_gameManager.SessionData.inventoryScreenSetup					= new SessionData.InventoryScreenSetup();
		m_gameManager.SessionData.inventoryScreenSetup.campaignLevel	= m_potentialCampaignLevel;
		base.TransitionScreen(source);
	}
	
	/// Show the leaderboard
	private void OnLeaderboardToggle(GameObject go)
	{
        Debug.LogError("222222222");
        // An enabled toggle slides the leaderboard in, and a disabled one sends both containers
        // back.
        UIToggleButton item = go.GetComponent<UIToggleButton>();
		if(item.IsEnabled())
		{
			OpenLeaderboard();
		}
		else
		{
			CloseLeaderboard();
		}
	}
	
	private void OpenLeaderboard()
	{
		// Keeps each container's world y and z but takes the center point's x, converted to the
		// parent's local space for TweenPosition. Both tweens run for 0.5 seconds.
		Vector3 position						= m_leaderboardContainer.transform.position;
		position.x								= m_centerPoint.position.x;
		position								= m_leaderboardContainer.transform.parent.InverseTransformPoint(position);
		TweenPosition.Begin(m_leaderboardContainer, 0.5f, position);
		
		position								= m_statsContainer.transform.position;
		position.x								= m_centerPoint.position.x;
		position								= m_statsContainer.transform.parent.InverseTransformPoint(position);
		TweenPosition.Begin(m_statsContainer, 0.5f, position);
	}
	
	private void CloseLeaderboard()
	{
		// Returns both containers to the local positions cached in PopulateWithGameData.
		TweenPosition.Begin(m_leaderboardContainer, 0.5f, m_leaderboardContainer_StartPos);
		TweenPosition.Begin(m_statsContainer, 0.5f, m_statsContainer_StartPos);
	}
	
	private float SetSpriteController(object data, GameObject target, float time)
	{
		// Sequencer callbacks take the step's data, target and time, and return the time. Here
		// data is read as a sprite state name.
		SpriteController item = target.GetComponent<SpriteController>();
		item.SetSprite((string)data);
		return time;
	}
	
	private float ReplayTweens(object data, GameObject target, float time)
	{
		// Passing true includes inactive children; each tweener is reset and re-enabled so it
		// plays again.
		UITweener[] tweens = target.GetComponentsInChildren<UITweener>(true);
		for(int i = tweens.Length - 1; i > -1; i--)
		{
			tweens[i].Reset();
			tweens[i].enabled = true;
		}
		return time;
	}
	
	private float RefreshLeaderboard(object data, GameObject target, float time)
	{
		LeaderboardManager item = target.GetComponent<LeaderboardManager>();
		item.Refresh();
		return time;
	}
	
	private float ShowLeaderboard(object data, GameObject target, float time)
	{
		OpenLeaderboard();
		return time;
	}
	
	private float FireRulesEvent(object data, GameObject target, float time)
	{
		// A target without a RulesObject is skipped silently, so steps aimed at plain objects do
		// nothing.
		RulesObject item = target.GetComponent<RulesObject>();
		if(item != null)
		{
			m_rulesHandle.FireEventOnRuleList((string)data, item.ObjectDesc.ruleList);
		}
		return time;
	}
	
	private void TimeToBeatSequence(object data, GameObject target, float time)
	{
		FireScreenEvent("time_to_beat_sequence");
	}
	
	/// <summary>
	/// Attached as the completion callback of the prize panel's SetActive step.
	/// </summary>
	private void PrizeSequenceComplete(object data, GameObject target, float time)
	{
		FireScreenEvent("prize_sequence_complete");
	}

	private void MedalSequence(object data, GameObject target, float time)
	{
		m_rulesHandle.FireEventOnRuleList("medal_sequence", target.GetComponent<RulesObject>().ObjectDesc.ruleList);
	}

	private void MedalSequenceComplete(object data, GameObject target, float time)
	{
		// Attached to the zero-time step queued after the time-to-beat panel.
		FireScreenEvent("medal_sequence_complete");
	}

	private string FormatTimeString(float time)
	{
		// Only the minutes component is used, so hours are not shown. Example: 75.5 gives
		// "01:15.500" and 9.25 gives "09.250".
		System.TimeSpan timeSpan = System.TimeSpan.FromSeconds(time);
		if(timeSpan.Minutes > 0)
		{
			return string.Format("{0:00}:{1:00}.{2:000}", timeSpan.Minutes, timeSpan.Seconds, timeSpan.Milliseconds);
		}
		return string.Format("{0:00}.{1:000}", timeSpan.Seconds, timeSpan.Milliseconds);
	}

	/// Reload the race
	public void RetryLevel()
	{
		// Goes back to the pre-race scene so the level can be run again.
		m_gameManager.TransitionScene("pre_race_screen", false);
	}
	
	/// Sets up a leaderboard item about to appear in the datasource
	public void LeaderBoardItemSetup(LeaderboardManager.LeaderboardItem item)
	{
		// Get module
		ModuleContext module = item.itemGo.GetComponent<ModuleContext>();
		
		// Handle the TPE labels.
		Node level	= Singleton<GameManager>.Instance.SessionData.currentNode;
		// Counts missions, in list order, until the score exceeds a mission's value, and that
		// count picks the sprite. Example: with values 90, 70 and 60, a score of 65 passes the
		// first two, exceeds 60 at the third and gets SILVER. A count above 3 sets no sprite.
		int medal	= 0;
		for(int i = level.missionList.Count; medal < i; medal++)
		{
			if(item.score > level.missionList[medal].value)
			{
				break;
			}
		}
		switch(medal)
		{
		case 0:
			module.GetSpriteController("MEDAL").SetSprite("EMPTY");
			break;
		case 1:
			module.GetSpriteController("MEDAL").SetSprite("BRONZE");
			break;
		case 2:
			module.GetSpriteController("MEDAL").SetSprite("SILVER");
			break;
		case 3:
			module.GetSpriteController("MEDAL").SetSprite("GOLD");
			break;
		}
	}
}
