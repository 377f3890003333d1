/*
 * Names connection and session events, from heartbeats and close reasons to login and
 * authentication failures.
 */
namespace ClientNetworking
{
	public enum InjectedNetworkEvent
	{
		Heartbeat,
		PolicyViolation,
		ServerClosed,
		Error,
		EndpointUnavailable,
		ProtocolError,
		InternalServerError,
		InvalidMessageType,
		InvalidPayloadData,
		MandatoryExtension,
		MessageTooBig,
		UnspecifiedError,
		DoubleLogin,
		BadAuth,
		PlayerBooted,
	}
}
