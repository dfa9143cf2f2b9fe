/*
 * Handles the reset-progress confirmation. Confirming clears local save data, flushes persistence
 * and asks the online manager to reset player data, then swaps the buttons for a loading indicator
 * while a coroutine waits. Once PlayerDataReset is true, the coroutine clears the flag and the
 * login scores, reinitialises saved data, hides the popup and restores the buttons. Aborting
 * closes the confirmation and reopens the settings popup.
 */
using System.Collections;
using System.Collections.Generic;
using TalviNia;
using UnityEngine;

public class ResetProgressHelper : MonoBehaviour
{
    public PopupUIManager m_popupManager;
    public UIButton m_confirmationButton;
    public UIButton m_cancelButton;
    public GameObject m_loadingIndicator;

    private void ResetConfirmed()
    {
        SavedData.ClearPlayerSavedData();
        PersistenceManager.Instance.FlushCache();
        FRSOnlineManager.FRSInstance.ResetPlayerData();
        m_confirmationButton.gameObject.SetActive(false);
        m_cancelButton.gameObject.SetActive(false);
        m_loadingIndicator.SetActive(true);
        StartCoroutine(ResetFinished());
    }

    private IEnumerator ResetFinished()
    {
        while (!FRSOnlineManager.FRSInstance.PlayerDataReset)
        {
            yield return new WaitForEndOfFrame();
        }
        // Clearing the flag means a later reset waits for a new completion signal.
        FRSOnlineManager.FRSInstance.PlayerDataReset = false;
        FRSOnlineManager.FRSInstance.ClearLoginScores();
        Singleton<GameManager>.Instance.SavedData.Initialize();
        m_popupManager.GetPopupByName("confirmation_reset").SetActive(false);
        m_confirmationButton.gameObject.SetActive(true);
        m_cancelButton.gameObject.SetActive(true);
        m_loadingIndicator.SetActive(false);
        yield return null;
    }

    private void ResetAborted()
    {
        m_popupManager.ClosePopupDialog("confirmation_reset");
        m_popupManager.GetPopupByName("confirmation_reset").SetActive(false);
        m_popupManager.GetPopupByName("settings").SetActive(true);
    }
}
