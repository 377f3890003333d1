// Stand-in backend: what the stand-in keeps per account, in memory only.
using System.Collections.Generic;
using ClientNetworking.Models.User;
using ClientNetworking.Models.WebSocket;

namespace StandInBackend
{
    internal class Account
    {
        public string Id, InstallationId, DeviceId, ClientVersion, ScreenName, Dat, Tof, Psn, PendingToken;
        public readonly List<EmitMetricsRequest> Metrics = new();
        public readonly List<SessionStart> SessionStarts = new();
        public readonly List<string> SessionUpdates = new();
        public SocketSession Socket;
        public bool HoldReceipts;
    }
}
