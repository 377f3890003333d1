/*
 * Holds an error reply tied to a transaction id and turns it into a one-line string for logs,
 * adding each optional part only when it is present.
 */
namespace ClientNetworking.Models
{
    using Newtonsoft.Json;

    public class ErrorMessage
    {
        public long txid;
        public int errorCode;
        public string message;

        public ErrorMessage(long txid, int errorCode, string message)
        {
            this.txid = txid;
            this.errorCode = errorCode;
            this.message = message;
        }

        public override string ToString()
        {
            var str = string.Format("ErrorMessage<{0}: {1}", nameof(errorCode), errorCode);
            var error = ErrorCodes.NameOf(errorCode);
            if (error != null)
            {
                str += " (" + error + ")";
            }
            // A txid of 0 counts as no transaction, so this part is left out. With errorCode 5,
            // txid 0 and an empty message, the result is "ErrorMessage<errorCode: 5>", with a
            // bracketed name added when ErrorCodes.NameOf returns one.
            if (txid != 0)
            {
                str += string.Format(", responding to txid {0}", txid);
            }
            if (!string.IsNullOrEmpty(message))
            {
                str += ", message: " + message;
            }
            str += ">";
            return str;
        }
    }
}
