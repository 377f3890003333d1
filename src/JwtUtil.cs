/*
 * Decodes base64url text, as used in JWT segments, into a UTF-8 string, and converts Unix-seconds
 * timestamps to DateTime.
 */
using System;
using System.Text;

namespace ClientNetworking
{
    internal static class JwtUtil
    {
        internal static string Decode(string encoded)
        {
            encoded = encoded.Replace('-', '+');
            encoded = encoded.Replace('_', '/');
            // Restores the padding base64url omits: length 6 gets "==" to reach 8, and length 7
            // gets "=". A remainder of 1 can never be valid.
            switch (encoded.Length % 4)
            {
                case 0:
                    break;
                case 2:
                    encoded += "==";
                    break;
                case 3:
                    encoded += "=";
                    break;
                default:
                    throw new FormatException("Illegal base64url string.");
            }
            byte[] data = System.Convert.FromBase64String(encoded);
            return Encoding.UTF8.GetString(data);
        }

        internal static DateTime ConvertTimestamp(string timestamp)
        {
            long unixTimestampSeconds = long.Parse(timestamp);
            // The result holds the UTC time with DateTimeKind.Unspecified; a non-numeric timestamp
            // throws from long.Parse.
            return DateTimeOffset.FromUnixTimeSeconds(unixTimestampSeconds).DateTime;
        }
    }
}
