using System;
using System.Text.RegularExpressions;

/// <summary>
/// Text from the high-score server with its \uXXXX escapes turned into the characters.
/// </summary>
public class UTF8String
{
	private string m_text;

	public UTF8String(string text)
	{
		m_text = Regex.Replace(text ?? string.Empty, @"\\u([0-9a-fA-F]{4})", delegate(Match m) { return ((char)Convert.ToInt32(m.Groups[1].Value, 16)).ToString(); });
	}

	public override string ToString()
	{
		return m_text;
	}
}
