/*
 * Purchase statuses stored in a signed byte with explicit values 0 through 4.
 */
namespace com.daldedor.studio.contracts.client_commerce
{
	public enum PurchaseStatus : sbyte
	{
		DENIED = 0,
		MISSING_FUNDS = 1,
		IN_PROGRESS = 2,
		PAID = 3,
		FAILURE = 4,
	}
}
