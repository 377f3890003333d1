/*
 * Reports a refused matchmaking request with its transaction id, a message and a numeric error
 * code.
 */
namespace ClientNetworking.Models.Matchmaking
{
    public class MatchmakingDenied
    {
        public readonly long txid;
        public readonly string message;
        public readonly int errorCode;

        public MatchmakingDenied(long txid, string message, int errorCode)
        {
            this.txid = txid;
            this.message = message;
            this.errorCode = errorCode;
        }

        /// <summary>
        /// Builds the text piece by piece. Error code 5 with no known name, txid 12 and message x
        /// gives MatchmakingDenied&lt;errorCode: 5, responding to txid 12, message: x&gt;. A zero
        /// txid and an empty message are left out.
        /// </summary>
        public override string ToString()
        {
            var str = $"MatchmakingDenied<{nameof(errorCode)}: {errorCode}";
            var name = ErrorCodes.NameOf(errorCode);
            if (name != null)
            {
                str += $" ({name})";
            }

            if (txid != 0)
            {
                str += $", responding to txid {txid}";
            }

            if (!string.IsNullOrEmpty(message))
            {
                str += $", message: {message}";
            }

            str += ">";

            return str;
        }
    }
}
