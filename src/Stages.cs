namespace ClientNetworking
{
   using System;
   using System.Collections.Generic;

   /// <summary>
   /// Creates and supplies Stage objects. A Stage holds routing rules to the services it can connect to.
   /// </summary>
   public static class Stages
   {
       // These strings are concatenated with stage names. (ide, local, studio-dev, etc.)
       private const string LocalDev = "api.localdev.gamedev.example";
       /// <summary>
       /// Port 15021 is part of the fixed host, so the "local" stage never adds a per-service port
       /// the way the IDE stage does.
       /// </summary>
       private const string ServicesContainerHost = "api.localdev.gamedev.example:15021";
       private const string ProductionSubdomain = "gamelive.example";
       private const string DevSubdomain = "gamedev.example";

       /// <summary>
       /// Bare aliases that FindStage turns into "studio-&lt;alias&gt;". "sandbox" is not listed,
       /// so only "studio-sandbox" reaches the sandbox stage.
       /// </summary>
       private static readonly HashSet<string> StageAliases = new HashSet<string>
       {
           "client",
           "dev",
           "int",
           "ops",
           "perf",
           "preprod",
           "prod",
           "stable",
           "test"
       };

       /// <summary>
       /// Returns a new stage object that represents the supplied http stage.
       /// Supports recognized studio stages by name only ("client", "dev", "int", etc.).
       /// </summary>
       /// <param name="requestedStage">The stage that requires a route. May be "ide" or "local" or a cloud stage name, with or without the "studio" prefix.</param>
       public static IStage FindStage(string requestedStage)
       {
           // Matching ignores case: "DEV", "dev" and "studio-DEV" all resolve to the same stage. A
           // null name throws here, not at the switch.
           var stage = requestedStage.ToLower();

           // Allow callers to use "client" or "dev" or "studio-client" or "studio-dev".
           if (StageAliases.Contains(stage))
           {
               // Runs before the switch, so "dev" becomes "studio-dev". A name that already has
               // the prefix is not in the alias set and passes through unchanged.
               stage = "studio-" + stage;
           }

           // Only "studio-prod" uses the production subdomain. Every other "studio-" stage goes
           // through NonProductionAwsStage.
           switch (stage)
           {
               case "ide":
                   return new IdeStage(LocalDev);
               case "local":
                   return new LocalServicesStage("local", ServicesContainerHost);
               case "studio-prod":
                   return new AwsStage("studio-prod", ProductionSubdomain);
               case "studio-client":
                   return NonProductionAwsStage("studio-client");
               case "studio-dev":
                   return NonProductionAwsStage("studio-dev");
               case "studio-int":
                   return NonProductionAwsStage("studio-int");
               case "studio-ops":
                   return NonProductionAwsStage("studio-ops");
               case "studio-perf":
                   return NonProductionAwsStage("studio-perf");
               case "studio-preprod":
                   return NonProductionAwsStage("studio-preprod");
               case "studio-sandbox":
                   return NonProductionAwsStage("studio-sandbox");
               case "studio-stable":
                   return NonProductionAwsStage("studio-stable");
               case "studio-test":
                   return NonProductionAwsStage("studio-test");
               default:
                   // An unrecognized name gives null, not an exception, so callers must check the
                   // result.
                   return null;
           }
       }

       /// <summary>
       /// Returns a new stage object that references a non-production stage in AWS.
       /// </summary>
       /// <param name="stageName">One of the accepted non-production stage names.</param>
       public static IStage NonProductionAwsStage(string stageName)
       {
           // Any name is accepted here, with no check against the known stages. For example
           // "studio-dev" gives the global host "api.studio-dev.gamedev.example".
           return new AwsStage(stageName, DevSubdomain);
       }

       /// <summary>
       /// The route to the service on a local developer computer.
       /// </summary>
       [System.Obsolete("Use Stages::FindStage(string name) instead")]
       public static readonly IStage IDE = new IdeStage(LocalDev);

       /// <summary>
       /// The route to the hosted services, for use with local game code.
       /// </summary>
       [System.Obsolete("Use Stages::FindStage(string name) instead")]
       public static readonly IStage LOCAL = new LocalServicesStage("local", ServicesContainerHost);

       /// <summary>
       /// The stage for sharing testing copies between teams.
       /// </summary>
       [System.Obsolete("Use Stages::FindStage(string name) instead")]
       public static readonly IStage CLIENT = NonProductionAwsStage("studio-client");

       /// <summary>
       /// The stage for sharing DEV versions between teams.
       /// </summary>
       [System.Obsolete("Use Stages::FindStage(string name) instead")]
       public static readonly IStage DEV = NonProductionAwsStage("studio-dev");

       /// <summary>
       /// The stage for sharing in-development versions between teams.
       /// </summary>
       [System.Obsolete("Use Stages::FindStage(string name) instead")]
       public static readonly IStage INT = NonProductionAwsStage("studio-int");

       /// <summary>
       /// The stage for operations and security testing of the infrastructure.
       /// </summary>
       [System.Obsolete("Use Stages::FindStage(string name) instead")]
       public static readonly IStage OPS = NonProductionAwsStage("studio-ops");

       /// <summary>
       /// The stage for testing performance and load.
       /// </summary>
       [System.Obsolete("Use Stages::FindStage(string name) instead")]
       public static readonly IStage PERF = NonProductionAwsStage("studio-perf");

       /// <summary>
       /// The stage for miscellaneous short-term developer testing.
       /// </summary>
       [System.Obsolete("Use Stages::FindStage(string name) instead")]
       public static readonly IStage SANDBOX = NonProductionAwsStage("studio-sandbox");

       /// <summary>
       /// The stage for fairly stable code and load and system testing between teams.
       /// </summary>
       [System.Obsolete("Use Stages::FindStage(string name) instead")]
       public static readonly IStage STABLE = NonProductionAwsStage("studio-stable");

       /// <summary>
       /// The stage for testing breaking changes between teams.
       /// </summary>
       [System.Obsolete("Use Stages::FindStage(string name) instead")]
       public static readonly IStage TEST = NonProductionAwsStage("studio-test");

       /// <summary>
       /// The stage for operating a pre-production game launch.
       /// </summary>
       [System.Obsolete("Use Stages::FindStage(string name) instead")]
       public static readonly IStage PREPROD = NonProductionAwsStage("studio-preprod");

       /// <summary>
       /// The stage for operating a live game launch.
       /// </summary>
       [System.Obsolete("Use Stages::FindStage(string name) instead")]
       public static readonly IStage PROD = new AwsStage("studio-prod", "gamelive.example");
   }

   internal class LocalServicesStage : IStage
   {
       /// <inheritdoc />
       public string Name { get; }

       /// <inheritdoc />
       public IRoute GlobalRoute { get; }

       /// <summary>
       /// The domain is used as given, port included, with no stage name added. The name only feeds
       /// Name and ToString.
       /// </summary>
       internal LocalServicesStage(string name, string fixedDomain)
       {
           Name = name;
           GlobalRoute = new GlobalRoute(fixedDomain);
       }

       /// <inheritdoc />
       public IRoute RouteForResponse(Models.Routing.QueryRouteResponse routes) => new ProvidedRoute(routes);

       public override string ToString() => Name;
   }

   internal class AwsStage : IStage
   {
       /// <inheritdoc />
       public string Name { get; }

       /// <inheritdoc />
       public IRoute GlobalRoute { get; }

       public AwsStage(string name, string domain)
       {
           Name = name;
           GlobalRoute = new GlobalRoute("api." + name + "." + domain);
       }

       /// <inheritdoc />
       public IRoute RouteForResponse(Models.Routing.QueryRouteResponse routes) => new ProvidedRoute(routes);

       public override string ToString() => Name;
   }

   // A route provided and distributed by the platform
   internal class ProvidedRoute : IRoute
   {
       public bool IsGlobal => false;
       public Uri WebsocketUrl { get; }
       public string Region { get; }
       public string ServiceGroup { get; private set; }
       private readonly string _apiPrefix;

       /// <summary>
       /// The socket endpoint must be an absolute URI or the Uri constructor throws. The API
       /// endpoint is kept as a raw prefix and joined later by string concatenation.
       /// </summary>
       internal ProvidedRoute(Models.Routing.QueryRouteResponse route)
       {
           ServiceGroup = route.serviceGroup;
           WebsocketUrl = new Uri(route.socketEndpoint);
           Region = route.region;
           _apiPrefix = route.apiEndpoint;
       }

       /// <summary>
       /// The api path is appended as is, with no separator. The prefix from the routing response
       /// must therefore not end in a slash when api starts with one.
       /// </summary>
       public Uri ApiUrl(string api) => new Uri(_apiPrefix + api);

       public void SetServiceGroup(string serviceGroup)
       {
           ServiceGroup = serviceGroup;
       }
   }

   // Works for all services: account, commerce, config, home, matchmaking
   internal class GlobalRoute : IRoute
   {
       public bool IsGlobal => true;
       /// <summary>
       /// A global route has no socket endpoint, so reading this property throws instead of
       /// returning null.
       /// </summary>
       public Uri WebsocketUrl => throw new NotSupportedException();
       public string Region => null;
       public string ServiceGroup { get; private set; }

       public void SetServiceGroup(string serviceGroup)
       {
           ServiceGroup = serviceGroup;
       }

       private readonly string _httpPrefix;

       public Uri ApiUrl(string api) => new Uri(_httpPrefix + api);

       public GlobalRoute(string domain)
       {
           // Only "https" is ever used. The domain may include a port, as ServicesContainerHost
           // does.
           _httpPrefix = "https://" + domain;
       }
   }

   internal class IdeStage : IStage
   {
       private readonly string _httpPrefix;

       /// <inheritdoc />
       public string Name => "ide";

       /// <inheritdoc />
       public IRoute GlobalRoute { get; }

       public IdeStage(string domain)
       {
           _httpPrefix = "https://" + domain;
           // The global route is built without a routing response, so its WebsocketUrl is null and
           // IsGlobal is true.
           GlobalRoute = new IdeRoute(_httpPrefix);
       }

       /// <inheritdoc />
       public IRoute RouteForResponse(Models.Routing.QueryRouteResponse routes) => new IdeRoute(routes, _httpPrefix);

       public override string ToString() => Name;
   }

   internal class IdeRoute : IRoute
   {
       /// <summary>
       /// The IDE stage uses one route type for both cases. A route made from a routing response
       /// has a socket URL and counts as non-global.
       /// </summary>
       public bool IsGlobal => WebsocketUrl == null;
       public string Region => null;
       public string ServiceGroup { get; private set; }
       public Uri WebsocketUrl { get; }
       private readonly string _httpPrefix;

       public Uri ApiUrl(string api)
       {
           // APIs come in as "/account/v1/external/login" or "/commerce/v2/account/booster-packs?bla"
           // We only care about the service portion: /account, /commerce, etc.
           var splitAt = api.IndexOf('/', 1);
           // IndexOf starts at index 1 to skip the leading slash. A result of -1 means no second
           // slash, and 1 means an empty segment ("//"). Both are rejected.
           if (splitAt <= 1)
               throw new ArgumentException("malformed api \"" + api + "\"");

           // The service key keeps its leading slash. For example "/account/v1/external/login"
           // gives "/account".
           var service = api.Substring(0, splitAt);
           if (ServicePorts.TryGetValue(service, out var port))
               return new Uri(_httpPrefix + ":" + port + api);

           throw new ArgumentException("service " + service + " is unsupported in the IDE stage");
       }

       public void SetServiceGroup(string serviceGroup)
       {
           ServiceGroup = serviceGroup;
       }

       internal IdeRoute(string httpPrefix)
       {
           _httpPrefix = httpPrefix;
       }

       internal IdeRoute(Models.Routing.QueryRouteResponse route, string httpPrefix)
       {
           ServiceGroup = route.serviceGroup;
           // The HTTP prefix stays on the local host whatever the response holds. Only the socket
           // endpoint and service group come from the routing response.
           WebsocketUrl = new Uri(route.socketEndpoint);
           _httpPrefix = httpPrefix;
       }

       /// <summary>
       /// Services missing from this table cannot be called in the IDE stage. ApiUrl throws for
       /// them.
       /// </summary>
       private static readonly Dictionary<string, string> ServicePorts = new Dictionary<string, string>
       {
           {"/account", "14000"},
           {"/commerce", "14017"},
           {"/config", "14002"},
           {"/gameserver", "14006"},
           {"/home", "14012"},
           {"/matchmaker", "14005"},
           {"/user", "14009"}
       };
   }
}
