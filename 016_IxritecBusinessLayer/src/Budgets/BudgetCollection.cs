/*
 * Loads the budgets a user may spend, one item for each pair of budget and territory assignment,
 * and picks among them for discounts and booking sheet order products. The constructor fixes the
 * joined SQL source, the key columns and the user and date parameters. Each lookup method fills a
 * BudgetCollectionFilterBuilder, sets the row order on this collection, loads the keys and then
 * reads the resulting Budget objects back by enumerating the collection. The chosen order decides
 * which territory row wins when results are collapsed to one row per budget.
 */
using System.Collections.Generic;
using Ixritec.BusinessLayer.Infrastructure;
using Ixritec.BusinessLayer.Infrastructure.Database;
using Ixritec.BusinessLayer.Infrastructure.Database.DbWrappers;
using Ixritec.BusinessLayer.Infrastructure.Database.PrimaryKeys;
using Ixritec.BusinessLayer.Customers;
using System;
using Ixritec.BusinessLayer.SalesTeams;
using Ixritec.BusinessLayer.BookingSheets.Order;
using Ixritec.BusinessLayer.Users;

namespace Ixritec.BusinessLayer.Budgets
{
  /// <summary>
  /// The business collection of Budget.
  /// </summary>
  public class BudgetCollection : BusinessObjectCollection<BudgetPrimaryKey, Budget>
  {
    #region SQL

    #region Conditions

    /// <summary>
    /// Restricts assignment rows to territories the user may spend in. When
    /// BTA_SpendableOnSubterritories is 0, the assignment territory must be one of the user's
    /// primary territories. If the budget sets BUD_AllowSecodaryUser, a secondary territory active
    /// on the current date also counts, and a null TUS_From or TUS_Till leaves that side open. When
    /// the flag is 1, the assignment territory may also be any territory whose TER_IDPath is a
    /// prefix of the user's territory path. That includes the territory itself, so a budget on a
    /// parent territory reaches users below it.
    /// </summary>
    internal const string BudgetTerritoryAssignmentCondition =
      @"
             and ((BudgetTerritoryAssignment.BTA_SpendableOnSubterritories = 0 
                  and
                 (   (BudgetTerritoryAssignment.TER_ID in (select UserPrimaryTerritoriesView.TER_ID
                                                             from UserPrimaryTerritoriesView
                                                            where UserPrimaryTerritoriesView.USR_ID = @userId))
                  or (    Budget.BUD_AllowSecodaryUser = 1 
                      and BudgetTerritoryAssignment.TER_ID in (select TerritoryUserSecondary.TER_ID
                                                                 from TerritoryUserSecondary
                                                                where TerritoryUserSecondary.USR_ID = @userId
                                                                  and Coalesce(date(TerritoryUserSecondary.TUS_From), date(@BudgetTerritoryAssignmentCurrentDateTime)) <= date(@BudgetTerritoryAssignmentCurrentDateTime) 
                                                                  and Coalesce(date(TerritoryUserSecondary.TUS_Till), date(@BudgetTerritoryAssignmentCurrentDateTime)) >= date(@BudgetTerritoryAssignmentCurrentDateTime)))
                 ))
                 or
                 (BudgetTerritoryAssignment.BTA_SpendableOnSubterritories = 1
                  and
                 (   (BudgetTerritoryAssignment.TER_ID in (select UserPrimaryTerritoriesParents.TER_ID
                                                              from UserPrimaryTerritoriesView                                                                                                                                          
                                                                   join Territory as UserPrimaryTerritoriesParents                                                                    
                                                                     on UserPrimaryTerritoriesView.TER_IDPath like UserPrimaryTerritoriesParents.TER_IDPath || '%'
                                                              where UserPrimaryTerritoriesView.USR_ID = @userId)
                     )
                  or (    Budget.BUD_AllowSecodaryUser = 1 
                      and BudgetTerritoryAssignment.TER_ID in (select SecondaryTerritoryParents.TER_ID
                                                                 from TerritoryUserSecondary                                                                 
                                                                   join Territory as SecondaryTerritory                                                                             
                                                                     on SecondaryTerritory.TER_ID = TerritoryUserSecondary.TER_ID
                                                                   join Territory as SecondaryTerritoryParents                                                                    
                                                                     on SecondaryTerritory.TER_IDPath like SecondaryTerritoryParents.TER_IDPath || '%'
                                                              where TerritoryUserSecondary.USR_ID = @userId
                                                                and Coalesce(date(TerritoryUserSecondary.TUS_From), date(@BudgetTerritoryAssignmentCurrentDateTime)) <= date(@BudgetTerritoryAssignmentCurrentDateTime) 
                                                                and Coalesce(date(TerritoryUserSecondary.TUS_Till), date(@BudgetTerritoryAssignmentCurrentDateTime)) >= date(@BudgetTerritoryAssignmentCurrentDateTime))

                      )
                 )))";

