/*
 * A stored item's key, bytes and version. ToDataStoreItem passes these three values into a new
 * DataStoreItem.
 */
using ClientNetworking.Models.Client;
using Newtonsoft.Json;

namespace ClientNetworking.Models.User
{
    /// <summary>
    /// Json.NET skips the members of this object whose values are null.
    /// </summary>
    [JsonObject(ItemNullValueHandling = NullValueHandling.Ignore)]
    public class DataStoreGetResponse
    {
        public string key;
        public byte[] data;
        public long version;

        public DataStoreItem ToDataStoreItem()
        {
            return new DataStoreItem(key, data, version);
        }
    }
}
