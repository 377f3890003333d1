/*
 * Stores an app name, a client version and an active-revision flag, set once by the constructor
 * and readonly afterwards.
 */
using System;

namespace ClientNetworking.Models.Config
{
    public class ListConfigDocumentsResponse
    {
        public readonly string app;
        public readonly string clientVersion;
        public readonly bool activeRevision;

        public ListConfigDocumentsResponse(String app, String clientVersion, bool activeRevisions)
        {
            this.app = app;
            this.clientVersion = clientVersion;
            // The plural parameter name differs from the field name, so no "this." is needed here.
            activeRevision = activeRevisions;
        }
    }
}
