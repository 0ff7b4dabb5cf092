/*
 * Loads the suggested groups of a booking sheet and the suggested products inside each group by
 * handing BusinessObjectCollection an id column, a FROM source, a WHERE fragment that starts with
 * "and", and its parameters. SuggestedBookingSheetProductGroupCollection selects the groups of one
 * booking sheet. Each SuggestedBookingSheetProductGroup builds its
 * SuggestedBookingSheetProductCollection on first access, and that collection keeps the group's
 * non-combo products whose packaging units fit. Both collections offer
 * SetOnlyProductsWithCorrectBudget, which adds a default condition on sales team, user
 * territories, customer territories and the current date. Items are created by id through the Load
 * overrides.
 */
using System;
using Ixritec.BusinessLayer.Infrastructure;
using Ixritec.BusinessLayer.Infrastructure.Database.DbWrappers;
using Ixritec.BusinessLayer.Customers;
using Ixritec.BusinessLayer.SalesTeams;
using Ixritec.BusinessLayer.Users;

namespace Ixritec.BusinessLayer.BookingSheets.Definition
{
  /// <summary>
  /// Products of one suggested group, keyed by BookingSheetProductAssignment.PRD_ID, so the
  /// internal id of each item is the product id rather than an assignment id.
  /// </summary>
  public class SuggestedBookingSheetProductCollection : BusinessObjectCollection<int, SuggestedBookingSheetProduct>
  {

    /// <summary>
    /// Owning group, kept so Load can pass it to every product it creates.
    /// </summary>
    private readonly SuggestedBookingSheetProductGroup _bookingSheetProductGroup;

    /// <summary>
    /// FROM source. Product is left-joined, but the constructor's "Product.PRD_ComboProduct = 0"
    /// test is never true for a null column, so assignments without a matching Product row are
    /// still dropped.
    /// </summary>
    private const string DataSourceStatement = @"
          BookingSheetProductAssignment
            left outer join Product
              on Product.PRD_ID = BookingSheetProductAssignment.PRD_ID";

    /// <summary>
    /// Limits rows to the assignments of this group, bound from the group's ProductGroupInternalId.
    /// </summary>
    private const string SuggestedBookingSheetProductStatement = @"
         and BookingSheetProductAssignment.BSPG_ID = @bookingSheetProductGroupId";

    private const string OnlyProductWithExistingUnitFromGroupStatement = @"
         and exists (select 1
                       from ProdPackU
                      where ProdPackU.PRD_ID = BookingSheetProductAssignment.PRD_ID 
                        and ProdPackU.PPU_Name = @unitName)";

    /// <summary>
    /// Requires a ProdPackU row matching the assignment's own packaging unit, or any unit when the
    /// assignment names none. This test and the group-unit test are both applied, so an assignment
    /// with unit B in a group with unit A is kept only if its product has both A and B.
    /// </summary>
    private const string OnlyProductWithExistingUnitStatement = @"
         and exists (select 1
                      from ProdPackU                            
                     where ProdPackU.PRD_ID = BookingSheetProductAssignment.PRD_ID
                       and (   ProdPackU.PPU_Name = BookingSheetProductAssignment.BSPA_PackagingUnit
                            or BookingSheetProductAssignment.BSPA_PackagingUnit is null))";

    /// <summary>
    /// Joins the group, unit and assignment-unit fragments and excludes combo products. The group's
    /// id and Unit are read once here, when the lazy collection is first built.
    /// </summary>
    internal SuggestedBookingSheetProductCollection(SuggestedBookingSheetProductGroup bookingSheetProductGroup)
      : base("BookingSheetProductAssignment.PRD_ID",
             DataSourceStatement,
             SuggestedBookingSheetProductStatement + OnlyProductWithExistingUnitFromGroupStatement + OnlyProductWithExistingUnitStatement + @"
         and Product.PRD_ComboProduct = 0",
             new DbIntParameter("bookingSheetProductGroupId", bookingSheetProductGroup.ProductGroupInternalId),
             new DbStringParameter("unitName", bookingSheetProductGroup.Unit, true))
    {
      // Stored after the base call so Load can hand the group to each product.
      _bookingSheetProductGroup = bookingSheetProductGroup;

      // Sorts by sequence number, with a null BSPA_SeqNo replaced by the largest int so those rows
      // come last. For example, seq numbers 3, null and 1 load in the order 1, 3, null.
      SetItemsOrder(new SortingDescription("coalesce(BSPA_SeqNo, 2147483647)", SortingDirection.Ascending));
    }

