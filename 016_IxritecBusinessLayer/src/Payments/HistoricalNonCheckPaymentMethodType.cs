namespace Ixritec.BusinessLayer.Payments
{
    /// <summary>
    /// Represent payment method type for 'NonCheck' type of document for historical data
    /// </summary>
    public class HistoricalNonCheckPaymentMethodType : PaymentMethodType
    {
        /// <summary>
        /// Adds nothing to the base type besides reporting NonCheck.
        /// </summary>
        internal HistoricalNonCheckPaymentMethodType(int paymentTypeInternalId) : base(paymentTypeInternalId)
        {
        }

        public override PaymentMethodTypes Type => PaymentMethodTypes.NonCheck;
    }
}
