/*
 * Raw result bytes plus an already-claimed flag. When result is null, both readers skip decoding
 * and return null or default(T).
 */
using System.Text;
using ClientNetworking.Util;
using Newtonsoft.Json;

namespace ClientNetworking.Models.Query
{
    public class ClaimQueryResponse
    {
        public byte[] result;

        public bool alreadyClaimed;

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
