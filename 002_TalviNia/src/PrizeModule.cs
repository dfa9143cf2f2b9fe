/*
 * Shows a prize as an icon and a value. A string or IconType picks which of three assigned
 * textures supplies the ICON sprite's name, and SetValue writes the VALUE label.
 */
using System.Collections.Generic;
using UnityEngine;

public class PrizeModule : ModuleContext
{
    public enum IconType
    {
        Ticket,
        Currency,
        Premium
    }

    /// <summary>
    /// Both "Premium" and "PremiumCurrency" map to the premium icon. Any other string makes the
    /// dictionary indexer in ChangeSprite(string) throw KeyNotFoundException.
    /// </summary>
    readonly Dictionary<string, IconType> m_stringToSprite = new Dictionary<string, IconType>();

    public Texture m_ticketIcon;
    public Texture m_currencyIcon;
    public Texture m_premiumCurrencyIcon;

    public PrizeModule()
    {
        m_stringToSprite.Add("Ticket", IconType.Ticket );
        m_stringToSprite.Add( "Currency", IconType.Currency );
        m_stringToSprite.Add( "Premium", IconType.Premium );
        m_stringToSprite.Add( "PremiumCurrency", IconType.Premium );
    }

    public void ChangeSprite(string iconType)
    {
        ChangeSprite(m_stringToSprite[iconType]);
    }

    public void ChangeSprite(IconType type)
    {
        string spriteName = string.Empty;

        switch (type)
        {
            case IconType.Ticket:
                spriteName = m_ticketIcon.name;
                break;
            case IconType.Currency:
                spriteName = m_currencyIcon.name;
                break;
            case IconType.Premium:
                spriteName = m_premiumCurrencyIcon.name;
                break;
        }

        this.GetElement<UISlicedSprite>("ICON").spriteName = spriteName;
    }

    public void SetValue(string value)
    {
        this.GetElement<UILabel>("VALUE").text = value;
    }

    public void SetValue(int value)
    {
        this.GetElement<UILabel>("VALUE").text = value.ToString();
    }
}
