// Stand-in for UnityEngine (engine): WWWForm, url-encoded form fields.
using System.Collections;
using System.Text;

namespace UnityEngine
{
	public class WWWForm
	{
		readonly StringBuilder m_Fields = new StringBuilder();

		public void AddField(string fieldName, string value)
		{
			if (m_Fields.Length > 0)
			{
				m_Fields.Append('&');
			}
			m_Fields.Append(WWW.EscapeURL(fieldName)).Append('=').Append(WWW.EscapeURL(value));
		}

		public void AddField(string fieldName, int i)
		{
			AddField(fieldName, i.ToString());
		}

		public byte[] data
		{
			get { return Encoding.UTF8.GetBytes(m_Fields.ToString()); }
		}

		public Hashtable headers
		{
			get
			{
				var result = new Hashtable();
				result["Content-Type"] = "application/x-www-form-urlencoded";
				return result;
			}
		}
	}
}