    /// <summary>
    /// Looks a product up by its product id, the key column chosen in the constructor.
    /// </summary>
    public SuggestedBookingSheetProduct GetSuggestedBookingSheetProduct(int suggestedBookingSheetProductInternalId)
    {

      return GetObjectByInternalId(suggestedBookingSheetProductInternalId);

    }

    /// <summary>
    /// Returns the item at a zero-based position in the BSPA_SeqNo ordering set in the constructor.
    /// </summary>
    public SuggestedBookingSheetProduct GetSuggestedBookingSheetProductAtIndex(int index)
    {

      return GetObjectAtIndex(index);

    }

    /// <summary>
    /// Keeps an assignment when it has no budget (BUD_ID null), or when any assignment row with the
    /// same group and product has a budget that fits the given sales team, user and customer on the
    /// current date. The inner query matches on group and product only, so the budget found may
    /// belong to a different assignment row than the one being tested. The condition is added as a
    /// default condition of this collection.
    /// </summary>
    internal void SetOnlyProductsWithCorrectBudget(Customer customer, User user, SalesTeam salesTeam)
    {

      // A budget qualifies when all of these hold: its ST_ID equals the sales team, and today lies
      // between BUD_ValidFrom and BUD_ValidTill by date part, with null bounds open. It has no
      // product group, or the product belongs to that group with a definition valid today. It has
      // no category, or the product's category path starts with the budget category's path. It
      // also needs a territory assignment with BTA_TerritoryAmount > 0 that fits both the user and
      // the customer.
      AddDefaultCondition(
        @"
         and (   BookingSheetProductAssignment.BUD_ID is null
              or (exists (
            select 1
              from BookingSheetProductAssignment as BookingSheetProductAssignmentWithBudget
                  join Budget
                    on Budget.BUD_ID = BookingSheetProductAssignmentWithBudget.BUD_ID
                   and Budget.ST_ID = @salesTeamId
                   and (Budget.BUD_ValidFrom is NULL OR date(Budget.BUD_ValidFrom) <= date(@currentDateTime)) AND (Budget.BUD_ValidTill is NULL OR date(Budget.BUD_ValidTill) >= date(@currentDateTime))
                   and (   (Budget.GRP_IDPrd is null)   
                        or (Budget.GRP_IDPrd in (select ProdGroup.GRP_ID 
                                                   from ProdGroup 
                                                   join GroupDefinition 
                                                     on GroupDefinition.GRP_ID = ProdGroup.GRP_ID 
                                                  where ProdGroup.PRD_ID = BookingSheetProductAssignmentWithBudget.PRD_ID
                                                    and Coalesce(date(GroupDefinition.GRP_From), date(@currentDateTime)) <= date(@currentDateTime) 
                                                    and Coalesce(date(GroupDefinition.GRP_Till), date(@currentDateTime)) >= date(@currentDateTime)))
                       )

                   and (   (Budget.PRC_ID is null)   
                        or ((select ProductCategory.PRC_IDPATH
                               from Product
                                  join ProdCat as ProductCategory
                                    on ProductCategory.PRC_ID = Product.PRC_ID
                              where Product.PRD_ID = BookingSheetProductAssignmentWithBudget.PRD_ID) like (select BudgetProductCategory.PRC_IDPATH || '%'
                                                                                                   from ProdCat as BudgetProductCategory
                                                                                                  where BudgetProductCategory.PRC_ID = Budget.PRC_ID))  
                       )  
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
             )
                   and BudgetTerritoryAssignment.BTA_TerritoryAmount > 0
            where BookingSheetProductAssignmentWithBudget.BSPG_ID = BookingSheetProductAssignment.BSPG_ID
              and BookingSheetProductAssignmentWithBudget.PRD_ID = BookingSheetProductAssignment.PRD_ID)
                 )
             )",
        new DbIntParameter("salesTeamId", salesTeam.SalesTeamInternalId),
        new DbDateParameter("currentDateTime", CurrentDateTime.Instance.Get()),
        new DbDateParameter("BudgetTerritoryAssignmentCurrentDateTime", CurrentDateTime.Instance.Get()),
        new DbIntParameter("userId", user.UserInternalId),
        new DbIntParameter("customerId", customer.CustomerInternalId));

    }

