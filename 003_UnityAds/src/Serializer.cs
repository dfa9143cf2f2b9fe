/*
 * Converts JSON objects to and from UTF-8 bytes through their serialized string; deserialization
 * reports failure through an out error instead of throwing.
 */
using System;
using System.Text;

namespace Unity.Ads
{
    internal class Serializer
    {
        public static byte[] SerializeFrom(JSON obj)
        {
            return Encoding.UTF8.GetBytes(obj.serialized);
        }

        public static bool TryDeserializeToJson(byte[] data, out JSON json, out Exception error)
        {
            string str = string.Empty;

            try
            {
                str = Encoding.UTF8.GetString(data);
                json = new JSON();
                json.serialized = str;
                error = null;
            }
            catch (Exception e)
            {
                // Any exception is logged with the text decoded so far, json is set to null, and
                // the method returns false.
                Log.Warning(e.Message);
                Log.Warning("JSON: " + str);
                json = null;
                error = e;
            }
            return error == null;
        }
    }
}
