/*
 * Debug screen where each Space key press closes open popup dialogs, hides rewind status elements
 * and clears queued popup requests. It then runs the popup named in popupName, clearing that name,
 * or otherwise the next popup from all rules popups.
 */
using UnityEngine;
using Rules;

using System.Collections.Generic;

public class TestPopupScreenContext : ScreenContext
{
	private int index = 0;
	
	public string popupName = string.Empty;
	
	private List<Popup> rulesPopups = new List<Popup>();
	
	public override void Start()
	{
		base.Start();
		rulesPopups = Rules.RulesManager.instance.GetAllOfType<Rules.Popup>();
	}
	
	public void Update()
	{
		if(Input.GetKeyDown(KeyCode.Space))
		{
			foreach(TalviNia.PopupUIManager uiManager in TalviNia.PopupUIManager.GlobalUIPopupManagers)
			{
				uiManager.CloseAllPopupDialog();
			}
			
			UIElementTag[] rewindElements = UIElementTag.GetElements("gameplay_status_rewind").ToArray();
			
			foreach(UIElementTag e in rewindElements)
			{
				e.gameObject.SetActive(false);
			}			
			
			TalviNia.PopupManager.Instance.ClearAllRequests();
		
		
			if(!string.IsNullOrEmpty(popupName))
			{
				Popup popup = Rules.RulesManager.instance.GetByName<Rules.Popup>(popupName, true);
				Debug.Log("Popup : " + popupName);
				popup.Execute();
				popupName = string.Empty;
			}
			else
			{
				// Cycles with wrap-around: with three popups, presses show indices 1, 2, 0, 1…, so
				// the first press starts at index 1.
				index = (index + 1) % rulesPopups.Count;
				Debug.Log("Popup : " + rulesPopups[index].name);
				rulesPopups[index].Execute();
			}
		}
	}
	
}
