/*
 * Connection states, from connected through reconnecting or a failed reconnect to closed.
 */
namespace ClientNetworking
{
	public enum NetworkStatus
	{
		Connected,
		Reconnecting,
		ReconnectFailed,
		Closed,
	}
}
