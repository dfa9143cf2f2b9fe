/*
 * Holds the string names of scenes and of events raised across gameplay, input, screens,
 * tutorials, settings and store purchases. Keeping them as const strings lets senders and
 * listeners share one spelling. The values mix snake_case and camelCase, so they cannot be rebuilt
 * from the constant names.
 */
using UnityEngine;

namespace GameConst
{
    /// <summary>
    /// Scene name constants; GAMEPLAY_SCREEN maps to "prototype_level", and LANDING_SCREEN and
    /// UNITYCLOUDAD use mixed case, so a value does not always follow its constant's name.
    /// </summary>
    public static class SceneNames
    {
        public const string FRIEND_CHALLENGES_SCREEN = "friend_challenges";
        public const string CREATE_CHALLENGE_SCREEN  = "create_challenge_screen";
        public const string LAST_CHANCE_SCREEN       = "last_chance_screen";

        public const string CAMPAIGN_SCREEN = "campaign_screen";
        
        public const string LEVEL_RESULTS_SCREEN = "level_results_screen";

        public const string PRE_RACE_SCREEN = "pre_race_screen";

        public const string INVENTORY_SCREEN = "inventory_screen";

        public const string GAMEPLAY_SCREEN = "prototype_level";

        public const string STORE_SCENE = "store_screen";

        public const string LANDING_SCREEN = "LandingScreen";

        public const string AD = "ad";

        public const string UNITYCLOUDAD = "UnityCloudAd";
    }

    /// <summary>
    /// Event name constants; every value in this class is distinct, so no two constants share a
    /// string.
    /// </summary>
    public static class EventNames
    {
        // Character Actions
        public const string CHARACTER_ACTION = "character_action";

        public const string TAP_START = "tap_start";

        // Gameplay
        public const string JUMP_LAUNCH = "jumpLaunch";
        /// <summary>
        /// JUMP_LAUNCH above, and EXIT_TURN and START_TURN below, use camelCase values, unlike the
        /// snake_case of the missed-action events around them.
        /// </summary>
        public const string MISSED_JUMP = "missed_jump";
        public const string MISSED_TURN = "missed_turn";
        public const string MISSED_PRO_JUMP_LAND = "missed_pro_jump_landing";
        public const string EXIT_TURN = "exitTurn";
        public const string START_TURN = "startTurn";
        public const string PERFORM_LUNGE = "perform_lunge";
        public const string MISSED_LUNGE = "missed_lunge";
        public const string PERFORM_START_BOOST = "perform_start_boost";
        public const string MISSED_START_BOOST = "missed_start_boost";
        /// <summary>
        /// PAUSE_PROGRESS has a counterpart, RESTORE_PROGRESS, further down.
        /// </summary>
        public const string PAUSE_PROGRESS = "pause_progress";
        public const string SLOW_DOWN_ACTIVATED = "slowdown_activated";
        public const string REWIND_ACTIVATED = "rewind_activated"; 
        public const string TUCK = "tuck";
        public const string RESTORE_PROGRESS = "restore_progress";
        public const string STOPPED = "stopped";
        public const string LEVEL_START = "level_start";
        
        // Input Events
        public const string TAP_ACTION = "tap_action";
        public const string TAP_ACTION_LEFT = "tap_action_left";
        public const string TAP_ACTION_RIGHT = "tap_action_right";
        public const string RELEASE_ACTION = "release_action";
     
        // Landing Screen
        public const string LANDING = "landing";
        
        /// <summary>
        /// Level Screen
        /// </summary>
        public const string PLAY_SCREEN_MUSIC = "play_screen_music";
        public const string ON_WIN = "on_win";
        public const string ON_LOSE = "on_lose";
        public const string STOP_SCREEN_MUSIC = "stop_screen_music";

        /// <summary>
        /// HUD Events
        /// </summary>
        public const string TIMER_COMPLETE = "timer_complete";
        public const string HUD_ACTIVE = "hud_active";

        /// <summary>
        /// These two values are camelCase as well, so they must be spelled exactly as written here.
        /// </summary>
        public const string IN_LEFT_TURN = "inLeftTurn";
        public const string IN_RIGHT_TURN = "inRightTurn";

        /// <summary>
        /// Tutorial Screen
        /// </summary>
        // Called when the actual tutorial starts, not when the screen starts
        public const string TUTORIAL_START = "tutorial_start";

        public const string ENTER_SCENE = "enter_scene";
        public const string EXIT_SCENE = "exit_scene";

        /// <summary>
        /// One event per medal tier, bronze, silver and gold, rather than one event carrying the
        /// tier.
        /// </summary>
        public const string WIN_BRONZE = "win_bronze";
        public const string WIN_SILVER = "win_silver";
        public const string WIN_GOLD = "win_gold";
        public const string NEW_GEAR_AVAILABLE = "new_gear_available";
        public const string ITEM_OBTAINED = "item_obtained";
        public const string OPEN_GATE = "open_gate";
        /// <summary>
        /// ULLER_ACTIVATED and SUMMON_ULLR spell the name differently in their values, "uller"
        /// versus "ullr", so the two events cannot be matched against each other.
        /// </summary>
        public const string ULLER_ACTIVATED = "uller_activated";
        /// <summary>
        /// The values are in past tense, "challenged_friend", while the constant names are not.
        /// </summary>
        public const string CHALLENGE_FRIEND = "challenged_friend";
        public const string CHALLENGE_UNIQUE_FRIEND = "challenged_unique_friend";
        public const string WON_CHALLENGE = "won_challenge";
        public const string CHALLENGE_COMPLETE = "challenge_complete";

        public const string SUMMON_ULLR = "summon_ullr";

        // Settings
        public const string SFX_ON = "sfx_on";
        /// <summary>
        /// Sound effects and music each get separate on and off events rather than one toggle event
        /// that carries a value.
        /// </summary>
        public const string SFX_OFF = "sfx_off";
        public const string MUSIC_ON = "music_on";
        public const string MUSIC_OFF = "music_off";

        // Store Events
        public const string ITEM_BOUGHT = "item_bought";

        // Tutorial Events
        public const string TUTORIAL_PROGRESSED = "tutorial_progressed";

        public const string REMOVE = "remove";

        // Goes to next scene - slides, etc.
        public const string TRANSITIONING_SCENE = "transitioning_scene";

        public const string MEDAL_SEQUENCE = "medal_sequence";                        // level finished
        public const string MEDAL_SEQUENCE_COMPLETE = "medal_sequence_complete";      // animations complete (can add or remove buttons now)
        public const string PRIZE_SEQUENCE_COMPLETE = "prize_sequence_complete";      // EVEERYTHING done and it's safe to transition
        public const string TIME_TO_BEAT_SEQUENCE = "time_to_beat_sequence";

        public const string INVOKE = "invoke";    // generic event for anything

        public const string ENTER_PRO_JUMP = "enter_pro_jump";
        public const string EXIT_PRO_JUMP = "exit_pro_jump";
        public const string PRO_JUMP_LAND = "pro_jump_land";
       
    	// Store Purchase Events
    	public const string PURCHASE_SUCCEEDED = "purchase_succeeded";
    	public const string PURCHASE_FAILED = "purchase_failed";
    }
}
