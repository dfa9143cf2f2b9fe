// Stand-in for JsonFx.Json (JSON library): JsonReader/JsonWriter in JsonFx's shapes, handing on to Newtonsoft.Json.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using Newtonsoft.Json.Linq;

namespace JsonFx.Json
{
	public class JsonReader
	{
		TextReader m_input;

		public JsonReader(string input) : this(new StringReader(input)) { }
		public JsonReader(TextReader input) { m_input = input; }

		// Objects become Dictionary<string,object>, arrays are typed by their elements, whole numbers int (long when too large), reals double.
		public object Deserialize()
		{
			JsonTextReader reader = new JsonTextReader(m_input);
			reader.DateParseHandling = DateParseHandling.None;
			return reader.Read() ? Shape(JToken.ReadFrom(reader)) : null;
		}

		public T Deserialize<T>()
		{
			return JsonConvert.DeserializeObject<T>(m_input.ReadToEnd(), new JsonSerializerSettings { DateParseHandling = DateParseHandling.None });
		}

		static object Shape(JToken token)
		{
			if (token.Type == JTokenType.Object)
			{
				Dictionary<string, object> dict = new Dictionary<string, object>();
				foreach (JProperty p in ((JObject)token).Properties())
				{
					dict[p.Name] = Shape(p.Value);
				}
				return dict;
			}
			if (token.Type == JTokenType.Array)
			{
				List<object> items = new List<object>();
				Type type = null;
				bool same = true;
				foreach (JToken child in token)
				{
					object item = Shape(child);
					items.Add(item);
					Type t = item == null ? null : item.GetType();
					same &= t == null || type == null || t == type;
					type = t ?? type;
				}
				if (!same || type == null || (type.IsValueType && items.Contains(null)))
				{
					return items.ToArray();
				}
				Array array = Array.CreateInstance(type, items.Count);
				for (int i = 0; i < items.Count; i++)
				{
					array.SetValue(items[i], i);
				}
				return array;
			}
			object value = ((JValue)token).Value;
			if (value is long && (long)value >= int.MinValue && (long)value <= int.MaxValue)
			{
				return (int)(long)value;
			}
			return value;
		}
	}

	public class JsonWriterSettings
	{
		/// <summary>
		/// This is the only option here; JsonFx's writer settings also hold others, such as the
		/// indent text and the maximum depth.
		/// </summary>
		public bool PrettyPrint;
	}

	public class JsonWriter
	{
		StringBuilder m_output;
		JsonWriterSettings m_settings;

		public JsonWriter(StringBuilder output) : this(output, new JsonWriterSettings()) { }
		public JsonWriter(StringBuilder output, JsonWriterSettings settings) { m_output = output; m_settings = settings; }

		// Public fields and properties, dictionaries, lists and arrays; enums by name like JsonFx.
		public void Write(object value)
		{
			m_output.Append(JsonConvert.SerializeObject(value, m_settings.PrettyPrint ? Formatting.Indented : Formatting.None, new StringEnumConverter()));
		}
	}
}
