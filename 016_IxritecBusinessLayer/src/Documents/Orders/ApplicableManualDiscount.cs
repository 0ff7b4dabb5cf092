/*
 * Reads and writes one manually entered discount value for a draft order, at order level when no
 * order item is given and for a single item otherwise. Subclasses supply the discount kind. They
 * read the stored value through RawValue and save changes through PersistValueIntoDatabase, which
 * writes to TemporaryOrderManualDiscount and resets the draft's validation. Values are keyed by
 * the draft's temporary order id, the item id (null for order level) and the discount id. The
 * applicable budgets are loaded on first access and then kept for the life of the instance.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using Ixritec.BusinessLayer.Budgets;
using Ixritec.BusinessLayer.Infrastructure.Database.DbWrappers;
using Ixritec.BusinessLayer.Infrastructure.Pricing.Discounts;

namespace Ixritec.BusinessLayer.Documents.Orders
{
    /// <summary>
    /// Base for each manual discount wrapper; the shared columns are copied from the Discount once,
    /// at construction.
    /// </summary>
    public abstract class ApplicableManualDiscount
    {
        /// <summary>
        /// "is" is used instead of "=" for the item id so that a null item id (an order-level
        /// discount) matches rows whose item id is null.
        /// </summary>
        private const string DiscountValueStatement = @"
         SELECT TemporaryOrderManualDiscount.Value
           FROM TemporaryOrderManualDiscount
          WHERE TemporaryOrderManualDiscount.OrderInternalId = @orderInternalId
            AND TemporaryOrderManualDiscount.OrderItemInternalId is @orderItemInternalId
            AND TemporaryOrderManualDiscount.DiscountInternalId = @discountInternalId";

        /// <summary>
        /// Same key as DiscountValueStatement; returns a row only when a value for this order, item
        /// and discount is already stored.
        /// </summary>
        private const string ExistsStatement = @"
         Select 1
           from TemporaryOrderManualDiscount
          where TemporaryOrderManualDiscount.OrderInternalId = @orderInternalId
            and TemporaryOrderManualDiscount.OrderItemInternalId is @orderItemInternalId
            and TemporaryOrderManualDiscount.DiscountInternalId = @discountInternalId";

        /// <summary>
        /// Overwrites the stored value; used only after ExistsStatement has found the row.
        /// </summary>
        private const string UpdateStatement = @"
         Update TemporaryOrderManualDiscount
            set Value = @value
          where OrderInternalId = @orderInternalId
            and OrderItemInternalId is @orderItemInternalId
            and DiscountInternalId = @discountInternalId";

        private const string InsertStatement = @"
         INSERT INTO TemporaryOrderManualDiscount(
            OrderInternalId,
            OrderItemInternalId,
            DiscountInternalId,
            Value)
         VALUES(
            @orderInternalId,
            @orderItemInternalId,
            @discountInternalId,
            @value)";

        private readonly OrderDraft _draft;

        /// <summary>
        /// Null when the discount applies to the whole order rather than to one item; every branch
        /// below switches on this.
        /// </summary>
        private readonly EditableOrderItem _item;

        /// <summary>
        /// Cache for RawValue; a null here means "not read yet" as well as "no value".
        /// </summary>
        private decimal? _rawValue;

        private Guid? _guidIdentifier;

        /// <summary>
        /// Budget cache, filled on the first read of Budgets.
        /// </summary>
        private List<BudgetData> _budget;

        /// <summary>
        /// Copies only descriptive fields; the value itself is not read here but lazily through
        /// RawValue.
        /// </summary>
        internal ApplicableManualDiscount(Discount discount, OrderDraft draft, EditableOrderItem item)
        {
            this._draft = draft;
            this._item = item;

            this.ManualDiscountInternalId = discount.DiscountInternalId;
            this.Description = discount.Description;
            this.Initialized = discount.Initialized;
            this.MinQty = discount.MinQty;
            this.MaxQty = discount.MaxQty;
            this.QtyUnit = discount.QtyUnit;
            this.Priority = discount.Priority;
        }

        public abstract DiscountType Type { get; }

        public abstract bool HasSetOfAllowedValues { get; }

        public abstract bool IsSurcharge { get; }

        public IEnumerable<BudgetData> Budgets
        {
            get
            {
                // Loaded once; later reads return the same list even if the draft's team or
                // customer changes.
                if (this._budget == null)
                {
                    var budgetCollection = new BudgetCollection(_draft.UserInternal.Value);
                    // Item-level budgets also filter by the item's product, while order-level
                    // budgets use only the discount and the sales team.
                    if (_item != null)
                    {
                        this._budget = new List<BudgetData>(budgetCollection.GetBudgetForDiscount(this.ManualDiscountInternalId, this._draft.SalesTeam, this._draft.Customer, _item.Product.ProductInternalId, false));
                    }
                    else
                    {
                        this._budget = new List<BudgetData>(budgetCollection.GetBudgetDataForDiscount(this.ManualDiscountInternalId, this._draft.SalesTeam));
                    }
                }

                return this._budget;
            }
        }

        public int ManualDiscountInternalId { get; internal set; }

        public string Description { get; set; }

        public bool Initialized { get; set; }

        public decimal? MinQty { get; set; }

        public decimal? MaxQty { get; set; }

        public string QtyUnit { get; set; }

        public long Priority { get; set; }

        protected decimal? RawValue
        {
            get
            {
                // A null result from the query is not cached, so each read repeats the query until
                // a value is stored or assigned.
                return _rawValue
                    ?? (_rawValue = DatabaseContext.Current.Database.ExecuteScalar<decimal?>(DiscountValueStatement,
                        true,
                        new DbStringParameter("orderInternalId", _draft.TemporaryOrderInternalId),
                        new DbIntParameter("orderItemInternalId", _item?.OrderItemInternalId),
                        new DbIntParameter("discountInternalId", this.ManualDiscountInternalId)));
            }
            set
            {
                _rawValue = value;
            }
        }

        /// <summary>
        /// Created on first use and then stable for this instance.
        /// </summary>
        protected Guid? GuidIdentifier => _guidIdentifier ?? (_guidIdentifier = Guid.NewGuid());

        /// <summary>
        /// Updates the cache first, so RawValue returns the new value without another query.
        /// </summary>
        protected void PersistValueIntoDatabase(decimal? value)
        {
            _rawValue = value;

            SaveDiscountToDatabase(value, _draft, _item?.OrderItemInternalId, this.ManualDiscountInternalId);

            // An order-level change can affect every item, so all validation is reset; an
            // item-level change resets only that item.
            if (_item == null)
            {
                this._draft.ValidationManager.ResetAllValidation();
            }
            else
            {
                this._draft.ValidationManager.ResetOrderItemValidation(this._item.OrderItemInternalId);
            }
        }

        /// <summary>
        /// Upserts in two steps: an existence check, then an UPDATE or an INSERT.
        /// </summary>
        internal static void SaveDiscountToDatabase(decimal? value, OrderDraft orderDraft, int? orderItemInternalId, int discountId)
        {
            bool exists;
            using (var reader = DatabaseContext.Current.Database.ExecuteQueryTopOne(ExistsStatement,
                true,
                new DbStringParameter("orderInternalId", orderDraft.TemporaryOrderInternalId),
                new DbIntParameter("orderItemInternalId", orderItemInternalId),
                new DbIntParameter("discountInternalId", discountId)))
            {
                // A null reader means no matching row was found, so the value is inserted instead
                // of updated.
                exists = reader != null;
            }

            if (exists)
            {
                DatabaseContext.Current.Database.ExecuteNonQuery(UpdateStatement,
                    true,
                    new DbDecimalParameter("value", value),
                    new DbStringParameter("orderInternalId", orderDraft.TemporaryOrderInternalId),
                    new DbIntParameter("orderItemInternalId", orderItemInternalId),
                    new DbIntParameter("discountInternalId", discountId));
            }
            else
            {
                DatabaseContext.Current.Database.ExecuteNonQuery(InsertStatement,
                     true,
                     new DbStringParameter("orderInternalId", orderDraft.TemporaryOrderInternalId),
                     new DbIntParameter("orderItemInternalId", orderItemInternalId),
                     new DbIntParameter("discountInternalId", discountId),
                     new DbDecimalParameter("value", value));
            }
        }
    }
}
