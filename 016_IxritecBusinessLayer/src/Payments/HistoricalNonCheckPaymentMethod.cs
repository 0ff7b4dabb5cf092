/*
 * Stores no check details and reads no data in its constructor. It builds the non-check method
 * type from the payment's type id only when PaymentMethodTypeNonCheck is first read, and caches
 * it.
 */
using System;

namespace Ixritec.BusinessLayer.Payments
{
    /// <summary>
    /// Represent payment method for 'NonCheck' type of document for historical data
    /// </summary>
    public class HistoricalNonCheckPaymentMethod : PaymentMethod
    {
        private readonly Lazy<HistoricalNonCheckPaymentMethodType> _paymentMethodTypeNonCheck;

        internal HistoricalNonCheckPaymentMethod(HistoricalPayment historicalPayment)
        {
            // The captured payment stays referenced until the type is created.
            _paymentMethodTypeNonCheck = new Lazy<HistoricalNonCheckPaymentMethodType>(() => new HistoricalNonCheckPaymentMethodType(historicalPayment.PaymentTypeInternalId));
        }

        public HistoricalNonCheckPaymentMethodType PaymentMethodTypeNonCheck => _paymentMethodTypeNonCheck.Value;

        public override PaymentMethodTypes Type => PaymentMethodTypes.NonCheck;
    }
}
