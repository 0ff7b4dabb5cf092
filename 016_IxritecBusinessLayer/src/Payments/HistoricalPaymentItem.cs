/*
 * Defines the common shape of one line of a historical payment: its internal id, six codelist
 * values, three reserved custom fields and their display labels. Abstract members cover budget,
 * item type, equality and total value. Subclasses read their own row and pass each codelist key to
 * the matching SetCodelistNValueId method. That method stores a Lazy that resolves the key through
 * CodelistItemCollection only when the value is first read. Labels are static and come from
 * CustomLabelLoader, so every item shows the same ones.
 */
using System;

using Ixritec.BusinessLayer.Budgets;
using Ixritec.BusinessLayer.Codelists;
using Ixritec.BusinessLayer.Infrastructure;
using Ixritec.BusinessLayer.Infrastructure.Database.PrimaryKeys;

namespace Ixritec.BusinessLayer.Payments
{
    public abstract class HistoricalPaymentItem
    {
        #region Private variables
        /// <summary>
        /// Each field stays null until its SetCodelistNValueId is called, and reading the matching
        /// CodelistNValue before then throws a NullReferenceException, so subclasses must call the
        /// setters during construction.
        /// </summary>
        private Lazy<CodelistItem> _codelist1Value;
        private Lazy<CodelistItem> _codelist2Value;
        private Lazy<CodelistItem> _codelist3Value;
        private Lazy<CodelistItem> _codelist4Value;
        private Lazy<CodelistItem> _codelist5Value;
        private Lazy<CodelistItem> _codelist6Value;
        #endregion

        #region Constructors
        /// <summary>
        /// Only the id is set here; the subclass fills the codelists and reserved fields after this
        /// constructor returns.
        /// </summary>
        internal HistoricalPaymentItem(int paymentItemInternalId) 
        {
            PaymentItemInternalId = paymentItemInternalId;
        }
        #endregion
        #region Public properties
        public int PaymentItemInternalId { get; private set; }

        /// <summary>
        /// Each read asks CustomLabelLoader again; this class caches no label.
        /// </summary>
        public static string Codelist1Label
        {
            get { return CustomLabelLoader.GetLabel(CustomLabel.PaymentItemCodelist1); }
        }
        public static string Codelist2Label
        {
            get { return CustomLabelLoader.GetLabel(CustomLabel.PaymentItemCodelist2); }
        }
        public static string Codelist3Label
        {
            get { return CustomLabelLoader.GetLabel(CustomLabel.PaymentItemCodelist3); }
        }
        public static string Codelist4Label
        {
            get { return CustomLabelLoader.GetLabel(CustomLabel.PaymentItemCodelist4); }
        }
        public static string Codelist5Label
        {
            get { return CustomLabelLoader.GetLabel(CustomLabel.PaymentItemCodelist5); }
        }
        public static string Codelist6Label
        {
            get { return CustomLabelLoader.GetLabel(CustomLabel.PaymentItemCodelist6); }
        }
        public static string TextFieldLabel
        {
            get { return CustomLabelLoader.GetLabel(CustomLabel.PaymentItemText); }
        }
        public static string DecimalFieldLabel
        {
            get { return CustomLabelLoader.GetLabel(CustomLabel.PaymentItemDecimal); }
        }
        public static string IntegerFieldLabel
        {
            get { return CustomLabelLoader.GetLabel(CustomLabel.PaymentItemInteger); }
        }

