/*
 * Describes one shop offering: its id, time window, name and description, purchase limit settings,
 * and price and offering data as strings. Several fields are marked Obsolete, but the full
 * constructor still sets them and ToString still prints them.
 */
namespace ClientNetworking.Models.Commerce
{
    public class ShopOfferingInfo
    {
        [System.Obsolete]
        public string app;
        public string shopOfferingId;
        [System.Obsolete]
        public string creatorId;
        [System.Obsolete]
        public long createdOn;
        public long offerStartsOn;
        public long offerEndsOn;
        public string name;
        public string description;
        /// <summary>
        /// limited and limitCount are independent fields; nothing here ties one to the other.
        /// </summary>
        public bool limited;
        public long limitCount;
        [System.Obsolete]
        public long soldCount;
        public string priceData;
        public string offeringData;
        [System.Obsolete]
        public bool deleted;
        [System.Obsolete]
        public long deletedOn;

        /// <summary>
        /// Leaves every field at its default (null, 0 or false) so callers can fill fields one by
        /// one, for example with an object initializer.
        /// </summary>
        public ShopOfferingInfo()
        {

        }

        /// <summary>
        /// Takes all fifteen fields in declaration order, obsolete ones included, and assigns each
        /// unchanged; no field is checked, so offerEndsOn may be earlier than offerStartsOn.
        /// </summary>
        public ShopOfferingInfo(string app, string shopOfferingId, string creatorId, long createdOn, long offerStartsOn,
                long offerEndsOn, string name, string description, bool limited, long limitCount, long soldCount,
                string priceData, string offeringData, bool deleted, long deletedOn)
        {
            this.app = app;
            this.shopOfferingId = shopOfferingId;
            this.creatorId = creatorId;
            this.createdOn = createdOn;
            this.offerStartsOn = offerStartsOn;
            this.offerEndsOn = offerEndsOn;
            this.name = name;
            this.description = description;
            this.limited = limited;
            this.limitCount = limitCount;
            this.soldCount = soldCount;
            this.priceData = priceData;
            this.offeringData = offeringData;
            this.deleted = deleted;
            this.deletedOn = deletedOn;
        }

        /// <summary>
        /// Prints every field, obsolete ones included, as name: value pairs in declaration order.
        /// </summary>
        public override string ToString()
        {
            return $"{nameof(app)}: {app}, {nameof(shopOfferingId)}: {shopOfferingId}, {nameof(creatorId)}: {creatorId}, " +
                $"{nameof(createdOn)}: {createdOn}, {nameof(offerStartsOn)}: {offerStartsOn}, {nameof(offerEndsOn)}: {offerEndsOn}, " +
                $"{nameof(name)}: {name}, {nameof(description)}: {description}, {nameof(limited)}: {limited}, " +
                $"{nameof(limitCount)}: {limitCount}, {nameof(soldCount)}: {soldCount}, {nameof(priceData)}: {priceData}, " +
                $"{nameof(offeringData)}: {offeringData}, {nameof(deleted)}: {deleted}, {nameof(deletedOn)}: {deletedOn}";
        }
    }
}
