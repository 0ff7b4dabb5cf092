/*
 * Searchable one-from-many field identifiers; values differ from OneFromManyFieldName's same-named
 * members.
 */
namespace Ixritec.ApplicationLayer.Core.Fields
{
    public enum OneFromManySearchFieldName
    {
        Wholesaler,

        BillTo,

        SoldTo,

        ShipTo,

        Payer,

        CustomerGenInfo,

        ContactGenInfo,

        ProductGenInfo
    }
}
