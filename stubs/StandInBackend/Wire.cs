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

        private static StringOffset S(this FlatBufferBuilder b, string text) => text == null ? default : b.CreateString(text);

        private static VectorOffset Bytes(this FlatBufferBuilder b, byte[] bytes)
        {
            if (bytes == null) return default;
            b.StartVector(1, bytes.Length, 1);
            b.Add(bytes);
            return b.EndVector();
        }

        private static StringOffset[] Strings(this FlatBufferBuilder b, IEnumerable<string> texts) => (texts ?? new string[0]).Select(b.S).ToArray();

        private static Offset<T>[] Tables<TModel, T>(this FlatBufferBuilder b, IEnumerable<TModel> models, Func<FlatBufferBuilder, TModel, Offset<T>> write) where T : struct =>
            (models ?? new TModel[0]).Select(m => write(b, m)).ToArray();

        private static List<string> List(int count, Func<int, string> at) => Enumerable.Range(0, count).Select(at).ToList();

        private static List<TModel> List<T, TModel>(int count, Func<int, T?> at, Func<T, TModel> read) where T : struct =>
            Enumerable.Range(0, count).Select(i => read(at(i).Value)).ToList();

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
                return new EmitMetricsRequest(t.GameId, t.DeviceType, List(t.MetricsLength, t.Metrics, m => new CounterMetric(m.Name, m.Info, m.Timestamp)).ToArray());
            });
            R(bb => new HeartbeatPayload(C.client_websocket.HeartbeatPayload.GetRootAsHeartbeatPayload(bb).TimeSent));
            W<HeartbeatPayload>((b, r) => C.client_websocket.HeartbeatPayload.CreateHeartbeatPayload(b, r.timeSent).Value);
            R(bb =>
            {
                var t = C.client_websocket.PingPayload.GetRootAsPingPayload(bb);
                return new PingPayload(t.Message, t.TimeSent);
            });
            W<PingPayload>((b, r) => C.client_websocket.PingPayload.CreatePingPayload(b, b.S(r.message), r.timeSent).Value);
            R(bb =>
            {
                var t = C.client_websocket.SessionStart.GetRootAsSessionStart(bb);
                var start = new SessionStart(t.AccountData);
                for (var i = 0; i < t.FieldsLength; i++) start.WithField(t.Fields(i).Value.Name, t.Fields(i).Value.Value);
                return start;
            });
            R(bb => new SessionUpdatePayload(C.client_websocket.SessionUpdatePayload.GetRootAsSessionUpdatePayload(bb).Token));
            W<SessionUpdatePayload>((b, r) => C.client_websocket.SessionUpdatePayload.CreateSessionUpdatePayload(b, b.S(r.Token)).Value);
            W<ErrorMessage>((b, r) => C.client_errors.ErrorMessage.CreateErrorMessage(b, r.txid, r.errorCode, b.S(r.message)).Value);
            W<GlobalMessage>((b, r) => C.client_websocket.GlobalMessage.CreateGlobalMessage(b, b.S(r.messageType), b.S(r.payload)).Value);
            W<ConfigDocNotification>((b, r) => C.client_config.ConfigDocNotification.CreateConfigDocNotification(b, C.client_config.ConfigDocNotification.CreateDocsVector(b,
                b.Tables(r.docs, (b2, d) => C.client_config.ConfigDocNotificationData.CreateConfigDocNotificationData(b2, b2.S(d.ConfigDocId), b2.S(d.ContentHash), d.PublishedAt)))).Value);
            W<TokenResponse>((b, r) => C.client_account.TokenResponse.CreateTokenResponse(b, b.S(r.AccessToken), b.S(r.AccountData)).Value);
            W<QueryRouteResponse>((b, r) => C.client_routing.QueryRouteResponse.CreateQueryRouteResponse(b,
                b.S(r.host), b.S(r.serviceGroup), b.S(r.apiEndpoint), b.S(r.socketEndpoint), b.S(r.region)).Value);
            W<ErrorResponse>((b, r) => C.client_errors.ErrorResponse.CreateErrorResponse(b, C.client_errors.ErrorResponse.CreateErrorsVector(b,
                b.Tables(r.errors, (b2, e) => C.client_errors.ServiceError.CreateServiceError(b2, e.code, b2.S(e.message))))).Value);
        }
    }
}
