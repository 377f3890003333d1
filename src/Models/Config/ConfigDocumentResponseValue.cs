/*
 * One document value, with a content type string and both a text slot and a byte array slot.
 */
namespace ClientNetworking.Models.Config
{
    public class ConfigDocumentResponseValue
    {
        public string contentType;
        public string contentString;
        public byte[] contentBinary;
    }
}
