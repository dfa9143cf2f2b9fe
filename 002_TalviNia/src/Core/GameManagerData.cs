using Tutorial;

/// <summary>
/// The saved progress and this run's session state the GameManager owns.
/// </summary>
public partial class GameManager
{
	public SavedData SavedData;

	public SessionData SessionData;

	public void Initialize()
	{
		SavedData = new SavedData();
		SessionData = new SessionData();
	}

	public void Save()
	{
		SavedData.SavePlayerData(true);
		SavedData.SaveCampaignData();
		SavedData.StoredTransactionData.AttemptSave();
	}
}

public partial class ScreenContext
{
	/// <summary>
	/// Shows the screen's elements tagged with the unlock's name.
	/// </summary>
	public void Unlock(UnlockType unlockType)
	{
		foreach (UIElementTag element in UIElementTag.GetElements(unlockType.ToString()))
		{
			element.gameObject.SetActive(true);
		}
	}
}
