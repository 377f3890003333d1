/*
 * Callback signature receiving a single NetworkStatus value, such as Reconnecting or Closed.
 */
namespace ClientNetworking
{
	public delegate void NetworkStatusChangeHandler(NetworkStatus status);
}
