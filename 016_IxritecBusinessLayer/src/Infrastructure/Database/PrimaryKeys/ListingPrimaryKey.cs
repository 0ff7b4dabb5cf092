/*
 * Mutable value type identifying a listing node by listing id and node id, with a public
 * constructor.
 */
namespace Ixritec.BusinessLayer.Infrastructure.Database.PrimaryKeys
{
    public struct ListingPrimaryKey
    {
        public ListingPrimaryKey(int listingId, int listingNodeId) : this() { ListingId = listingId; ListingNodeId = listingNodeId; }

        public int ListingId { get; set; }

        public int ListingNodeId { get; set; }
    }
}
