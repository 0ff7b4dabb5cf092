/*
 * Policy for creating documents for customers with a credit block: allowed, allowed with a
 * warning, or not allowed.
 */
namespace Ixritec.ApplicationLayer.Documents.Orders
{
    public enum CreateDocumentsForCustomersWithCreditBlock
    {
        Allowed,
        AllowedWithWarning,
        NotAllowed
    }
}
