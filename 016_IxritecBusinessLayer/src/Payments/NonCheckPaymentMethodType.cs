/*
 * A payment type that is not a check, loaded by its internal id through the base class, which can
 * produce a NonCheckPaymentMethod bound to itself.
 */
namespace Ixritec.BusinessLayer.Payments
{
    public class NonCheckPaymentMethodType : HistoricalNonCheckPaymentMethodType
    {
        #region Methods

        #region · Constructors ·

        internal NonCheckPaymentMethodType(int paymentTypeInternalId):
            base(paymentTypeInternalId)
        {
        }

        /// <summary>
        /// Returns a new method object on each call.
        /// </summary>
        public NonCheckPaymentMethod GetPaymentMethod()
        {
            return new NonCheckPaymentMethod(this);
        }

        #endregion

        #endregion
    }
}