    internal const string BudgetCustomerCondition =
      @"
         and (   (not exists(select 1
                               from CusTerr 
                              where CusTerr.CUS_ID = @customerId))
              or ((    BudgetTerritoryAssignment.BTA_SpendableOnSubterritories = 0 
                   and BudgetTerritoryAssignment.TER_ID in (select CusTerr.TER_ID
                                                              from CusTerr
                                                             where CusTerr.CUS_ID = @customerId)
                  )
                  or
                  (    BudgetTerritoryAssignment.BTA_SpendableOnSubterritories = 1
                   and BudgetTerritoryAssignment.TER_ID in (select CustomerTerritoryParents.TER_ID
                                                              from CusTerr                                                                 
                                                                   join Territory as CustomerTerritory                                                                             
                                                                     on CustomerTerritory.TER_ID = CusTerr.TER_ID                                                                             
                                                                   join Territory as CustomerTerritoryParents                                                                    
                                                                     on CustomerTerritory.TER_IDPath like CustomerTerritoryParents.TER_IDPath || '%'
                                                              where CusTerr.CUS_ID = @customerId)
                  )
                 )
             )";

    #endregion

    /// <summary>
    /// Holds the FROM part of the query: it joins each budget to its territory assignments and
    /// keeps only rows passing the same user-territory test as BudgetTerritoryAssignmentCondition
    /// plus a positive territory amount. The constructor can blank parts of this text by plain
    /// string replacement. AllowedSecondaryTerritoryUserCondition and TerritoryAmountNotZero must
    /// therefore stay exact substrings of it. If either stops matching, Replace finds nothing and
    /// the unfiltered mode silently keeps the filter.
    /// </summary>
    private const string DataSource =
      @"
         Budget
         join BudgetTerritoryAssignment 
              on BudgetTerritoryAssignment.BUD_ID = Budget.BUD_ID
             
             and ((BudgetTerritoryAssignment.BTA_SpendableOnSubterritories = 0 
                  and
                 (   (BudgetTerritoryAssignment.TER_ID in (select UserPrimaryTerritoriesView.TER_ID
                                                             from UserPrimaryTerritoriesView
                                                            where UserPrimaryTerritoriesView.USR_ID = @userId))
                  or (    Budget.BUD_AllowSecodaryUser = 1 
                      and BudgetTerritoryAssignment.TER_ID in (select TerritoryUserSecondary.TER_ID
                                                                 from TerritoryUserSecondary
                                                                where TerritoryUserSecondary.USR_ID = @userId
                                                                  and Coalesce(date(TerritoryUserSecondary.TUS_From), date(@BudgetTerritoryAssignmentCurrentDateTime)) <= date(@BudgetTerritoryAssignmentCurrentDateTime) 
                                                                  and Coalesce(date(TerritoryUserSecondary.TUS_Till), date(@BudgetTerritoryAssignmentCurrentDateTime)) >= date(@BudgetTerritoryAssignmentCurrentDateTime)))
                 ))
                 or
                 (BudgetTerritoryAssignment.BTA_SpendableOnSubterritories = 1
                  and
                 (   (BudgetTerritoryAssignment.TER_ID in (select UserPrimaryTerritoriesParents.TER_ID
                                                              from UserPrimaryTerritoriesView                                                                                                                                          
                                                                   join Territory as UserPrimaryTerritoriesParents                                                                    
                                                                     on UserPrimaryTerritoriesView.TER_IDPath like UserPrimaryTerritoriesParents.TER_IDPath || '%'
                                                              where UserPrimaryTerritoriesView.USR_ID = @userId)
                     )
                  or (    Budget.BUD_AllowSecodaryUser = 1 
                      and BudgetTerritoryAssignment.TER_ID in (select SecondaryTerritoryParents.TER_ID
                                                                 from TerritoryUserSecondary                                                                 
                                                                   join Territory as SecondaryTerritory                                                                             
                                                                     on SecondaryTerritory.TER_ID = TerritoryUserSecondary.TER_ID
                                                                   join Territory as SecondaryTerritoryParents                                                                    
                                                                     on SecondaryTerritory.TER_IDPath like SecondaryTerritoryParents.TER_IDPath || '%'
                                                              where TerritoryUserSecondary.USR_ID = @userId
                                                                and Coalesce(date(TerritoryUserSecondary.TUS_From), date(@BudgetTerritoryAssignmentCurrentDateTime)) <= date(@BudgetTerritoryAssignmentCurrentDateTime) 
                                                                and Coalesce(date(TerritoryUserSecondary.TUS_Till), date(@BudgetTerritoryAssignmentCurrentDateTime)) >= date(@BudgetTerritoryAssignmentCurrentDateTime))

                      )
                 )))
             and BudgetTerritoryAssignment.BTA_TerritoryAmount > 0";

