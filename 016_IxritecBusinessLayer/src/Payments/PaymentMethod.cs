/*
 * Abstract base for payment methods; each subclass reports which PaymentMethodTypes kind it is.
 */
using System;

namespace Ixritec.BusinessLayer.Payments
{
    public abstract class PaymentMethod
    {
        #region Properties

        #region · Public Properties ·

        public abstract PaymentMethodTypes Type { get; }

        #endregion
        #endregion
    }
}
