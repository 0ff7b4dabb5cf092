/*
 * Represents a payment method that is not a check: it keeps the NonCheckPaymentMethodType it was
 * created from and always reports PaymentMethodTypes.NonCheck as its type.
 */
using System;

namespace Ixritec.BusinessLayer.Payments
{
    public class NonCheckPaymentMethod : PaymentMethod
    {
        #region Properties

        #region · Properties ·

        public NonCheckPaymentMethodType PaymentMethodTypeNonCheck { get; private set; }

        public override PaymentMethodTypes Type =>
            PaymentMethodTypes.NonCheck;

        #endregion

        #endregion

        #region Methods

        #region · Constructors ·

        /// <summary>
        /// GetPaymentMethod on the type creates instances through this constructor.
        /// </summary>
        internal NonCheckPaymentMethod(NonCheckPaymentMethodType nonCheckPaymentMethodType)
        {
            PaymentMethodTypeNonCheck = nonCheckPaymentMethodType;
        }

        #endregion

        #endregion
    }
}
