/*
 * Keeps the chosen language as an index into LanguageSwitcherManager's enabled languages, saves it
 * under "Language" and swaps the reference fonts to match. Start restores the saved index or finds
 * English. The left and right toggles step through the list with wraparound, and each step ends in
 * SetLanguage.
 */
using UnityEngine;
using TalviNia;

/// <summary>
/// Language settings module.
/// </summary>
public class LanguageSettingsModule : ModuleContext
{
	public SettingsController settingsController;
	public LanguageFontInfo languageFontInfo;
	
	private int currentLanguageID;
	
	public void Start()
	{
		// Without a saved index, English's position in the enabled list is used, or 0 if English
		// is not enabled.
		int localizationLanguageID = 0;
				
		if(PlayerPrefs.HasKey("Language"))
		{
			localizationLanguageID = PlayerPrefs.GetInt("Language");
		}
		else
		{
			for(int i = 0; i < LanguageSwitcherManager.Instance.EnabledLanguages.Count; i++)
			{
				if(LanguageSwitcherManager.Instance.EnabledLanguages[i] == LanguageText.English)
				{
					localizationLanguageID = i;
					break;
				}
			}
		}

		SetLanguage(localizationLanguageID);
	}

	/// <summary>
	/// A null new font leaves that reference font's current replacement in place.
	/// </summary>
	public static void SetReferenceFonts(UIFont referenceFont140, UIFont referenceFont64, UIFont newFont140, UIFont newFont64)
	{

		if (newFont140)
			referenceFont140.replacement = newFont140;

		if (newFont64)
			referenceFont64.replacement = newFont64;
	}

	private void SetLanguageFont(int languageID)
	{
		if(languageFontInfo)
		{
			// Every listed language up to Türkçe gets the japanese font pair. 한국의 gets the korean
			// pair, and 中文 and any other language get the chinese pair.
			switch (LanguageSwitcherManager.Instance.EnabledLanguages[currentLanguageID])
			{
				case(LanguageText.English):
				case(LanguageText.Français):
				case(LanguageText.Italiano):
				case(LanguageText.Deutsch):
				case(LanguageText.Español):
				case(LanguageText.Pусский):
				case(LanguageText.日本人):
				case(LanguageText.Português):
				case(LanguageText.Polski):
				case(LanguageText.Türkçe):
					SetReferenceFonts(languageFontInfo.referenceLatoBlack140, languageFontInfo.referenceLatoBold64,
					                  languageFontInfo.japanese140, languageFontInfo.japanese64);
					break;
				case(LanguageText.한국의):
					SetReferenceFonts(languageFontInfo.referenceLatoBlack140, languageFontInfo.referenceLatoBold64, 
					                   languageFontInfo.korean140, languageFontInfo.korean64);
					break;
				case(LanguageText.中文):
					SetReferenceFonts(languageFontInfo.referenceLatoBlack140, languageFontInfo.referenceLatoBold64, 
					                   languageFontInfo.chinese140, languageFontInfo.chinese64);
					break;
				default:
					SetReferenceFonts(languageFontInfo.referenceLatoBlack140, languageFontInfo.referenceLatoBold64, 
					                   languageFontInfo.chinese140, languageFontInfo.chinese64);
					break;
			}
		}
	}
	
	private void SetLanguage(int languageID)
	{		
		currentLanguageID = languageID;
		
		LanguageText selectedLanguage = LanguageSwitcherManager.Instance.EnabledLanguages[currentLanguageID];

		// ErrorDefault is neither saved nor applied, but the settings controller and the fonts are
		// still updated.
		if (selectedLanguage != LanguageText.ErrorDefault)
		{
			PlayerPrefs.SetInt("Language", currentLanguageID);
			LanguageSwitcherManager.Instance.OnSelectLanguage(selectedLanguage);
		}
		if (settingsController != null)
			settingsController.OnSetLanguage ();
		
		SetLanguageFont(languageID);
	}
	
	public void LeftButtonToggle()
	{
		// Stepping left from 0 wraps to the last index: with five enabled languages, 0 becomes 4.
		currentLanguageID -= 1;
		if(currentLanguageID < 0)
		{
			currentLanguageID = LanguageSwitcherManager.Instance.EnabledLanguages.Count - 1;
		}
				
		SetLanguage(currentLanguageID);
	}
	
	public void RightButtonToggle()
	{
		// Stepping right past the last index wraps back to 0.
		currentLanguageID += 1;
		if(currentLanguageID >= LanguageSwitcherManager.Instance.EnabledLanguages.Count)
		{
			currentLanguageID = 0;
		}
		
		SetLanguage(currentLanguageID);
	}
}
