namespace ClientNetworking.Models.Account
{
	/// <summary>
	/// Contains all the authType supported by the client_account gateway
	/// </summary>
	public static class AuthType
	{
		/// <summary>
		/// Values equal the member names of the contract AuthType enum (PCAS3, PJWT, PTOK), not the
		/// constant names here.
		/// </summary>
		public const string Ptcs1 = "PCAS3";
		public const string Ptcs2 = "PJWT";
		public const string Ptcs3 = "PTOK";
	}
}
