/*
 * Every member is abstract, so a screen deriving from ScreenContext through this class must supply
 * all the inventory hooks before it can be instantiated.
 */
using System.Collections.Generic;
using Rules;

namespace TalviNia
{
	/// <summary>
	/// The screen hooks CommonInventoryManager calls: item states, gear lists, and the views of
	/// categories, items and attributes.
	/// </summary>
	public abstract class CommonInventoryCallbacks : ScreenContext
	{
		public abstract CommonInventoryManager.ItemStateInfo[] GetItemStateInfo();

		/// <summary>
		/// Takes both the gear on offer and the statuses the player already owns, and returns a
		/// list of item statuses.
		/// </summary>
		public abstract List<CommonInventoryManager.ItemStatus> DetermineItemStatuses(List<Wargear> availableGear, List<CommonInventoryManager.ItemStatus> playerOwnedGear);

		public abstract List<ModifierType> GetGearModifiers();

		public abstract void PopulateCategories(List<string> categories, int currentCategory);

		public abstract void PopulateItems(List<CommonInventoryManager.ItemStatus> items, int currentItem);

		public abstract void PopulateAttributes(List<CommonInventoryManager.Attribute> attributes);

		public abstract void RefreshModel();

		/// <summary>
		/// Its int result has the same type as the currentItem argument that PopulateItems receives
		/// along with the item list.
		/// </summary>
		public abstract int DetermineCurrentItem(List<CommonInventoryManager.ItemStatus> items);

		public abstract void RefreshItemStatuses();

		public abstract void SavePlayerOwnedGear(List<CommonInventoryManager.ItemStatus> playerGear);
	}
}
