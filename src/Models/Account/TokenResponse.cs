/*
 * Immutable result of DecodeTokenResponse, holding the access token and account data strings
 * copied from the reply.
 */
namespace ClientNetworking.Models.Account
{
	public class TokenResponse
	{
		public readonly string AccessToken;
		public readonly string AccountData;

		public TokenResponse(string accessToken, string accountData)
		{
			this.AccessToken = accessToken;
			this.AccountData = accountData;
		}
	}
}
