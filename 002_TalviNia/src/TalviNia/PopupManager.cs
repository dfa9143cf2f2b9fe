using System.Collections.Generic;
using System.Text.RegularExpressions;
using UnityEngine;

namespace TalviNia
{
	/// <summary>
	/// Queues popup requests; each screen's PopupUIManager takes the ones it has a window for, one at
	/// a time. A request no window has taken yet is an overlay its screen may pick up; one still
	/// waiting when the scene changes is dropped, so it never shows on another screen.
	/// </summary>
	public class PopupManager
	{
		public enum ButtonsEnabled
		{
			CLOSE,
			NONE
		}

		public class PopupInfo
		{
			public string name;
			public string title;
			public string description;
			public string extraInfo;
			public string textFormat;
			public string icon;
			public int width;
			public int height;
			public float lifetime = -1f;
			public ButtonsEnabled buttons = ButtonsEnabled.CLOSE;
			public Rules.Popup popupDefinition;

			public PopupInfo(string name)
			{
				this.name = name;
			}

			/// <summary>
			/// A rules popup: its title and description are loc ids.
			/// </summary>
			public PopupInfo(Rules.Popup popup)
			{
				name = popup.name;
				title = popup.title;
				description = popup.description;
				lifetime = popup.lifetime > 0f ? popup.lifetime : -1f;
				textFormat = "loc_id";
				popupDefinition = popup;
			}

			public PopupInfo(string name, string title, string description, string extraInfo, int width, int height, bool closeButton, bool cancelButton, bool looping, float lifetime, float delay, string action, string textFormat, ButtonsEnabled buttons, string icon = null, string iconAtlas = null)
			{
				this.name = name;
				this.title = title;
				this.description = description;
				this.extraInfo = extraInfo;
				this.width = width;
				this.height = height;
				this.lifetime = lifetime;
				this.textFormat = textFormat;
				this.buttons = buttons;
				this.icon = icon;
			}
		}

		private static PopupManager s_instance;
		private List<PopupInfo> m_requests = new List<PopupInfo>();
		private string m_scene;

		public static PopupManager Instance
		{
			get { return s_instance != null ? s_instance : Create(); }
		}

		public static PopupManager Create()
		{
			if (s_instance == null)
			{
				s_instance = new PopupManager();
			}
			return s_instance;
		}

		public void Initialize()
		{
			m_requests.Clear();
		}

		public void RequestPopup(PopupInfo info)
		{
			DropOtherScenesRequests();
			m_requests.Add(info);
		}

		public void ClearAllRequests()
		{
			m_requests.Clear();
		}

		public bool WasOverlayRequested(string name)
		{
			return GetRequestedOverlay(name) != null;
		}

		/// <summary>
		/// The first waiting request of that name (any, for null).
		/// </summary>
		public PopupInfo GetRequestedOverlay(string name)
		{
			DropOtherScenesRequests();
			return m_requests.Find(delegate(PopupInfo r) { return name == null || r.name == name; });
		}

		public void RemoveOverlay(string name)
		{
			m_requests.RemoveAll(delegate(PopupInfo r) { return r.name == name; });
		}

		public PopupInfo TakeRequest(PopupUIManager ui)
		{
			DropOtherScenesRequests();
			PopupInfo info = m_requests.Find(delegate(PopupInfo r) { return ui.GetWindow(r) != null; });
			m_requests.Remove(info);
			return info;
		}

		private void DropOtherScenesRequests()
		{
			if (m_scene != Application.loadedLevelName)
			{
				m_requests.Clear();
				m_scene = Application.loadedLevelName;
			}
		}
	}

	/// <summary>
	/// Holds the current screen's popup windows (children named after popups) and shows the
	/// requests it has windows for, one at a time. A window opened directly gets an empty request,
	/// as the engine's serializer would give it.
	/// </summary>
	public class PopupUIManager : MonoBehaviour
	{
		public static List<PopupUIManager> GlobalUIPopupManagers = new List<PopupUIManager>();

		private Popup m_current;

