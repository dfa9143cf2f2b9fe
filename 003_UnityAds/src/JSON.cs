/*
 * Wraps a Newtonsoft JObject and turns its tokens into plain values. The indexer and ToArray read
 * through FromToken, which recurses into arrays and wraps nested objects as JSON, while writes
 * turn a JSON value back into its JObject and anything else into a token. serialized reads or
 * replaces the whole object.
 */
using System.IO;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Unity.Ads
{
    /// <summary>
    /// A JSON object. Values read back as JSON (objects), object[] (arrays), string, bool, long
    /// (integers) or float (reals); a missing key or a JSON null reads as null.
    /// </summary>
    internal sealed class JSON
    {
        JObject m_Object;

        public JSON()
        {
            m_Object = new JObject();
        }

        JSON(JObject obj)
        {
            m_Object = obj;
        }

        public string serialized
        {
            get
            {
                return m_Object.ToString(Formatting.None);
            }
            set
            {
                // Date-like strings stay strings.
                using (var reader = new JsonTextReader(new StringReader(value)) {DateParseHandling = DateParseHandling.None})
                {
                    // JObject.Load throws when the text's top-level value is not a JSON object.
                    m_Object = JObject.Load(reader);
                }
            }
        }

        public object this[string key]
        {
            get
            {
                JToken token;
                return m_Object.TryGetValue(key, out token) ? FromToken(token) : null;
            }
            set
            {
                var json = value as JSON;
                // A null is stored as a JSON null, so the key exists afterwards but still reads
                // back as null.
                m_Object[key] = json != null ? json.m_Object : value == null ? JValue.CreateNull() : JToken.FromObject(value);
            }
        }

        public bool ContainsKey(string key)
        {
            return m_Object.ContainsKey(key);
        }

        public bool TryGetValue(string key, out object value)
        {
            value = this[key];
            // A key holding JSON null gives true with a null value; only a missing key gives
            // false.
            return ContainsKey(key);
        }

        /// <summary>
        /// The entries of type T in the array under key; empty when the key holds no array.
        /// </summary>
        public T[] ToArray<T>(string key)
        {
            var array = m_Object[key] as JArray;
            // OfType drops entries of other types: for [1,"a",2], ToArray<long> gives {1, 2}, but
            // ToArray<int> gives an empty array, since integers read back as long.
            return array == null ? new T[0] : array.Select(FromToken).OfType<T>().ToArray();
        }

        public string ToString(string key)
        {
            var value = this[key];
            // A nested object gives its compact serialized text.
            return value == null ? null : value.ToString();
        }

        public override string ToString()
        {
            return serialized;
        }

        static object FromToken(JToken token)
        {
            switch (token.Type)
            {
                case JTokenType.Object:
                    return new JSON((JObject)token);
                case JTokenType.Array:
                    return token.Select(FromToken).ToArray();
                case JTokenType.Integer:
                    return token.Value<long>();
                case JTokenType.Float:
                    // Reals are narrowed to float, so digits beyond float precision are lost.
                    return token.Value<float>();
                case JTokenType.Null:
                    return null;
                default:
                    return ((JValue)token).Value;
            }
        }
    }
}
