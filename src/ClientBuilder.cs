/*
 * Collects client configuration through chained setters, each storing one value and returning the
 * same builder, then validates it and constructs a Client or TestClient that is handed the builder
 * itself. Building requires an access key and a stage, chosen through WithEnvironment or the
 * obsolete WithStage. The client ID comes from the argument, the installation ID or a fresh GUID.
 * User-agent comments and session fields accumulate across calls, while other setters overwrite
 * earlier values. UserAgentString combines the SDK version, device info and user-agent settings
 * into the header text the HTTP layer sends.
 */
using ClientNetworking.Util;
using System;
using System.Collections.Generic;

namespace ClientNetworking
{
    public class ClientBuilder
    {
        /// <summary>
        /// Set by both WithEnvironment and WithStage; Build refuses to run while it is null.
        /// </summary>
        internal IStage SelectedStage;

        public IClientLogger Logger { get; private set; }
        public BufferPoolSettings PoolSettings { get; private set; }

        [Obsolete("SOLRERIA code should not access this field publicly")]
        public IStage Stage { get => SelectedStage; }

        public string Environment { get; private set; }
        public string AccessKey { get; private set; }
        public string InstallationId { get; private set; }
        public string ClientVersion { get; private set; }
        public string UserAgentVersion { get; private set; }
        /// <summary>
        /// Filled only through WithUserAgentComment and joined in insertion order into the second
        /// parenthesized part of UserAgentString.
        /// </summary>
        public List<string> UserAgentComments { get; } = new List<string>();
        public string ServiceGroup { get; private set; }
        public bool WebsocketMessageLogging { get; private set; }
        public WebSocketSettings WebsocketSettings { get; private set; }
        public HttpRestSettings RestSettings { get; private set; }
        public SerializationFormat SerializerFormat { get; private set; } = SerializationFormat.FlatBuffers;
        /// <summary>
        /// Starts with all three fields null, so UserAgentString adds no device part until
        /// WithDeviceInfo supplies a non-empty value.
        /// </summary>
        public DeviceInfo DeviceInfo { get; private set; } = DeviceInfo.Unknown();
        /// <summary>
        /// Keyed by field name; calling WithSessionField again with the same name replaces the
        /// value rather than adding an entry.
        /// </summary>
        public Dictionary<string, string> SessionFields { get; } = new Dictionary<string, string>();
        public bool SequentialQueries { get; private set; } = false;
        /// <summary>
        /// Neither metrics setter checks its argument, so zero or negative values are stored as
        /// given.
        /// </summary>
        public int MaxMetricsBatchSize { get; private set; } = DEFAULT_METRICS_BATCH_SIZE;
        public int EmitMetricsIntervalSec { get; private set; } = DEFAULT_METRICS_EMIT_INTERVAL_SEC;
        private const int DEFAULT_METRICS_EMIT_INTERVAL_SEC = 15;
        private const int DEFAULT_METRICS_BATCH_SIZE = 64;

        [Obsolete("Use WithEnvironment instead")]
        public ClientBuilder WithStage(IStage stage)
        {
            // Unlike WithEnvironment, this leaves Environment untouched, so it can stay null or
            // name a different stage.
            SelectedStage = stage;
            return this;
        }

        /// <summary>
        /// Stores the stage's own Name in Environment rather than the argument. An unknown name
        /// throws ArgumentException and keeps the earlier selection.
        /// </summary>
        public ClientBuilder WithEnvironment(string environment)
        {
            IStage stage = Stages.FindStage(environment);
            if (stage == null)
            {
                throw new ArgumentException("Requested stage is unknown");
            }

            SelectedStage = stage;
            Environment = stage.Name;
            return this;
        }

        public ClientBuilder WithAccessKey(string accessKey)
        {
            AccessKey = accessKey;
            return this;
        }

        public ClientBuilder WithInstallationId(string installationId)
        {
            InstallationId = installationId;
            return this;
        }

        public ClientBuilder WithClientVersion(string clientVersion)
        {
            ClientVersion = clientVersion;
            return this;
        }

        public ClientBuilder WithUserAgentVersion(string userAgentVersion)
        {
            UserAgentVersion = userAgentVersion;
            return this;
        }

        public ClientBuilder WithUserAgentComment(string userAgentComment)
        {
            // Null or empty comments are dropped, so the joined list never contains blank entries.
            if (!string.IsNullOrEmpty(userAgentComment))
            {
                UserAgentComments.Add(userAgentComment);
            }

            return this;
        }

