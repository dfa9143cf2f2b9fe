// Stand-in for the JSONObject library (named MJWJSONObject in the game), parsing through Newtonsoft.Json.
using System;
using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

public class MJWJSONObject
{
	public delegate void GetFieldResponse(MJWJSONObject obj);

	public string str;
	public List<MJWJSONObject> list = new List<MJWJSONObject>();
	List<string> m_keys = new List<string>();

	// Text that is not JSON gives an empty object.
	public MJWJSONObject(string text)
	{
		try
		{
			JsonTextReader reader = new JsonTextReader(new StringReader(text ?? ""));
			reader.DateParseHandling = DateParseHandling.None;
			Fill(JToken.ReadFrom(reader));
		}
		catch (JsonException)
		{
		}
	}

	MJWJSONObject(JToken token)
	{
		Fill(token);
	}

	void Fill(JToken token)
	{
		JObject obj = token as JObject;
		if (obj != null)
		{
			foreach (JProperty p in obj.Properties())
			{
				m_keys.Add(p.Name);
				list.Add(new MJWJSONObject(p.Value));
			}
		}
		else if (token is JArray)
		{
			foreach (JToken child in token)
			{
				list.Add(new MJWJSONObject(child));
			}
		}
		else if (token.Type == JTokenType.String)
		{
			str = (string)token;
		}
		else if (token.Type != JTokenType.Null)
		{
			str = token.ToString(Formatting.None);
		}
	}

	public MJWJSONObject this[int index] { get { return list[index]; } }

	// Calls back only when the field is present.
	public void GetField(string name, GetFieldResponse response)
	{
		int i = m_keys.IndexOf(name);
		if (i >= 0 && response != null)
		{
			response(list[i]);
		}
	}
}
