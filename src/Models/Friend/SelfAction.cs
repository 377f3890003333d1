/*
 * Carries a single readonly external token and nothing else.
 */
namespace ClientNetworking.Models.Friend
{
    public class SelfAction
    {
        public readonly string externalToken;

        public SelfAction(string externalToken)
        {
            this.externalToken = externalToken;
        }
    }
}
