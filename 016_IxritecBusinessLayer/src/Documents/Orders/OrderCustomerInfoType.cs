/*
 * Order party roles coded 1 to 5, matching CompensationCustomerInfoType except that 1 is SoldTo.
 */
namespace Ixritec.BusinessLayer.Documents.Orders
{
    internal enum OrderCustomerInfoType
    {
        SoldTo = 1,
        Wholesaler = 2,
        BillTo = 3,
        ShipTo = 4,
        Payer = 5,
    }
}
