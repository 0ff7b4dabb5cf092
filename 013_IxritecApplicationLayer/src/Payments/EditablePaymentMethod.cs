/*
 * Wraps business-layer payment methods and method types for editing. EditablePaymentMethod holds
 * one payment method and lets subclasses ask internal subscribers for validation.
 * EditablePaymentMethodType marks a method type as usable when a total falls within its inclusive
 * min and max bounds. It rechecks the total after each change and raises an event only when that
 * flag flips.
 */
using System;
using Ixritec.BusinessLayer.Payments;

namespace Ixritec.ApplicationLayer.Payments
{
    public abstract class EditablePaymentMethod
    {
        private readonly PaymentMethod _paymentMethod;

        internal EditablePaymentMethod(PaymentMethod paymentMethod)
        {
            _paymentMethod = paymentMethod;
        }

        public abstract PaymentMethodTypes Type
        {
            get;
        }

        internal PaymentMethod BlPaymentMethod
        {
            get { return _paymentMethod; }
        }

        internal event EventHandler RequestValidation;
        protected virtual void OnRequestValidation()
        {
            // Copying the handler to a local first means a subscriber removed between the null
            // check and the call cannot cause a null invocation.
            EventHandler handler = RequestValidation;
            if (null != handler) handler(this, EventArgs.Empty);
        }
    }

    public abstract class EditablePaymentMethodType : PaymentMethodType
    {
        private readonly Ixritec.BusinessLayer.Payments.PaymentMethodType _paymentMethodType;
        private bool _canUsedInPayment;


        protected EditablePaymentMethodType(Ixritec.BusinessLayer.Payments.PaymentMethodType paymentMethodType, decimal? totalValue)
            : base(paymentMethodType)
        {
            _paymentMethodType = paymentMethodType;

            // With no total known, the type is treated as usable.
            if (totalValue != null)
            {
                // A missing maximum means no upper bound; with MinValue 10, a total of 5 gives
                // false and 500 gives true.
                decimal maxValue = _paymentMethodType.MaxValue ?? decimal.MaxValue;
                CanUsedInPayment = _paymentMethodType.MinValue <= totalValue.Value && totalValue.Value <= maxValue;
            }
            else
            {
                CanUsedInPayment = true;
            }
        }

        public event EventHandler CanUsedInPaymentChanged;

        public bool CanUsedInPayment
        {
            get { return _canUsedInPayment; }
            private set
            {
                // Setting the same value again raises no event.
                if(_canUsedInPayment !=value)
                {
                    _canUsedInPayment = value;
                    RaiseCanUsedInPaymentChangedEvent();
                }
            }
        }

        internal void UpdateAfterTotalChanged(decimal totalValue)
        {
            // Applies the same inclusive range rule as the constructor.
            decimal maxValue = _paymentMethodType.MaxValue ?? decimal.MaxValue;
            CanUsedInPayment = _paymentMethodType.MinValue <= totalValue && totalValue <= maxValue;
        }

        protected virtual void RaiseCanUsedInPaymentChangedEvent()
        {
            EventHandler handler = CanUsedInPaymentChanged;
            if (null != handler) handler(this, EventArgs.Empty);
        }
    }
}
