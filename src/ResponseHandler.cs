/*
 * Callback signature receiving the client and a response, contravariant in the response type.
 */
namespace ClientNetworking
{
	public delegate void ResponseHandler<in T>(IClient sdk, T message);
}
