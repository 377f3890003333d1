/*
 * Mutable value type holding a STOMP frame's command, payload and selected header values.
 */
namespace ClientNetworking.Stomp
{
	public struct StompFrame
	{
		public string Command;
		public string Payload;
		public string ContentType;
		public string Receipt;
		public int? ReceiptId;
		public string InstanceId;
	}
}
