/*
 * Fills a category tile: it toggles the "new" element, sets a localisation ID on the category
 * label, names the icon sprite after a texture and prints a quantity. Each setter looks up its
 * element by name and silently skips the change when the lookup returns null.
 */
using UnityEngine;

public class InventoryCategoryModule : ModuleContext
{
    public InventoryCategoryModule()
    { }

    public void SetNew(bool isNew)
    {
        SetElementActive("new", isNew);
    }

    public void SetCategoryName(string nameID)
    {
        LocaliseLabel label = GetLocaliseLabel("label_category");
        if (label != null)
        { label.locID = nameID; }
    }

    public void SetCategoryIcon(Texture icon)
    {
        UISprite sprite = GetElement<UISprite>("img_category");
        if (sprite != null)
        { sprite.spriteName = icon.name; }
    }

    public void SetCategoryQuantity(int quantity)
    {
        UILabel label = GetElement<UILabel>("label_quantity");
        if (label != null)
        { label.text = quantity.ToString(); }
    }
}
