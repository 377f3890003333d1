/*
 * Immutable registration input for EncodeRegisterRequest. All fields are sent as strings except
 * DeviceType, which is converted to the contract enum there, so any text other than the exact
 * listed names is registered as UNKNOWN.
 */
namespace ClientNetworking.Models.Account
{
	public class RegisterRequest
	{
		public readonly string ClientId;
		public readonly string ClientTypeAccessKey;
		public readonly string DeviceType;
		public readonly string DeviceModel;
		public readonly string DeviceId;
		public readonly string ClientVersion;

		public RegisterRequest(string clientId, string clientTypeAccessKey,string deviceType, string deviceModel, string deviceId, string clientVersion)
		{
			this.ClientId = clientId;
			this.ClientTypeAccessKey = clientTypeAccessKey;
			this.DeviceType = deviceType;
			this.DeviceModel = deviceModel;
			this.DeviceId = deviceId;
			this.ClientVersion = clientVersion;
		}
	}
}
