/*
 * Holds a matchmaking token, its issue time as a long, and a signature.
 */
namespace ClientNetworking.Models.Matchmaking
{
    public class CancellationToken
    {
        public readonly string mmToken;
        public readonly long issuedAt;
        public readonly byte[] signature;

        public CancellationToken(
            string mmToken,
            long issuedAt,
            byte[] signature)
        {
            this.mmToken = mmToken;
            this.issuedAt = issuedAt;
            this.signature = signature;
        }

        public override string ToString()
        {
            // Prints the signature as [...] instead of its bytes, which keeps the line short.
            return $"CancellationToken {{ {nameof(mmToken)} = {mmToken}, {nameof(issuedAt)} = {issuedAt}, {nameof(signature)} = [...] }}";
        }
    }
}
