/*
 * A query message with its id, payload bytes and player collections. messageAsString decodes the
 * payload as UTF-8 and messageAsJson deserializes it. A null payload gives null or default(T)
 * without any decoding.
 */
using System.Collections.Generic;
using System.Text;
using ClientNetworking.Models.Commerce;
using ClientNetworking.Util;
using Newtonsoft.Json;

namespace ClientNetworking.Models.Query
{
    public class QueryMessage
    {
        public string queryId;
        public byte[] message;
        public List<PlayerCollection> collections;

        public string messageAsString()
        {
            return message == null ? null : Encoding.UTF8.GetString(message);
        }

        public T messageAsJson<T>()
        {
            return message == null ? default(T) : Utils.FromJsonBytes<T>(message);
        }
    }
}
