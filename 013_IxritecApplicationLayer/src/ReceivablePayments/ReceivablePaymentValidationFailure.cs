namespace Ixritec.ApplicationLayer.ReceivablePayments
{
    public enum ReceivablePaymentValidationFailure
    {
        // 0 is "no failure".
        OneOrMoreCashMovementValidationsFailed = 1, // Check also for each movement's documents, whether they are invalid.
        /// <summary>
        /// Explicit numbering above starts at 1, so this member is 2 and the next is 3.
        /// </summary>
        CustomValidation,
        ReceivablesCannotBeOverpaid
    }
}
