using System.Collections.Generic;
using UnityEngine;

namespace Tutorial
{
public class UnlockCallbacks : IUnlockCallbacks
{
	public static readonly Dictionary<string, UnlockType> UNLOCK_TYPES_BY_NAME;

    private TutorialManager tutorialManager;

    public UnlockCallbacks()
    {
        tutorialManager = Singleton<TutorialManager>.Instance;
    }

	static UnlockCallbacks()
	{
		Dictionary<string, UnlockType> dictionary = new Dictionary<string, UnlockType>();
		dictionary.Add(UnlockType.None.ToString(), UnlockType.None);
		dictionary.Add(UnlockType.LandingScreenRaceButton.ToString(), UnlockType.LandingScreenRaceButton);
		dictionary.Add(UnlockType.Creds.ToString(), UnlockType.Creds);
		dictionary.Add(UnlockType.Tickets.ToString(), UnlockType.Tickets);
		dictionary.Add(UnlockType.Gold.ToString(), UnlockType.Gold);
		dictionary.Add(UnlockType.Retry.ToString(), UnlockType.Retry);
		dictionary.Add(UnlockType.Wax.ToString(), UnlockType.Wax);
		dictionary.Add(UnlockType.Ullr.ToString(), UnlockType.Ullr);
		dictionary.Add(UnlockType.Rewind.ToString(), UnlockType.Rewind);
		dictionary.Add(UnlockType.Restart.ToString(), UnlockType.Restart);
		dictionary.Add(UnlockType.Flow.ToString(), UnlockType.Flow);
		dictionary.Add(UnlockType.FreeridePrime.ToString(), UnlockType.FreeridePrime);
		dictionary.Add(UnlockType.NewGearNotification.ToString(), UnlockType.NewGearNotification);
		dictionary.Add(UnlockType.Leaderboards.ToString(), UnlockType.Leaderboards);
		dictionary.Add(UnlockType.TutorialComplete.ToString(), UnlockType.TutorialComplete);
		dictionary.Add(UnlockType.Perfects.ToString(), UnlockType.Perfects);
		dictionary.Add(UnlockType.HUDTimeToBeat.ToString(), UnlockType.HUDTimeToBeat);
		dictionary.Add(UnlockType.PerfectRace.ToString(), UnlockType.PerfectRace);
		dictionary.Add(UnlockType.BoostScreen.ToString(), UnlockType.BoostScreen);
		dictionary.Add(UnlockType.BackButton.ToString(), UnlockType.BackButton);
		dictionary.Add(UnlockType.InventoryScreenButton.ToString(), UnlockType.InventoryScreenButton);
		dictionary.Add(UnlockType.StoreScreenButton.ToString(), UnlockType.StoreScreenButton);
		UNLOCK_TYPES_BY_NAME = dictionary;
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
