/*
 * Wraps a business-layer delivery-date record so callers can read and change its ordered quantity
 * and track which product package is its unit. Quantity is read straight from the wrapped record.
 * SetQuantityAsync stores zero as null and checks the value against the cap declared on Quantity.
 * It then writes through CustomTaskScheduler and, once that finishes, calls the callback given at
 * construction. Setting Unit raises UnitChanged only when the old and new packages are both
 * non-null and have different internal ids.
 */
using Ixritec.ApplicationLayer.Core.AyncSupport;
using Ixritec.ApplicationLayer.Core.Attributes;
using Ixritec.ApplicationLayer.Products;
using Ixritec.ApplicationLayer.BookingSheets.Definition;
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Threading.Tasks;
using System.Runtime.CompilerServices;

namespace Ixritec.ApplicationLayer.BookingSheets.Order
{
    public class BookingSheetDeliveryDate : Definition.BookingSheetDeliveryDateDefinition
    {
        private readonly Ixritec.BusinessLayer.BookingSheets.Order.BookingSheetDeliveryDate _bookingSheetDeliveryDateDefinition;
        /// <summary>
        /// Supplied by the creator and called after every write that actually changes the stored
        /// quantity, never on a no-op or a rejected value.
        /// </summary>
        private readonly Action _afterQuantityChanged;
        private ProductPackage _unit;

        internal BookingSheetDeliveryDate(Ixritec.BusinessLayer.BookingSheets.Order.BookingSheetDeliveryDate bookingSheetDeliveryDateDefinition, ProductPackage unit, Action afterQuantityChanged)
            : base(bookingSheetDeliveryDateDefinition)
        {
            _bookingSheetDeliveryDateDefinition = bookingSheetDeliveryDateDefinition;
            _unit = unit;
            _afterQuantityChanged = afterQuantityChanged;
        }

        public event EventHandler UnitChanged;

        public ProductPackage Unit {
            get { return _unit; }
            internal set
            {
                var oldValue = _unit;
                _unit = value;
                // A change to or from null never raises UnitChanged. For example, null to package
                // A is silent, A to B with different ids raises it, and A to another instance with
                // A's id does not.
                if (_unit != null && oldValue != null)
                    if (_unit.BlProductPackage.ProductPackageInternalId != oldValue.BlProductPackage.ProductPackageInternalId)
                        OnUnitChanged();
            }
        }
        


        [MaxCountOfDigits(10)]
        [MaxCountOfDecimalPlaces(3)]
        [MaxAllowedPropertyValue(9999999.999)]
        public decimal Quantity
        {
            // A null stored quantity reads as 0, which mirrors SetQuantityAsync storing 0 as null.
            get { return _bookingSheetDeliveryDateDefinition.Quantity.GetValueOrDefault(); }
        }

        public async Task SetQuantityAsync(decimal quantity)
        {
            // Zero clears the quantity to null rather than storing 0.
            var newValue = quantity == 0 ? default(decimal?) : quantity;

            // When nothing changes, nothing is written and the callback does not run; for example,
            // setting 0 while the stored value is already null.
            if (_bookingSheetDeliveryDateDefinition.Quantity != newValue)
            {
                    // The cap is read by reflection from the attribute on Quantity, so the limit
                    // is declared in one place (9999999.999 here). For example, 10000000 throws
                    // ArgumentOutOfRangeException, 9999999.999 passes, and a cleared (null) value
                    // always passes.
                    var maxAllowedValue = ((MaxAllowedPropertyValueAttribute)GetType().GetRuntimeProperty("Quantity").GetCustomAttribute(typeof (MaxAllowedPropertyValueAttribute))).MaxAllowedValue;
                    if (!newValue.HasValue || newValue <= maxAllowedValue)
                {
                    // The callback runs only after the scheduled write has completed, so it sees
                    // the new value.
                    await CustomTaskScheduler.Schedule(() =>
                    {
                        _bookingSheetDeliveryDateDefinition.Quantity = newValue;
                    });

                    _afterQuantityChanged();
                }
                else throw new ArgumentOutOfRangeException("Quantity");
            }
        }


        protected virtual void OnUnitChanged()
        {
            // The handler is copied to a local first, so it can't become null between the check
            // and the call.
            var handler = UnitChanged;
            if (handler != null) handler(this, EventArgs.Empty);
        }
    }
}
