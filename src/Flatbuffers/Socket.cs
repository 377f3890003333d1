/*
 * Translates WebSocket model objects to and from FlatBuffers tables. Each Encode method builds a
 * table bottom-up in the caller's builder and ends with Finish, which sets that table as the
 * buffer's root. Each Decode method reads a root table from a ByteBuffer and copies its fields
 * into a model object.
 */
using Google.FlatBuffers;
using ClientNetworking.Models.WebSocket;

namespace ClientNetworking.Flatbuffers
{
    internal static class Socket
    {
        internal static void EncodeSessionStart(FlatBufferBuilder builder, SessionStart request)
        {
            // FlatBuffers cannot nest object construction. All strings and child tables are
            // therefore created before the vector and the SessionStart table that reference them.
            // An empty Fields list produces a zero-length vector.
            var fields = new Offset<com.daldedor.studio.contracts.client_websocket.StringValue>[request.Fields.Count];
            for (int i = 0; i < fields.Length; i++)
            {
                var sv = request.Fields[i];

                StringOffset name = builder.CreateString(sv.Name);
                StringOffset val = builder.CreateString(sv.Value);

                // Each pair becomes its own StringValue table, built from the two strings created
                // just above it. Its offset is stored at the same index as its position in
                // request.Fields.
                fields[i] = com.daldedor.studio.contracts.client_websocket.StringValue.CreateStringValue(builder, name, val);
            }
            var fieldsOffset = com.daldedor.studio.contracts.client_websocket.SessionStart.CreateFieldsVector(builder, fields);

            // The account string must also exist in the buffer before CreateSessionStart begins
            // the table.
            StringOffset accountVal = builder.CreateString(request.AccountData);

            Offset<com.daldedor.studio.contracts.client_websocket.SessionStart> ss = com.daldedor.studio.contracts.client_websocket.SessionStart.CreateSessionStart(builder, fieldsOffset, accountVal);
            // Finish makes SessionStart the root. The builder must not be finished again for
            // another table.
            builder.Finish(ss.Value);
        }

        internal static void EncodeHeartbeatPayload(FlatBufferBuilder builder, HeartbeatPayload request)
        {
            // The payload has only a scalar time field, so no child objects have to be created
            // before the table.
            var offset = com.daldedor.studio.contracts.client_websocket.HeartbeatPayload.CreateHeartbeatPayload(builder, request.timeSent);
            builder.Finish(offset.Value);
        }

        internal static HeartbeatPayload DecodeHeartbeatPayload(ByteBuffer bytes)
        {
            var payload = com.daldedor.studio.contracts.client_websocket.HeartbeatPayload.GetRootAsHeartbeatPayload(bytes);
            return new HeartbeatPayload(payload.TimeSent);
        }

        internal static void EncodePingPayload(FlatBufferBuilder builder, PingPayload request)
        {
            // The message string is created first because it becomes an offset field of
            // PingPayload.
            var message = builder.CreateString(request.message);
            var offset = com.daldedor.studio.contracts.client_websocket.PingPayload.CreatePingPayload(builder, message, request.timeSent);
            builder.Finish(offset.Value);
        }

        internal static PingPayload DecodePingPayload(ByteBuffer bytes)
        {
            var payload = com.daldedor.studio.contracts.client_websocket.PingPayload.GetRootAsPingPayload(bytes);
            return new PingPayload(payload.Message, payload.TimeSent);
        }

        internal static ClientNetworking.Models.WebSocket.GlobalMessage DecodeGlobalMessage(ByteBuffer bytes)
        {
            var message = com.daldedor.studio.contracts.client_websocket.GlobalMessage.GetRootAsGlobalMessage(bytes);
            // The message type and payload are passed on as read, with no decoding of the inner
            // payload here.
            return new GlobalMessage(message.MessageType, message.Payload);
        }

        internal static ClientNetworking.Models.WebSocket.ConfigDocNotificationData DecodeConfigDocNotification(ByteBuffer bytes)
        {
            var json = com.daldedor.studio.contracts.client_config.ConfigDocNotificationData.GetRootAsConfigDocNotificationData(bytes);
            return new ConfigDocNotificationData(json.ConfigDocId, json.ContentHash, json.PublishedAt);
        }

        internal static ClientNetworking.Models.WebSocket.ConfigDocNotification DecodeConfigDocNotificationList(ByteBuffer bytes)
        {
            var notification = com.daldedor.studio.contracts.client_config.ConfigDocNotification.GetRootAsConfigDocNotification(bytes);

            // ConvertList walks DocsLength entries through the generated Docs accessor. It maps
            // each entry to a model with the same three fields as DecodeConfigDocNotification uses
            // for a single root entry.
            var docs = Decoding.ConvertList(
                notification.DocsLength,
                new Decoding.Accessor<com.daldedor.studio.contracts.client_config.ConfigDocNotificationData>(notification.Docs),
                n => new ConfigDocNotificationData(n.ConfigDocId, n.ContentHash, n.PublishedAt)
            );

            return new ConfigDocNotification(docs);
        }
    }
}
