/*
 * Extends the editable cash movement with the details of a paper document: number, date, issuing
 * entity and a photo name. Like the base properties, each setter stores the value and, when the
 * movement belongs to a receivable payment, writes it through to the payment's temporary
 * repository at once. Save hands the movement to the cheque desk's internal Save, which inserts it
 * and then applies the cheque-specific update.
 */
using Ixritec.BusinessLayer.WorkingDay;
using System;

namespace Ixritec.BusinessLayer.ReceivablePayments
{
    public class EditableCashMovementOfTypeDocument : EditableCashMovement
    {
        private string _documentNumber;
        private DateTime? _documentDate;
        private string _emittingEntity;
        private string _documentPhotoName;

        /// <summary>
        /// The document fields start null and are filled only through the properties below.
        /// </summary>
        internal EditableCashMovementOfTypeDocument(CashFlowDirection cashFlowDirection, decimal sum, CashDesk cashDesk, EditableReceivablePayment editableReceivablePayment)
            : base(cashFlowDirection, sum, cashDesk, editableReceivablePayment)
        {
        }

        public string DocumentNumber
        {
            get { return _documentNumber; }
            set
            {
                _documentNumber = value;
                if (EditableReceivablePayment != null)
                {
                    EditableReceivablePayment.ReceivablePaymentTemporaryRepository.UpdateDocumentNumber(this);
                }
            }
        }

        public DateTime? DocumentDate
        {
            get { return _documentDate; }
            set
            {
                _documentDate = value;
                if (EditableReceivablePayment != null)
                {
                    EditableReceivablePayment.ReceivablePaymentTemporaryRepository.UpdateDocumentDate(this);
                }
            }
        }

        public string EmittingEntity
        {
            get { return _emittingEntity; }
            set
            {
                _emittingEntity = value;
                if (EditableReceivablePayment != null)
                {
                    EditableReceivablePayment.ReceivablePaymentTemporaryRepository.UpdateEmittingEntity(this);
                }
            }
        }

        public string DocumentPhotoName
        {
            get { return _documentPhotoName; }
            set
            {
                _documentPhotoName = value;
                if (EditableReceivablePayment != null)
                {
                    EditableReceivablePayment.ReceivablePaymentTemporaryRepository.UpdateDocumentPhotoName(this);
                }
            }
        }

        /// <summary>
        /// The desk passed at construction must be a CashDeskOfTypeCheque, or this cast throws
        /// InvalidCastException; CashDeskOfTypeCheque.GetNewEditableCashMovement and
        /// EditableCashMovementCollection.AddCashMovement both pass one.
        /// </summary>
        internal override void Save(int paymentInternalId, Trip currentTrip)
        {
            ((CashDeskOfTypeCheque)CashDesk).Save(this, paymentInternalId, currentTrip);
        }
    }
}
