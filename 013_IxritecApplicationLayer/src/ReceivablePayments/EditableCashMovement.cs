/*
 * Wraps a business-layer editable cash movement so that each property read and write goes straight
 * to that one wrapped instance, with a value check only on Sum. The cash desk and order are
 * reached only through async getters. These build application-layer wrappers inside
 * CustomTaskScheduler.Schedule and return null when the business object has none. The cash-type
 * subclass keeps a second, typed reference to the same business object for internal callers.
 */
using System;
using System.Threading.Tasks;
using Ixritec.ApplicationLayer.Core.Attributes;
using Ixritec.ApplicationLayer.Core.AyncSupport;
using Ixritec.ApplicationLayer.Documents.Orders;

namespace Ixritec.ApplicationLayer.ReceivablePayments
{
    public abstract class EditableCashMovement
    {
        /// <summary>
        /// Set once in the constructor and never replaced, so every property reflects the current
        /// state of this one business object.
        /// </summary>
        private readonly Ixritec.BusinessLayer.ReceivablePayments.EditableCashMovement _editableCashMovement;
        internal EditableCashMovement(Ixritec.BusinessLayer.ReceivablePayments.EditableCashMovement editableCashMovement)
        {
            _editableCashMovement = editableCashMovement;
        }

        [MaxCountOfDigits(17)]
        [MaxCountOfDecimalPlaces(4)]
        [MinAllowedPropertyValue("0")]
        public decimal Sum
        {
            get { return _editableCashMovement.Sum; }
            set 
            {
                // The check runs before the assignment, so a value reaches the business object
                // only after CheckValue.CheckProperty returns; no other setter here has such a
                // check.
                CheckValue.CheckProperty(value, this, "Sum");
                _editableCashMovement.Sum = value; 
            }
        }

        [MaxCountOfDigits(17)]
        [MaxCountOfDecimalPlaces(4)]
        public decimal MaximalAllowedSum
        {
            get { return _editableCashMovement.MaximalAllowedSum; }
        }

        [System.ComponentModel.DataAnnotations.StringLength(128)]
        public string Description
        {
            get { return _editableCashMovement.Description; }
            set { _editableCashMovement.Description = value; }
        }

        [System.ComponentModel.DataAnnotations.StringLength(128)]
        public string TextField
        {
            get { return _editableCashMovement.TextField; }
            set { _editableCashMovement.TextField = value; }
        }

        [MaxCountOfDigits(14)]
        [MaxCountOfDecimalPlaces(4)]
        public decimal? DecimalField
        {
            get { return _editableCashMovement.DecimalField; }
            set { _editableCashMovement.DecimalField = value; }
        }

        public CashFlowDirection CashFlowDirection
        {
            // Casts between the two CashFlowDirection enums by underlying numeric value, so both
            // enums must keep matching member values.
            get { return (Ixritec.ApplicationLayer.ReceivablePayments.CashFlowDirection)_editableCashMovement.CashFlowDirection; }
        }

        public string Note
        {
            get { return _editableCashMovement.Note; }
            set { _editableCashMovement.Note = value; }
        }

        public int? IntegerField
        {
            get { return _editableCashMovement.IntegerField; }
            set { _editableCashMovement.IntegerField = value; }
        }
        
        public async Task<CashDesk> GetCashDeskAsync()
        {
            /* ВНИМАНИЕ: метода set отсутствует, поэтому кассу можно задавать только через конструктор */
            CashDesk cashDesk = null;
            // The business object is read inside the scheduled delegate, and the wrapper leaves
            // through the captured local; a null CashDesk yields null.
            await CustomTaskScheduler.Schedule(
                () => 
                {
                    if (_editableCashMovement.CashDesk != null)
                    {
                        cashDesk = CashDesk.Create(_editableCashMovement.CashDesk);
                    }
                });

            return cashDesk;
        }

        public async Task<FinalOrder> GetOrderAsync()
        {
            /* ВНИМАНИЕ: метода set отсутствует, поэтому Order можно задавать только через конструктор */
            FinalOrder finalOrder = null;
            await CustomTaskScheduler.Schedule(
                () =>
                {
                    if (_editableCashMovement.Order != null)
                    {
                        // A new FinalOrder is built on each call, so repeated calls return
                        // distinct wrappers over the same business order.
                        finalOrder = new FinalOrder(_editableCashMovement.Order, null, null);
                    }
                });

            return finalOrder;
        }
    }

    public class EditableCashMovementOfTypeCash : EditableCashMovement
    {
        /// <summary>
        /// This is the same instance handed to the base constructor, kept with its concrete type so
        /// the internal property can return it without a cast.
        /// </summary>
        private readonly Ixritec.BusinessLayer.ReceivablePayments.EditableCashMovementOfTypeCash _editableCashMovementOfTypeCash;
        internal EditableCashMovementOfTypeCash(Ixritec.BusinessLayer.ReceivablePayments.EditableCashMovementOfTypeCash editableCashMovementOfTypeCash)
            : base(editableCashMovementOfTypeCash)
        {
            _editableCashMovementOfTypeCash = editableCashMovementOfTypeCash;
        }

        internal Ixritec.BusinessLayer.ReceivablePayments.EditableCashMovementOfTypeCash BlEditableCashMovementOfTypeCash
        {
            get { return _editableCashMovementOfTypeCash; }
        }
    }
}
