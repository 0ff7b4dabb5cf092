/*
 * Application-layer view of business-layer budget data. Scalar properties read through to the
 * wrapped object on every get. Codelist items, the sales team and the product-assignment flag are
 * converted once at creation and kept in fields. Create builds plain instances, and the derived
 * Budget fills the same fields through the protected setters in its own factory. Equality goes by
 * BudgetInternalId.
 */
using System;
using Ixritec.ApplicationLayer.Codelists;
using Ixritec.ApplicationLayer.Core.Attributes;
using Ixritec.ApplicationLayer.SalesTeams;

namespace Ixritec.ApplicationLayer.Budgets
{
    public class BudgetData
    {
        /// <summary>
        /// Never replaced after construction, so Name, the dates, the flags and the other scalars
        /// always show the business object's current values.
        /// </summary>
        private readonly Ixritec.BusinessLayer.Budgets.BudgetData _budgetData;
        /// <summary>
        /// Set only at creation; each stays null when its business-layer source value is null.
        /// </summary>
        private SalesTeam _salesTeam;
        private bool _isAssignedToProduct;
        private CodelistItem _codelist1Value;
        private CodelistItem _codelist2Value;
        private CodelistItem _codelist3Value;
        private CodelistItem _codelist4Value;
        private CodelistItem _codelist5Value;
        private CodelistItem _codelist6Value;

        /// <summary>
        /// Sets only the wrapped object. Until a factory assigns them, the codelists and sales team
        /// are null and IsAssignedToProduct is false.
        /// </summary>
        protected BudgetData(BusinessLayer.Budgets.BudgetData budgetData)
        {
            this._budgetData = budgetData;
        }

        public bool IsAssignedToProduct
        {
            get { return _isAssignedToProduct; }
            // Protected so that the factory of the derived Budget can set it in an object
            // initializer.
            protected set { _isAssignedToProduct = value; }
        }

        public CodelistItem Codelist1Value
        {
            get { return _codelist1Value; }
            protected set { _codelist1Value = value; }
        }

        public CodelistItem Codelist2Value
        {
            get { return _codelist2Value; }
            protected set { _codelist2Value = value; }
        }

        public CodelistItem Codelist3Value
        {
            get { return _codelist3Value; }
            protected set { _codelist3Value = value; }
        }

        public CodelistItem Codelist4Value
        {
            get { return _codelist4Value; }
            protected set { _codelist4Value = value; }
        }

        public CodelistItem Codelist5Value
        {
            get { return _codelist5Value; }
            protected set { _codelist5Value = value; }
        }

        public CodelistItem Codelist6Value
        {
            get { return _codelist6Value; }
            protected set { _codelist6Value = value; }
        }

        [MaxCountOfDigits(14)]
        [MaxCountOfDecimalPlaces(4)]
        public decimal? DecimalField
        {
            get { return _budgetData.DecimalField; }
        }

        public SalesTeam SalesTeam
        {
            get { return _salesTeam; }
            protected set { _salesTeam = value; }
        }

        public Int32 BudgetInternalId
        {
            get { return _budgetData.BudgetInternalId; }
        }

        public String Name
        {
            get { return _budgetData.Name; }
        }

        public string Id
        {
            get { return _budgetData.Id; }
        }

        public DateTime? ValidFrom
        {
            get { return _budgetData.ValidFrom; }
        }

        public DateTime? ValidTill
        {
            get { return _budgetData.ValidTill; }
        }

        public Boolean OverspendingAllowed
        {
            get { return _budgetData.OverspendingAllowed; }
        }

        public Boolean IsSpendable
        {
            get { return _budgetData.IsSpendable; }
        }

        public String TextField
        {
            get { return _budgetData.TextField; }
        }

        public int? IntegerField
        {
            get { return _budgetData.IntegerField; }
        }

        public String Note
        {
            get { return _budgetData.Note; }
        }

        #region [For binding purposes]

        internal BusinessLayer.Budgets.BudgetData BlBudgetData
        {
            get { return _budgetData; }
        }

        /// <summary>
        /// The business-layer budget behind this data, or null when it wraps plain budget data.
        /// </summary>
        internal BusinessLayer.Budgets.Budget BlBudget
        {
            // Budget declares its own BlBudget that returns its typed field. Neither member is
            // virtual, so the one called depends on the static type of the reference.
            get { return _budgetData as BusinessLayer.Budgets.Budget; }
        }

        #endregion

        #region Ctors
        #endregion

        #region Public methods

        /// <summary>
        /// Compares only BudgetInternalId, so plain data and a full Budget for the same record are
        /// equal; null or unrelated objects give false.
        /// </summary>
        public override bool Equals(object obj)
        {
            var retVal = false;

            var budgetData = obj as BudgetData;
            var budget = obj as Budget;

            if (budgetData != null && budgetData.BudgetInternalId == this.BudgetInternalId)
            {
                retVal = true;
            }
            else if (budget != null && this.BudgetInternalId == budget.BudgetInternalId)
            {
                retVal = true;
            }

            return retVal;
        }

        #endregion

        #region Private methods
        #endregion

        [SchedulerInvocationRequired]
        internal static BudgetData Create(BusinessLayer.Budgets.BudgetData budgetData)
        {
            // The private fields are assigned directly in the initializer, which is allowed inside
            // the class. The mapping matches Budget.Create: IsAssignedToProduct is true when a
            // product group or category is present.
            return new BudgetData(budgetData)
            {
                _codelist1Value = budgetData.Codelist1Value == null ? null : new CodelistItem(budgetData.Codelist1Value),
                _codelist2Value = budgetData.Codelist2Value == null ? null : new CodelistItem(budgetData.Codelist2Value),
                _codelist3Value = budgetData.Codelist3Value == null ? null : new CodelistItem(budgetData.Codelist3Value),
                _codelist4Value = budgetData.Codelist4Value == null ? null : new CodelistItem(budgetData.Codelist4Value),
                _codelist5Value = budgetData.Codelist5Value == null ? null : new CodelistItem(budgetData.Codelist5Value),
                _codelist6Value = budgetData.Codelist6Value == null ? null : new CodelistItem(budgetData.Codelist6Value),
                _salesTeam = budgetData.SalesTeam == null ? null : new SalesTeam(budgetData.SalesTeam),
                _isAssignedToProduct = budgetData.ProductGroup != null || budgetData.ProductCategory != null
            };
        }
    }
}
