/*
 * Three built-in receivable flag kinds: customer, customer-is-payer, and payers receivables.
 */
namespace Ixritec.ApplicationLayer.ReceivablePayments.Configurations.ReceivableFlags
{
    public enum BuiltInReceivableFlagType
    {
        CustomerReceivable,
        CustomerIsPayerReceivable,
        PayersReceivable
    }
}
