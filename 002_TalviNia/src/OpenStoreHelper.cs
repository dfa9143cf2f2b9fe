/*
 * OpenStore passes a fixed store-page URL to Application.OpenURL.
 */
using TalviNia;
using UnityEngine;

public class OpenStoreHelper : MonoBehaviour
{
    public PopupUIManager m_popupManager;

    private void OpenStore()
    {
        Application.OpenURL("market://details?id=com.example.game");
    }
}
