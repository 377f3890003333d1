// Stand-in backend: the /ws STOMP session (CONNECT, SEND with receipts, server MESSAGE frames), the
// plain rules of the socket and the controls that push a message or close a socket.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.WebSockets;
using System.Text;
using System.Threading;
using System.Threading.Channels;
using System.Threading.Tasks;
using ClientNetworking;
using ClientNetworking.Models;
using ClientNetworking.Models.Account;
using ClientNetworking.Models.WebSocket;
using Google.FlatBuffers;
using Microsoft.AspNetCore.Http;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace StandInBackend
{
    internal class SocketSession
    {
        public Account Account;
        public bool Json;
        private int _receipt;
        public readonly Channel<(byte[] frame, int closeCode, bool more)> Out = Channel.CreateUnbounded<(byte[], int, bool)>();

        /// <summary>Queues a MESSAGE frame in the format of the frames this socket sent.</summary>
        public void Send(object message)
        {
            var body = Json ? Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(message)) : Wire.Write(message);
            // MESSAGE frames built here carry pay, content-type, content-length and receipt
            // headers but no destination, message-id or subscription header, which STOMP 1.2
            // requires on every MESSAGE frame.
            var headers = $"MESSAGE\npay:{message.GetType().Name}\ncontent-type:{(Json ? "application/json" : "application/octet-stream")}\n"
                + $"content-length:{body.Length}\nreceipt:{Interlocked.Increment(ref _receipt)}\n\n";
            Out.Writer.TryWrite((Encoding.UTF8.GetBytes(headers).Concat(body).Append((byte)0).ToArray(), 0, false));
        }

        /// <summary>Queues a raw frame; split sends it as one fragment followed by an empty final one.</summary>
        public void SendFrame(string frame, bool split = false)
        {
            var bytes = Encoding.UTF8.GetBytes(frame + "\0");
            if (split) Out.Writer.TryWrite((bytes, 0, true));
            Out.Writer.TryWrite((split ? new byte[0] : bytes, 0, false));
        }

        public void Close(int code) => Out.Writer.TryWrite((null, code, false));
    }

    public sealed partial class StandInServer
    {
        private readonly Dictionary<string, (Type type, Action<SocketSession, object> rule)> _socketRules = new();

        private void SocketRule<T>(Action<SocketSession, T> rule) => _socketRules[typeof(T).Name] = (typeof(T), (s, m) => rule(s, (T)m));

        private static long ServerTime => DateTimeOffset.UtcNow.ToUnixTimeMilliseconds();

        private void AddSocketRules()
        {
            SocketRule<HeartbeatPayload>((s, _) => s.Send(new HeartbeatPayload(ServerTime)));
            SocketRule<PingPayload>((s, ping) => s.Send(ping));
            SocketRule<SessionStart>((s, start) => s.Account.SessionStarts.Add(start));
            SocketRule<SessionUpdatePayload>((s, update) => s.Account.SessionUpdates.Add(update.Token));
        }

        private void PushToSocket(Account account, object message) => account?.Socket?.Send(message);

        private async Task AcceptSocketAsync(HttpContext http)
        {
            if (!http.WebSockets.IsWebSocketRequest)
            {
                http.Response.StatusCode = 400;
                return;
            }
            var header = http.Request.Headers.Authorization.ToString();
            var ws = await http.WebSockets.AcceptWebSocketAsync();
            var session = new SocketSession();
            lock (_sync)
            {
                session.Account = header.StartsWith("Bearer ") ? AccountOf(header.Substring(7), out _) : null;
                if (session.Account?.Socket != null) session.Account.Socket.Close(4002);
                if (session.Account != null) session.Account.Socket = session;
            }
            if (session.Account == null) session.Close(4003);
            var writing = WriteLoopAsync(ws, session);
            try
            {
                var buffer = new byte[8192];
                while (ws.State == WebSocketState.Open)
                {
                    var message = new MemoryStream();
                    WebSocketReceiveResult result;
                    do
                    {
                        result = await ws.ReceiveAsync(buffer, CancellationToken.None);
                        message.Write(buffer, 0, result.Count);
                    } while (!result.EndOfMessage);
                    if (result.MessageType == WebSocketMessageType.Close) break;
                    lock (_sync) OnFrame(session, message.ToArray());
                }
            }
            catch (WebSocketException)
            {
                // The client went away without a close handshake.
            }
            finally
            {
                lock (_sync)
                {
                    if (session.Account?.Socket == session) session.Account.Socket = null;
                }
                session.Out.Writer.TryComplete();
            }
            await writing;
        }

        private static async Task WriteLoopAsync(WebSocket ws, SocketSession session)
        {
            try
            {
                await foreach (var (frame, closeCode, more) in session.Out.Reader.ReadAllAsync())
                {
                    if (frame == null)
                    {
                        await ws.CloseOutputAsync((WebSocketCloseStatus)closeCode, "closed by the stand-in", CancellationToken.None);
                        return;
                    }
                    await ws.SendAsync(frame, WebSocketMessageType.Binary, !more, CancellationToken.None);
                }
            }
            catch (Exception e) when (e is WebSocketException || e is InvalidOperationException)
            {
                // The socket closed while a frame was waiting.
            }
        }

        private void OnFrame(SocketSession session, byte[] data)
        {
            var split = IndexOf(data, (byte)'\n', (byte)'\n');
            var lines = Encoding.UTF8.GetString(data, 0, split < 0 ? data.Length : split).Split('\n');
            var headers = lines.Skip(1).Select(l => l.Split(':', 2)).Where(p => p.Length == 2).ToDictionary(p => p[0], p => p[1]);
            var body = split < 0 ? new byte[0] : data.Skip(split + 2).Take(headers.TryGetValue("content-length", out var n) ? int.Parse(n) : data.Length - split - 3).ToArray();
            switch (lines[0])
            {
                case "CONNECT":
                    session.SendFrame("CONNECTED\nversion:1.2\nx-instance:stand-in-1\n\n");
                    session.Send(new HeartbeatPayload(ServerTime));
                    return;
                case "DISCONNECT":
                    // DISCONNECT closes the socket with 1000 at once and never answers a receipt
                    // header on it, since the receipt check below is reached only for SEND; a
                    // STOMP 1.2 server sends the RECEIPT before it closes.
                    session.Close(1000);
                    return;
                case "SEND":
                    break;
                // SUBSCRIBE, UNSUBSCRIBE, ACK, NACK, BEGIN, COMMIT, ABORT and any other command
                // are dropped here without a reply, where a STOMP 1.2 server acts on them.
                default:
                    return;
            }
            if (headers.TryGetValue("receipt", out var receipt) && !session.Account.HoldReceipts) session.SendFrame($"RECEIPT\nreceipt-id:{receipt}\n\n");
            if (headers.TryGetValue("content-type", out var type)) session.Json = type.StartsWith("application/json");
            var pay = headers.GetValueOrDefault("pay") ?? "";
            if (!_socketRules.TryGetValue(pay, out var rule))
            {
                // A SEND whose pay is unknown or whose body cannot be read gets a MESSAGE carrying
                // an ErrorMessage and the socket stays open, unlike a STOMP 1.2 server, which
                // answers a SEND it cannot process with an ERROR frame and then closes the
                // connection.
                session.Send(new ErrorMessage(0, ErrorCodes.InvalidInput, "unknown payload type " + pay));
                return;
            }
            object message;
            try
            {
                message = session.Json ? JsonConvert.DeserializeObject(Encoding.UTF8.GetString(body), rule.type) : Wire.Read(rule.type, new ByteBuffer(body));
                if (message == null) throw new InvalidDataException("empty body");
            }
            catch (Exception e)
            {
                session.Send(new ErrorMessage(0, ErrorCodes.InvalidInput, $"could not read {pay}: {e.Message}"));
                return;
            }
            rule.rule(session, message);
        }

        private static int IndexOf(byte[] data, byte first, byte second)
        {
            for (var i = 0; i + 1 < data.Length; i++)
            {
                if (data[i] == first && data[i + 1] == second) return i;
            }
            return -1;
        }

        /// <summary>Controls of the socket: push a server message (its model in JSON), close with a code, hold back
        /// receipts, send a raw frame.</summary>
        private object SocketControl(string name, JObject body)
        {
            var account = Named(body);
            switch (name)
            {
                case "push":
                    var pay = (string)body["pay"];
                    var type = typeof(ErrorResponse).Assembly.GetTypes().First(t => t.Name == pay && t.Namespace.StartsWith("ClientNetworking.Models"));
                    PushToSocket(account, body["body"].ToObject(type));
                    return new { };
                case "close":
                    account.Socket?.Close((int)body["code"]);
                    return new { };
                case "receipts":
                    account.HoldReceipts = (bool)body["hold"];
                    return new { };
                case "frame":
                    account.Socket?.SendFrame((string)body["frame"], (bool?)body["split"] ?? false);
                    return new { };
                default:
                    throw new ArgumentException("unknown control " + name);
            }
        }
    }
}
