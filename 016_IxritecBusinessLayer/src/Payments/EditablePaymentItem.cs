/*
 * Base for every item of an editable payment, supplying six code-list fields plus free text,
 * integer and decimal fields shared by all item kinds. The options for each code list load lazily
 * and are scoped to the payment's sales team or, when it has none, to its user and customer.
 * Captions for these fields are static and read through CustomLabelLoader, so every item shows the
 * same ones. Subclasses report their kind through Type, which the payment uses to decide how each
 * item counts toward its total.
 */
using Ixritec.BusinessLayer.Codelists;
using System;

namespace Ixritec.BusinessLayer.Payments
{
    public abstract class EditablePaymentItem
    {
        /// <summary>
        /// Each code list has its own lazily created option collection, so an item whose options
        /// are never read never loads them.
        /// </summary>
        private readonly Lazy<CodelistItemCollection> _codelist1Collection;
        private readonly Lazy<CodelistItemCollection> _codelist2Collection;
        private readonly Lazy<CodelistItemCollection> _codelist3Collection;
        private readonly Lazy<CodelistItemCollection> _codelist4Collection;
        private readonly Lazy<CodelistItemCollection> _codelist5Collection;
        private readonly Lazy<CodelistItemCollection> _codelist6Collection;

        /// <summary>
        /// This runs before the subclass constructor body, so only the payment passed in is
        /// available here. The scoping choice is made once, from the payment's sales team, at
        /// construction.
        /// </summary>
        internal EditablePaymentItem(EditablePayment editablePayment)
        {   
            // Sales-team scoping takes precedence, and the user-and-customer constructor is used
            // only for payments created without a sales team. SalesTeam is backed by a readonly
            // field, so the branch chosen here matches what the lambdas read later.
            if (editablePayment.SalesTeam != null)
            {
                _codelist1Collection =
                new Lazy<CodelistItemCollection>(() => new CodelistItemCollection(
                        CodelistItemId.PaymentItemCodelist1, editablePayment.SalesTeam));
                _codelist2Collection =
                new Lazy<CodelistItemCollection>(() => new CodelistItemCollection(
                        CodelistItemId.PaymentItemCodelist2, editablePayment.SalesTeam));
                _codelist3Collection =
                new Lazy<CodelistItemCollection>(() => new CodelistItemCollection(
                        CodelistItemId.PaymentItemCodelist3, editablePayment.SalesTeam));
                _codelist4Collection =
                new Lazy<CodelistItemCollection>(() => new CodelistItemCollection(
                        CodelistItemId.PaymentItemCodelist4, editablePayment.SalesTeam));
                _codelist5Collection =
                new Lazy<CodelistItemCollection>(() => new CodelistItemCollection(
                        CodelistItemId.PaymentItemCodelist5, editablePayment.SalesTeam));
                _codelist6Collection =
                new Lazy<CodelistItemCollection>(() => new CodelistItemCollection(
                        CodelistItemId.PaymentItemCodelist6, editablePayment.SalesTeam));
            }
            else
            {
                _codelist1Collection =
                    new Lazy<CodelistItemCollection>(() => new CodelistItemCollection(
                        CodelistItemId.PaymentItemCodelist1, editablePayment.User, editablePayment.Customer));

                _codelist2Collection =
                    new Lazy<CodelistItemCollection>(() => new CodelistItemCollection(
                        CodelistItemId.PaymentItemCodelist2, editablePayment.User, editablePayment.Customer));

                _codelist3Collection =
                    new Lazy<CodelistItemCollection>(() => new CodelistItemCollection(
                        CodelistItemId.PaymentItemCodelist3, editablePayment.User, editablePayment.Customer));

                _codelist4Collection =
                    new Lazy<CodelistItemCollection>(() => new CodelistItemCollection(
                        CodelistItemId.PaymentItemCodelist4, editablePayment.User, editablePayment.Customer));

                _codelist5Collection =
                    new Lazy<CodelistItemCollection>(() => new CodelistItemCollection(
                        CodelistItemId.PaymentItemCodelist5, editablePayment.User, editablePayment.Customer));

                _codelist6Collection =
                    new Lazy<CodelistItemCollection>(() => new CodelistItemCollection(
                        CodelistItemId.PaymentItemCodelist6, editablePayment.User, editablePayment.Customer));
            }
        }

