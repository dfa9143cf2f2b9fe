using cn.com.rhino.isometric;
using UnityEngine;

public class BoostButtonModule : ModuleContext
{
	public BoostButtonModule()
	{
	}

	public void RefreshButton()
	{
		UILabel element = this.GetElement<UILabel>("Label_flow_number");
		UILabel element2 = this.GetElement<UILabel>("Label_rewind_number");
		UILabel element3 = this.GetElement<UILabel>("Label_wax_number");
		UILabel element4 = this.GetElement<UILabel>("Label_restart_number");
		// Throws if any of the four boost keys is missing or a label is not found.
		element.text = Singleton<GameManager>.Instance.SavedData.PersistentPlayerData.boosts["f"].Num.ToString();
		element2.text = Singleton<GameManager>.Instance.SavedData.PersistentPlayerData.boosts["rw"].Num.ToString();
		element3.text = Singleton<GameManager>.Instance.SavedData.PersistentPlayerData.boosts["w"].Num.ToString();
		element4.text = Singleton<GameManager>.Instance.SavedData.PersistentPlayerData.boosts["rs"].Num.ToString();
	}
}
