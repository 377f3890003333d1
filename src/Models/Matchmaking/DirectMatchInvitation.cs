/*
 * An invitation to a direct match from one account. It holds the sender id, a matchmaking token,
 * the issue time, a client version, a time offset in seconds, a shared context and a signature,
 * all readonly.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace ClientNetworking.Models.Matchmaking
{
    public class DirectMatchInvitation
    {
        public readonly string sourceAccountId;
        public readonly string mmToken;
        public readonly long issuedAt;
        public readonly byte[] sharedContext;
        public readonly byte[] signature;
        public readonly string clientVersion;
        public readonly long timeOffsetSeconds;

        /// <summary>
        /// The parameter order differs from the field order: clientVersion and timeOffsetSeconds
        /// come before sharedContext and signature. Positional calls must follow this parameter
        /// list.
        /// </summary>
        public DirectMatchInvitation(
            string sourceAccountId,
            string mmToken,
            long issuedAt,
            string clientVersion,
            long timeOffsetSeconds,
            byte[] sharedContext,
            byte[] signature)
        {
            this.sourceAccountId = sourceAccountId;
            this.mmToken = mmToken;
            this.issuedAt = issuedAt;
            this.clientVersion = clientVersion;
            this.timeOffsetSeconds = timeOffsetSeconds;
            this.sharedContext = sharedContext;
            this.signature = signature;
        }
        public override string ToString()
        {
            // Fields appear in constructor order, ending with the two byte arrays.
            return $"{nameof(sourceAccountId)}: {sourceAccountId}, {nameof(mmToken)}: {mmToken}, {nameof(issuedAt)}: {issuedAt},"
                 + $" {nameof(clientVersion)}: {clientVersion}, {nameof(timeOffsetSeconds)}: {timeOffsetSeconds}, "
                 + $"{nameof(sharedContext)}: {sharedContext}, {nameof(signature)}: {signature}";
        }
    }
}
