/*
 * Shows a cost as the value text next to one currency icon.
 */
using UnityEngine;

public class InventoryCostDisplayModule : ModuleContext
{
    public enum CurrencyType
    {
        Loot,
        Gold
    }

    public void Display(InventoryCostDisplayModule.CurrencyType type, int value)
    {
        GetElement<UILabel>("VALUE_TEXT").text = value.ToString();

        // Both icons are hidden first, so only the icon matching the given type ends up visible.
        SetElementActive("LOOT_ICON", false);
        SetElementActive("GOLD_ICON", false);

        switch(type)
        {
        case CurrencyType.Gold:
            SetElementActive("GOLD_ICON", true);
            break;
        case CurrencyType.Loot:
            SetElementActive("LOOT_ICON", true);
            break;
        }
    }
}
