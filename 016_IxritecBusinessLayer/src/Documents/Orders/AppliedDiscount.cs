/*
 * Base for a discount already applied to an order, an order item or a combo member. It keeps the
 * discount's ids and value and reads related data from the database on demand. Header and
 * initialized flags are queried from ProdDiscount through Lazy values, at most once per instance.
 * Budgets are cached per product and discount id in dictionaries on the order, so instances for
 * the same pair share one list. A final order reads stored assignments and names from tables;
 * other orders use BudgetCollection and Product.
 */
using System;
using System.Collections.Generic;
using Ixritec.BusinessLayer.Budgets;
using Ixritec.BusinessLayer.Infrastructure.Pricing.Discounts;
using Ixritec.BusinessLayer.Infrastructure;
using Ixritec.BusinessLayer.Infrastructure.Database.DbWrappers;
using Ixritec.BusinessLayer.Products;

namespace Ixritec.BusinessLayer.Documents.Orders
{
    public abstract class AppliedDiscount
    {
        /// <summary>
        /// Holds the budget caches. Its concrete type, FinalOrder or OrderDraft, selects the lookup
        /// path in Budgets, BudgetWithoutTerritoryUserAllowanceAndAmountFilter and
        /// AffectedProductName.
        /// </summary>
        private readonly Order _order;
        
        /// <summary>
        /// Used only, together with the combo member id, in the product name lookup for a final
        /// order.
        /// </summary>
        private readonly int? _orderItemInternalId;
        
        private readonly int? _comboMemberProductInternalId;
        
        private readonly int? _productInternalId;
        
        private readonly Lazy<bool> _isHeaderDiscount;

        private readonly Lazy<bool> _isInitializedDiscount;

        /// <summary>
        /// Read only by CheckIfExistsAndValid, which flips its sign for every type except
        /// SpecialPrice.
        /// </summary>
        private readonly decimal _discountValue;

        private Product _affectedProduct;

        /// <summary>
        /// A null name is not remembered, so a missing name is looked up again on each read.
        /// </summary>
        private string _affectedProductName;

        /// <summary>
        /// Both texts are spliced into TerritoryStatement and must match the values stored in
        /// PRDD_BudgetAssignment.
        /// </summary>
        internal const string SingleBudget = "SingleBudget";

        internal const string ListOfBudgets = "ListOfBudgets";

        protected AppliedDiscount(string rawIsManual, string rawId, string rawDesc, decimal discountValue, Order order, int? orderItemInternalId, int? productInternalId, int? comboMemberProductInternalId)
        {
            _order = order;
            _orderItemInternalId = orderItemInternalId;
            _comboMemberProductInternalId = comboMemberProductInternalId;
            _productInternalId = productInternalId;
            _discountValue = discountValue;

            // A leading '!' marks a manual discount. An empty rawIsManual throws
            // IndexOutOfRangeException, and a non-numeric rawId makes int.Parse throw
            // FormatException.
            IsManual = rawIsManual[0].Equals('!');
            AppliedDiscountInternalId = int.Parse(rawId);
            Description = rawDesc;

            // The factories read AppliedDiscountInternalId when first evaluated, not now, so a
            // change made through its internal setter before the first read of IsHeader or
            // IsInitialized is used. Lazy also keeps a thrown RecordNotFoundException and rethrows
            // it on later reads.
            _isHeaderDiscount = new Lazy<bool>(IsHeaderDiscount);
            _isInitializedDiscount = new Lazy<bool>(IsInitializedDiscount);
            // Any combo member id, 0 included, marks the discount as applied to a combo member.
            IsAppliedToComboMember = comboMemberProductInternalId != null;
        }

        protected AppliedDiscount(bool isManual, int discountId, string description, decimal discountValue, Order order, int? orderItemInternalId, int? productInternalId, int? comboMemberProductInternalId)
        {
            _order = order;
            _orderItemInternalId = orderItemInternalId;
            _comboMemberProductInternalId = comboMemberProductInternalId;
            _productInternalId = productInternalId;
            _discountValue = discountValue;

            IsManual = isManual;
            AppliedDiscountInternalId = discountId;
            Description = description;

            _isHeaderDiscount = new Lazy<bool>(IsHeaderDiscount);
            _isInitializedDiscount = new Lazy<bool>(IsInitializedDiscount);
            IsAppliedToComboMember = comboMemberProductInternalId != null;
        }