    /// <summary>
    /// Ordering expression that is true when the row's territory is one of the user's primary
    /// territories. Sorted descending, rows where it holds come before rows reached only through
    /// secondary or parent territories.
    /// </summary>
    private const string PrimaryTerritoriesSorting =
      @"
         exists (select 1
                   from UserPrimaryTerritoriesView
                  where UserPrimaryTerritoriesView.USR_ID = @userId
                    and UserPrimaryTerritoriesView.TER_ID = BudgetTerritoryAssignment.TER_ID)";

    private const string ValidAndSpendableSorting =
      @"
         (   (Budget.BUD_ValidFrom is NULL OR date(Budget.BUD_ValidFrom) <= date(@currentDateSorting)) AND (Budget.BUD_ValidTill is NULL OR date(Budget.BUD_ValidTill) >= date(@currentDateSorting))
         and (   (Budget.GRP_IDPrd is null)   
              or (exists (select 1 
                            from GroupDefinition 
                           where GroupDefinition.GRP_ID = Budget.GRP_IDPrd))
             )
         and (   (Budget.PRC_ID is null)   
              or (exists (select 1
                            from ProdCat 
                           where ProdCat.PRC_ID = Budget.PRC_ID))
             )
        )";

    /// <summary>
    /// Replacement target, not a filter by itself. It occurs twice in DataSource, and the
    /// constructor replaces both occurrences, so in unfiltered mode secondary territories count for
    /// every budget.
    /// </summary>
    private const string AllowedSecondaryTerritoryUserCondition =
      @"Budget.BUD_AllowSecodaryUser = 1";

    #region АЛГОРИТМ РАЗРЕШЕНИЯ ПОЛЬЗОВАТЕЛЯ зп стр. 3

    //- BudgetTerritoryAssignment.BTA_TerritoryAmount > 0 отображаем, если значение = 0 исключить из отображения.

    #endregion

    private const string TerritoryAmountNotZero =
      @"BudgetTerritoryAssignment.BTA_TerritoryAmount > 0";

    #endregion

    #region Constructors

    /// <summary>
    /// Builds the base query: the BudgetId and TerritoryId aliases are what CreatePrimaryKey reads
    /// back. With withoutTerritoryUserAllowanceAndAmountFilter set, the secondary-user flag test
    /// and the positive-amount test become 1 = 1. The primary and secondary territory membership
    /// tests still apply. Both date parameters take the same current time, read once per
    /// constructor call.
    /// </summary>
    internal BudgetCollection(User user, bool withoutTerritoryUserAllowanceAndAmountFilter = false) :
      base("Budget.BUD_ID as BudgetId, BudgetTerritoryAssignment.TER_ID as TerritoryId",
        withoutTerritoryUserAllowanceAndAmountFilter ? DataSource.Replace(AllowedSecondaryTerritoryUserCondition, "1 = 1").Replace(TerritoryAmountNotZero, "1 = 1") : DataSource,
        string.Empty,
       new DbIntParameter("userId", user.UserInternalId), new DbDateParameter("@currentDateSorting", CurrentDateTime.Instance.Get()), new DbDateParameter("BudgetTerritoryAssignmentCurrentDateTime", CurrentDateTime.Instance.Get()))
    {
      // Default order is currently valid budgets first, then by name within each group.
      SetItemsOrder(new SortingDescription(ValidAndSpendableSorting, SortingDirection.Descending), new SortingDescription("Budget.BUD_Name", SortingDirection.Ascending));
    }

