/*
 * Holds STOMP frame header names as string constants. STOMP header names are case-sensitive, so
 * these exact lowercase and camel-case spellings are what must appear on the wire.
 */
namespace ClientNetworking.Stomp
{
	internal static class Headers
	{
		internal const string ContentLength = "content-length";
		internal const string ContentType = "content-type";
		internal const string Receipt = "receipt";
		internal const string ReceiptId = "receipt-id";
		internal const string AcceptVersion = "accept-version";
		internal const string Host = "host";
		internal const string Version = "version";
		internal const string Login = "login";
		internal const string Passcode = "passcode";
		internal const string HeartBeat = "heart-beat";
		internal const string Session = "session";
		internal const string Server = "server";
		internal const string Pay = "pay";
		internal const string Transaction = "transaction";
		internal const string Id = "id";
		internal const string Ack = "ack";
		internal const string Message = "message";
		internal const string GameId = "gameId";
		/// <summary>
		/// Same value as Pay, so both constants name one header.
		/// </summary>
		internal const string Payload = "pay";
		internal const string Instance = "x-instance";
	}
}
