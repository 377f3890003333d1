/*
 * Result bytes plus player collections. resultAsString decodes the result as UTF-8 and
 * resultAsJson deserializes it. A null result gives null or default(T) without calling either
 * decoder.
 */
using System.Collections.Generic;
using System.Text;
using ClientNetworking.Models.Commerce;
using ClientNetworking.Util;
using Newtonsoft.Json;

namespace ClientNetworking.Models.Query
{
    public class QueryResponse
    {
        public byte[] result;
        public List<PlayerCollection> collections;

        public string resultAsString()
        {
            return result == null ? null : Encoding.UTF8.GetString(result);
        }

        public T resultAsJson<T>()
        {
            return result == null ? default(T) : Utils.FromJsonBytes<T>(result);
        }
    }
}
