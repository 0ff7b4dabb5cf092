/*
 * Base class for one line of a historical payment, shared by the order, compensation and booking
 * sheet variants. It keeps the business-layer item and, once InitBaseProperties runs, exposes
 * copies of its six codelist values, its text, integer and decimal fields, and the labels for
 * those fields. Subclasses provide Type and Value, and equality is settled by the wrapped
 * business-layer items.
 */
using Ixritec.ApplicationLayer.Codelists;
using Ixritec.ApplicationLayer.Core.Attributes;

namespace Ixritec.ApplicationLayer.Payments
{
    /// <summary>
    /// Every property setter is private, so the shared values are fixed by InitBaseProperties and
    /// cannot be set from outside.
    /// </summary>
    public abstract class HistoricalPaymentItem : IComparablePaymentItem
    {
        /// <summary>
        /// Kept so that InitBaseProperties can copy its values and Equals can compare wrapped
        /// items.
        /// </summary>
        private readonly BusinessLayer.Payments.HistoricalPaymentItem _historicalPaymentItem;

        internal HistoricalPaymentItem(BusinessLayer.Payments.HistoricalPaymentItem historicalPaymentItem)
        {
            _historicalPaymentItem = historicalPaymentItem;
        }

        /// <summary>
        /// The labels are read from static members of the business-layer type, so every item
        /// reports the same label texts.
        /// </summary>
        public string Codelist1Label { get; private set; }

        public string Codelist2Label { get; private set; }

        public string Codelist3Label { get; private set; }

        public string Codelist4Label { get; private set; }

        public string Codelist5Label { get; private set; }

        public string Codelist6Label { get; private set; }

        public string TextFieldLabel { get; private set; }

        public string DecimalFieldLabel { get; private set; }

        public string IntegerFieldLabel { get; private set; }

        /// <summary>
        /// Each codelist value is a new wrapper built from the business-layer value, or null when
        /// that slot is empty.
        /// </summary>
        public CodelistItem Codelist1Value { get; private set; }

        public CodelistItem Codelist2Value { get; private set; }

        public CodelistItem Codelist3Value { get; private set; }

        public CodelistItem Codelist4Value { get; private set; }

        public CodelistItem Codelist5Value { get; private set; }

        public CodelistItem Codelist6Value { get; private set; }

        public string TextField { get; private set; }

        public int? IntegerField { get; private set; }

        /// <summary>
        /// Declares a limit of 14 digits, 4 of them decimal places, for the decimal field; Value
        /// carries the same declaration.
        /// </summary>
        [MaxCountOfDigits(14)]
        [MaxCountOfDecimalPlaces(4)]
        public decimal? DecimalField { get; private set; }

        public abstract PaymentItemType Type { get; }

        [MaxCountOfDigits(14)]
        [MaxCountOfDecimalPlaces(4)]
        public abstract decimal Value { get; }

        /// <summary>
        /// Subclasses call this at the end of their Create methods. Until it runs every property
        /// below reads null.
        /// </summary>
        protected void InitBaseProperties()
        {
            Codelist1Label = BusinessLayer.Payments.HistoricalPaymentItem.Codelist1Label;
            Codelist2Label = BusinessLayer.Payments.HistoricalPaymentItem.Codelist2Label;
            Codelist3Label = BusinessLayer.Payments.HistoricalPaymentItem.Codelist3Label;
            Codelist4Label = BusinessLayer.Payments.HistoricalPaymentItem.Codelist4Label;
            Codelist5Label = BusinessLayer.Payments.HistoricalPaymentItem.Codelist5Label;
            Codelist6Label = BusinessLayer.Payments.HistoricalPaymentItem.Codelist6Label;
            TextFieldLabel = BusinessLayer.Payments.HistoricalPaymentItem.TextFieldLabel;
            DecimalFieldLabel = BusinessLayer.Payments.HistoricalPaymentItem.DecimalFieldLabel;
            IntegerFieldLabel = BusinessLayer.Payments.HistoricalPaymentItem.IntegerFieldLabel;

            // The null check keeps an empty business-layer slot null instead of wrapping a null
            // value.
            Codelist1Value = _historicalPaymentItem.Codelist1Value != null
                ? new CodelistItem(_historicalPaymentItem.Codelist1Value)
                : null;
            Codelist2Value = _historicalPaymentItem.Codelist2Value != null
                ? new CodelistItem(_historicalPaymentItem.Codelist2Value)
                : null;
            Codelist3Value = _historicalPaymentItem.Codelist3Value != null
                ? new CodelistItem(_historicalPaymentItem.Codelist3Value)
                : null;
            Codelist4Value = _historicalPaymentItem.Codelist4Value != null
                ? new CodelistItem(_historicalPaymentItem.Codelist4Value)
                : null;
            Codelist5Value = _historicalPaymentItem.Codelist5Value != null
                ? new CodelistItem(_historicalPaymentItem.Codelist5Value)
                : null;
            Codelist6Value = _historicalPaymentItem.Codelist6Value != null
                ? new CodelistItem(_historicalPaymentItem.Codelist6Value)
                : null;

            TextField = _historicalPaymentItem.TextField;
            IntegerField = _historicalPaymentItem.IntegerField;
            DecimalField = _historicalPaymentItem.DecimalField;
        }

        /// <summary>
        /// Two items are equal only when both are HistoricalPaymentItem instances whose wrapped
        /// business-layer items are equal. A null argument or any other IComparablePaymentItem
        /// gives false.
        /// </summary>
        public bool Equals(IComparablePaymentItem comparablePaymentItem)
        {
            var result = false;

            var historicalPaymentItem = comparablePaymentItem as HistoricalPaymentItem;
            if (historicalPaymentItem != null)
            {
                result = historicalPaymentItem._historicalPaymentItem.Equals(_historicalPaymentItem);
            }

            return result;
        }
    }
}
