/*
 * Shows either a medal sprite or a user avatar in one goal icon. Awake must run first to look up
 * the "MEDAL" sprite controller and the "AVATAR" texture. Each medal method hides the avatar
 * texture.
 */
using UnityEngine;

public class GoalIconModule : ModuleContext
{
    private UITexture m_texture;
    private SpriteController m_spriteController; 

    public override void Awake()
    {
        base.Awake();

        m_spriteController = GetSpriteController("MEDAL");
        m_texture = this.GetElement<UITexture>("AVATAR");
    }

    public void ShowBronzeMedal()
    {
        m_spriteController.SetSprite("BRONZE");
        m_texture.enabled = false;
    }

    public void ShowSilverMedal()
    {
        m_spriteController.SetSprite("SILVER");
        m_texture.enabled = false;
    }

    public void ShowGoldMedal()
    {
        m_spriteController.SetSprite("GOLD");
        m_texture.enabled = false;
    }

    /// <summary>
    /// This hides the medal sprites and passes the texture to the user to fill, but it never sets
    /// texture.enabled, so a texture disabled by a medal call stays disabled.
    /// </summary>
    public void ShowUserAvatar(OnlineUser user)
    {
        m_spriteController.HideAllSprites();
        user.GetPicture(m_texture);
    }
}
