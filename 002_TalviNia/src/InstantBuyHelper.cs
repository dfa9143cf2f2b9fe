/*
 * Builds featured-item popups from rules data and starts direct purchases. CreateInstantBuyPopup
 * localizes the gear's name and description and shows the store price when payments are possible,
 * otherwise an unavailable label. The instance methods close all popups, move to the store screen,
 * and call Pay on the Android current activity.
 */
using UnityEngine;

public class InstantBuyHelper : MonoBehaviour
{
	// Use this for initialization
	private void Start ()
	{
	
	}
	
	// Update is called once per frame
	private void Update ()
	{
	
	}

	public static void CreateInstantBuyPopup(string basePopup, string featuredItem)
	{
		Rules.Popup popup = Rules.RulesManager.Instance().GetByName<Rules.Popup>( basePopup , true);
		Rules.Wargear gear = Rules.RulesManager.Instance().GetByName<Rules.Wargear>(featuredItem, true);

		// The season opener popup is skipped once the player has the purchase flag set.
		if(gear.name == "season_opener111") {
			PlayerData myPlayerData = Singleton<GameManager>.Instance.SavedData.PersistentPlayerData;
			//Won't show the popup if player already purchased season opener pack
			if(myPlayerData.hasPurchasedSeasonOpener == true) {
				return;
			}
		}

		TalviNia.PopupManager.PopupInfo info = new TalviNia.PopupManager.PopupInfo(popup);
		info.title = TalviNia.LocManager.Instance.GetLocString(gear.locName.id);
		info.description = TalviNia.LocManager.Instance.GetLocString(gear.locDescription.id);

		// The price comes from the store's product info for the featured item's name.
		if (TalviNia.StoreManager.Instance.CanMakePayments())
		{
			TalviNia.StoreManager.StoreProduct product = TalviNia.StoreManager.Instance.GetProductInfo(featuredItem);
			info.extraInfo = product.price;
		}
		else
		{
			info.extraInfo = TalviNia.LocManager.Instance.GetLocString("unavailable_id");
		}

		TalviNia.PopupManager.Instance.RequestPopup(info);
	}
	
	public void InstantBuyGold()
	{
		InstantBuy("gold_m");
	}
	
	public void InstantBuyTickets()
	{
		InstantBuy("tickets_refill");
	}
	
	public void InstantBuySeasonOpener()
	{
		InstantBuy("season_opener");
	}
	
	private void InstantBuy(string item)
	{
		// Closes the dialogs of every global popup manager, then changes scene, then calls the
		// Java method Pay on the current activity. This requires the Android Unity player.
		for (int i = 0, count = TalviNia.PopupUIManager.GlobalUIPopupManagers.Count; i < count; ++i)
			TalviNia.PopupUIManager.GlobalUIPopupManagers[i].CloseAllPopupDialog();

		Singleton<GameManager>.Instance.TransitionScene("store_screen", false);

		// Payment button
		AndroidJavaClass jc = new AndroidJavaClass("com.unity3d.player.UnityPlayer");
        AndroidJavaObject jo = jc.GetStatic<AndroidJavaObject>("currentActivity");

			jo.Call ("Pay", "" + 19);
	}
}