        /// <summary>
        /// Lets EditablePayment.RecalculteTotalValue choose which subclass to cast each item to
        /// when summing the gross total.
        /// </summary>
        public abstract PaymentItemType Type { get; }

        /// <summary>
        /// Each label is fetched from CustomLabelLoader on every read; this class caches nothing.
        /// </summary>
        public static string Codelist1Label
        {
            get
            {
                return CustomLabelLoader.GetLabel(CustomLabel.PaymentItemCodelist1);
            }
        }

        public static string Codelist2Label
        {
            get
            {
                return CustomLabelLoader.GetLabel(CustomLabel.PaymentItemCodelist2);
            }
        }

        public static string Codelist3Label
        {
            get
            {
                return CustomLabelLoader.GetLabel(CustomLabel.PaymentItemCodelist3);
            }
        }

        public static string Codelist4Label
        {
            get
            {
                return CustomLabelLoader.GetLabel(CustomLabel.PaymentItemCodelist4);
            }
        }
        public static string Codelist5Label
        {
            get
            {
                return CustomLabelLoader.GetLabel(CustomLabel.PaymentItemCodelist5);
            }
        }
        public static string Codelist6Label
        {
            get
            {
                return CustomLabelLoader.GetLabel(CustomLabel.PaymentItemCodelist6);
            }
        }

        public static string TextFieldLabel
        {
            get
            {
                return CustomLabelLoader.GetLabel(CustomLabel.PaymentItemText);
            }
        }

        public static string DecimalFieldLabel
        {
            get
            {
                return CustomLabelLoader.GetLabel(CustomLabel.PaymentItemDecimal);
            }
        }

        public static string IntegerFieldLabel
        {
            get
            {
                return CustomLabelLoader.GetLabel(CustomLabel.PaymentItemInteger);
            }
        }

        /// <summary>
        /// The first read of one of these properties builds that code list's collection. Later
        /// reads return the same instance.
        /// </summary>
        public CodelistItemCollection Codelist1PossibleValues
        {
            get
            {
                return _codelist1Collection.Value;
            }
        }

        public CodelistItemCollection Codelist2PossibleValues
        {
            get
            {
                return _codelist2Collection.Value;
            }
        }

        public CodelistItemCollection Codelist3PossibleValues
        {
            get
            {
                return _codelist3Collection.Value;
            }
        }

        public CodelistItemCollection Codelist4PossibleValues
        {
            get
            {
                return _codelist4Collection.Value;
            }
        }

        public CodelistItemCollection Codelist5PossibleValues
        {
            get
            {
                return _codelist5Collection.Value;
            }
        }

        public CodelistItemCollection Codelist6PossibleValues
        {
            get
            {
                return _codelist6Collection.Value;
            }
        }

        /// <summary>
        /// Selections and free fields are plain auto-properties with no change tracking, so setting
        /// them never touches the payment's totals.
        /// </summary>
        public CodelistItem Codelist1Value { get; set; }
        public CodelistItem Codelist2Value { get; set; }
        public CodelistItem Codelist3Value { get; set; }
        public CodelistItem Codelist4Value { get; set; }
        public CodelistItem Codelist5Value { get; set; }
        public CodelistItem Codelist6Value { get; set; }
        /// <summary>
        /// TextField, IntegerField and DecimalField take their captions from TextFieldLabel,
        /// IntegerFieldLabel and DecimalFieldLabel. The numeric ones are nullable and start as
        /// null.
        /// </summary>
        public string TextField { get; set; }
        public int? IntegerField { get; set; }
        public decimal? DecimalField { get; set; }
    }
}
