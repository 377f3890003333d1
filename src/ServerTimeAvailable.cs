/*
 * Callback signature with no parameters and no return value.
 */
namespace ClientNetworking
{
	public delegate void ServerTimeAvailable();
}
