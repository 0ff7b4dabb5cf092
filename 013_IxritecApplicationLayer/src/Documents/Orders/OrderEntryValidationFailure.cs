/*
 * Checks made on entering an order: the credit block policy or a custom validation.
 */
namespace Ixritec.ApplicationLayer.Documents.Orders
{
    public enum OrderEntryValidationFailure
    {
        CreateDocumentsForCustomersWithCreditBlock,
        CustomValidation
    }
}
