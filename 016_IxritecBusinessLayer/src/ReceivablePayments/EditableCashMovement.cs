/*
 * Holds the shared state of a cash movement being edited: direction, amount, desk, free text and
 * three custom fields. When the movement belongs to an EditableReceivablePayment, every property
 * setter writes the new value straight through to that payment's temporary repository, so the
 * stored draft follows the object. Standalone movements keep their values only in memory.
 * Subclasses decide where Save sends the movement, and the static label properties give captions
 * for the custom fields.
 */
using System;
using Ixritec.BusinessLayer.Codelists;
using Ixritec.BusinessLayer.Documents.Orders;
using Ixritec.BusinessLayer.WorkingDay;

namespace Ixritec.BusinessLayer.ReceivablePayments
{
    public abstract class EditableCashMovement : ICashMovement
    {
        private decimal _sum;
        private string _description;
        private string _note;
        private string _textField;
        private decimal? _decimalField;
        private int? _integerField;

        /// <summary>
        /// Subclasses forward this to the matching desk's internal Save;
        /// EditableCashMovementCollection.Save calls it on each movement with the new payment id.
        /// </summary>
        internal abstract void Save(int paymentInternalId, Trip currentTrip);

        internal EditableCashMovement(CashFlowDirection cashFlowDirection, decimal sum, CashDesk cashDesk, EditableReceivablePayment editableReceivablePayment)
        {
            CashFlowDirection = cashFlowDirection;
            _sum = sum;
            CashDesk = cashDesk;
            EditableReceivablePayment = editableReceivablePayment;
            // Only movements inside a receivable payment get a fresh GUID as their temporary id;
            // standalone movements keep null.
            TemporaryCashMovementInternalId = editableReceivablePayment != null ? Guid.NewGuid().ToString() : null;
        }

        public CashDesk CashDesk { get; private set; }

        public CashFlowDirection CashFlowDirection { get; private set; }

        public decimal Sum
        {
            get { return _sum; }
            set
            {
                // The field is set before the repository call so that the write-through sees the
                // new value; the other setters follow the same order.
                _sum = value;
                if (EditableReceivablePayment != null)
                {
                    EditableReceivablePayment.ReceivablePaymentTemporaryRepository.UpdateAmount(this);
                }
            }
        }

        public decimal MaximalAllowedSum
        {
            get
            {
                // Returns the room left under the fixed ceiling given the desk's current balance,
                // and never a negative value. With a balance of 1000 the result is
                // 9999999999999.9999 - 1000 = 9999999998999.9999, and with a balance above the
                // ceiling it is 0. The balance is read twice, once for the test and once for the
                // result.
                return 9999999999999.9999m - CashDesk.CashBalance > 0 ? 9999999999999.9999m - CashDesk.CashBalance : 0;
            }
        }

        public string Description
        {
            get { return _description; }
            set
            {
                _description = value;
                if (EditableReceivablePayment != null)
                {
                    EditableReceivablePayment.ReceivablePaymentTemporaryRepository.UpdateDescription(this);
                }
            }
        }

        public string Note
        {
            get { return _note; }
            set
            {
                _note = value;
                if (EditableReceivablePayment != null)
                {
                    EditableReceivablePayment.ReceivablePaymentTemporaryRepository.UpdateNote(this);
                }
            }
        }

        public string TextField
        {
            get { return _textField; }
            set
            {
                _textField = value;
                if (EditableReceivablePayment != null)
                {
                    EditableReceivablePayment.ReceivablePaymentTemporaryRepository.UpdateReservedText(this);
                }
            }
        }

        /// <summary>
        /// The caption is static, so every movement shares it, and it is fetched from
        /// CustomLabelLoader on each read.
        /// </summary>
        public static string TextFieldLabel => CustomLabelLoader.GetLabel(CustomLabel.CashMovementCustomText);

        public decimal? DecimalField
        {
            get { return _decimalField; }
            set
            {
                _decimalField = value;
                if (EditableReceivablePayment != null)
                {
                    EditableReceivablePayment.ReceivablePaymentTemporaryRepository.UpdateReservedDecimal(this);
                }
            }
        }

        public static string DecimalFieldLabel => CustomLabelLoader.GetLabel(CustomLabel.CashMovementCustomDecimal);

        public int? IntegerField
        {
            get { return _integerField; }
            set
            {
                _integerField = value;
                if (EditableReceivablePayment != null)
                {
                    EditableReceivablePayment.ReceivablePaymentTemporaryRepository.UpdateReservedInteger(this);
                }
            }
        }

        public static string IntegerFieldLabel => CustomLabelLoader.GetLabel(CustomLabel.CashMovementCustomInteger);

        internal string TemporaryCashMovementInternalId { get; private set; }

        internal int? CashMovementInternalId { get; set; }

        internal EditableReceivablePayment EditableReceivablePayment { get; private set; }

        /// <summary>
        /// No constructor links an order yet, so a new movement has none.
        /// </summary>
        public FinalOrder Order { get; private set; }
    }
}
