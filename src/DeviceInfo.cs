/*
 * Immutable holder for device ID, type and OS platform; Unknown() gives an instance with all three
 * null, which adds nothing to the user-agent string.
 */
namespace ClientNetworking
{
    public class DeviceInfo
    {
        public string DeviceId { get; }
        public string DeviceType { get; }
        public string OsPlatform { get; }

        public DeviceInfo(string deviceId, string deviceType, string osPlatform)
        {
            DeviceId = deviceId;
            DeviceType = deviceType;
            OsPlatform = osPlatform;
        }

        public static DeviceInfo Unknown() => new DeviceInfo(null, null, null);
    }
}