    #endregion

    #region Methods

    /// <summary>
    /// A budget assigned to several territories appears once per territory, so both ids are needed
    /// to address one item.
    /// </summary>
    public Budget GetBudget(int budgetInternalId, int territoryInternalId)
    {
      return this.GetObjectByInternalId(new BudgetPrimaryKey(budgetInternalId, territoryInternalId));
    }

    public Budget GetBudgetAtIndex(int index)
    {
      return base.GetObjectAtIndex(index);
    }

    #region Базовые методы

    /// <summary>
    /// Hides the base LoadItems so callers can only pass a budget filter builder; it returns the
    /// keys of the loaded rows.
    /// </summary>
    public new IEnumerable<BudgetPrimaryKey> LoadItems(BudgetCollectionFilterBuilder filterBuilder)
    {
      return base.LoadItems(filterBuilder);
    }

    #endregion

    #region Abstract methods implemetation

    /// <summary>
    /// Builds the Budget for a key from its two ids alone; nothing else from the query row is
    /// passed on.
    /// </summary>
    protected override Budget Load(BudgetPrimaryKey budgetPrimaryKey)
    {
      return new Budget(budgetPrimaryKey.BudgetInternalId, budgetPrimaryKey.TerritoryInternalId);
    }

    /// <summary>
    /// Column names must match the aliases in the constructor's select list. A null id becomes 0
    /// through GetValueOrDefault.
    /// </summary>
    internal override BudgetPrimaryKey CreatePrimaryKey(DbDataReaderData dataReaderData)
    {
      return
        new BudgetPrimaryKey(
          dataReaderData.GetIntValue("BudgetId").GetValueOrDefault(),
          dataReaderData.GetIntValue("TerritoryId").GetValueOrDefault());
    }

    #endregion

    #region Получение бюджета для Discount

    /// <summary>
    /// Returns the budgets that can fund the given discount for the user, optionally narrowed by
    /// product, customer and sales team. Only valid budgets are kept. With onlyTopTerritory, each
    /// budget appears once, as its first row in the top-territory order. Without it, one entry is
    /// kept per budget and territory pair.
    /// </summary>
    internal List<Budget> GetBudgetForDiscount(int discountInternalId, SalesTeam salesTeam, Customer customer, int? productInternalId, bool onlyTopTerritory)
    {
      List<Budget> lstBudgetForDiscount = new List<Budget>();

      BudgetCollectionFilterBuilder budgetCollectionFilterBuilder = new BudgetCollectionFilterBuilder();

      budgetCollectionFilterBuilder.FitlerOnlyDiscountBudget(discountInternalId);

      SetFiltersBudgetWithTopTerritory(budgetCollectionFilterBuilder, customer, productInternalId);

      SetFilterValidAndSt(budgetCollectionFilterBuilder, salesTeam);

      // The order is set on this collection before loading, so that the first row of each budget
      // is the preferred territory.
      SetSortingForTopTerritory();

      LoadItems(budgetCollectionFilterBuilder);

      foreach (Budget budget in this)
      {
        // Keeping the first row per budget id works only because of the sorting above. A user's
        // primary territory wins if present; otherwise the lowest TER_ID wins. For example, rows
        // for territories 7 and 3, with neither primary, yield territory 3.
        if (onlyTopTerritory)
        {
          if (!lstBudgetForDiscount.Exists(x => x.BudgetInternalId == budget.BudgetInternalId))
          {
            lstBudgetForDiscount.Add(budget);
          }
        }
        else
        {
          // Keeps every distinct territory assignment, dropping only repeated keys.
          if (!lstBudgetForDiscount.Exists(x => x.PrimaryKey.Equals(budget.PrimaryKey)))
          {
            lstBudgetForDiscount.Add(budget);
          }
        }
      }

      return lstBudgetForDiscount;
    }

