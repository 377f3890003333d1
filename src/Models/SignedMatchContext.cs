/*
 * Carries a matchmaking token, its issue time, match-context bytes and their signature as one
 * value, with a ToString that lists each field as name: value.
 */
namespace ClientNetworking.Models
{
    public class SignedMatchContext
    {
        public string mmToken;
        public long issuedAt;
        public byte[] matchContext;
        public byte[] signature;

        public SignedMatchContext(string mmToken, long issuedAt, byte[] matchContext, byte[] signature)
        {
            this.mmToken = mmToken;
            this.issuedAt = issuedAt;
            this.matchContext = matchContext;
            this.signature = signature;
        }

        public override string ToString()
        {
            return
                nameof(mmToken) + ": " + mmToken + ", " +
                nameof(issuedAt) + ": " + issuedAt + ", " +
                nameof(matchContext) + ": " + matchContext + ", " +
                nameof(signature) + ": " + signature;
        }
    }
}
