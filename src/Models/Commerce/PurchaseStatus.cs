/*
 * Purchase outcomes stored in a signed byte, implicitly numbered 0 through 3.
 */
namespace ClientNetworking.Models.Commerce
{
	public enum PurchaseStatus : sbyte
	{
		DENIED,
		MISSING_FUNDS,
		IN_PROGRESS,
		PAID,
	}
}
