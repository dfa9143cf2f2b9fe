/*
 * Confirming logout writes a "Logout" value of 1 to PlayerPrefs, logs out FacebookSN through
 * OnlineManager, then closes and deactivates the "logout_facebook" popup. Aborting only closes and
 * deactivates the popup.
 */
using TalviNia;
using UnityEngine;

public class LogoutFacebookHelper : MonoBehaviour
{
    public PopupUIManager m_popupManager;

    private void LogoutConfirmed()
    {
        PlayerPrefs.SetInt("Logout", 1);
        Singleton<OnlineManager>.Instance.Logout(typeof(FacebookSN));
        m_popupManager.ClosePopupDialog("logout_facebook");
        m_popupManager.GetPopupByName("logout_facebook").SetActive(false);
    }

    private void LogoutAborted()
    {
        m_popupManager.ClosePopupDialog("logout_facebook");
        m_popupManager.GetPopupByName("logout_facebook").SetActive(false);
    }
}
