// Stand-in stage: routes the library to the stand-in backend (not a real stage of the game).
using System;
using ClientNetworking;
using ClientNetworking.Models.Routing;

namespace StandInBackend
{
    public class StandInStage : IStage
    {
        public StandInStage(string baseUrl)
        {
            GlobalRoute = new StandInGlobalRoute(baseUrl.TrimEnd('/'));
        }

        public string Name => "stand-in";
        public IRoute GlobalRoute { get; }

        public IRoute RouteForResponse(QueryRouteResponse routes) => new ProvidedRoute(routes);

        /// <summary>The library's global routes are https only; the stand-in listens on plain http.</summary>
        private class StandInGlobalRoute : IRoute
        {
            private readonly string _apiPrefix;

            public StandInGlobalRoute(string apiPrefix)
            {
                _apiPrefix = apiPrefix;
            }

            public bool IsGlobal => true;
            public string Region => null;
            public string ServiceGroup { get; private set; }
            public Uri WebsocketUrl => null;
            public Uri ApiUrl(string api) => new Uri(_apiPrefix + api);
            public void SetServiceGroup(string serviceGroup) => ServiceGroup = serviceGroup;
        }
    }
}