    /// <summary>
    /// Like GetBudgetForDiscount, but without product or customer filters and without setting an
    /// order. Which territory row is kept per budget therefore follows whatever order this
    /// collection currently has. That is the constructor's order, or the one left by an earlier
    /// SetSortingForTopTerritory call.
    /// </summary>
    internal List<Budget> GetBudgetDataForDiscount(int discountInternalId, SalesTeam salesTeam)
    {
      List<Budget> lstBudgetForDiscount = new List<Budget>();

      BudgetCollectionFilterBuilder budgetCollectionFilterBuilder = new BudgetCollectionFilterBuilder();

      budgetCollectionFilterBuilder.FitlerOnlyDiscountBudget(discountInternalId);

      SetFilterValidAndSt(budgetCollectionFilterBuilder, salesTeam);

      LoadItems(budgetCollectionFilterBuilder);

      foreach (Budget budget in this)
      {
        // Keeps only the first row seen for each budget id.
        if (!lstBudgetForDiscount.Exists(x => x.BudgetInternalId == budget.BudgetInternalId))
        {
          lstBudgetForDiscount.Add(budget);
        }
      }

      return lstBudgetForDiscount;
    }

    #endregion

    #region Получение бюджета для сортимента

    /// <summary>
    /// Picks the single budget row for a booking sheet order product, filtered like the discount
    /// lookup and ordered by SetSortingForTopTerritory. It returns null when no row passes the
    /// filters.
    /// </summary>
    internal Budget GetBudgetWithTopTerritoryForBookingSheetOrderProduct(BookingSheetOrderProduct bookingSheetOrderProduct, SalesTeam salesTeam, Customer customer, int? productInternalId)
    {
      Budget budget = null;

      BudgetCollectionFilterBuilder budgetCollectionFilterBuilder = new BudgetCollectionFilterBuilder();

      budgetCollectionFilterBuilder.FitlerOnlyBookingSheetOrderProductBudget(bookingSheetOrderProduct);

      SetFiltersBudgetWithTopTerritory(budgetCollectionFilterBuilder, customer, productInternalId);

      SetFilterValidAndSt(budgetCollectionFilterBuilder, salesTeam);

      SetSortingForTopTerritory();

      LoadItems(budgetCollectionFilterBuilder);

      // Any row beyond the first is ignored; the sort has already placed the preferred territory
      // first.
      if (Count > 0)
      {
        budget = GetBudgetAtIndex(0);
      }

      return budget;
    }

    #endregion

    #region Вспомогательные методы

    /// <summary>
    /// A missing product id or a null customer adds no restriction, so every budget passes that
    /// part of the filter.
    /// </summary>
    private void SetFiltersBudgetWithTopTerritory(BudgetCollectionFilterBuilder budgetCollectionFilterBuilder, Customer customer, int? productInternalId)
    {
      if (productInternalId.HasValue)
      {
        budgetCollectionFilterBuilder.FitlerBudgetsForProduct(productInternalId.Value);
      }

      if (customer != null)
      {
        budgetCollectionFilterBuilder.FilterBudgetsForCustomer(customer);
      }
    }

    /// <summary>
    /// The sales team filter is optional, but the validity filter is always added.
    /// </summary>
    private void SetFilterValidAndSt(BudgetCollectionFilterBuilder budgetCollectionFilterBuilder, SalesTeam salesTeam)
    {
      if (salesTeam != null)
      {
        budgetCollectionFilterBuilder.FilterBudgetsWithSalesteam(salesTeam);
      }

      budgetCollectionFilterBuilder.FitlerValidBudgets();
    }

    /// <summary>
    /// Primary territories come first, and TER_ID ascending breaks ties so the choice between
    /// several non-primary territories is repeatable. This sets the order on the collection itself,
    /// so it also affects later loads that do not set their own.
    /// </summary>
    private void SetSortingForTopTerritory()
    {
      this.SetItemsOrder(new SortingDescription(BudgetCollection.PrimaryTerritoriesSorting, SortingDirection.Descending), new SortingDescription("BudgetTerritoryAssignment.TER_ID", SortingDirection.Ascending));
    }

    #endregion

    #endregion
  }
}
