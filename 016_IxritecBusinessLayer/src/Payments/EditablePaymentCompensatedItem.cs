/*
 * Lets a line of a final compensation be paid as a payment item whose net amount can be edited,
 * with up to three VAT amounts derived from it. The constructor first fixes the VAT rates, then
 * computes VATs for the item's net value and adds the resulting gross and net amounts to the
 * owning payment's totals. Changing ValueWithoutVAT recomputes the VATs with the same rates and
 * moves both payment totals by the difference between the old and new amounts. Budget handling
 * mirrors the booking-sheet item: a territory assignment on the source item makes it read-only.
 */
using Ixritec.BusinessLayer.Budgets;
using Ixritec.BusinessLayer.Documents;
using Ixritec.BusinessLayer.Documents.Compensations;
using System;

namespace Ixritec.BusinessLayer.Payments
{
    public class EditablePaymentCompensatedItem : EditablePaymentItem
    {
        private readonly EditablePayment _editablePayment;
        private readonly ReadOnlyCompensatedItem _readOnlyCompensatedItem;
        private readonly FinalCompensation _finalCompensation;
        private decimal _valueWithoutVat;
        private Budget _budget;

        internal EditablePaymentCompensatedItem(EditablePayment editablePayment,
            ReadOnlyCompensatedItem readOnlyCompensatedItem)
            : base(editablePayment)
        {
            _editablePayment = editablePayment;
            _readOnlyCompensatedItem = readOnlyCompensatedItem;
            _finalCompensation = readOnlyCompensatedItem.FinalCompensation;
            // Rates must be set before RecalculateVats, which reads them. The payment's totals are
            // then raised from zero by this item's gross and net amounts.
            RecalculateRates();
            RecalculateVats(_readOnlyCompensatedItem.ValueWithoutVAT);
            _valueWithoutVat = _readOnlyCompensatedItem.ValueWithoutVAT;
            _editablePayment.RecalculteTotalValue(decimal.Zero, _valueWithoutVat + VAT.GetValueOrDefault() + VAT2.GetValueOrDefault() + VAT3.GetValueOrDefault());
            _editablePayment.RecalculteTotalValueWithoutVAT(decimal.Zero, _valueWithoutVat);
            // MaxValueWithoutVAT records the source item's original net value, and later edits to
            // ValueWithoutVAT do not change it.
            MaxValueWithoutVAT = readOnlyCompensatedItem.ValueWithoutVAT;
        }

        public FinalCompensation FinalCompensation
        {
            get
            {
                return _finalCompensation;
            }
        }

        public ReadOnlyCompensatedItem ReadOnlyCompensatedItem
        {
            get
            {
                return _readOnlyCompensatedItem;
            }
        }

        public decimal ValueWithoutVAT
        {
            get
            {
                return _valueWithoutVat;
            }
            set
            {
                // The old VATs are captured before RecalculateVats overwrites them, so the old
                // gross amount can be subtracted. Example: changing net 100 with VATs totalling 20
                // to net 50 with VATs totalling 10 moves the payment's gross total by -120 + 60
                // and its net total by -100 + 50.
                var oldVat = VAT;
                var oldVat2 = VAT2;
                var oldVat3 = VAT3;
                RecalculateVats(value);
                _editablePayment.RecalculteTotalValue(_valueWithoutVat + oldVat.GetValueOrDefault() + oldVat2.GetValueOrDefault() + oldVat3.GetValueOrDefault(), value + VAT.GetValueOrDefault() + VAT2.GetValueOrDefault() + VAT3.GetValueOrDefault());
                _editablePayment.RecalculteTotalValueWithoutVAT(_valueWithoutVat, value);
                _valueWithoutVat = value;
            }
        }

        public decimal? VATRate { get; private set; }
        public decimal? VAT { get; private set; }

        public decimal? VAT2Rate { get; private set; }
        public decimal? VAT2 { get; private set; }

        public decimal? VAT3Rate { get; private set; }
        public decimal? VAT3 { get; private set; }

        public bool BudgetIsReadOnly
        {
            get
            {
                return _readOnlyCompensatedItem.BudgetTerritoryAssignment != null;
            }
        }

        public Budget Budget
        {
            get
            {
                if (!BudgetIsReadOnly)
                {
                    return _budget;
                }
                return _readOnlyCompensatedItem.BudgetTerritoryAssignment;
            }
            set
            {
                if (BudgetIsReadOnly)
                {
                    throw new InvalidOperationException();
                }
                _budget = value;
            }
        }

        public decimal MaxValueWithoutVAT { get; private set; }

        public override PaymentItemType Type
        {
            get
            {
                return PaymentItemType.Compensation;
            }
        }

        internal int? PaymentItemInternalId { get; set; }

        internal decimal TotalValue
        {
            get
            {
                // Null VATs count as 0. Example: net 100 with VAT 21 and VAT2 and VAT3 null gives
                // 121.
                return ValueWithoutVAT + VAT.GetValueOrDefault() + VAT2.GetValueOrDefault() + VAT3.GetValueOrDefault();
            }
        }
     
        internal decimal? TotalVat
        {
            get
            {
                // Returns null only when all three VATs are null. Otherwise the missing ones count
                // as 0, so VAT 5 alone gives 5.
                if (VAT != null || VAT2 != null || VAT3 != null)
                {
                    return VAT.GetValueOrDefault() + VAT2.GetValueOrDefault() + VAT3.GetValueOrDefault();
                }

                return null;
            }
        }

        private void RecalculateRates()
        {
            // With a product, the rates are looked up for the customer, product and reason under
            // the Compensation kind. Without one, they are copied from the source item.
            if (_readOnlyCompensatedItem.Product != null)
            {
                var vats = _editablePayment.VatRateRepository.GetVatRates(_editablePayment.Customer, _readOnlyCompensatedItem.Product, _readOnlyCompensatedItem.Reason, "Compensation");
                VATRate = vats.Item1;
                VAT2Rate = vats.Item2;
                VAT3Rate = vats.Item3;
            }
            else
            {
                VATRate = _readOnlyCompensatedItem.VATRate;
                VAT2Rate = _readOnlyCompensatedItem.VAT2Rate;
                VAT3Rate = _readOnlyCompensatedItem.VAT3Rate;
                VAT = _readOnlyCompensatedItem.VAT;
                VAT2 = _readOnlyCompensatedItem.VAT2;
                VAT3 = _readOnlyCompensatedItem.VAT3;
            }
        }

        private void RecalculateVats(decimal valueWithoutVAT)
        {
            // The VAT repository produces the amounts from the net value and the current rates.
            // The rates themselves are not changed here.
            var vats = _editablePayment.VatRateRepository.GetVats(valueWithoutVAT, VATRate, VAT2Rate, VAT3Rate);
            VAT = vats.Item1;
            VAT2 = vats.Item2;
            VAT3 = vats.Item3;
        }
    }
}