    /// <summary>
    /// Overrides the base hook that creates an item for an id. It passes the stored group so the
    /// product knows its owner.
    /// </summary>
    protected override SuggestedBookingSheetProduct Load(int suggestedBookingSheetProductInternalId)
    {

      return new SuggestedBookingSheetProduct(_bookingSheetProductGroup, suggestedBookingSheetProductInternalId);

    }

  }

  /// <summary>
  /// Booking sheet product group that adds a lazily built product collection and a read-only rebate
  /// definition collection.
  /// </summary>
  public class SuggestedBookingSheetProductGroup : BookingSheetProductGroup
  {

    /// <summary>
    /// Lazy, so the product collection and its SQL setup are built only when
    /// SuggestedBookingSheetProducts is first read.
    /// </summary>
    private readonly Lazy<SuggestedBookingSheetProductCollection> _suggestedBookingSheetProducts;

    public SuggestedBookingSheetProductGroup(int bookingSheetProductGroupId)
      : base(bookingSheetProductGroupId)
    {

      // The lambda captures this. Nothing runs during construction, so the collection later sees a
      // fully constructed group.
      _suggestedBookingSheetProducts = new Lazy<SuggestedBookingSheetProductCollection>(() => new SuggestedBookingSheetProductCollection(this));

      // Set once here, replacing the base rebate definitions with a read-only collection bound to
      // this group.
      RebateDefinitions = new ReadOnlyRebateDefinitionCollection(this, null);

    }

    /// <summary>
    /// Returns the same collection instance on every read. Conditions added to it, such as the
    /// budget filter, therefore persist for later readers.
    /// </summary>
    public SuggestedBookingSheetProductCollection SuggestedBookingSheetProducts
    {
      get 
      {

        return _suggestedBookingSheetProducts.Value;

      }
    }

    /// <summary>
    /// Getter-only override, assignable only in the constructor, so it cannot be swapped
    /// afterwards.
    /// </summary>
    public override RebateDefinitionCollection RebateDefinitions 
    { 
      get; 
    }

  }

  /// <summary>
  /// Groups of one booking sheet, read from the BookingSheetProductGroup table and keyed by
  /// BSPG_ID.
  /// </summary>
  public class SuggestedBookingSheetProductGroupCollection : BusinessObjectCollection<int, SuggestedBookingSheetProductGroup>
  {

    /// <summary>
    /// Limits groups to the booking sheet passed to the constructor.
    /// </summary>
    private const string SuggestedBookingSheetProductGroupStatement = @"
         and BookingSheetProductGroup.BS_ID = @bookingSheetId";

    /// <summary>
    /// Keeps a group only if at least one of its assignments has a product with a packaging unit
    /// named like the group's BSPG_PackagingUnit. A group whose unit is null never passes this
    /// equality.
    /// </summary>
    private const string OnlyGroupContainsAtLeastOneProductWithGroupUnitStatement = @"
         and exists (select 1
                       from BookingSheetProductAssignment
                            join ProdPackU
                              on ProdPackU.PRD_ID = BookingSheetProductAssignment.PRD_ID 
                             and ProdPackU.PPU_Name = BookingSheetProductGroup.BSPG_PackagingUnit
                      where BookingSheetProductAssignment.BSPG_ID = BookingSheetProductGroup.BSPG_ID)";

    /// <summary>
    /// Keeps a group only if some assignment's product has a unit matching that assignment's own
    /// unit, or any unit when the assignment names none. This test and the group-unit test are
    /// separate exists checks, so different assignments may meet them.
    /// </summary>
    private const string OnlyGroupContainsAtLeastOneProductStatement = @"
         and exists (select 1
                     from BookingSheetProductAssignment
                           join ProdPackU
                             on ProdPackU.PRD_ID = BookingSheetProductAssignment.PRD_ID                             
                     where BookingSheetProductAssignment.BSPG_ID = BookingSheetProductGroup.BSPG_ID
                       and (   BookingSheetProductAssignment.BSPA_PackagingUnit = ProdPackU.PPU_Name
                            or BookingSheetProductAssignment.BSPA_PackagingUnit is null))";

    /// <summary>
    /// Combines the booking sheet, group-unit and assignment-unit fragments, binding the booking
    /// sheet's internal id.
    /// </summary>
    internal SuggestedBookingSheetProductGroupCollection(BookingSheetDefinition bookingSheetDefinition)
      : base("BSPG_ID",
             "BookingSheetProductGroup",
             SuggestedBookingSheetProductGroupStatement + OnlyGroupContainsAtLeastOneProductWithGroupUnitStatement + OnlyGroupContainsAtLeastOneProductStatement, 
             new DbIntParameter("bookingSheetId", bookingSheetDefinition.BookingSheetDefinitionInternalId))
    {

      // Orders groups by the smallest BSPA_SeqNo among their assignments, so a group is placed by
      // its earliest-sequenced product.
      SetItemsOrder(new SortingDescription("(select min(BSPA_SeqNo) from BookingSheetProductAssignment where BSPG_ID = BookingSheetProductGroup.BSPG_ID)", SortingDirection.Ascending));

    }

    /// <summary>
    /// Looks a group up by its BSPG_ID.
    /// </summary>
    public SuggestedBookingSheetProductGroup GetSuggestedProductGroup(int suggestedBookingSheetProductGroupId)
    {

      return GetObjectByInternalId(suggestedBookingSheetProductGroupId);

    }

    /// <summary>
    /// Returns the group at a zero-based position in the min-sequence ordering.
    /// </summary>
    public SuggestedBookingSheetProductGroup GetSuggestedProductGroupAtIndex(int index)
    {

      return GetObjectAtIndex(index);

    }

    /// <summary>
    /// Keeps a group when any of its assignments has no budget, or when any of its assignments has
    /// a budget that meets the same sales team, date, product group, category, user-territory and
    /// customer-territory rules used by the product collection's SetOnlyProductsWithCorrectBudget.
    /// A group can pass through one assignment even if others fail.
    /// </summary>
    internal void SetOnlyProductsWithCorrectBudget(Customer customer, User user, SalesTeam salesTeam)
    {

      // The budget query is correlated on BookingSheetProductGroup.BSPG_ID instead of a product.
      // The parameters are bound under the same names as in the product collection, and both date
      // parameters are each read from CurrentDateTime.Instance.Get().
      AddDefaultCondition(
        @"
         and (   (exists (
            select 1
              from BookingSheetProductAssignment
             where BookingSheetProductAssignment.BSPG_ID = BookingSheetProductGroup.BSPG_ID
               and BookingSheetProductAssignment.BUD_ID is null)
                 )
              or (exists (
            select 1
              from BookingSheetProductAssignment
                  join Budget
                    on Budget.BUD_ID = BookingSheetProductAssignment.BUD_ID
                   and Budget.ST_ID = @salesTeamId
                   and (Budget.BUD_ValidFrom is NULL OR date(Budget.BUD_ValidFrom) <= date(@currentDateTime)) AND (Budget.BUD_ValidTill is NULL OR date(Budget.BUD_ValidTill) >= date(@currentDateTime))
                   and (   (Budget.GRP_IDPrd is null)   
                        or (Budget.GRP_IDPrd in (select ProdGroup.GRP_ID 
                                                   from ProdGroup 
                                                   join GroupDefinition 
                                                     on GroupDefinition.GRP_ID = ProdGroup.GRP_ID 
                                                  where ProdGroup.PRD_ID = BookingSheetProductAssignment.PRD_ID
                                                    and Coalesce(date(GroupDefinition.GRP_From), date(@currentDateTime)) <= date(@currentDateTime) 
                                                    and Coalesce(date(GroupDefinition.GRP_Till), date(@currentDateTime)) >= date(@currentDateTime)))
                       )

                   and (   (Budget.PRC_ID is null)   
                        or ((select ProductCategory.PRC_IDPATH
                               from Product
                                  join ProdCat as ProductCategory
                                    on ProductCategory.PRC_ID = Product.PRC_ID
                              where Product.PRD_ID = BookingSheetProductAssignment.PRD_ID) like (select BudgetProductCategory.PRC_IDPATH || '%'
                                                                                                   from ProdCat as BudgetProductCategory
                                                                                                  where BudgetProductCategory.PRC_ID = Budget.PRC_ID))  
                       )  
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
             )
                   and BudgetTerritoryAssignment.BTA_TerritoryAmount > 0
            where BookingSheetProductAssignment.BSPG_ID = BookingSheetProductGroup.BSPG_ID)
                 )
             )",
        new DbIntParameter("salesTeamId", salesTeam.SalesTeamInternalId),
        new DbDateParameter("currentDateTime", CurrentDateTime.Instance.Get()),
        new DbDateParameter("BudgetTerritoryAssignmentCurrentDateTime", CurrentDateTime.Instance.Get()),
        new DbIntParameter("userId", user.UserInternalId),
        new DbIntParameter("customerId", customer.CustomerInternalId));

    }

    /// <summary>
    /// Creates a group by id only. Its product collection is not built until first accessed.
    /// </summary>
    protected override SuggestedBookingSheetProductGroup Load(int suggestedBookingSheetProductGroupId)
    {

      return new SuggestedBookingSheetProductGroup(suggestedBookingSheetProductGroupId);

    }

  }

}