		public void Awake()
		{
			GlobalUIPopupManagers.RemoveAll(delegate(PopupUIManager m) { return m == null; });
			GlobalUIPopupManagers.Add(this);
			foreach (Popup popup in GetComponentsInChildren<Popup>(true))
			{
				if (popup.popupInfo == null)
				{
					popup.popupInfo = new PopupManager.PopupInfo(popup.name);
				}
			}
		}

		public void OnDestroy()
		{
			GlobalUIPopupManagers.Remove(this);
		}

		public void Update()
		{
			if (m_current == null || !m_current.IsActive())
			{
				PopupManager.PopupInfo info = PopupManager.Instance.TakeRequest(this);
				if (info != null)
				{
					Show(info);
				}
			}
		}

		public GameObject GetPopupByName(string popupName)
		{
			return ModuleContext.FindChild(transform, popupName);
		}

		/// <summary>
		/// The window named like the request, else like its rules popup's type.
		/// </summary>
		public GameObject GetWindow(PopupManager.PopupInfo info)
		{
			GameObject window = GetPopupByName(info.name);
			if (window == null && info.popupDefinition != null && !string.IsNullOrEmpty(info.popupDefinition.popupType))
			{
				window = GetPopupByName(info.popupDefinition.popupType);
			}
			return window;
		}

		public void ClosePopupDialog(string popupName)
		{
			GameObject window = GetPopupByName(popupName);
			Popup popup = window != null ? PopupOf(window) : null;
			if (popup != null && popup.IsActive())
			{
				popup.ClosePopupNow();
			}
		}

		public void CloseAllPopupDialog()
		{
			foreach (Popup popup in GetComponentsInChildren<Popup>(true))
			{
				if (popup.IsActive())
				{
					popup.ClosePopupNow();
				}
			}
		}

		private static Popup PopupOf(GameObject window)
		{
			Popup[] popups = window.GetComponentsInChildren<Popup>(true);
			return popups.Length > 0 ? popups[0] : null;
		}

		private void Show(PopupManager.PopupInfo info)
		{
			m_current = PopupOf(GetWindow(info));
			m_current.popupInfo = info;
			bool loc = info.textFormat == "loc_id";
			if (m_current.Title != null && !string.IsNullOrEmpty(info.title))
			{
				m_current.Title.text = loc ? LocManager.Instance.GetLocString(info.title) : info.title;
			}
			if (m_current.ExtraInfo != null && !string.IsNullOrEmpty(info.extraInfo))
			{
				m_current.ExtraInfo.text = loc ? LocManager.Instance.GetLocString(info.extraInfo) : info.extraInfo;
			}
			if (m_current.Icon != null && !string.IsNullOrEmpty(info.icon))
			{
				m_current.Icon.spriteName = info.icon;
			}
			if (info.buttons == PopupManager.ButtonsEnabled.NONE)
			{
				m_current.EnableButton(Popup.PopupButtonTypes.OK, false);
				m_current.EnableButton(Popup.PopupButtonTypes.CLOSE, false);
				m_current.EnableButton(Popup.PopupButtonTypes.CANCEL, false);
			}
			m_current.overrideLifetime = info.lifetime;
			m_current.SetActive(true);
			if (!string.IsNullOrEmpty(info.description))
			{
				m_current.SetDescription(loc ? LocManager.Instance.GetLocString(info.description) : info.description, info.width, info.height, false);
			}
			if (!string.IsNullOrEmpty(m_current.sfxName))
			{
				AudioController.Play(m_current.sfxName);
			}
		}
	}

	/// <summary>
	/// Turns the escapes \n, \t and \f written in popup text into the characters.
	/// </summary>
	public static class ConvertEscapeChars
	{
		public static string Substitute(string text)
		{
			return text.Replace("\\n", "\n").Replace("\\t", "\t").Replace("\\f", "\f");
		}
	}

	/// <summary>
	/// Replaces each ${id} in popup text by the loc text of id.
	/// </summary>
	public static class StringVariableDecoder
	{
		public static string Substitute(string text)
		{
			return Regex.Replace(text, @"\$\{([^}]*)\}", delegate(Match m) { return LocManager.Instance.GetLocString(m.Groups[1].Value); });
		}
	}
}