        #region Statements

        /// <summary>
        /// Join fragment that accepts the checked value when it is one of the discount's
        /// ManualProdDiscountValue entries. When the discount has no entries at all, the value is
        /// accepted if PRDD_Disc is null or not below it, and PRDD_Price is null or compares in the
        /// direction set by bit 4 of PRDD_FLAGS: at least the value when set, at most otherwise.
        /// Example, with no entries, PRDD_Disc 10 and PRDD_Price null: 5 passes, 12 fails.
        /// </summary>
        internal const string CheckValidDiscountStatement = @"
                join ProdDiscount as CheckProdDiscount
                  on CheckProdDiscount.PRDD_ID = @checkProdDiscountId                   
                 and (   (exists(select 1
                                   from ManualProdDiscountValue
                                  where ManualProdDiscountValue.PRDD_ID = @checkProdDiscountId
                                    and ManualProdDiscountValue.MPDV_Value = @checkProdDiscountValue))
                      or (    (not exists(select 1
                                            from ManualProdDiscountValue
                                           where ManualProdDiscountValue.PRDD_ID = @checkProdDiscountId))
                          and (    (   CheckProdDiscount.PRDD_Disc is null 
                                    or CheckProdDiscount.PRDD_Disc >= @checkProdDiscountValue)
                               and (   CheckProdDiscount.PRDD_Price is null 
                                    or case when ((CheckProdDiscount.PRDD_FLAGS & 4) = 4) 
                                         then CheckProdDiscount.PRDD_Price >= @checkProdDiscountValue
                                         else CheckProdDiscount.PRDD_Price <= @checkProdDiscountValue
                                       end)
                              )
                         )
                     )";

        /// <summary>
        /// Yields ProdDiscount.BUD_ID for SingleBudget, or one row per ProdDiscountBudgetAssignment
        /// entry for ListOfBudgets. The left join still returns one row, with a null BudgetId, when
        /// a list is empty or the assignment matches neither text.
        /// </summary>
        private const string TerritoryStatement = @"
         select case when (ProdDiscount.PRDD_BudgetAssignment = '" + SingleBudget + @"')
                  then ProdDiscount.BUD_ID
                  else ProdDiscountBudgetAssignment.BUD_ID
                end as BudgetId
           from ProdDiscount
                left outer join ProdDiscountBudgetAssignment
                        on ProdDiscount.PRDD_BudgetAssignment = '" + ListOfBudgets + @"'
                       and ProdDiscountBudgetAssignment.PRDD_ID = ProdDiscount.PRDD_ID
          where ProdDiscount.PRDD_ID = @discountInternalId";

        private const string IsHeaderDiscountStatement = @"
         select ProdDiscount.PRDD_IntType as IntType
           from ProdDiscount
         where PRDD_ID = @discountInternalId";

        private const string IsInitializedDiscountStatement = @"
         select ProdDiscount.PRDD_Initialized as Initialized,
                ProdDiscount.PRDD_IntType as IntType
           from ProdDiscount
         where PRDD_ID = @discountInternalId";

        private const string CheckDiscountStatement = @"
         select 1
         from ProdDiscount
         where PRDD_ID = @prodDiscountId";

        private const string ProductNameStatement = @"
         select OrderRowComboMember.ORCM_ProductName as ProductName
           from OrderRowComboMember
          where OrderRowComboMember.ORD_TID = @orderId
            and OrderRowComboMember.ORDR_ID = @orderItemId
            and OrderRowComboMember.ORCM_ID = @orderComboMemberId";

        private const string CheckDiscountAndValidStatement = @"
         select 1
         from ProdDiscount
         " + CheckValidDiscountStatement +
                                                              @"
         where ProdDiscount.PRDD_ID = @prodDiscountId";

        #endregion

        #region IEditableAppliedDiscount

        public int AppliedDiscountInternalId { get; internal set; }

        public string Description { get; internal set; }

        public bool IsManual { get; internal set; }

        public bool IsAppliedToComboMember { get; internal set; }

