using System.Collections.Generic;
using UnityEngine;

namespace TalviNia
{
	/// <summary>
	/// Text by id in the selected language, from the data file Loc/&lt;LanguageCode&gt; ("id=text"
	/// lines); ids the language lacks come from English, unknown ids come back as they are.
	/// </summary>
	public class LocManager
	{
		private static LocManager s_instance;
		private Dictionary<string, string> m_english;
		private Dictionary<string, string> m_texts;

		public LanguageCode CurrentLanguage = LanguageCode.EN;

		public static LocManager Instance
		{
			get { return s_instance != null ? s_instance : Create(); }
		}

		public static LocManager Create()
		{
			if (s_instance == null)
			{
				s_instance = new LocManager();
				s_instance.Initialize();
			}
			return s_instance;
		}

		public void Initialize()
		{
			m_english = Load(LanguageCode.EN);
			SelectLanguage(CurrentLanguage);
		}

		public void SelectLanguage(LanguageCode language)
		{
			CurrentLanguage = language;
			m_texts = language == LanguageCode.EN ? m_english : Load(language);
		}

		public string GetLocString(string id)
		{
			string text;
			if (id != null && (m_texts.TryGetValue(id, out text) || m_english.TryGetValue(id, out text)))
			{
				return text;
			}
			return id;
		}

		/// <summary>
		/// The text with each key (such as ${trackName}) replaced by the value at the same index.
		/// </summary>
		public string GetSubstitutedLocString(string id, string[] keys, string[] values)
		{
			string text = GetLocString(id);
			for (int i = 0; i < keys.Length; i++)
			{
				text = text.Replace(keys[i], values[i]);
			}
			return text;
		}

		private static Dictionary<string, string> Load(LanguageCode language)
		{
			Dictionary<string, string> texts = new Dictionary<string, string>();
			TextAsset data = Resources.Load("Loc/" + language) as TextAsset;
			if (data != null)
			{
				foreach (string line in data.text.Split('\n'))
				{
					int eq = line.IndexOf('=');
					if (eq > 0 && line[0] != '#')
					{
						texts[line.Substring(0, eq).Trim()] = line.Substring(eq + 1).Trim();
					}
				}
			}
			return texts;
		}
	}

	/// <summary>
	/// A loc id as rules records carry it; text is the id's text in the current language.
	/// </summary>
	public class LocString
	{
		public string id;

		public string text
		{
			get { return LocManager.Instance.GetLocString(id); }
		}
	}
}
