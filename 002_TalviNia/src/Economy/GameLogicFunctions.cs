using System;
using System.Collections.Generic;
using Rules;
using TalviNia;
using Tutorial;
using UnityEngine;

/// <summary>
/// The economy rules on the saved PlayerData: cost and reward bundles (keys Ticket, Currency,
/// PremiumCurrency), gear on a player object, medals, rating, boost unlocks and the invite limit.
/// </summary>
public static class GameLogicFunctions
{
	/// <summary>
	/// In the order of s_currencyKeys; the loc id of a failure is its name in lower case + "_id".
	/// </summary>
	public enum CostFailType
	{
		NotEnoughTickets,
		NotEnoughCurrency,
		NotEnoughPremiumCurrency
	}

	public enum MedalPrerequisiteResult
	{
		Success,
		NotEnoughBronze,
		NotEnoughSilver,
		NotEnoughGold,
		NotEnoughTotal
	}

	public const string COST_FAIL_POPUP = "cost_fail";

	private static readonly string[] s_currencyKeys = { "Ticket", "Currency", "PremiumCurrency" };

	private static PlayerData Player
	{
		get { return Singleton<GameManager>.Instance.SavedData.PersistentPlayerData; }
	}

	public static void AppendTicketsToKeyValueData(ref KeyValueData data, int amount)
	{
		data.Add(new KeyValue(s_currencyKeys[0], amount.ToString()));
	}

	public static void AppendCurrencyToKeyValueData(ref KeyValueData data, int amount)
	{
		data.Add(new KeyValue(s_currencyKeys[1], amount.ToString()));
	}

	public static void AppendPremiumCurrencyToKeyValueData(ref KeyValueData data, int amount)
	{
		data.Add(new KeyValue(s_currencyKeys[2], amount.ToString()));
	}

	/// <summary>
	/// Tickets given stop at the ticket cap (a count already above it is kept).
	/// </summary>
	public static void GiveCurrency(List<KeyValue> rewards)
	{
		PlayerData player = Player;
		foreach (KeyValue kv in rewards)
		{
			int amount = Convert.ToInt32(kv.value);
			if (kv.key == s_currencyKeys[0])
			{
				player.ticketCount = Math.Max(player.ticketCount, Math.Min(player.ticketCount + amount, player.maxTicketCount));
			}
			else
			{
				Spend(player, kv.key, -amount);
			}
		}
	}

	/// <summary>
	/// One fail type for each currency the player has too little of.
	/// </summary>
	public static bool CostCheck(List<KeyValue> costs, out List<CostFailType> failTypes)
	{
		failTypes = new List<CostFailType>();
		PlayerData player = Player;
		int[] balances = { player.ticketCount, player.loot, player.premiumCurrency };
		foreach (KeyValue kv in costs)
		{
			int index = Array.IndexOf(s_currencyKeys, kv.key);
			if (index >= 0 && balances[index] < Convert.ToInt32(kv.value))
			{
				failTypes.Add((CostFailType)index);
			}
		}
		return failTypes.Count == 0;
	}

	public static void ApplyCosts(List<KeyValue> costs)
	{
		PlayerData player = Player;
		foreach (KeyValue kv in costs)
		{
			Spend(player, kv.key, Convert.ToInt32(kv.value));
		}
	}

	private static void Spend(PlayerData player, string key, int amount)
	{
		switch (Array.IndexOf(s_currencyKeys, key))
		{
		case 0:
			player.ticketCount -= amount;
			break;
		case 1:
			player.loot -= amount;
			break;
		case 2:
			player.premiumCurrency -= amount;
			break;
		}
	}

	public static void ApplyCostFailPopups(List<CostFailType> failTypes)
	{
		foreach (CostFailType failType in failTypes)
		{
			PopupManager.Instance.RequestPopup(new PopupManager.PopupInfo(COST_FAIL_POPUP, failType.ToString().ToLower() + "_id", null, null,
				100, 100, false, false, false, -1f, -1f, string.Empty, "loc_id", PopupManager.ButtonsEnabled.CLOSE));
		}
	}

