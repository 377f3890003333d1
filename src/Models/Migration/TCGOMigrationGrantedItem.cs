/*
 * One item id and the quantity granted by migration.
 */
namespace ClientNetworking.Models.Migration
{
    public class TCGOMigrationGrantedItem
    {
        public string itemId;
        public int quantity;
    }
}
