/*
 * Maps unlock names to UnlockType values and records unlocks as integer ids in the tutorial
 * manager's Unlocks collection. The string overloads look the name up in a static table built once
 * in the static constructor. For an unknown name they log an error and return false or do nothing;
 * otherwise they forward to the enum overloads. Unlocking adds the id at most once, then notifies
 * the scene controller and the screen context when they exist.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Tutorial
{
public class UnlockCallbacks : IUnlockCallbacks
{
	/// <summary>
	/// Keys are the enum members' ToString names, so lookups by name are exact and case-sensitive.
	/// An UnlockType missing from this table can still be used through the enum overloads, but not
	/// by name.
	/// </summary>
	public static readonly Dictionary<string, UnlockType> UNLOCK_TYPES_BY_NAME;

    private TutorialManager tutorialManager;

    public UnlockCallbacks()
    {
        // The manager is captured once at construction; later calls use this reference instead of
        // looking up the singleton again.
        tutorialManager = Singleton<TutorialManager>.Instance;
    }

	static UnlockCallbacks()
	{
		Dictionary<string, UnlockType> typesByName = new Dictionary<string, UnlockType>();
		typesByName.Add(UnlockType.None.ToString(), UnlockType.None);
		typesByName.Add(UnlockType.LandingScreenRaceButton.ToString(), UnlockType.LandingScreenRaceButton);
		typesByName.Add(UnlockType.Creds.ToString(), UnlockType.Creds);
		typesByName.Add(UnlockType.Tickets.ToString(), UnlockType.Tickets);
		typesByName.Add(UnlockType.Gold.ToString(), UnlockType.Gold);
		typesByName.Add(UnlockType.Retry.ToString(), UnlockType.Retry);
		typesByName.Add(UnlockType.Wax.ToString(), UnlockType.Wax);
		typesByName.Add(UnlockType.Ullr.ToString(), UnlockType.Ullr);
		typesByName.Add(UnlockType.Rewind.ToString(), UnlockType.Rewind);
		typesByName.Add(UnlockType.Restart.ToString(), UnlockType.Restart);
		typesByName.Add(UnlockType.Flow.ToString(), UnlockType.Flow);
		typesByName.Add(UnlockType.FreeridePrime.ToString(), UnlockType.FreeridePrime);
		typesByName.Add(UnlockType.NewGearNotification.ToString(), UnlockType.NewGearNotification);
		typesByName.Add(UnlockType.Leaderboards.ToString(), UnlockType.Leaderboards);
		typesByName.Add(UnlockType.TutorialComplete.ToString(), UnlockType.TutorialComplete);
		typesByName.Add(UnlockType.Perfects.ToString(), UnlockType.Perfects);
		typesByName.Add(UnlockType.HUDTimeToBeat.ToString(), UnlockType.HUDTimeToBeat);
		typesByName.Add(UnlockType.PerfectRace.ToString(), UnlockType.PerfectRace);
		typesByName.Add(UnlockType.BoostScreen.ToString(), UnlockType.BoostScreen);
		typesByName.Add(UnlockType.BackButton.ToString(), UnlockType.BackButton);
		typesByName.Add(UnlockType.InventoryScreenButton.ToString(), UnlockType.InventoryScreenButton);
		typesByName.Add(UnlockType.StoreScreenButton.ToString(), UnlockType.StoreScreenButton);
		UNLOCK_TYPES_BY_NAME = typesByName;
	}

	#region IUnlockCallbacks implementation
    public bool IsUnlocked(string unlockTypeName)
    {
		if(!UNLOCK_TYPES_BY_NAME.ContainsKey(unlockTypeName))
		{
			Debug.LogError("There is no unlock key of : " + unlockTypeName);
			return false;
		}
		
		return IsUnlocked(UNLOCK_TYPES_BY_NAME[unlockTypeName]);
    }

    public bool IsUnlocked(UnlockType unlockType)
    {
        return this.tutorialManager.Unlocks.Contains((int)unlockType);
    }

    public void Unlock(string unlockTypeName)
    {
		if(!UNLOCK_TYPES_BY_NAME.ContainsKey(unlockTypeName))
		{
			Debug.LogError("There is no unlock key of : " + unlockTypeName);
			return;
		}
		Unlock(UNLOCK_TYPES_BY_NAME[unlockTypeName]);
    }

    public void Unlock(UnlockType unlockType)
    {
        // The Contains check keeps each id in the list only once, but the notifications below
        // still run on a repeated unlock.
        if (!this.tutorialManager.Unlocks.Contains((int)unlockType))
        {
            this.tutorialManager.Unlocks.Add((int)unlockType);
        }
        if (Singleton<SceneController>.Exists)
        {
            Singleton<SceneController>.Instance.Unlock(unlockType);
        }
        if (ScreenContext.Instance != null)
        {
            ScreenContext.Instance.Unlock(unlockType);
        }
    }
	#endregion
}
}
