/*
 * Drives an inventory item tile. Text, price currency, category icon and tier colour are set
 * directly. SetState maps an inventory state to one state element on the tile and to one drawer
 * panel under the "drawer" element. The last state and drawer names are remembered, so repeating a
 * state changes nothing, and a change switches off the previous element before switching on the
 * new one. SetWargear has to run before SetState, because the buy drawers depend on the stored
 * wargear's delivery time.
 */
using Utilities;
using UnityEngine;
using Rules;

public class InventoryItemModule : ModuleContext
{
    /// <summary>
    /// Name of the state element last switched on; it is null before the first SetState and after a
    /// state with no mapping.
    /// </summary>
    public string LastStateName => m_lastStateName;

    public void SetBrandName(TalviNia.LocString brand)
    {
        SetAndLocaliseLabel("Brand_Label", brand.id);
    }

    public void SetItemName(TalviNia.LocString name)
    {
        SetAndLocaliseLabel("Label", name.id);
    }

    /// <summary>
    /// The currency setters find PriceObject and drive its SpriteController with
    /// SetSprite("Creds"), SetSprite("Gold") or HideAllSprites. When PriceObject is missing, the
    /// tile is left untouched.
    /// </summary>
    public void SetCurrencyTypeCreds()
    {
        GameObject priceObject = TryGetElement("PriceObject");
        if (priceObject != null)
        {
            SpriteController spriteController = priceObject.GetComponent<SpriteController>();
            spriteController.SetSprite("Creds");
        }
    }

    public void SetCurrencyTypeGold()
    {
        GameObject priceObject = TryGetElement("PriceObject");
        if (priceObject != null)
        {
            SpriteController spriteController = priceObject.GetComponent<SpriteController>();
            spriteController.SetSprite("Gold");
        }
    }

    public void SetCurrencyTypeNone()
    {
        GameObject priceObject = TryGetElement("PriceObject");
        if (priceObject != null)
        {
            SpriteController spriteController = priceObject.GetComponent<SpriteController>();
            spriteController.HideAllSprites();
        }
    }

    public void SetCategoryIcon(Texture icon)
    {
        UISprite sprite = GetElement<UISprite>("Category_icon");
        if (sprite != null)
        { sprite.spriteName = icon.name; }
    }

    /// <summary>
    /// Unlike the Texture overload, this one switches the sprite's atlas as well as its name.
    /// </summary>
    public void SetCategoryIcon(string icon, UIAtlas atlas)
    {
        UISprite sprite = GetElement<UISprite>("Category_icon");
        if (sprite != null)
        {
            sprite.atlas = atlas;
            sprite.spriteName = icon;
        }
    }

    public void SetTierColour(Color tierColor)
    {
        UISlicedSprite sprite = GetElement<UISlicedSprite>("tier_colour");
        if (sprite != null)
        { sprite.color = tierColor; }
    }

    /// <summary>
    /// Read only by SetState to choose between the buy drawers; a null wargear counts as having no
    /// delivery time.
    /// </summary>
    Rules.Wargear m_wargear;
    public void SetWargear(Rules.Wargear wargear)
    {
        m_wargear = wargear;
    }

    string m_lastStateName;
    string m_lastDrawerName;
    /// <summary>
    /// Example: Purchaseable with a wargear whose deliverytime is 3600 gives the state "state_buy"
    /// and the drawer "state_buy_delivery". Moving from there to NewlyAvailable changes only the
    /// state element, to "state_new", because the drawer name stays the same.
    /// </summary>
    public void SetState(TalviNia.CommonInventoryManager.InventoryStates state)
    {
        string stateName = null;
        string drawerName = null;
        switch (state)
        {
            case TalviNia.CommonInventoryManager.InventoryStates.Equipped:
                stateName = "state_equipped";
                drawerName = "state_equipped";
                break;
            case TalviNia.CommonInventoryManager.InventoryStates.InDelivery:
                stateName = "state_indelivery";
                drawerName = "state_indelivery";
                break;
            case TalviNia.CommonInventoryManager.InventoryStates.Locked:
                stateName = "state_locked";
                drawerName = "state_locked";
                break;
            case TalviNia.CommonInventoryManager.InventoryStates.NewlyAvailable:
                stateName = "state_new";

                //Drawer changes depending on whether there is a delivery time.
                if (m_wargear != null && m_wargear.deliverytime > 0)
                {
                    drawerName = "state_buy_delivery";
                }
                else
                {
                    drawerName = "state_buy";
                }

                break;
            case TalviNia.CommonInventoryManager.InventoryStates.NewlyDelivered:
                stateName = "state_new_delivered";
                drawerName = "state_owned";
                break;
            case TalviNia.CommonInventoryManager.InventoryStates.Owned:
                stateName = "state_owned";
                drawerName = "state_owned";
                break;
            case TalviNia.CommonInventoryManager.InventoryStates.Purchaseable:
                stateName = "state_buy";

                //Drawer changes as above.
                if (m_wargear != null && m_wargear.deliverytime > 0)
                {
                    drawerName = "state_buy_delivery";
                }
                else
                {
                    drawerName = "state_buy";
                }

                break;
            // Unmapped states leave both names null, so the previous state and drawer are switched
            // off and nothing replaces them.
            default:
                break;
        }

        // On the first call the last names are null, and both activation helpers ignore null, so
        // only the new elements are touched.
        if (m_lastStateName != stateName)
        {
            ActivateState(m_lastStateName, false);
            ActivateState(stateName, true);
        }

        if (m_lastDrawerName != drawerName)
        {
            ActivateDrawer(m_lastDrawerName, false);
            // This runs after the switch-off call, so m_currentDrawerModule ends up referring to
            // the new drawer rather than the old one.
            ActivateDrawer(drawerName, true);
        }

        m_lastStateName = stateName;
        m_lastDrawerName = drawerName;
    }

    /// <summary>
    /// Holds the ModuleContext of the drawer child last toggled. It changes only when the drawer
    /// name changes, and it becomes null when any lookup fails.
    /// </summary>
    ModuleContext m_currentDrawerModule;
    private void ActivateState(string stateName, bool on)
    {
        if (stateName != null)
        {
            GameObject stateObject = TryGetElement(stateName);
            if (stateObject != null)
            {
                stateObject.SetActive(on);
            }
        }
    }

    /// <summary>
    /// Finds the child named drawerName inside the ModuleContext on the "drawer" element, toggles
    /// it and records that child's ModuleContext. A null name or any failed lookup clears the
    /// record instead.
    /// </summary>
    private void ActivateDrawer(string drawerName, bool on)
    {
        if (drawerName != null)
        {
            GameObject drawerObject = TryGetElement("drawer");
            if (drawerObject != null)
            {
                ModuleContext drawerContext = drawerObject.GetComponent<ModuleContext>();
                GameObject currentDrawerObject = drawerContext.TryGetElement(drawerName);
                if (currentDrawerObject)
                {
                    currentDrawerObject.SetActive(on);
                    m_currentDrawerModule = currentDrawerObject.GetComponent<ModuleContext>();
                    return;
                }
            }
        }
        m_currentDrawerModule = null;
    }

    public ModuleContext GetCurrentDrawerModule()
    {
        return m_currentDrawerModule;
    }
}
