/*
 * Holds the count of updates returned after marking cards viewed.
 */
namespace ClientNetworking.Models.Inventory
{
	public class CardDexViewedResponse
	{
		public int UpdateCount;
	}
}
