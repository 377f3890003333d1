/*
 * Immutable login input whose seven strings are all written into the LoginRequest FlatBuffers
 * table by EncodeLoginRequest. AuthType must be one of the names ParseAuthType accepts or encoding
 * throws; DeviceType is sent as text unchanged.
 */
using Newtonsoft.Json;

namespace ClientNetworking.Models.Account
{
	public class LoginRequest
	{
		public readonly string AuthToken;
		public readonly string AuthType;
		public readonly string ClientTypeAccessKey;
		public readonly string DeviceType;
		public readonly string DeviceModel;
		public readonly string DeviceId;
		public readonly string ClientVersion;

		public LoginRequest(string authToken, string authType, string clientTypeAccessKey, string deviceType, string deviceModel, string deviceId, string clientVersion)
		{
			this.AuthToken = authToken;
			this.AuthType = authType;
			this.ClientTypeAccessKey = clientTypeAccessKey;
			this.DeviceType = deviceType;
			this.DeviceModel = deviceModel;
			this.DeviceId = deviceId;
			this.ClientVersion = clientVersion;
		}
	}
}
