/*
 * An immutable pair of a name and a string value, used as one session start field.
 */
namespace ClientNetworking.Models.WebSocket
{
    public class StringValue
    {
        public readonly string Name;
        public readonly string Value;

        public StringValue(string name, string value)
        {
            this.Name = name;
            this.Value = value;
        }
    }
}
