using System;
using System.Collections.Generic;
using TalviNia;
using UnityEngine;

/// <summary>
/// The settings popup (opened by Open, on the Popup beside it): sound switches (prefs Music / Sfx, applied through AudioControllerHelper),
/// quality (pref Quality, then OnQualitySettingsChanged) and label refresh on a language change.
/// </summary>
public class SettingsController : MonoBehaviour
{
	public event Action OnQualitySettingsChanged;

	public void Open()
	{
		GetComponent<Popup>().SetActive(true);
	}

	public void OnSetLanguage()
	{
		foreach (LocaliseLabel label in FindObjectsOfType<LocaliseLabel>())
		{
			if (!string.IsNullOrEmpty(label.locID))
			{
				label.DoLocaliseLabel();
			}
		}
	}

	public void ToggleMusic()
	{
		TogglePref("Music");
	}

	public void ToggleSfx()
	{
		TogglePref("Sfx");
	}

	public void QualityFastest()
	{
		SetQuality("Fastest");
	}

	public void QualityBeautiful()
	{
		SetQuality("Beautiful");
	}

	private void TogglePref(string key)
	{
		PlayerPrefs.SetInt(key, PlayerPrefs.GetInt(key) == 0 ? 1 : 0);
		PlayerPrefs.Save();
		AudioControllerHelper helper = (AudioControllerHelper)FindObjectOfType(typeof(AudioControllerHelper));
		if (helper != null)
		{
			helper.Awake();
		}
	}

	private void SetQuality(string levelName)
	{
		int level = Array.IndexOf(QualitySettings.names, levelName);
		if (level < 0 || level == QualitySettings.GetQualityLevel())
		{
			return;
		}
		QualitySettings.SetQualityLevel(level, false);
		PlayerPrefs.SetInt("Quality", level);
		PlayerPrefs.Save();
		if (OnQualitySettingsChanged != null)
		{
			OnQualitySettingsChanged();
		}
	}
}

public static class NGUIHelper
{
	public enum TextCaseFormat
	{
		Normal,
		Upper,
		Lower
	}
}

public static class NGUIHelperFunctions
{
	public static void SetLabelText(UILabel label, string text)
	{
		label.text = text;
	}

	public static void SetLabelLocID(UILabel label, string locID, NGUIHelper.TextCaseFormat format = NGUIHelper.TextCaseFormat.Normal)
	{
		string text = LocManager.Instance.GetLocString(locID);
		label.text = format == NGUIHelper.TextCaseFormat.Upper ? text.ToUpper() : (format == NGUIHelper.TextCaseFormat.Lower ? text.ToLower() : text);
	}
}

/// <summary>
/// On click fires m_eventName on the rules of the rules Object it is set to (Buy, Deliver, Equip),
/// through the current screen's RulesHandle.
/// </summary>
public class RulesButton : MonoBehaviour
{
	public string m_rulesObjectName;
	public string m_eventName = "button_pressed";

	public void SetRulesObjectName(string objectName)
	{
		m_rulesObjectName = objectName;
	}

	public void OnClick()
	{
		if (!string.IsNullOrEmpty(m_rulesObjectName) && ScreenContext.Instance != null)
		{
			Rules.Object desc = Rules.RulesManager.instance.GetByName<Rules.Object>(m_rulesObjectName, true);
			RulesHandle.FindByGameObject(ScreenContext.Instance.gameObject).FireEventOnRuleList(m_eventName, desc.ruleList);
		}
	}
}

/// <summary>
/// While enabled, a click asks the current screen to leave for sceneName.
/// </summary>
public class ButtonSceneChange : MonoBehaviour
{
	public string sceneName;

	public void OnClick()
	{
		if (enabled && ScreenContext.Instance != null)
		{
			ScreenContext.Instance.TransitionScreen(gameObject);
		}
	}
}

/// <summary>
/// A sparkle on a UI element; Sparkle() calls the delegates registered on it.
/// </summary>
public class UISparkle : MonoBehaviour
{
	public delegate void OnUISparkleDelegate(UISparkle sparkle);

	public event OnUISparkleDelegate OnSparkle;

	public void Sparkle()
	{
		if (OnSparkle != null)
		{
			OnSparkle(this);
		}
	}
}

/// <summary>
/// Lays its active child rows out top down, each the height of its widgets plus padding; while
/// locked the rows stay where they are.
/// </summary>
public class UITableHacked : MonoBehaviour
{
	public Vector2 padding;
	public bool repositionNow;
	public bool sorted;
	private bool m_locked;

	public void Update()
	{
		if (repositionNow)
		{
			repositionNow = false;
			Reposition();
		}
	}

	public void SetItemLock(bool locked)
	{
		m_locked = locked;
	}

	public void Reposition()
	{
		if (m_locked)
		{
			return;
		}
		List<Transform> rows = new List<Transform>();
		foreach (Transform child in transform)
		{
			if (child.gameObject.activeSelf)
			{
				rows.Add(child);
			}
		}
		if (sorted)
		{
			rows.Sort(delegate(Transform a, Transform b) { return string.Compare(a.name, b.name); });
		}
		float y = -padding.y;
		foreach (Transform row in rows)
		{
			row.localPosition = new Vector3(padding.x, y, row.localPosition.z);
			y -= NGUIMath.CalculateRelativeWidgetBounds(row).size.y + padding.y * 2f;
		}
	}
}

/// <summary>
/// A popup's transition curves over totalTime seconds.
/// </summary>
public class AnimationCurveData : MonoBehaviour
{
	public float totalTime;
	public AnimationCurve animCurveScaleX;
	public AnimationCurve animCurveScaleY;
	public AnimationCurve animCurvePosX;
	public AnimationCurve animCurvePosY;
}

/// <summary>
/// The self-controls panel of the landing screen; onOpen shows it.
/// </summary>
public class AutoCtril : MonoBehaviour
{
	public GameObject panel;

	public void onOpen()
	{
		if (panel != null)
		{
			panel.SetActive(true);
		}
	}
}

/// <summary>
/// Where the campaign map was scrolled to, kept between visits.
/// </summary>
public class CampaignScrollPosition
{
	public float dragAmount;
}
