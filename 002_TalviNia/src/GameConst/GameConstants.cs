/*
 * Groups constants for currency names, save file names, friend-challenge limits, short keys for
 * per-level event data, mission kinds, persisted size caps and player preference keys and values.
 * They are compile-time constants, so a changed value is baked into every caller when it is built.
 */
namespace GameConst
{
    public static class CurrencyTypes
    {
        public const string TICKET = "Ticket";
        public const string PREMIUM_CURRENCY = "PremiumCurrency";
        public const string CURRENCY = "Currency";
    }

    public static class FileNames
    {
        /// <summary>
        /// Each value ends in .dat, and all eight are distinct.
        /// </summary>
        public const string PLAYER_DATA = "PersistentPlayerData.dat";
        public const string CAMPAIGN_DATA = "CampaignProgress.dat";
        public const string LEVEL_RESULTS_STATS = "_levelResultsStats.dat";
        public const string MASTER_LOCAL_DATA = "MasterLocalData.dat";
        public const string ACHIEVEMENT_DATA_FILENAME = "AchievementData.dat";
        public const string TUTORIAL_DATA_FILENAME = "TutorialData.dat";
        public const string UNLOCKABLES_DATA_FILENAME = "Unlockables.dat";
        public const string TRANSACTION_DATA_FILENAME = "Transactions.dat";
    }

    public static class FriendChallenge
    {
        public const int MAX_INVITES = 3;
        public const float MAX_FLOAT_VALUE = 999.999f;
    }

    /// <summary>
    /// Internal, so only this assembly sees these keys; the 24 values are short codes and all
    /// distinct, so no two keys collide.
    /// </summary>
    internal static class LevelEventKeys
    {
        public const string JUMP_PREP_ERROR = "JPE";
        public const string JUMP_SCORE = "JS";
        public const string TURN_ERROR = "TE";
        public const string TURN_ENTRY_SCORE = "TES";
        public const string TURN_AVERAGE_SCORE = "TAS";
        public const string START_SCORE = "SS";
        public const string LUNGE_PREP_ERROR = "LPE";
        public const string LUNGE_SCORE = "LS";
        public const string START_BOOST_PREP_ERROR = "SBPE";
        public const string START_BOOST_SCORE = "SBS";
        public const string INPUT_EVENT = "IE";
        public const string SPEED_MODEL_CURRENT_SPEED = "SMCS";
        public const string CURRENT_SPLINE_PERCENTAGE = "CSP";
        public const string START_EVENT_TIME = "SET";
        public const string CHECKPOINT_TIME = "CKT";
        public const string CHECKPOINT_SPLINE_PERCENTAGE = "CKSP";
        /// <summary>
        /// CHECKPOINT_SPEED is "CS", not "CKS" like the other checkpoint keys, and it is separate
        /// from CURRENT_SPLINE_PERCENTAGE, which is "CSP".
        /// </summary>
        public const string CHECKPOINT_SPEED = "CS";
        public const string FINISH_EVENT_TIME = "FET";
        public const string CURRENT_TIME = "CT";
        public const string ON_TAP_FOR_ACTION = "OTFA";
        public const string ON_RELEASE_FOR_ACTION = "ORFA";
        public const string TOTAL_ALLKEYS_STATS = "TAKS";
        public const string PRO_JUMP_ENTRY_SCORE = "PJES";
        public const string PRO_JUMP_AVERAGE_SCORE = "PJAS";
    }

    public static class MissionTypes
    {
        public const string TIME = "Time";
        public const string SKILL = "Skill";
        /// <summary>
        /// TIME_RECORD and SKILL_RECORD extend TIME and SKILL by appending "Record" to the same
        /// word.
        /// </summary>
        public const string TIME_RECORD = "TimeRecord";
        public const string SKILL_RECORD = "SkillRecord";
    }

    public static class PersistentData
    {
        public const int MAX_GHOST_SIZE = 15000;
        public const int MAX_PLAYERDATA_SIZE = 50000;
    }

    public static class PlayerPreferences
    {
        public const string MUSIC = "Music";
        public const string SFX = "Sfx";
        public const string LANGUAGE = "Language";
        public const string QUALITY = "Quality";
        public const string LOGOUT = "Logout";
        /// <summary>
        /// ON is 0 and OFF is 1, the reverse of a boolean reading, so a stored 0 means on.
        /// </summary>
        public const int ON = 0;
        public const int OFF = 1;
        public const int QUALITY_FASTEST = 0;
        public const int QUALITY_BEAUTIFUL = 4;
    }
}
