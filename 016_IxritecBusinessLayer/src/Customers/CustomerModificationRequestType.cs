/*
 * Separates a customer modification request (0) from its draft (1).
 */
namespace Ixritec.BusinessLayer.Customers
{
    public enum CustomerModificationRequestType
    {
        CustomerModificationRequest,
        CustomerModificationRequestDraft
    }
}
