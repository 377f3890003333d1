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
            GlobalRoute = new StandInRoute(true, baseUrl.TrimEnd('/'), null, null, null);
        }

        public string Name => "stand-in";
        public IRoute GlobalRoute { get; }

        public IRoute RouteForResponse(QueryRouteResponse routes) =>
            new StandInRoute(false, routes.apiEndpoint, new Uri(routes.socketEndpoint), routes.region, routes.serviceGroup);

        private class StandInRoute : IRoute
        {
            private readonly string _apiPrefix;

            public StandInRoute(bool isGlobal, string apiPrefix, Uri websocketUrl, string region, string serviceGroup)
            {
                IsGlobal = isGlobal;
                _apiPrefix = apiPrefix;
                WebsocketUrl = websocketUrl;
                Region = region;
                ServiceGroup = serviceGroup;
            }

            public bool IsGlobal { get; }
            public string Region { get; }
            public string ServiceGroup { get; private set; }
            public Uri WebsocketUrl { get; }
            public Uri ApiUrl(string api) => new Uri(_apiPrefix + api);
            public void SetServiceGroup(string serviceGroup) => ServiceGroup = serviceGroup;
        }
    }
}
