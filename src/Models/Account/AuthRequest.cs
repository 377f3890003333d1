/*
 * Immutable input for EncodeAuthRequest: a token and the auth type text that ParseAuthType must
 * recognise.
 */
namespace ClientNetworking.Models.Account
{
	public class AuthRequest
	{
		public readonly string AuthToken;
		public readonly string AuthType;

		public AuthRequest (string authToken, string authType)
		{
			this.AuthToken = authToken;
			this.AuthType = authType;
		}
	}
}
