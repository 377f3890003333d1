namespace ClientNetworking.Socket
{
    using System.Text;
    using Codecs;
    using Models;
    using Models.Account;
    using Models.GameServer;
    using Models.Matchmaking;
    using Models.WebSocket;
    using Util;
    using Models.Friend;

    /// <summary>
    /// Built-in outbound messages that a client may send to the Activity Service.
    /// </summary>
    internal static class Commands
    {
        internal static readonly Command<PingPayload> Ping = new Command<PingPayload>();
        internal static readonly Command<HeartbeatPayload> Heartbeat = new Command<HeartbeatPayload>();
        internal static readonly Command<SessionUpdatePayload> Refresh = new Command<SessionUpdatePayload>();
        internal static readonly Command<SessionStart> SessionStart = new Command<SessionStart>();
        internal static readonly Command<BeginMatchmaking> BeginMatchmaking = new Command<BeginMatchmaking>();
        internal static readonly Command<CancelMatchmaking> CancelMatchmaking = new Command<CancelMatchmaking>();
        internal static readonly Command<ProposeDirectMatch> ProposeDirectMatch = new Command<ProposeDirectMatch>();
        internal static readonly Command<CancelDirectMatch> CancelDirectMatch = new Command<CancelDirectMatch>();
        internal static readonly Command<AcceptDirectMatch> AcceptDirectMatch = new Command<AcceptDirectMatch>();
        /// <summary>
        /// Uses the subclass so each game message also carries a "gameId" header.
        /// </summary>
        internal static readonly Command<GameMessage> GameMessage = new GameMessageCommand();

        internal static readonly Command<GetAllFriendsRequest> GetAllFriendsRequest = new Command<GetAllFriendsRequest>();
        internal static readonly Command<GetFriendOnlineStatusRequest> GetFriendOnlineStatusRequest = new Command<GetFriendOnlineStatusRequest>();
    }

    internal class GameMessageCommand : Command<GameMessage>
    {
        /// <summary>
        /// The value must end in "\n", since Encode appends this text directly before the blank
        /// line that ends the headers.
        /// </summary>
        protected override string AdditionalHeaders(GameMessage body) => "gameId:" + body.gameId + "\n";
    }
    
    /// <summary>
    /// A command represents a built-in event the Activity Service understands.
    /// For example, the "ping" command contains plumbing for pinging.
    /// More advanced clients may find it useful to write their own commands using this
    /// as a guideline, but it's not necessary.
    /// </summary>
    internal class Command<T> where T : class
    {
        private readonly byte[] _commandPreamble;

        /// <summary>
        /// The "pay" header is the payload type's simple class name. For example
        /// Command&lt;PingPayload&gt; sends "pay:PingPayload".
        /// </summary>
        public Command() : this(typeof(T).Name)
        {
        }

        public Command(string payload)
        {
            // STOMP frames are of the format:
            // COMMAND
            // header1:value
            // header2:value
            //
            // BODY^@
            // (where ^@ is an ASCII NULL);
            //
            // See https://stomp.github.io/stomp-specification-1.2.html#Client_Frames
            //     https://stomp.github.io/implementations.html
            //
            // For our purposes, the command, pay:payload header, and the frame end [\n^@]
            // are always the same.

            string frame = "SEND\n" +
                           "pay:" + payload + "\n";

            // The command line and "pay" header never change per message, so they are encoded once
            // here.
            _commandPreamble = Encoding.UTF8.GetBytes(frame);
        }

        protected virtual string AdditionalHeaders(T body) => null;

        /// <summary>
        /// Encodes this command as a serialized block of data, encoded with the given serializer.
        /// Allocates from <see cref="BufferPool"/> to reduce allocations.
        /// </summary>
        public ReusableBuffer Encode(ICodec serializer, T body, string receiptId = null)
        {
            // The serialized body goes back to the pool when this block ends, so it must be copied
            // into the frame before then.
            using (var content = serializer.Serialize(body))
            {
                int length = content.ContentSegment.Count;
                string headers =
                    "content-type:" + serializer.GetMediaType().MediaType + "\n" +
                    "content-length:" + length + "\n";
                if (!string.IsNullOrEmpty(receiptId))
                {
                    headers += "receipt:" + receiptId + "\n";
                }
                string additionalHeaders = AdditionalHeaders(body);
                if (!string.IsNullOrEmpty(additionalHeaders))
                {
                    headers += additionalHeaders;
                }
                // This blank line separates the headers from the body.
                headers += "\n";
                var headerBytes = Encoding.UTF8.GetBytes(headers);

                // For example a 20-byte preamble, 60 header bytes and a 100-byte body give 181
                // bytes.
                int totalSize = _commandPreamble.Length + headerBytes.Length + length + 1; // +1 for null at end

                // A frame larger than the pool size gets a buffer that is not pooled. The caller
                // owns the returned buffer and must dispose it.
                var buffer = BufferPool.GetBuffer(totalSize);
                buffer.Stream.Write(_commandPreamble);
                buffer.Stream.Write(headerBytes);
                buffer.Stream.Write(content.ContentSegment.Array, content.ContentSegment.Offset, content.ContentSegment.Count);
                // The NUL byte ends the STOMP frame.
                buffer.Stream.WriteByte(0);
                buffer.ExposeMemoryStreamContent();
                return buffer;
            }
        }
    }

}
