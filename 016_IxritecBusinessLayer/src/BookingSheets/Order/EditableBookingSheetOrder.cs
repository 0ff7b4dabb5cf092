/*
 * Serves as the abstract base for booking sheet orders that can be edited; subclasses supply Edit,
 * and IsEdit always reports true. A validation repository and a pricing repository bound to this
 * order are each created on first access and reused after that.
 * SomeProductsWithWrongBudgetRemovedInternal runs one SQL check on its first read and caches the
 * result. The check finds whether any budgeted product assignment in this definition's product
 * groups has no budget territory assignment usable by this order's sales team, user and customer
 * on the current date. Configuration validation and switching are forwarded to the definition's
 * configuration repository.
 */
using System;
using System.Linq;
using Ixritec.BusinessLayer.Activities;
using Ixritec.BusinessLayer.BookingSheets.Definition;
using Ixritec.BusinessLayer.BookingSheets.Order.Repository;
using Ixritec.BusinessLayer.Customers;
using Ixritec.BusinessLayer.Infrastructure;
using Ixritec.BusinessLayer.Infrastructure.Database.DbWrappers;
using Ixritec.BusinessLayer.Users;

namespace Ixritec.BusinessLayer.BookingSheets.Order
{
   public abstract class EditableBookingSheetOrder : BookingSheetOrder
   {
      /// <summary>
      /// Anti-join: every budget and territory condition sits in the ON clauses of the two left
      /// joins, so a failed condition yields nulls instead of dropping the row, and the final
      /// BUD_ID is null test keeps the budgeted assignments with no usable territory assignment.
      /// For example, a budget whose valid-till date was yesterday fails the Budget join, so the
      /// territory join also finds nothing and the assignment is returned. Matching a territory
      /// path with LIKE parent path || '%' selects the territory itself and every territory whose
      /// path it prefixes. A customer without CusTerr rows passes the customer territory test.
      /// </summary>
      private const string ProductsWithWrongBudgetStatement =
         @"
         select 1
            from BookingSheetProductGroup
                  join BookingSheetProductAssignment
                    on BookingSheetProductAssignment.BSPG_ID = BookingSheetProductGroup.BSPG_ID
                   and BookingSheetProductAssignment.BUD_ID is not null
                  left outer join Budget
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
                  left outer join BudgetTerritoryAssignment 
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
          where BookingSheetProductGroup.BS_ID = @bookingSheetDefinitionId
            and BudgetTerritoryAssignment.BUD_ID is null";

      /// <summary>
      /// Each repository is built on the first read of its property and reused after that; the
      /// pricing repository receives this order.
      /// </summary>
      private readonly Lazy<BookingSheetPricingRepository> _bookingSheetPricingRepository;
      private readonly Lazy<ValidationRepository> _validationRepository;

      /// <summary>
      /// Null until the budget query first runs; after that, the cached answer is returned even if
      /// budgets or territories change later.
      /// </summary>
      private bool? _someProductsWithBudgetRemoved;

      /// <summary>
      /// Each concrete editable order supplies its own edit step for the given customer activity.
      /// </summary>
      public abstract void Edit(CustomerActivity activity);

      internal EditableBookingSheetOrder(BookingSheetDefinition definition, Customer customer, User user, bool isFromPayment)
         : base(definition, customer, user, isFromPayment)
      {
         _validationRepository = new Lazy<ValidationRepository>(() => new ValidationRepository());
         _bookingSheetPricingRepository = new Lazy<BookingSheetPricingRepository>(() => new BookingSheetPricingRepository(this));
      }

      internal EditableBookingSheetOrder(int bookingSheetOrderInternalId, User user, bool isFromPayment)
         : base(bookingSheetOrderInternalId, user, isFromPayment)
      {
         _validationRepository = new Lazy<ValidationRepository>(() => new ValidationRepository());
         _bookingSheetPricingRepository = new Lazy<BookingSheetPricingRepository>(() => new BookingSheetPricingRepository(this));
      }

      internal bool SomeProductsWithWrongBudgetRemovedInternal
      {
         get
         {
            if (!_someProductsWithBudgetRemoved.HasValue)
            {
               // The currentDateTime and BudgetTerritoryAssignmentCurrentDateTime parameters are
               // both taken from CurrentDateTime.Instance, and the query compares them by date
               // only.
               using (DbDataReader dbDataReader = DatabaseContext.Current.Database.ExecuteQuery(ProductsWithWrongBudgetStatement,
                                                                                                 false,
                                                                                                 new DbIntParameter("salesTeamId", BookingSheetDefinition.SalesTeam.SalesTeamInternalId),
                                                                                                 new DbDateParameter("currentDateTime", CurrentDateTime.Instance.Get()),
                                                                                                 new DbDateParameter("BudgetTerritoryAssignmentCurrentDateTime", CurrentDateTime.Instance.Get()),
                                                                                                 new DbIntParameter("userId", User.UserInternalId),
                                                                                                 new DbIntParameter("customerId", Customer.CustomerInternalId),
                                                                                                 new DbIntParameter("bookingSheetDefinitionId", BookingSheetInternalId)))
               {
                  // Only the presence of a row matters: the query returns at least one row exactly
                  // when some budgeted assignment has no usable territory assignment, so the count
                  // of rows is never used.
                  _someProductsWithBudgetRemoved = dbDataReader.Any();
               }
            }

            return _someProductsWithBudgetRemoved.Value;
         }
      }

      public override bool IsEdit
      {
         get
         {
            return true;
         }
      }

      internal ValidationRepository ValidationRepository
      {
         get
         {
            return _validationRepository.Value;
         }
      }

      internal BookingSheetPricingRepository BookingSheetPricingRepository
      {
         get
         {
            return _bookingSheetPricingRepository.Value;
         }
      }

      /// <summary>
      /// Returns whatever configuration error the definition's configuration repository reports for
      /// the configuration in use.
      /// </summary>
      public BookingSheetConfigurationError ValidateConfigurationAndCustomization()
      {
         return BookingSheetDefinition.BookingSheetConfigurationRepository.CheckConfigurationValidation();
      }

      /// <summary>
      /// Makes the definition use its default configuration in place of the current one.
      /// </summary>
      public void SwitchActualConfigurationToDefaultConfiguration()
      {
         BookingSheetDefinition.BookingSheetConfigurationRepository.SwitchUsedConfigurationToDefaultConfiguration();
      }
   }
}
