/*
 * Sends a query id with a game context byte array; both fields can still be changed after
 * construction.
 */
using Newtonsoft.Json;

namespace ClientNetworking.Models.Query
{
    public class QueryRequest
    {
        public string queryId;
        public byte[] gameContext;

        public QueryRequest(string queryId, byte[] gameContext)
        {
            this.queryId = queryId;
            this.gameContext = gameContext;
        }
    }
}
