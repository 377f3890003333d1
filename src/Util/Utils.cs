namespace ClientNetworking.Util
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using Newtonsoft.Json;
    using System.Linq;
    using System.Text;

    public static partial class Utils
    {
        public static readonly Action DO_NOTHING = () => { };

        public static string DumpDictionary<TKey, TValue>(IDictionary<TKey, TValue> map)
        {
            // A null key prints as an empty string and a null value prints as "<null>". Entries
            // are separated by line breaks.
            return string.Join(Environment.NewLine, map.Select(pair => $"{pair.Key?.ToString()}: {ToStringOrNull(pair.Value)}"));
        }

        static string ToStringOrNull<T>(T item) => item == null ? "<null>" : item.ToString();

        public static string DumpList<T>(List<T> list)
        {
            // A null list prints "(null)", but a null item inside the list throws.
            return list == null ? "(null)" : string.Join(", ", list.ConvertAll(item => item.ToString()));
        }

        /// <summary>
        /// Returns the current local time in milliseconds.
        /// </summary>
        public static long CurrentTimeMS() => DateTime.Now.Ticks / TimeSpan.TicksPerMillisecond;

        /// <summary>
        /// Serialize the object and return UTF-8 Encoded JSON content.
        /// </summary>
        public static byte[] ToJsonBytes(object data)
        {
            // Serialized with default Json.NET settings, then encoded as UTF-8 without a BOM.
            return Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(data));
        }

        /// <summary>
        /// Deserialize UTF-8 Encoded JSON content into an object.
        /// </summary>
        public static T FromJsonBytes<T>(byte[] data)
        {
            return JsonConvert.DeserializeObject<T>(Encoding.UTF8.GetString(data));
        }
    }
}
