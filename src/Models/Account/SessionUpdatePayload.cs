/*
 * Holds one session token, which the account FlatBuffers code both encodes and decodes.
 */
namespace ClientNetworking.Models.Account
{
  public class SessionUpdatePayload
  {
    public readonly string Token;

    public SessionUpdatePayload(string token)
    {
      this.Token = token;
    }
  }
}
