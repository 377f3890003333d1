/*
 * Carries an account id with its issue time and signature bytes, and prints the signature as one
 * hex string.
 */
using System;

namespace ClientNetworking.Models
{
    public class SignedAccountId
    {
        public string accountId;
        public long issuedAt;
        public byte[] signature;

        public SignedAccountId(string accountId, long issuedAt, byte[] signature)
        {
            this.accountId = accountId;
            this.issuedAt = issuedAt;
            this.signature = signature;
        }

        public override string ToString()
        {
            // BitConverter produces pairs such as "0A-FF", and removing the dashes gives "0AFF".
            var signature = BitConverter.ToString(this.signature).Replace("-", "");
            return $"SignedAccountId<accountId: {accountId}, issuedAt: {issuedAt}, signature: {signature}>";
        }
    }
}
