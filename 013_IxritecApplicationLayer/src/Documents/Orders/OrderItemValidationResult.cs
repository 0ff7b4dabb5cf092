/*
 * Wraps a business-layer order item validation result for the application layer and exposes its
 * type, failure identification and custom text. The static Create factory checks the failure
 * identification. For four failure kinds it casts the business-layer object to the matching
 * specialised subtype and hands it to that application-layer subclass's Create. Any other failure
 * gets a plain wrapper. Equality and hashing both use the type, identification, custom text and
 * the wrapped result's custom validation id, and Equals also requires identical runtime types.
 */
using System;
using Ixritec.ApplicationLayer.Products;
using bl = Ixritec.BusinessLayer;

namespace Ixritec.ApplicationLayer.Documents.Orders
{
    public class OrderItemValidationResult
    {
        /// <summary>
        /// Every property reads through this reference, so the wrapper keeps no state of its own
        /// beyond it.
        /// </summary>
        private readonly bl.Documents.Orders.OrderItemValidationResult _orderItemValidationResult;

        protected OrderItemValidationResult(bl.Documents.Orders.OrderItemValidationResult orderItemValidationResult)
        {
            _orderItemValidationResult = orderItemValidationResult;
        }

        /// <summary>
        /// The argument is dereferenced without a null check. Each branch's cast assumes a result
        /// with that identification really is the matching business-layer subtype; otherwise the
        /// cast throws InvalidCastException.
        /// </summary>
        internal static OrderItemValidationResult Create(bl.Documents.Orders.OrderItemValidationResult orderItemValidationResult)
        {
            OrderItemValidationResult _result = null;

            if (orderItemValidationResult.Identification.Equals(bl.Documents.Orders.OrderItemValidationFailure.QuantityReturnableDoesNotMeetRequirements))
            {
                _result = OrderItemQuantityReturnableValidationResult.Create((bl.Documents.Orders.OrderItemQuantityReturnableValidationResult)orderItemValidationResult);
            }
            else if (orderItemValidationResult.Identification.Equals(bl.Documents.Orders.OrderItemValidationFailure.CantAddProductsInNotDefaultUom))
            {
                _result = OrderItemOnlyDefaultUomValidationResult.Create((bl.Documents.Orders.OrderItemOnlyDefaultUomValidationResult)orderItemValidationResult);
            }
            else if (orderItemValidationResult.Identification.Equals(bl.Documents.Orders.OrderItemValidationFailure.ProductQuotaWasExceeded))
            {
                _result = OrderItemProductQuotaValidationResult.Create((bl.Documents.Orders.OrderItemProductQuotaValidationResult)orderItemValidationResult);
            }
            else if (orderItemValidationResult.Identification.Equals(bl.Documents.Orders.OrderItemValidationFailure.OrderMoreToNextPackaging))
            {
                _result = OrderItemNextPackagingNotificationPercentageValidationResult.Create((bl.Documents.Orders.OrderItemNextPackagingNotificationPercentageValidationResult)orderItemValidationResult);
            }
            else
            {
                // Failures without a specialised wrapper, for example a custom validation, fall
                // through to the base class.
                _result = new OrderItemValidationResult(orderItemValidationResult);
            }

            return _result;
        }

        public Infrastructure.ValidationResultType Type
        {
            get
            {
                // The cast maps by numeric value, so the business-layer and application-layer
                // enums must keep matching numbers.
                return (Infrastructure.ValidationResultType)_orderItemValidationResult.Type;
            }
        }

        public bl.Documents.Orders.OrderItemValidationFailure Identification
        {
            get
            {
                return _orderItemValidationResult.Identification;
            }
        }

        public string CustomValidationText
        {
            get
            {
                return _orderItemValidationResult.CustomValidationText;
            }
        }

        /// <summary>
        /// Determines whether the specified <see cref="object" />, is equal to this instance.
        /// </summary>
        /// <param name="obj">The <see cref="object" /> to compare with this instance.</param>
        /// <returns>
        ///   <c>true</c> if the specified <see cref="object" /> is equal to this instance; otherwise, <c>false</c>.
        /// </returns>
        public override bool Equals(object obj)
        {
            if ((object)null == obj)
            {
                return false;
            }

            if (ReferenceEquals(this, obj))
            {
                return true;
            }

            // Comparing exact runtime types means a base instance never equals a subclass instance
            // with the same values, which keeps Equals symmetric.
            if (obj.GetType() != this.GetType())
            {
                return false;
            }

            return Equals((OrderItemValidationResult)obj);
        }

        /// <summary>
        /// Returns a hash code for this instance.
        /// </summary>
        /// <returns>
        /// A hash code for this instance, suitable for use in hashing algorithms and data structures like a hash table. 
        /// </returns>
        public override int GetHashCode()
        {
            // Unchecked lets the repeated multiply-by-397 wrap around on overflow instead of
            // throwing when the build checks arithmetic.
            unchecked
            {
                var _hashCode = (int)this.Type;
                // Each field is folded in as (hash * 397) XOR value. For example, Type 1 and
                // Identification 2 give (1 * 397) ^ 2 = 399.
                _hashCode = (_hashCode * 397) ^ (int)this.Identification;
                // A null text or id adds 0, so null and missing values hash alike.
                _hashCode = (_hashCode * 397) ^ (this.CustomValidationText != null ? this.CustomValidationText.GetHashCode() : 0);
                _hashCode = (_hashCode * 397) ^ (this._orderItemValidationResult.CustomValidationId != null ? this._orderItemValidationResult.CustomValidationId.GetHashCode() : 0);

                return _hashCode;
            }
        }

        /// <summary>
        /// Determines whether the specified other result is equal to this instance.
        /// </summary>
        /// <param name="other">The other.</param>
        /// <returns></returns>
        protected bool Equals(OrderItemValidationResult other)
        {
            // This checks the same four values that GetHashCode combines, so equal results always
            // produce equal hash codes. string.Equals treats two null strings as equal.
            return (null != other
                && this.Type.Equals(other.Type)
                && this.Identification.Equals(other.Identification)
                && string.Equals(this.CustomValidationText, other.CustomValidationText)
                && string.Equals(this._orderItemValidationResult.CustomValidationId, other._orderItemValidationResult.CustomValidationId));
        }
    }
}