        public ClientBuilder WithServiceGroupOverride(string serviceGroup)
        {
            ServiceGroup = serviceGroup;
            return this;
        }

        public ClientBuilder SetWebsocketMessageLoggingEnabled(bool setting)
        {
            WebsocketMessageLogging = setting;
            return this;
        }

        public ClientBuilder WithWebSocketSettings(WebSocketSettings settings)
        {
            WebsocketSettings = settings;
            return this;
        }

        public ClientBuilder WithHttpRestSettings(HttpRestSettings settings)
        {
            RestSettings = settings;
            return this;
        }

        public ClientBuilder WithBufferPoolSettings(BufferPoolSettings settings)
        {
            PoolSettings = settings;
            return this;
        }

        public ClientBuilder WithLogger(IClientLogger logger)
        {
            Logger = logger;
            return this;
        }

        public ClientBuilder WithSerializationFormat(SerializationFormat format)
        {
            SerializerFormat = format;
            return this;
        }

        public ClientBuilder WithDeviceInfo(string deviceId, string deviceType, string osPlatform)
        {
            DeviceInfo = new DeviceInfo(deviceId, deviceType, osPlatform);
            return this;
        }

        public ClientBuilder WithSessionField(string name, string value)
        {
            SessionFields[name] = value;
            return this;
        }

        public ClientBuilder WithSequentialQueries()
        {
            SequentialQueries = true;
            return this;
        }

        public ClientBuilder WithMaxMetricsBatchSize(int size)
        {
            MaxMetricsBatchSize = size;
            return this;
        }

        public ClientBuilder WithEmitMetricsIntervalSec(int seconds)
        {
            EmitMetricsIntervalSec = seconds;
            return this;
        }


        /// <summary>
        /// Uses InstallationId when set, otherwise a new GUID on each call, so two builds without
        /// an installation ID get different client IDs.
        /// </summary>
        public IClient Build()
        {
            return DoBuild(InstallationId ?? Guid.NewGuid().ToString());
        }

        /// <summary>
        /// A null clientId falls back to InstallationId and throws if that is also null; unlike the
        /// parameterless overload, no GUID is generated.
        /// </summary>
        public IClient Build(string clientId) => DoBuild(clientId);

        private IClient DoBuild(string clientId)
        {
            // Runs before the ID checks, so a missing access key or stage is reported even when
            // the ID is also missing.
            ValidateSelections();

            if (clientId == null) clientId = InstallationId;
            if (clientId == null)
            {
                throw new Exception("No installation ID set before client creation and client ID parameter was null");
            }

            return new Client(this, clientId);
        }

        /// <summary>
        /// Same validation as Build, but falls back to a GUID instead of throwing when no
        /// installation ID is set.
        /// </summary>
        internal TestClient BuildTestClient()
        {
            ValidateSelections();
            return new TestClient(this, InstallationId ?? Guid.NewGuid().ToString());
        }

        private void ValidateSelections()
        {
            if (AccessKey == null)
            {
                throw new InvalidOperationException("An AccessKey is required");
            }

            if (SelectedStage == null)
            {
                throw new InvalidOperationException("A Stage is required");
            }
        }

        /// <summary>
        /// Example: platform "os", type "phone", no device ID, no UserAgentVersion and no comments
        /// give "client-sdk/&lt;version&gt; (os; phone) client/default". Device parts appear in the
        /// order platform, type, ID, and empty ones are skipped. The parentheses are left out when
        /// no part is present.
        /// </summary>
        internal string UserAgentString()
        {
            string address = $"client-sdk/{ClientSdkVersion.AssemblyVersion}";
            if (DeviceInfo != null)
            {
                List<string> info = new List<string>();
                if (!string.IsNullOrEmpty(DeviceInfo.OsPlatform))
                {
                    info.Add(DeviceInfo.OsPlatform);
                }
                if (!string.IsNullOrEmpty(DeviceInfo.DeviceType))
                {
                    info.Add(DeviceInfo.DeviceType);
                }
                if (!string.IsNullOrEmpty(DeviceInfo.DeviceId))
                {
                    info.Add(DeviceInfo.DeviceId);
                }
                if (info.Count > 0)
                {
                    address = $"{address} ({string.Join("; ", info)})";
                }
            }

            // Falls back to "default" when no user-agent version was set.
            string identifier = $"client/{UserAgentVersion ?? "default"}";
            if (UserAgentComments.Count > 0)
            {
                identifier = $"{identifier} ({string.Join("; ", UserAgentComments)})";
            }

            return $"{address} {identifier}";
        }
    }
}
