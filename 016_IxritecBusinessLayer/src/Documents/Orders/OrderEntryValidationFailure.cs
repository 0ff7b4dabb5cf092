/*
 * Failures when entering an order: a credit-blocked customer or a custom validation.
 */
namespace Ixritec.BusinessLayer.Documents.Orders
{
    public enum OrderEntryValidationFailure
    {
        CreateDocumentsForCustomersWithCreditBlock,
        CustomValidation,
    }
}
