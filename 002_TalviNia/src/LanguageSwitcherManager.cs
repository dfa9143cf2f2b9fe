/*
 * Builds a language picker from per-language boolean flags and applies the chosen language through
 * LocManager. Awake publishes the singleton and records the enabled languages in flag order. When
 * the panel, grid and item prefab are all assigned, Start creates one list item per enabled
 * language, and each item's LanguageSelectClick routes its click back to OnSelectLanguage(string);
 * the panel is then hidden until OnClick shows it. A language can also be chosen from a
 * LanguageText value or from the device's SystemLanguage, and each path updates the label and flag
 * sprite and hides the list.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Text;
using TalviNia;

/// <summary>
/// Sits on each spawned list item. AddLanguageChild sets Language to the enum member name, and a
/// click passes that name to the manager.
/// </summary>
public class LanguageSelectClick : MonoBehaviour {
	
	public string Language = string.Empty;
	
	public void OnLanguageClick()
	{
		LanguageSwitcherManager.Instance.OnSelectLanguage(Language);
	}

}
public class LanguageSwitcherManager : MonoBehaviour 
{
	public UIDraggablePanel LanguageListPanel;
	public UIGrid           LanguageGrid;
	public GameObject       LanguageItem;
	public UILabel          LangLbl;
	public UISprite         LangSpt;

	public bool English = true;
	public bool French = false;
	public bool Italian = false;
	public bool German = false;
	public bool Spanish = false;
	public bool Russian = false;
	public bool Japanese = false;
	public bool Korean = false;
	public bool Chinese = false;
	public bool Hindi = false;
	public bool Portuguese = false;
	public bool Polish = false;
	public bool Turkish = false;

	/// <summary>
	/// Filled in Awake in the order the flags are checked, from English through to Turkish.
	/// </summary>
	private List<LanguageText> enabledLanguages = new List<LanguageText>();
	
	#region Singleton
	private static LanguageSwitcherManager instance = null;
	public List<LanguageText> EnabledLanguages
	{
		get {
			return enabledLanguages;	
		}	
	}
	public static LanguageSwitcherManager Instance
	{
		get { return instance; }
	}
	
	void Awake()
    {
		
        // The static instance is overwritten by each Awake, so if two managers exist, the last one
        // to wake is used.
        instance = this;
		if (English)
		{
			enabledLanguages.Add(LanguageText.English);	
		}

		if (French)
		{
			enabledLanguages.Add(LanguageText.Français);	
		}

		if (Italian)
		{
			enabledLanguages.Add(LanguageText.Italiano);	
		}

		if (German)
		{
			enabledLanguages.Add(LanguageText.Deutsch);	
		}
		
		if (Spanish)
		{
			enabledLanguages.Add(LanguageText.Español);	
		}
		
		if (Russian)
		{
			enabledLanguages.Add(LanguageText.Pусский);	
		}

		if (Japanese)
		{
			enabledLanguages.Add(LanguageText.日本人);	
		}

		if (Korean)
		{
			enabledLanguages.Add(LanguageText.한국의);	
		}
		
		if (Chinese)
		{
			enabledLanguages.Add(LanguageText.中文);	
		}

		if (Hindi)
		{
			enabledLanguages.Add(LanguageText.Hindi);	
		}
		
		if (Portuguese)
		{
			enabledLanguages.Add(LanguageText.Português);	
		}
		if (Polish)
		{
			enabledLanguages.Add(LanguageText.Polski);	
		}
		if (Turkish)
		{
			enabledLanguages.Add(LanguageText.Türkçe);	
		}
    }
	#endregion
	
	// Use this for initialization
	void Start () 
	{
		if(LanguageItem != null && LanguageGrid != null && LanguageListPanel != null)
		{
			// Reposition runs before and after the items are added; the second call lays out the
			// new items, after which the scroll position is reset and the panel is hidden.
			LanguageGrid.Reposition();	
			
			if (English)
			{
				AddLanguageChild(LanguageText.English);	
			}

			if (French)
			{
				AddLanguageChild(LanguageText.Français);	
			}
			
			if (Italian)
			{
				AddLanguageChild(LanguageText.Italiano);	
			}

			if (German)
			{
				AddLanguageChild(LanguageText.Deutsch);	
			}

			if (Spanish)
			{
				AddLanguageChild(LanguageText.Español);	
			}			

			if (Russian)
			{
				AddLanguageChild(LanguageText.Pусский);	
			}
			
			if (Japanese)
			{
				AddLanguageChild(LanguageText.日本人);	
			}
			
			if (Korean)
			{
				AddLanguageChild(LanguageText.한국의);	
			}
			
			if (Chinese)
			{
				AddLanguageChild(LanguageText.中文);	
			}
			if (Hindi)
			{
				AddLanguageChild(LanguageText.Hindi);	
			}
			
			if (Portuguese)
			{
				AddLanguageChild(LanguageText.Português);	
			}
			if (Polish)
			{
				AddLanguageChild(LanguageText.Polski);	
			}
			if (Turkish)
			{
				AddLanguageChild(LanguageText.Türkçe);	
			}
			
			LanguageGrid.Reposition();
			LanguageListPanel.ResetPosition();
			LanguageListPanel.gameObject.SetActive(false);
		}
	}
	
	private void AddLanguageChild(LanguageText lt)
	{
		GameObject child = NGUITools.AddChild(LanguageGrid.gameObject, LanguageItem);
			
		UILabel[] allLabels = child.GetComponentsInChildren<UILabel>();
		
		foreach (UILabel lbl in allLabels)
		{
			// Only the label named LanguageLbl and the sprite named FlagSprite are filled; other
			// children keep their prefab values.
			switch (lbl.name)
			{
				case "LanguageLbl":
					lbl.text = lt.ToString();
					break;
				default:
					break;
			}
		}

		UISprite[] allSprites = child.GetComponentsInChildren<UISprite>();
		
		foreach (UISprite spt in allSprites)
		{
			switch (spt.name)
			{
				case "FlagSprite":
					spt.spriteName = GetLangFlagSpriteName(lt.ToString());
					break;
				default:
					break;
			}
		}		
		
		// The item prefab needs a LanguageSelectClick on its root object, because the result is
		// used directly.
		LanguageSelectClick lsc = child.GetComponent<LanguageSelectClick>();
		lsc.Language = lt.ToString();
	}

	// Update is called once per frame
	void Update () 
	{
	}
	
	private void OnDestroy()
	{
	}
	
	public void OnClick()
	{
		LanguageListPanel.gameObject.SetActive(true);
	}
	
	public void OnSelectLanguage(string selection)
	{
		Debug.Log("OnSelectLanguage");


		// Enum.Parse needs an exact LanguageText member name, which is what the list items store;
		// an unknown name throws before any UI changes. The cast to LanguageCode keeps the
		// underlying integer value.
		LanguageText lt = (LanguageText)System.Enum.Parse(typeof(LanguageText), selection);
		LocManager.Instance.SelectLanguage((LanguageCode)lt);
		
		if (LangLbl != null)
		{
			LangLbl.text = selection;
		}

		if (LangSpt != null)
		{
			LangSpt.spriteName = GetLangFlagSpriteName(selection);
		}
		
		if (LanguageListPanel != null)
		{
			LanguageListPanel.gameObject.SetActive(false);
		}
	}

	public void OnSelectLanguage(LanguageText selectedLanguage)
	{
		LocManager.Instance.SelectLanguage((LanguageCode)selectedLanguage);

		string selection = selectedLanguage.ToString();
		
		if (LangLbl != null)
		{
			LangLbl.text = selection;
		}
		
		if (LangSpt != null)
		{
			LangSpt.spriteName = GetLangFlagSpriteName(selection);
		}
		
		if (LanguageListPanel != null)
		{
			LanguageListPanel.gameObject.SetActive(false);
		}
	}

	
	/// <summary>
	/// Maps the device language to a LanguageText, falling back to English for any language without
	/// a case, then applies that language and returns it. Indonesian has a case here but no enable
	/// flag, so it can be applied without appearing in the list.
	/// </summary>
	public LanguageText OnSelectLanguage(SystemLanguage systemLanguage)
	{
		LanguageText defaultLanguage = LanguageText.None;
		
		switch (systemLanguage)
		{
			case SystemLanguage.English:
				defaultLanguage = LanguageText.English;
				break;
			case SystemLanguage.French:
				defaultLanguage = LanguageText.Français;
				break;
			case SystemLanguage.Italian:
				defaultLanguage = LanguageText.Italiano;
				break;
			case SystemLanguage.German:
				defaultLanguage = LanguageText.Deutsch;
				break;
			case SystemLanguage.Spanish:
				defaultLanguage = LanguageText.Español;
				break;
			case SystemLanguage.Russian:
				defaultLanguage = LanguageText.Pусский;
				break;
			case SystemLanguage.Japanese:
				defaultLanguage = LanguageText.日本人;
				break;
			case SystemLanguage.Korean:
				defaultLanguage = LanguageText.한국의;
				break;
			case SystemLanguage.Chinese:
				defaultLanguage = LanguageText.中文;
				break;	
			case SystemLanguage.Portuguese:
				defaultLanguage = LanguageText.Português;
				break;
			case SystemLanguage.Indonesian:
				defaultLanguage = LanguageText.Bahasa_indonesia;
				break;	
			case SystemLanguage.Polish:
				defaultLanguage = LanguageText.Polski;
				break;
			case SystemLanguage.Turkish:
				defaultLanguage = LanguageText.Türkçe;
				break;									
			default:
				defaultLanguage = LanguageText.English;
				break;
		}
		OnSelectLanguage( defaultLanguage );
		return defaultLanguage;
	}
	
	private string GetLangFlagSpriteName(string lang)
	{
		// The flag sprite name is the LanguageCode member name with the same integer value as the
		// LanguageText; the StringBuilder only copies that name.
		LanguageText lt = (LanguageText)System.Enum.Parse(typeof(LanguageText), lang);

		LanguageCode lc = (LanguageCode)lt;
		
		StringBuilder sb = new StringBuilder();
		
		sb.Append(lc.ToString());
		
		return sb.ToString();
	}


	
}
