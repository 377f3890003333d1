/*
 * Pairs a key and version with a byte payload that can be set or read as UTF-8 text. Only the
 * payload can change after construction, through SetDataFromString, which leaves version
 * untouched.
 */
using System.Text;

namespace ClientNetworking.Models.Client
{
    public class DataStoreItem
    {
        public string key { get; }
        public byte[] data { get; private set; }
        public long version { get; }

        public DataStoreItem(string key, byte[] data, long version = 0)
        {
            this.key = key;
            // A null array is replaced by an empty one, whereas Encoding.UTF8.GetBytes in the
            // string overload throws on null.
            this.data = data ?? new byte[0];
            this.version = version;
        }
        
        public DataStoreItem(string key, string data, long version = 0)
        {
            this.key = key;
            this.data = Encoding.UTF8.GetBytes(data);
            this.version = version;
        }

        public void SetDataFromString(string data)
        {
            this.data = Encoding.UTF8.GetBytes(data);
        }

        public string AsString()
        {
            return Encoding.UTF8.GetString(data);
        }
        
        /// <summary>
        /// Length counts bytes, not characters: "café" stores 5 bytes because é takes two in UTF-8.
        /// </summary>
        public override string ToString()
        {
            return $"{key}, {data.Length} bytes, {nameof(version)}: {version}";
        }
    }
}
