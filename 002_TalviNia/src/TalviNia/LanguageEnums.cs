using UnityEngine;

namespace TalviNia
{
	// Super new things added need to be placed at the end so the numbers corresponding to current languages don't change
	public enum LanguageCode {None,  EN, EN_CSV, FR, IT, DE, SP, RU, JA, KO, ZH, HI, PT, ID, PO, TU};
	/// <summary>
	/// Entries line up by position with LanguageCode, so append to both together.
	/// </summary>
	public enum LanguageText {None, English, English_csv, Français, Italiano, Deutsch, Español, Pусский, 日本人, 한국의, 中文, Hindi, Português, Bahasa_indonesia, Polski, Türkçe, ErrorDefault };
}
