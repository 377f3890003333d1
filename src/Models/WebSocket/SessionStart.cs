/*
 * Builds a session start message from named string fields, added in a chain, plus optional account
 * data.
 */
using System.Collections.Generic;

namespace ClientNetworking.Models.WebSocket
{
    public class SessionStart
    {
        public readonly List<StringValue> Fields;
        public readonly string AccountData;

        public SessionStart() : this(null)
        {

        }

        public SessionStart(string accountData)
        {
            this.Fields = new List<StringValue>();
            this.AccountData = accountData;
        }

        public SessionStart WithField(string name, string value)
        {
            // Null values are skipped, so no field with a null value is ever added. The method
            // returns this so calls can be chained.
            if (value != null)
                this.Fields.Add(new StringValue(name, value));
            return this;
        }
    }
}
