namespace Ixritec.BusinessLayer.ReceivablePayments
{
    public enum PaymentCancellationOption // Ensure matches PaymentCancellationOptionCore.PaymentCancellationOption
    {
        Disabled = 0, // Allowed turnover for cancellation: 0, never can be cancelled
        OneDayAfter = 1, // Allowed turnover for cancellation: 1 (seconds before midnight)
        ThreeDayAfter = 3, // Allowed turnover for cancellation: 2, 3 (seconds before midnight)
        /// <summary>
        /// Each member's value equals its day count, for example FourteenDaysAfter = 14, so values
        /// are not contiguous.
        /// </summary>
        FiveDayAfter = 5,
        SevenDayAfter = 7,
        FourteenDaysAfter = 14,
        TwentyOneDaysAfter = 21,
        TwentyEightDaysAfter = 28,
        ThirtyOneDaysAfter = 31
    }
}
