namespace ClientNetworking.Stomp
{
    using System;
    using System.Collections.Generic;
    using Util;
    using System.Text;

    /// <Summary>
    /// Static class containing all STOMP Command constants
    /// </summary>
    public static class Commands
    {
        public const string SEND = "SEND";
        public const string SUBSCRIBE = "SUBSCRIBE";
        public const string UNSUBSCRIBE = "UNSUBSCRIBE";

        public const string BEGIN = "BEGIN";
        public const string COMMIT = "COMMIT";
        public const string ABORT = "ABORT";
        public const string ACK = "ACK";
        public const string NACK = "NACK";

        public const string DISCONNECT = "DISCONNECT";
        public const string CONNECT = "CONNECT";
        public const string STOMP = "STOMP";

        // Server Commands

        public const string CONNECTED = "CONNECTED";
        public const string MESSAGE = "MESSAGE";
        public const string RECEIPT = "RECEIPT";

        public const string ERROR = "ERROR";

        /// <summary>
        /// A hashset containing the commands for fast checking of received messages
        /// </summary>
        public static readonly HashSet<string> AllCommands = new HashSet<string>
        {
            SEND, SUBSCRIBE, UNSUBSCRIBE,
            BEGIN, COMMIT,
            ABORT, ACK, NACK,
            DISCONNECT, CONNECT, STOMP,
            CONNECTED, MESSAGE, RECEIPT, ERROR
        };
    }

    /// <summary>
    /// Stomp Parser. For use by the native client when parsing
    /// incoming messages
    ///
    /// STOMP frames are of the format:
    /// COMMAND
    /// header1:value
    /// header2:value
    ///
    /// BODY^@
    /// (where ^@ is an ASCII NULL);
    ///
    /// See https://stomp.github.io/stomp-specification-1.2.html#Client_Frames
    ///     https://stomp.github.io/implementations.html
    ///
    /// For our purposes, the command, pay:payload header, and the frame end [\n^@]
    /// are always the same.
    /// </summary>
    public static class StompParser
    {
        private const byte Cr = 13;
        private const byte Lf = 10;

        public static StompFrame ParseFrame(ReusableBuffer buffer)
        {
            StompFrame frame = new StompFrame();

            frame.Command = ReadLine(buffer);
            // A leading NUL byte means an empty frame such as a bare terminator. It is rejected
            // together with an empty line.
            if (frame.Command.Length == 0 || frame.Command[0] == 0)
            {
                throw new InvalidOperationException("received an empty message with no STOMP command");
            }
            // Command names are matched case-sensitively against the set.
            if (!Commands.AllCommands.Contains(frame.Command))
            {
                throw new InvalidOperationException("unknown command \"" + frame.Command + "\"");
            }

            ParseHeaders(buffer, ref frame);

            return frame;
        }

        private static void ParseHeaders(ReusableBuffer buffer, ref StompFrame frame)
        {
            while (true)
            {
                var headerLine = ReadLine(buffer);
                // A blank line ends the headers, and so does the end of the array. The stream is
                // left at the start of the body.
                if (string.IsNullOrEmpty(headerLine))
                    return;

                var splitAt = headerLine.IndexOf(':');
                // A line without a colon is treated as malformed input.
                if (splitAt < 0)
                    throw new InvalidOperationException("unexpected end of stream");

                string headerName = headerLine.Substring(0, splitAt);
                // The value is everything after the first colon, so values may contain colons.
                // STOMP escape sequences are not decoded.
                string headerValue = headerLine.Substring(splitAt + 1, headerLine.Length - (splitAt + 1));

                // Headers not listed here are skipped. A repeated header keeps its last value.
                switch (headerName)
                {
                    case Headers.ContentType: frame.ContentType = headerValue; break;
                    case Headers.Payload: frame.Payload = headerValue; break;
                    case Headers.Receipt: frame.Receipt = headerValue; break;
                    // A value that is not an integer throws FormatException and aborts the parse.
                    case Headers.ReceiptId: frame.ReceiptId = Int32.Parse(headerValue); break;
                    case Headers.Instance: frame.InstanceId = headerValue; break;
                }
            }
        }

        private static string ReadLine(ReusableBuffer buffer)
        {
            // Read the remainder of the line using ASCII encoding.
            // Leave the stream at the start of the line's terminator.
            // Note that neither the STOMP stream's line, nor the response payload are likely to contain Unicode.
            // If they did, the encoding & byte order markers would need to be stripped off of the payload.

            var bytes = buffer.Array;
            int lineStart = buffer.StreamPosition;
            // This bound is the array length, not the content Length, so scanning can run into
            // leftover bytes past the content.
            if (lineStart >= bytes.Length)
                return null;  // End of body, nothing to do.

            int lineTerminatorStart = lineStart;
            // Without a terminator the line runs to the end of the array, and the next read
            // starts there.
            int nextLineStart = bytes.Length;
            while (lineTerminatorStart < bytes.Length)
            {
                // CRLF, a bare CR and a bare LF all end a line.
                if (bytes[lineTerminatorStart] == Cr) // Carriage return expects a line feed
                {
                    if (lineTerminatorStart + 1 < bytes.Length && bytes[lineTerminatorStart + 1] == Lf)
                    {
                        nextLineStart = lineTerminatorStart + 2; // Skip past CR + LF
                    }
                    else
                    {
                        nextLineStart = lineTerminatorStart + 1; // Skip past CR
                    }
                    break;
                }
                else if (bytes[lineTerminatorStart] == Lf) // Bare line feed
                {
                    nextLineStart = lineTerminatorStart + 1;
                    break;
                }
                lineTerminatorStart++;
            }

            buffer.StreamPosition = nextLineStart;           
            return Encoding.UTF8.GetString(bytes, lineStart, lineTerminatorStart - lineStart);
        }
    }

}
