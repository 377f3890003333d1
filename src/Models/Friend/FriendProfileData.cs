/*
 * Holds one keyed profile data string with its version number; ToString shows all three fields in
 * a single line.
 */
using System.Xml.Serialization;
using Newtonsoft.Json;

namespace ClientNetworking.Models.Friend
{
    public class FriendProfileData
    {
        public string key;
        public string data;
        public long version;

        public override string ToString()
        {
            return string.Format("FriendProfileData<key: {0}, data: {1}, version: {2}>", key, data, version);
        }
    }
}
