using TalviNia;

namespace Rules
{
	// The parts of the rules records that use the game's own types.

	public partial class Popup
	{
		public void Execute()
		{
			PopupManager.Instance.RequestPopup(new PopupManager.PopupInfo(this));
		}
	}

	public partial class Node
	{
		public LocString locName;
	}

	public partial class Wargear
	{
		public LocString locName;
		public LocString locDescription;
	}
}
