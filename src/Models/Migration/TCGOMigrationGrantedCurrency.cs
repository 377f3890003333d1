/*
 * One currency name and the quantity granted by migration.
 */
namespace ClientNetworking.Models.Migration
{
    public class TCGOMigrationGrantedCurrency
    {
        public string currencyName;
        public long quantity;
    }
}
