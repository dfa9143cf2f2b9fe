/*
 * Store identifiers: instant-buy and purchasable item ids, purchase category names and one- or
 * two-letter boost keys. Several ids appear in more than one class, so comparing against either
 * constant gives the same result.
 */
using UnityEngine;

namespace GameConst
{
    /// <summary>
    /// A List of the Instant Buy items.
    /// </summary>
    internal static class InstantBuyItems
    {
        /// <summary>
        /// GOLD equals PurchaseableItems.CASE_SALE ("gold_m"), TICKETS equals TICKET_REFILL, and
        /// SEASON_OPENER equals PACKAGE_TWO, not PurchaseableItems.SEASON_OPENER.
        /// </summary>
        public const string GOLD = "gold_m";
        public const string TICKETS = "tickets_refill";
        public const string SEASON_OPENER = "season_opener";
    }

    internal static class PurchaseableItems
    {
        public const string ULLR_SUMMONS = "ullr_3_summons";
        /// <summary>
        /// This value and FREERIDE_PRIME end in digits, so they differ from "season_opener" and
        /// "freeride_prime", which are held by PACKAGE_TWO and PACKAGE_ONE.
        /// </summary>
        public const string SEASON_OPENER = "season_opener111";
        public const string FREERIDE_PRIME = "freeride_prime11";
        public const string TICKET_REFILL = "tickets_refill";
        public const string TICKET_MAX_UPGRADE_1 = "tickets_max20";
        public const string TICKET_MAX_UPGRADE_2 = "tickets_max40";
        /// <summary>
        /// Gold ids run gold_s, gold_m, gold_l, gold_xl and gold_xxl; creds ids carry a number
        /// suffix that grows from SPARE_CHANGE to FILL_THE_VAULT.
        /// </summary>
        public const string MAD_MONEY = "gold_s";
        public const string CASE_SALE = "gold_m";
        public const string TREASURE_CHEST = "gold_l";
        public const string BANK_HEIST = "gold_xl";
        public const string KING_ME = "gold_xxl";
        public const string SPARE_CHANGE = "creds_1000";
        public const string PLAY_MONEY = "creds_5000";
        public const string FAT_STACK = "creds_10000";
        public const string TRUCK_LOAD = "creds_25000";
        public const string FILL_THE_VAULT = "creds_100000";
        public const string WAX_PACKAGE = "wax_package";
        public const string PACKAGE_ONE = "freeride_prime";
        public const string PACKAGE_TWO = "season_opener";
        public const string PACKAGE_THREE = "package_three";
    }

    /// <summary>
    /// All purchase related categories.
    /// </summary>
    internal static class PurchaseCategory
    {
        public const string WAX = "Wax";
        public const string REWIND = "Rewind";
        public const string FLOW = "Flow";
        public const string RESTART = "Restart";
        public const string GOLD = "GoldPurchase";
        public const string CREDS = "CredsPurchase";
        public const string TICKETS = "TicketsPurchase";
        public const string SPECIAL = "SpecialPurchase";
    }

    internal static class BoostKeys
    {
        /// <summary>
        /// Boost keys are one or two letters; REWIND and RESTART share the leading r and differ
        /// only by the second letter.
        /// </summary>
        public const string WAX = "w";
        public const string ULLR = "u";
        public const string REWIND = "rw";
        public const string RESTART = "rs";
        public const string FLOW = "f";
        public const string FREERIDE_PRIME = "fp";
    }

}