	public static void EquipPlayerObject(GameObject player, List<string> gear, bool clearFirst)
	{
		WargearManager wargearManager = player.GetComponent<WargearManager>();
		if (clearFirst)
		{
			wargearManager.ClearEquipment();
		}
		wargearManager.EquipWargear(gear);
	}

	/// <summary>
	/// Shows what the object's EquipmentModule holds: equips that list again and reports it to the entity.
	/// </summary>
	public static void EquipPlayerObjectFromWargearManager(GameObject player, bool clearFirst)
	{
		WargearManager wargearManager = player.GetComponent<WargearManager>();
		EquipPlayerObject(player, new List<string>(wargearManager.EquipmentModule.GetEquipmentList()), clearFirst);
	}

	/// <summary>
	/// A track's rating counts its medals: 1 bronze, 2 silver too, 3 gold too.
	/// </summary>
	public static void GetCompletedMedalCounts(out int bronze, out int silver, out int gold)
	{
		bronze = silver = gold = 0;
		foreach (LevelResultsStats stats in Singleton<GameManager>.Instance.SavedData.LevelResults.Values)
		{
			bronze += stats.ratingAchieved >= 1 ? 1 : 0;
			silver += stats.ratingAchieved >= 2 ? 1 : 0;
			gold += stats.ratingAchieved >= 3 ? 1 : 0;
		}
	}

	public static MedalPrerequisiteResult MedalPrerequisiteCheck(int bronze, int silver, int gold, int total)
	{
		int haveBronze, haveSilver, haveGold;
		GetCompletedMedalCounts(out haveBronze, out haveSilver, out haveGold);
		if (haveBronze < bronze)
		{
			return MedalPrerequisiteResult.NotEnoughBronze;
		}
		if (haveSilver < silver)
		{
			return MedalPrerequisiteResult.NotEnoughSilver;
		}
		if (haveGold < gold)
		{
			return MedalPrerequisiteResult.NotEnoughGold;
		}
		return haveBronze + haveSilver + haveGold < total ? MedalPrerequisiteResult.NotEnoughTotal : MedalPrerequisiteResult.Success;
	}

	public static int DeterminePlayerRating()
	{
		return Mathf.RoundToInt(Player.ReturnBestGearRating());
	}

	public static void GetBoostUnlocks(out bool wax, out bool rewind, out bool restarts, out bool flow, out bool extra1, out bool extra2)
	{
		TutorialManager tutorial = Singleton<TutorialManager>.Instance;
		wax = tutorial.IsUnlocked(UnlockType.Wax.ToString());
		rewind = tutorial.IsUnlocked(UnlockType.Rewind.ToString());
		restarts = tutorial.IsUnlocked(UnlockType.Restart.ToString());
		flow = tutorial.IsUnlocked(UnlockType.Flow.ToString());
		extra1 = tutorial.IsUnlocked(UnlockType.Ullr.ToString());
		extra2 = tutorial.IsUnlocked(UnlockType.FreeridePrime.ToString());
	}

	/// <summary>
	/// Unfinished challenges I sent to this friend count against the limit.
	/// </summary>
	public static bool HasReachedMaxInvites(FRSOnlineUser user)
	{
		int open = 0;
		foreach (ChallengeData challenge in FRSOnlineManager.FRSInstance.FriendChallenges)
		{
			ChallengeData.ChallengeState state = challenge.status;
			if (Convert.ToBoolean(challenge.madeByMe) && challenge.otherSocialID == user.socialID && state != ChallengeData.ChallengeState.YouWon
				&& state != ChallengeData.ChallengeState.YouLost && state != ChallengeData.ChallengeState.YouDrew)
			{
				open++;
			}
		}
		return open >= GameConst.FriendChallenge.MAX_INVITES;
	}
}
