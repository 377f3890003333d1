/*
 * One card dex record: card id, timestamp and a new flag.
 */
namespace ClientNetworking.Models.Inventory
{
    public class CardDexEntry
    {
        public string CardId;
        public long Timestamp;
        public bool IsNew;
    }
}