        /// <summary>
        /// The first read runs the lookup, and later reads return the same cached item.
        /// </summary>
        public CodelistItem Codelist1Value
        {
            get { return _codelist1Value.Value; }
        }
        public CodelistItem Codelist2Value
        {
            get { return _codelist2Value.Value; }
        }
        public CodelistItem Codelist3Value
        {
            get { return _codelist3Value.Value; }
        }
        public CodelistItem Codelist4Value
        {
            get { return _codelist4Value.Value; }
        }
        public CodelistItem Codelist5Value
        {
            get { return _codelist5Value.Value; }
        }
        public CodelistItem Codelist6Value
        {
            get { return _codelist6Value.Value; }
        }
        /// <summary>
        /// Protected setters let subclasses copy the reserved fields from their own query row.
        /// </summary>
        public string TextField { get; protected set; }
        public int? IntegerField { get; protected set; }
        public decimal? DecimalField { get; protected set; }
        #endregion
        #region Public abstract properties
        /// <summary>
        /// Each item kind decides where its budget comes from; the compensated item, for example,
        /// returns null when no budget is linked.
        /// </summary>
        public abstract Budget Budget
        {
            get;
        }
        public abstract PaymentItemType Type
        {
            get;
        }
        #endregion
        #region Public abstract methods
        /// <summary>
        /// Each subclass defines equality. This method takes a HistoricalPaymentItem rather than
        /// object, so it is an overload and not an override of object.Equals.
        /// </summary>
        public abstract bool Equals(HistoricalPaymentItem historicalPaymentItem);
        #endregion
        #region Protected methods
        /// <summary>
        /// A null key yields a Lazy that returns null without any lookup; otherwise the key is
        /// looked up in the PaymentItemCodelist1 codelist. Calling the method again replaces the
        /// previous Lazy and drops any value it had cached.
        /// </summary>
        protected void SetCodelist1ValueId(int? codelistKey)
        {
            _codelist1Value = new Lazy<CodelistItem>(() =>
            {
                if (!codelistKey.HasValue)
                {
                    return null;
                }
                else
                {
                    return CodelistItemCollection.GetCodelistItem(CodelistItemId.PaymentItemCodelist1, codelistKey.Value);
                }
            }
            );
        }
        protected void SetCodelist2ValueId(int? codelistKey)
        {
            _codelist2Value = new Lazy<CodelistItem>(() =>
            {
                if (!codelistKey.HasValue)
                {
                    return null;
                }
                else
                {
                    return CodelistItemCollection.GetCodelistItem(CodelistItemId.PaymentItemCodelist2, codelistKey.Value);
                }
            }
            );
        }
        protected void SetCodelist3ValueId(int? codelistKey)
        {
            _codelist3Value = new Lazy<CodelistItem>(() =>
            {
                if (!codelistKey.HasValue)
                {
                    return null;
                }
                else
                {
                    return CodelistItemCollection.GetCodelistItem(CodelistItemId.PaymentItemCodelist3, codelistKey.Value);
                }
            }
            );
        }
        protected void SetCodelist4ValueId(int? codelistKey)
        {
            _codelist4Value = new Lazy<CodelistItem>(() =>
            {
                if (!codelistKey.HasValue)
                {
                    return null;
                }
                else
                {
                    return CodelistItemCollection.GetCodelistItem(CodelistItemId.PaymentItemCodelist4, codelistKey.Value);
                }
            }
            );
        }
        protected void SetCodelist5ValueId(int? codelistKey)
        {
            _codelist5Value = new Lazy<CodelistItem>(() =>
            {
                if (!codelistKey.HasValue)
                {
                    return null;
                }
                else
                {
                    return CodelistItemCollection.GetCodelistItem(CodelistItemId.PaymentItemCodelist5, codelistKey.Value);
                }
            }
            );
        }
        protected void SetCodelist6ValueId(int? codelistKey)
        {
            _codelist6Value = new Lazy<CodelistItem>(() =>
            {
                if (!codelistKey.HasValue)
                {
                    return null;
                }
                else
                {
                    return CodelistItemCollection.GetCodelistItem(CodelistItemId.PaymentItemCodelist6, codelistKey.Value);
                }
            }
            );
        }
        #endregion
        #region Internal abstract properties
        /// <summary>
        /// Each subclass defines how its total is derived; the compensated item, for example, adds
        /// its net value and all VAT parts, counting nulls as zero.
        /// </summary>
        internal abstract decimal TotalValue
            { get; }
        #endregion
    }
}
