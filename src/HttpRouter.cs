/*
 * Tracks which route REST and websocket traffic uses for a stage. It starts at the stage's global
 * route until UpdateRoute installs the route built from a route query response. RouteNeeded stays
 * true while the current route is global, which is how HttpLayer decides to query.
 */
using ClientNetworking.Models.Routing;
using System;
using System.Collections.Generic;
using System.Net.Http;

namespace ClientNetworking
{
    internal class HttpRouter
    {
        private const string ServiceGroupHeader = "X-SERVICE-GROUP";
        private const string RouteEndpoint = "/user/v1/external/routing/route";

        private readonly IStage _stage;
        private IRoute _route;

        public string CurrentRegion => _route?.Region;
        public string ServiceGroup => _route.ServiceGroup;

        public HttpRouter(IStage stage)
        {
            _stage = stage;
            _route = _stage.GlobalRoute;
        }

        public void AddHttpHeaders(HttpRequestMessage request)
        {
            if (_route.ServiceGroup != null)
            {
                request.Headers.Add(ServiceGroupHeader, _route.ServiceGroup);
            }
        }

        /// <summary>
        /// Dictionary-style Add throws if the header key is already present, so the map passed in
        /// must not contain it yet.
        /// </summary>
        public void AddWebsocketUpgradeHeaders(IDictionary<string, string> headers)
        {
            if (_route.ServiceGroup != null)
            {
                headers.Add(ServiceGroupHeader, _route.ServiceGroup);
            }
        }

        public bool RouteNeeded() => _route.IsGlobal;

        public Uri UrlForApi(string api) => _route.ApiUrl(api);

        /// <summary>
        /// Always built from the global route, even after a regional route has been installed.
        /// </summary>
        public Uri RouteQuery() => _stage.GlobalRoute.ApiUrl(RouteEndpoint);

        public Uri WebsocketEndpoint() => _route.WebsocketUrl;

        public void SetServiceGroup(string serviceGroup) => _route.SetServiceGroup(serviceGroup);

        public void UpdateRoute(QueryRouteResponse routeResponse)
        {
            _route = _stage.RouteForResponse(routeResponse);
        }
    }
}
