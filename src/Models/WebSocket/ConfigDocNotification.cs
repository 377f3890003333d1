/*
 * Represents a notice listing config documents, each with an id, a content hash and a publish
 * time, and formats the list for logs.
 */
namespace ClientNetworking.Models.WebSocket
{
    using System.Collections.Generic;

    public class ConfigDocNotification
    {
        public ConfigDocNotification(List<ConfigDocNotificationData> docs)
        {
            this.docs = docs;
        }

        public List<ConfigDocNotificationData> docs { get; }

        public override string ToString()
        {
            // string.Join calls each entry's ToString, so two documents give "a:h1, b:h2".
            // PublishedAt is not included in the text.
            return string.Join(", ", docs);
        }
    }

    public class ConfigDocNotificationData
    {
        public string ConfigDocId { get; }

        public string ContentHash { get; }

        public long PublishedAt { get; }

        public ConfigDocNotificationData(string configDocId, string contentHash, long publishedAt)
        {
            ConfigDocId = configDocId;
            ContentHash = contentHash;
            PublishedAt = publishedAt;
        }

        public override string ToString()
        {
            return ConfigDocId + ":" + ContentHash;
        }
    }
}
