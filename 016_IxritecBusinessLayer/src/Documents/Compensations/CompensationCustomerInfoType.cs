/*
 * Parties on a compensation, coded 1 to 5; zero names no member.
 */
namespace Ixritec.BusinessLayer.Documents.Compensations
{
    internal enum CompensationCustomerInfoType
    {
        Customer = 1,
        Wholesaler = 2,
        BillTo = 3,
        ShipTo = 4,
        Payer = 5,
    }
}
