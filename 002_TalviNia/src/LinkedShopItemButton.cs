/*
 * When clicked while enabled, stores this button's itemShopScreenSetup in the GameManager session
 * data. Awake subscribes to the assigned UIEventListener. That subscription stays active when the
 * component is disabled, which is why the handler checks enabled.
 */
using UnityEngine;

public class LinkedShopItemButton : MonoBehaviour
{
    public UIEventListener m_uiEventListener;
    public SessionData.ItemShopScreenSetup itemShopScreenSetup = new SessionData.ItemShopScreenSetup();
    public void Awake()
    {
        m_uiEventListener.onClick += OnButtonPressed;
    }
    public void Update()
    {
    }
    public void OnButtonPressed(GameObject source)
    {
        if (enabled)
        {
            Debug.LogError("OnButtonPressde");
            Singleton<GameManager>.Instance.SessionData.itemShopScreenSetup = itemShopScreenSetup;
        }
    }


}
