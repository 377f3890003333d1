// Stand-in backend: its FlatBuffers side, the mirror of the library's src/Flatbuffers: one reader per
// request model and one writer per reply model, on the library's contract types.
using System;
using System.Collections.Generic;
using System.Linq;
using ClientNetworking.Models;
using ClientNetworking.Models.Account;
using ClientNetworking.Models.Routing;
using ClientNetworking.Models.User;
using ClientNetworking.Models.WebSocket;
using ClientNetworking.Flatbuffers;
using Google.FlatBuffers;
using C = com.daldedor.studio.contracts;

namespace StandInBackend
{
    internal static partial class Wire
    {
        private static readonly Dictionary<Type, Func<ByteBuffer, object>> Readers = new();
        private static readonly Dictionary<Type, Func<FlatBufferBuilder, object, int>> Writers = new();

        static Wire()
        {
            AccountWire();
            ServiceWire();
            SocialWire();
        }

        public static object Read(Type type, ByteBuffer bytes) => Readers[type](bytes);

        public static byte[] Write(object reply)
        {
            var builder = new FlatBufferBuilder(1024);
            builder.Finish(Writers[reply.GetType()](builder, reply));
            return builder.SizedByteArray();
        }

        private static void R<T>(Func<ByteBuffer, T> read) => Readers[typeof(T)] = bytes => read(bytes);

        private static void W<T>(Func<FlatBufferBuilder, T, int> write) => Writers[typeof(T)] = (builder, reply) => write(builder, (T)reply);

        private static StringOffset[] Strings(this FlatBufferBuilder b, IEnumerable<string> texts) => (texts ?? new string[0]).Select(t => b.CreateString(t)).ToArray();

        private static Offset<T>[] Tables<TModel, T>(this FlatBufferBuilder b, IEnumerable<TModel> models, Func<FlatBufferBuilder, TModel, Offset<T>> write) where T : struct =>
            (models ?? new TModel[0]).Select(m => write(b, m)).ToArray();

        private static void AccountWire()
        {
            R(bb =>
            {
                var t = C.client_account.RegisterRequest.GetRootAsRegisterRequest(bb);
                return new RegisterRequest(t.ClientId, t.ClientTypeAccessKey, t.DeviceType.ToString(), t.DeviceModel, t.DeviceId, t.ClientVersion);
            });
            R(bb =>
            {
                var t = C.client_account.LoginRequest.GetRootAsLoginRequest(bb);
                return new LoginRequest(t.AuthToken, t.AuthType.ToString(), t.ClientTypeAccessKey, t.DeviceType, t.DeviceModel, t.DeviceId, t.ClientVersion);
            });
            R(bb =>
            {
                var t = C.client_account.AuthRequest.GetRootAsAuthRequest(bb);
                return new AuthRequest(t.AuthToken, t.AuthType.ToString());
            });
            R(bb =>
            {
                var t = C.client_user.EmitMetricsRequest.GetRootAsEmitMetricsRequest(bb);
                return new EmitMetricsRequest(t.GameId, t.DeviceType, t.MetricsLength.ConvertList(t.Metrics, m => new CounterMetric(m.Name, m.Info, m.Timestamp)).ToArray());
            });
            R(bb => new HeartbeatPayload(C.client_websocket.HeartbeatPayload.GetRootAsHeartbeatPayload(bb).TimeSent));
            W<HeartbeatPayload>((b, r) => C.client_websocket.HeartbeatPayload.CreateHeartbeatPayload(b, r.timeSent).Value);
            R(bb =>
            {
                var t = C.client_websocket.PingPayload.GetRootAsPingPayload(bb);
                return new PingPayload(t.Message, t.TimeSent);
            });
            W<PingPayload>((b, r) => C.client_websocket.PingPayload.CreatePingPayload(b, b.CreateString(r.message), r.timeSent).Value);
            R(bb =>
            {
                var t = C.client_websocket.SessionStart.GetRootAsSessionStart(bb);
                var start = new SessionStart(t.AccountData);
                for (var i = 0; i < t.FieldsLength; i++) start.WithField(t.Fields(i).Value.Name, t.Fields(i).Value.Value);
                return start;
            });
            R(bb => new SessionUpdatePayload(C.client_websocket.SessionUpdatePayload.GetRootAsSessionUpdatePayload(bb).Token));
            W<SessionUpdatePayload>((b, r) => C.client_websocket.SessionUpdatePayload.CreateSessionUpdatePayload(b, b.CreateString(r.Token)).Value);
            W<ErrorMessage>((b, r) => C.client_errors.ErrorMessage.CreateErrorMessage(b, r.txid, r.errorCode, b.CreateString(r.message)).Value);
            W<GlobalMessage>((b, r) => C.client_websocket.GlobalMessage.CreateGlobalMessage(b, b.CreateString(r.messageType), b.CreateString(r.payload)).Value);
            W<ConfigDocNotification>((b, r) => C.client_config.ConfigDocNotification.CreateConfigDocNotification(b, C.client_config.ConfigDocNotification.CreateDocsVector(b,
                b.Tables(r.docs, (b2, d) => C.client_config.ConfigDocNotificationData.CreateConfigDocNotificationData(b2, b2.CreateString(d.ConfigDocId), b2.CreateString(d.ContentHash), d.PublishedAt)))).Value);
            W<TokenResponse>((b, r) => C.client_account.TokenResponse.CreateTokenResponse(b, b.CreateString(r.AccessToken), b.CreateString(r.AccountData)).Value);
            W<QueryRouteResponse>((b, r) => C.client_routing.QueryRouteResponse.CreateQueryRouteResponse(b,
                b.CreateString(r.host), b.CreateString(r.serviceGroup), b.CreateString(r.apiEndpoint), b.CreateString(r.socketEndpoint), b.CreateString(r.region)).Value);
            W<ErrorResponse>((b, r) => C.client_errors.ErrorResponse.CreateErrorResponse(b, C.client_errors.ErrorResponse.CreateErrorsVector(b,
                b.Tables(r.errors, (b2, e) => C.client_errors.ServiceError.CreateServiceError(b2, e.code, b2.CreateString(e.message))))).Value);
        }
    }
}
