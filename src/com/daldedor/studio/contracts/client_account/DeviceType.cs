namespace com.daldedor.studio.contracts.client_account
{
	/// <summary>
	/// The type of device that this login should be recorded from.
	/// There is no semantic difference for account management between these # A web player is considered more volatile than a mobile device bu there are no gates.
	/// </summary>
	public enum DeviceType : sbyte
	{
		/// <summary>
		/// UNKNOWN is -1 so real devices start at 0; sbyte limits codes to -128 through 127.
		/// </summary>
		UNKNOWN = -1,
		IOS = 0,
		ANDROID = 1,
		CHROMECAST = 2,
		FIRE_OS = 3,
		WEB = 4,
		ROKU_OS = 5,
		WINDOWS = 6,
		MAC_OS = 7,
		TV_OS = 8,
		ANDROID_TV = 9,
	}
}
