/*
 * Callback signature receiving the client and a message, contravariant in the message type.
 */
namespace ClientNetworking
{
	public delegate void MessageHandler<in T>(IClient sdk, T message);
}
