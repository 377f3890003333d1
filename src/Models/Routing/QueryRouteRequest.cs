/*
 * Carries the client type access key used to look up a route.
 */
using Newtonsoft.Json;

namespace ClientNetworking.Models.Routing
{
    public class QueryRouteRequest
    {
        public readonly string clientTypeAccessKey;

        public QueryRouteRequest(string clientTypeAccessKey)
        {
            this.clientTypeAccessKey = clientTypeAccessKey;
        }
    }
}
