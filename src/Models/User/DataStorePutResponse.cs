/*
 * Returns only the key and the new version, so the caller must supply the written bytes to
 * ToDataStoreItem.
 */
using ClientNetworking.Models.Client;

namespace ClientNetworking.Models.User
{
    public class DataStorePutResponse
    {
        public string key;
        public long newVersion;

        public DataStoreItem ToDataStoreItem(byte[] data)
        {
            return new DataStoreItem(key, data, newVersion);
        }
    }
}
