/*
 * Wraps one order item as a payment line and works out its VAT when it is built. If the order item
 * has a product, the rates come from the payment's VAT rate repository and the amounts are
 * computed from the net value. Otherwise the order item's stored rates and amounts are copied. The
 * constructor then adds the gross and net amounts to the owning payment's totals, and the
 * collection's RemoveItem later takes them back out.
 */
using Ixritec.BusinessLayer.Budgets;
using Ixritec.BusinessLayer.Codelists;
using Ixritec.BusinessLayer.Documents.Orders;
using Ixritec.BusinessLayer.Products;

namespace Ixritec.BusinessLayer.Payments
{
    public class EditablePaymentOrderItem : EditablePaymentItem
    {
        private readonly EditablePayment _editablePayment;

        private readonly ReadOnlyOrderItem _readOnlyOrderItem;
        private readonly FinalOrder _finalOrder;

        internal EditablePaymentOrderItem(EditablePayment editablePayment, ReadOnlyOrderItem readOnlyOrderItem) : base(editablePayment)
        {
            // Must be assigned before RecalculateVats, which reaches the repository and customer
            // through this field.
            _editablePayment = editablePayment;
            _readOnlyOrderItem = readOnlyOrderItem;
            // Null when the order is not a FinalOrder.
            _finalOrder = readOnlyOrderItem.Order as FinalOrder;

            RecalculateVats();
            ValueWithoutVAT = _readOnlyOrderItem.ValueWithoutVAT;
            // VAT and the net value must already be set, and null VATs count as 0. Example: 100
            // net with VAT 20 and no VAT2 or VAT3 adds 120.
            editablePayment.RecalculteTotalValue(0, ValueWithoutVAT + VAT.GetValueOrDefault() + VAT2.GetValueOrDefault() + VAT3.GetValueOrDefault());
            editablePayment.RecalculteTotalValueWithoutVAT(0, ValueWithoutVAT);
        }

        public FinalOrder FinalOrder => _finalOrder;

        public ReadOnlyOrderItem ReadOnlyOrderItem => _readOnlyOrderItem;

        public decimal ValueWithoutVAT { get; private set; }

        public decimal? VATRate { get; private set; }

        public decimal? VAT { get; private set; }

        public decimal? VAT2Rate { get; private set; }

        public decimal? VAT2 { get; private set; }

        public decimal? VAT3Rate { get; private set; }

        public decimal? VAT3 { get; private set; }

        public Budget Budget { get; set; }

        public override PaymentItemType Type => PaymentItemType.Order;

        internal int? PaymentItemInternalId { get; set; }

        /// <summary>
        /// Treats a missing VAT as 0, so this matches the amount the constructor added to the
        /// payment.
        /// </summary>
        internal decimal TotalValue => ValueWithoutVAT + VAT.GetValueOrDefault() + VAT2.GetValueOrDefault() + VAT3.GetValueOrDefault();

        /// <summary>
        /// Null only when all three VAT amounts are null; otherwise the sum with missing ones
        /// counted as 0, so VAT null and VAT2 5 give 5.
        /// </summary>
        internal decimal? TotalVat => (VAT ?? VAT2 ?? VAT3) == null ? (decimal?)null : VAT.GetValueOrDefault() + VAT2.GetValueOrDefault() + VAT3.GetValueOrDefault();

        private void RecalculateVats()
        {
            if (_readOnlyOrderItem.Product != null)
            {
                CodelistItem orderItemType =
                    (_readOnlyOrderItem.Type as OrderStandardItemType)?.Value;

                var vatRates = _editablePayment.VatRateRepository.GetVatRates(_editablePayment.Customer,
                                                                              _readOnlyOrderItem.Product,
                                                                              orderItemType,
                                                          "Order");

                VATRate = vatRates.Item1;
                VAT2Rate = vatRates.Item2;
                VAT3Rate = vatRates.Item3;

                // Computes the amounts from the order item's net value and the three rates just
                // looked up.
                var vats = _editablePayment.VatRateRepository.GetVats(_readOnlyOrderItem.ValueWithoutVAT,
                                                                      VATRate,
                                                                      VAT2Rate,
                                                                      VAT3Rate);
                VAT = vats.Item1;
                VAT2 = vats.Item2;
                VAT3 = vats.Item3;
            }
            else
            {
                VATRate = _readOnlyOrderItem.VATRate;
                VAT2Rate = _readOnlyOrderItem.VAT2Rate;
                VAT3Rate = _readOnlyOrderItem.VAT3Rate;

                VAT = _readOnlyOrderItem.VAT;
                VAT2 = _readOnlyOrderItem.VAT2;
                VAT3 = _readOnlyOrderItem.VAT3;
            }
        }
    }
}
