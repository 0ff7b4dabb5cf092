/*
 * Day-limit failure that adds the exceeded limit amount to the base result's type and
 * identification.
 */
namespace Ixritec.ApplicationLayer.Payments
{
    public class PaymentValidationDayLimitResult : PaymentValidationResult
    {
        private readonly BusinessLayer.Payments.PaymentValidationDayLimitResult _paymentValidationDayLimitResult;

        public PaymentValidationDayLimitResult(BusinessLayer.Payments.PaymentValidationDayLimitResult paymentValidationDayLimitResult)
            : base(paymentValidationDayLimitResult)
        {
            _paymentValidationDayLimitResult = paymentValidationDayLimitResult;
        }

        /// <summary>
        /// Read from the business result on each access.
        /// </summary>
        public decimal ExceededLimit => _paymentValidationDayLimitResult.ExceededLimit;
    }
}
