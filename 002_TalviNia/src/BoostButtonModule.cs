/*
 * Shows how many of each of four boosts the player holds, reading each count from the saved player
 * data in GameManager into its label whenever RefreshButton is called.
 */
using cn.com.rhino.isometric;
using UnityEngine;

public class BoostButtonModule : ModuleContext
{
	public BoostButtonModule()
	{
	}

	public void RefreshButton()
	{
		UILabel flowLabel = this.GetElement<UILabel>("Label_flow_number");
		UILabel rewindLabel = this.GetElement<UILabel>("Label_rewind_number");
		UILabel waxLabel = this.GetElement<UILabel>("Label_wax_number");
		UILabel restartLabel = this.GetElement<UILabel>("Label_restart_number");
		// Expects all four labels and the keys "f", "rw", "w" and "rs" in boosts to exist, since
		// none of them is checked here.
		flowLabel.text = Singleton<GameManager>.Instance.SavedData.PersistentPlayerData.boosts["f"].Num.ToString();
		rewindLabel.text = Singleton<GameManager>.Instance.SavedData.PersistentPlayerData.boosts["rw"].Num.ToString();
		waxLabel.text = Singleton<GameManager>.Instance.SavedData.PersistentPlayerData.boosts["w"].Num.ToString();
		restartLabel.text = Singleton<GameManager>.Instance.SavedData.PersistentPlayerData.boosts["rs"].Num.ToString();
	}
}
