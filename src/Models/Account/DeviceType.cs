/*
 * Holds device names as string constants whose values spell the same names as the contract
 * DeviceType enum members. Because they are const, their values are compiled into every
 * referencing assembly.
 */
namespace ClientNetworking.Models.Account
{
	/// <summary>
	/// Contains device names
	/// </summary>
	public static class DeviceType
	{
		public const string Unknown = "UNKNOWN";
		public const string Ios = "IOS";
		public const string Android = "ANDROID";
		public const string Chromecast = "CHROMECAST";
		public const string FireOs = "FIRE_OS";
		public const string Web = "WEB";
		public const string RokuOs = "ROKU_OS";
		public const string Windows = "WINDOWS";
		public const string MacOs = "MAC_OS";
		public const string TvOs = "TV_OS";
		public const string AndroidTv = "ANDROID_TV";
	}
}