        /// <summary>
        /// Cached in _order.BudgetDiscount under a key of product id and discount id. The cached
        /// list itself is returned, so changing it changes what every later read sees for that pair
        /// on the same order.
        /// </summary>
        public IEnumerable<BudgetData> Budgets
        {
            get
            {
                var budgets = new List<BudgetData>();

                var budgetDiscountIdentifier = new BudgetDiscountIdentifier(_productInternalId, AppliedDiscountInternalId);
                if (_order.BudgetDiscount.ContainsKey(budgetDiscountIdentifier))
                {
                    budgets = _order.BudgetDiscount[budgetDiscountIdentifier];
                }
                else
                {
                    // A final order reads the assignment stored on the discount. Any other order
                    // asks BudgetCollection, passing the sales team, customer and product.
                    if (_order is FinalOrder)
                    {
                        using (DbDataReader data = DatabaseContext.Current.Database.ExecuteQuery(TerritoryStatement, true, new DbIntParameter("discountInternalId", AppliedDiscountInternalId)))
                        {
                            foreach (DbDataReaderData row in data)
                            {
                                int? rawBudgetId = row.GetIntValue("BudgetId");

                                // Null ids from the left join or an unset BUD_ID are skipped.
                                if (rawBudgetId != null)
                                {
                                    budgets.Add(new BudgetData(rawBudgetId.Value));
                                }
                            }
                        }
                    }
                    else
                    {
                        var budgetCollection = new BudgetCollection(_order.UserInternal.Value, false);
                        budgets = new List<BudgetData>(budgetCollection.GetBudgetForDiscount(AppliedDiscountInternalId, _order.SalesTeam, _order.Customer, _productInternalId, false));
                    }

                    // Empty results are cached too, so each pair is resolved once per order.
                    _order.BudgetDiscount.Add(budgetDiscountIdentifier, budgets);
                }

                return budgets;
            }
        }

        public IEnumerable<BudgetData> GetBudgetWithoutTerritoryUserAllowanceAndAmountFilter()
        {
            return BudgetWithoutTerritoryUserAllowanceAndAmountFilter;
        }

        #endregion

        /// <summary>
        /// Draft-only variant of Budgets. It builds BudgetCollection with true instead of false and
        /// uses its own cache dictionary. Any other order type gets a fresh empty list that is not
        /// cached.
        /// </summary>
        internal IEnumerable<BudgetData> BudgetWithoutTerritoryUserAllowanceAndAmountFilter
        {
            get
            {
                var budgets = new List<BudgetData>();

                var orderDraft = _order as OrderDraft;
                if(orderDraft != null)
                {
                    var budgetDiscountIdentifier = new BudgetDiscountIdentifier(_productInternalId, AppliedDiscountInternalId);
                    if (orderDraft.BudgetDiscountIgnoredSecondaryTerritoryUserAllowance.ContainsKey(budgetDiscountIdentifier))
                    {
                        budgets = orderDraft.BudgetDiscountIgnoredSecondaryTerritoryUserAllowance[budgetDiscountIdentifier];
                    }
                    else
                    {
                        var budgetCollection = new BudgetCollection(orderDraft.UserInternal.Value, true);
                        budgets = new List<BudgetData>(budgetCollection.GetBudgetForDiscount(AppliedDiscountInternalId, orderDraft.SalesTeam, orderDraft.Customer, _productInternalId, false));
                        
                        orderDraft.BudgetDiscountIgnoredSecondaryTerritoryUserAllowance.Add(budgetDiscountIdentifier, budgets);
                    }
                }

                return budgets;
            }            
        }

        /// <summary>
        /// A final order takes the name stored on the OrderRowComboMember row for this order, item
        /// and combo member. Other orders use AffectedProduct's name, which is null without a
        /// product id.
        /// </summary>
        public string AffectedProductName
        {
            get
            {
                if (_affectedProductName == null)
                {
                    if (_order is FinalOrder)
                    {
                        using (DbDataReaderRow row = DatabaseContext.Current.Database.ExecuteQueryTopOne(ProductNameStatement, true, new DbIntParameter("orderId", _order.OrderInternalId), new DbIntParameter("orderItemId", _orderItemInternalId), new DbIntParameter("orderComboMemberId", _comboMemberProductInternalId)))
                        {
                            if (row != null)
                            {
                                _affectedProductName = row.GetStringValue("ProductName", true);
                            }
                        }
                    }
                    else
                    {
                        _affectedProductName = AffectedProduct?.Name;
                    }
                }

                return _affectedProductName;
            }
        }

