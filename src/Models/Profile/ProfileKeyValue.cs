/*
 * One profile entry: a key, string data and a version. ToString shows all three.
 */
using Newtonsoft.Json;

namespace ClientNetworking.Models.Profile
{
    public class ProfileKeyValue
    {
        public string key;
        public string data;
        public long version;

        public override string ToString()
        {
            return string.Format("ProfileKeyValue<key: {0}, data: {1}, version: {2}>", key, data, version);
        }
    }
}
