/*
 * Payment failures: the distributed amount exceeds the available money, a cash movement failed, or
 * a custom validation failed.
 */
namespace Ixritec.BusinessLayer.ReceivablePayments
{
    public enum ReceivablePaymentValidationFailure
    {
        AvailableSumOfMoneyIsLowerThanAmountDistributedBetweenOpenItems,
        OneOrMoreCashMovementValidationsFailed,
        CustomValidation
    }
}