        public Product AffectedProduct
        {
            get
            {
                // Created on first read and kept; with no product id it stays null.
                if (_productInternalId != null && _affectedProduct == null)
                {
                    _affectedProduct = new Product(_productInternalId.Value);
                }

                return _affectedProduct;
            }
        }

        #region Internal

        internal bool IsHeader
        {
            get { return _isHeaderDiscount.Value; }
        }

        internal bool IsInitialized
        {
            get { return _isInitializedDiscount.Value; }
        }

        internal bool CheckIfExistsAndValid()
        {
            bool exists;

            decimal discountValue;
            // Every type except SpecialPrice is checked with the sign flipped: a stored 5 is
            // tested as -5, while a special price of 5 is tested as 5.
            if (Type == DiscountType.ValueDiscount)
            {
                discountValue = -1 * _discountValue;
            }
            else if (Type == DiscountType.SpecialPrice)
            {
                discountValue = _discountValue;
            }
            else
            {
                discountValue = -1 * _discountValue;
            }
          
            // Replacing @checkProdDiscountId with the column ProdDiscount.PRDD_ID makes the
            // fragment check the same row the outer where picks, leaving prodDiscountId and
            // checkProdDiscountValue as the only parameters.
            using (DbDataReaderRow row = DatabaseContext.Current.Database.ExecuteQueryTopOne(CheckDiscountAndValidStatement.Replace("@checkProdDiscountId", "ProdDiscount.PRDD_ID"), true, new DbIntParameter("prodDiscountId", AppliedDiscountInternalId), new DbDecimalParameter("checkProdDiscountValue", discountValue)))
            {
                // No row means either the discount is missing or its value falls outside its
                // limits; the two cases are not told apart.
                exists = (row != null);
            }

            return exists;
        }

        internal static bool CheckIfExists(int discountId)
        {
            bool exists;

            using (DbDataReaderRow row = DatabaseContext.Current.Database.ExecuteQueryTopOne(CheckDiscountStatement, true, new DbIntParameter("prodDiscountId", discountId)))
            {
                exists = (row != null);
            }

            return exists;
        }

        #endregion

        #region Helpers

        private bool IsHeaderDiscount()
        {
            bool isHeaderDiscount;

            using (DbDataReaderRow row = DatabaseContext.Current.Database.ExecuteQueryTopOne(IsHeaderDiscountStatement, true, new DbIntParameter("discountInternalId", AppliedDiscountInternalId)))
            {
                // A missing ProdDiscount row throws, which surfaces on the first read of IsHeader
                // through the Lazy.
                if (row == null)
                {
                    throw new RecordNotFoundException();
                }

                // A null IntType compares unequal and counts as not a header discount.
                isHeaderDiscount = row.GetIntValue("IntType") == (int)DiscountIntType.HeaderDiscount;
            }

            return isHeaderDiscount;
        }

        private bool IsInitializedDiscount()
        {
            bool isInitializedDiscount;

            using (DbDataReaderRow row = DatabaseContext.Current.Database.ExecuteQueryTopOne(IsInitializedDiscountStatement, true, new DbIntParameter("discountInternalId", AppliedDiscountInternalId)))
            {
                if (row == null)
                {
                    throw new RecordNotFoundException();
                }

                // A header discount is never initialized. Otherwise a null Initialized reads as
                // false, and a null IntType passes the first test.
                isInitializedDiscount = row.GetIntValue("IntType") != (int)DiscountIntType.HeaderDiscount && row.GetBoolValue("Initialized").GetValueOrDefault();
            }

            return isInitializedDiscount;
        }

        #endregion

        #region Abstracts

        /// <summary>
        /// Also selects the sign used by CheckIfExistsAndValid.
        /// </summary>
        public abstract DiscountType Type { get; }

        public abstract bool IsSurcharge { get; }

        internal abstract decimal GetBudgetSpending(decimal quantity);

        #endregion
    }
}
