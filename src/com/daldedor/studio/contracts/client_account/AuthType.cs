namespace com.daldedor.studio.contracts.client_account
{
	/// <summary>
	/// The auth type that should be used to login or create the account of the user.
	/// </summary>
	public enum AuthType : sbyte
	{
		/// <summary>
		/// Explicit values are the sbyte codes sent on the wire; do not renumber them.
		/// </summary>
		PCAS3 = 0,
		PJWT = 1,
		PTOK = 2,
	}
}
