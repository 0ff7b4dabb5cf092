/*
 * POS material tracked by quantity rather than serial number. It carries a stock Quantity from the
 * business object and a separate pickup quantity that lives only in this wrapper. An event fires
 * whenever that pickup quantity changes.
 */
using System;

namespace Ixritec.ApplicationLayer.PosMaterials
{
    public class PosMaterialWithoutSerialNumber : PosMaterial
    {
        private readonly Ixritec.BusinessLayer.PosMaterials.PosMaterialWithoutSerialNumber _posMaterialWithoutSerialNumber;
        /// <summary>
        /// Starts at 0 and changes only through UpdateCurrentPickupQuantity.
        /// </summary>
        private decimal _currentPickupQuantity;

        internal PosMaterialWithoutSerialNumber(Ixritec.BusinessLayer.PosMaterials.PosMaterialWithoutSerialNumber posMaterialWithoutSerialNumber)
            : base(posMaterialWithoutSerialNumber)
        {
            _posMaterialWithoutSerialNumber = posMaterialWithoutSerialNumber;
            _currentPickupQuantity = 0M;
        }

        public event EventHandler CurrentPickupQuantityChanged;

        public decimal CurrentPickupQuantity
        {
            get { return _currentPickupQuantity; }
        }

        public decimal Quantity
        {
            get { return _posMaterialWithoutSerialNumber.Quantity; }
        }

        internal void UpdateCurrentPickupQuantity(decimal newValue)
        {
            // Raises the event only on a real change: going from 0 to 2 raises it once, and
            // setting 2 again raises nothing. No range check is made, so negative values or values
            // above Quantity are stored as given.
            if (newValue != _currentPickupQuantity)
            {
                _currentPickupQuantity = newValue;

                OnCurrentPickupQuantityChanged();
            }
        }

        protected virtual void OnCurrentPickupQuantityChanged()
        {
            // Copying the delegate to a local before the null check means a handler removed
            // between the check and the call cannot cause a NullReferenceException.
            EventHandler handler = CurrentPickupQuantityChanged;
            if (handler != null)
            {
                handler(this, EventArgs.Empty);
            }
        }
    }
}
