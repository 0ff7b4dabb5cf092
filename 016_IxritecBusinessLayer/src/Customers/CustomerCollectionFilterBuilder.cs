/*
 * Builds the SQL conditions that narrow a customer query, one condition per call, by handing each
 * to the inherited AddFilter as a Filter made of SQL text plus its bound parameters. The SQL
 * templates are constants. Before a template is wrapped, some are filled in with literal text by
 * Replace on %@...% macros: ID lists, comparison operators or whole sub-clauses. Others get {0}
 * set by string.Format so that their parameter names are unique per definition. Every fragment
 * starts with AND (or lower-case and), so it must follow an existing condition. The SQL relies on
 * SQLite date functions with 'localtime' and on || string joining.
 * FilterCustomersNotVisitedBewteen reads back the Filters already added so that it can widen an
 * earlier matching filter instead of adding a second one.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Ixritec.BusinessLayer.Campaigns;
using Ixritec.BusinessLayer.Codelists;
using Ixritec.BusinessLayer.Contracts;
using Ixritec.BusinessLayer.GeneralInfo;
using Ixritec.BusinessLayer.GeneralInfo.GenInfoDefinitions;
using Ixritec.BusinessLayer.Infrastructure;
using Ixritec.BusinessLayer.Infrastructure.Database.AdditionalObjects.Tables;
using Ixritec.BusinessLayer.Infrastructure.Database.DbWrappers;
using Ixritec.BusinessLayer.SalesTeams;
using Ixritec.BusinessLayer.StoreRatings;
using Ixritec.BusinessLayer.Territories;
using Ixritec.BusinessLayer.Users;

namespace Ixritec.BusinessLayer.Customers
{
   /// <summary>
   /// Each public method here adds at most one filter, and some add none when their input is empty
   /// or incomplete. The exception is FilterCustomersNotVisitedBewteen, which may change the
   /// parameters of an existing filter in place.
   /// </summary>
   public class CustomerCollectionFilterBuilder : BusinessObjectCollectionFilterBuilder
   {
      private const string OnlyGenInfoEqualAnswerStatement = " AND Customer.CUS_ID IN (select cast(GI_Ref as int) from GenInfo where GIT_ID = @genInfoInternalId{0} and GI_Info = @answer{0})";
      /// <summary>
      /// GI_Info is cast to numeric(14,4) before the comparison, so the match is by number and not
      /// by text. A stored "5.50" therefore equals the decimal answer 5.5.
      /// </summary>
      private const string OnlNumericyGenInfoEqualAnswerStatement = " AND Customer.CUS_ID IN (select cast(GI_Ref as int) from GenInfo where GIT_ID = @genInfoInternalId{0} and cast(GI_Info as numeric(14,4)) = @answer{0})";
      /// <summary>
      /// Dots in the stored text are replaced by dashes so that date() can read it, and the answer
      /// is taken through date(...,'localtime'). Only the date parts are compared, so the time of
      /// day in either value plays no part.
      /// </summary>
      private const string OnlyDateGenInfoEqualAnswerStatement = " AND Customer.CUS_ID IN (select cast(GI_Ref as int) from GenInfo where GIT_ID = @genInfoInternalId{0} and date(replace(GI_Info, '.', '-')) = date(@answer{0},'localtime'))";
      /// <summary>
      /// Same numeric cast as the equality form, with an inclusive upper bound: a stored value
      /// equal to the answer still matches.
      /// </summary>
      private const string OnlyNumericGenInfoLowerOrEqualAnswerStatement = " AND Customer.CUS_ID IN (select cast(GI_Ref as int) from GenInfo where GIT_ID = @genInfoInternalId{0} and cast(GI_Info as numeric(14,4)) <= @answer{0})";
      /// <summary>
      /// Same dot-to-dash date conversion as the equality form, with an inclusive upper bound on
      /// the date part.
      /// </summary>
      private const string OnlyDateGenInfoLowerOrEqualAnswerStatement = " AND Customer.CUS_ID IN (select cast(GI_Ref as int) from GenInfo where GIT_ID = @genInfoInternalId{0} and date(replace(GI_Info, '.', '-')) <= date(@answer{0},'localtime'))";
      /// <summary>
      /// Inclusive lower bound on the numeric value.
      /// </summary>
      private const string OnlyNumericGenInfoGreaterOrEqualAnswerStatement = " AND Customer.CUS_ID IN (select cast(GI_Ref as int) from GenInfo where GIT_ID = @genInfoInternalId{0} and cast(GI_Info as numeric(14,4)) >= @answer{0})";
      /// <summary>
      /// Inclusive lower bound on the date part.
      /// </summary>
      private const string OnlyDateGenInfoGreaterOrEqualAnswerStatement = " AND Customer.CUS_ID IN (select cast(GI_Ref as int) from GenInfo where GIT_ID = @genInfoInternalId{0} and date(replace(GI_Info, '.', '-')) >= date(@answer{0},'localtime'))";
      /// <summary>
      /// The answer is wrapped in % on both sides inside SQL, so this is a contains match. The
      /// answer "abc" matches any stored text that holds "abc" anywhere.
      /// </summary>
      private const string OnlyGenInfoLieAnswerStatement = " AND Customer.CUS_ID IN (select cast(GI_Ref as int) from GenInfo where GIT_ID = @genInfoInternalId{0} and GI_Info LIKE '%' || @answer{0} || '%')";
      /// <summary>
      /// No wildcards are added here, so the bound answer is the whole LIKE pattern.
      /// FilterCustomersWithGenInfoSetTo builds that pattern from the chosen options.
      /// </summary>
      private const string OnlyGenInfoLieManyFromManyAnswerStatement = " AND Customer.CUS_ID IN (select cast(GI_Ref as int) from GenInfo where GIT_ID = @genInfoInternalId{0} and GI_Info LIKE @answer{0})";
      /// <summary>
      /// Replaced by literal text, not by a parameter, so the value list becomes part of the SQL
      /// string itself.
      /// </summary>
      private const string MacroGenInfoValues = "%@genInfoValues%";
      /// <summary>
      /// Only the definition ID is bound here. The allowed values come through MacroGenInfoValues
      /// as an IN list.
      /// </summary>
      private const string OnlyGenInfoLieOneFromManyAnswerInOperatorStatement = " AND Customer.CUS_ID IN (select cast(GI_Ref as int) from GenInfo where GIT_ID = @genInfoInternalId{0} and GI_Info IN (%@genInfoValues%) )";

      private const string OnlyLastVisitWithinStatement = @" 
         AND exists (select datetime(CUE_LastVisit,'localtime') 
                       from CustomerExt 
                      where CustomerExt.CUS_ID = customer.cus_id 
                        and USR_ID = @lastVisitUsrId 
                        and (@lastVisitFrom is null or datetime(CUE_LastVisit,'localtime') >= datetime(@lastVisitFrom,'localtime')) 
                        and (@lastVisitTill is null or datetime(CUE_LastVisit,'localtime') <= datetime(@lastVisitTill,'localtime')))";

      /// <summary>
      /// Works like the last-visit test but with NOT EXISTS. A customer with no CustomerExt row for
      /// that user is therefore kept too. Its parameter names differ from the last-visit ones, so
      /// both filters can be in one query.
      /// </summary>
      private const string OnlyNotVisitedStatement = @" 
         AND not exists (select datetime(CUE_LastVisit,'localtime') 
                           from CustomerExt 
                          where CustomerExt.CUS_ID = customer.cus_id 
                            and USR_ID = @notVisitUsrId 
                            and (@notVisitFrom is null or datetime(CUE_LastVisit,'localtime') >= datetime(@notVisitFrom,'localtime')) 
                            and (@notVisitTill is null or datetime(CUE_LastVisit,'localtime') <= datetime(@notVisitTill,'localtime')))";

      /// <summary>
      /// The wholesaler and wholesaler-hiding statements require opposite CUS_Distrib values.
      /// Adding both to one builder matches no customer.
      /// </summary>
      private const string OnlyWholesalerStatement = @"
         and Customer.CUS_Distrib = 1";

      private const string WholesalerHidingStatement = @"
         and Customer.CUS_Distrib = 0";

      /// <summary>
      /// The bit test (flags &amp; f) = f requires every bit of f to be set. It passes if at least
      /// one sales-team row of the customer has them. For example, f = 4 and flags = 6 gives 6
      /// &amp; 4 = 4, which is a match.
      /// </summary>
      private const string CustomersWithProspectStatement = @" 
      and Exists (select 1 
                     from CustomerST 
                     where CustomerST.CUS_ID = Customer.CUS_ID
                       and ((CustomerST.CST_FLAGS & @flagProspectBlock) = @flagProspectBlock))";

      /// <summary>
      /// Passes if any one CustomerST row lacks the flag. A customer with one prospect row and one
      /// non-prospect row therefore passes both this filter and the prospect filter.
      /// </summary>
      private const string CustomersWithoutProspectStatement = @" 
      and Exists (select 1 
                     from CustomerST 
                     where CustomerST.CUS_ID = Customer.CUS_ID
                       and ((CustomerST.CST_FLAGS & @flagProspectBlock) = 0))";

      private const string CustomersDirectStatement = @" 
      and Exists (select 1 
                     from CustomerST 
                     where CustomerST.CUS_ID = Customer.CUS_ID
                       and ((CustomerST.CST_FLAGS & @flagDirectBlock) = 0))";

      private const string CustomersIndirectStatement = @" 
      and Exists (select 1 
                     from CustomerST 
                     where CustomerST.CUS_ID = Customer.CUS_ID
                       and ((CustomerST.CST_FLAGS & @flagIndirectBlock) = @flagIndirectBlock))";

      /// <summary>
      /// The activity and credit tests read Customer.CUS_FLAGS on the customer row itself, not the
      /// per-sales-team CustomerST flags, so one value decides for the whole customer.
      /// </summary>
      private const string CustomerWithActivityBlockStatement = @"
      and (Customer.CUS_FLAGS & @flagActivityBlock) = @flagActivityBlock";

      private const string CustomerWithoutActivityBlockStatement = @"
      and (Customer.CUS_FLAGS & @flagActivityBlock) = 0";

      private const string CustomerWithCreditBlockStatement = @"
      and (Customer.CUS_FLAGS & @flagCreditBlock) = @flagCreditBlock";

      private const string CustomerWithoutCreditBlockStatement = @"
      and (Customer.CUS_FLAGS & @flagCreditBlock) = 0";

      /// <summary>
      /// These macros are filled with literal SQL by FilterCustomersWithContacts. The first gets a
      /// comparison operator, and the next two get whole optional clauses that may be empty.
      /// </summary>
      private const string MacroContractDateOperator = "%@contractDateOperator%";
      private const string MacroContractStatusesWhereClause = "%@contractStatusesOperator%";
      private const string MacroContractTypeIdsWhereClause = "%@contractTypeIdsOperator%";
      /// <summary>
      /// These inner macros are filled with comma-joined values before their clause is spliced into
      /// the contract statement.
      /// </summary>
      private const string MacroContractStatuses = "%@statuses%";
      private const string MacroContractTypeIds = "%@typeIds%";
      /// <summary>
      /// Statuses are spliced in already quoted, so they are compared as text. Type IDs are spliced
      /// in bare, as numbers.
      /// </summary>
      private const string CustomerContractStatusesWhereStatement = "AND (Contract.CNT_Status in (%@statuses%))";
      private const string CustomerContractTypeIdsWhereStatement = "AND (Contract.CT_ID in (%@typeIds%))";
      private const string OnlyCustomersWithContractsDate = @" and EXISTS (select 1 
                                                                           from Contract as Contract
                                                                           where     (    Contract.CNT_ID in (select ContractMainCustomer.CNT_ID 
                                                                                                              from Contract as ContractMainCustomer 
                                                                                                              where ContractMainCustomer.CNT_MainCustomer = Customer.CUS_ID)
                                                                                       OR Contract.CNT_ID in (select ContractCustomer.CNT_ID 
                                                                                                              from ContractCustomer
                                                                                                              where ContractCustomer.CUS_ID = Customer.CUS_ID)
                                                                                      )
                                                                                  AND (@till is NULL OR (Contract.CNT_ValidTill is not NULL AND Contract.CNT_ValidTill %@contractDateOperator% @till))
                                                                                  %@contractStatusesOperator%%@contractTypeIdsOperator%)";


      private const string OnlyGlobalWholesalerStatement = @"
         and Customer.CUS_Distrib = 1 
         and Customer.CUS_DefaultDistributor = 1
         and Customer.CUS_IntType = @globalCustomerIntType";

      /// <summary>
      /// The Coalesce calls turn a missing CTR_From or CTR_Till into the current date, so an
      /// open-ended assignment counts as active. The territory must also be one of the user's
      /// primary territories in UserPrimaryTerritoriesView.
      /// </summary>
      private const string OnlyCustomerFromMyPrimaryTerritoryStatement = @"
      and Customer.CUS_ID in (select CusTerr.CUS_ID 
                                from CusTerr 
                               where     Coalesce(date(CusTerr.CTR_From), date(@currentDateTime)) <= date(@currentDateTime) 
                                     and Coalesce(date(CusTerr.CTR_Till), date(@currentDateTime)) >= date(@currentDateTime) 
                                     and CusTerr.TER_ID in (select UserPrimaryTerritoriesView.TER_ID
                                                          from UserPrimaryTerritoriesView
                                                         where UserPrimaryTerritoriesView.USR_ID = @usr_id 
                                                       )
                             )";

      private const string OnlyCustomerFromMySecondaryTerritoryStatement = @"
      and Customer.CUS_ID in (select CusTerr.CUS_ID 
                                from CusTerr 
                               where     Coalesce(date(CusTerr.CTR_From), date(@currentDateTime)) <= date(@currentDateTime) 
                                     and Coalesce(date(CusTerr.CTR_Till), date(@currentDateTime)) >= date(@currentDateTime) 
                                     and CusTerr.TER_ID in (select TerritoryUserSecondary.TER_ID
                                                          from TerritoryUserSecondary
                                                         where TerritoryUserSecondary.USR_ID = @usr_id 
                                                           and Coalesce(date(TerritoryUserSecondary.TUS_From), date(@currentDateTime)) <= date(@currentDateTime) 
                                                           and Coalesce(date(TerritoryUserSecondary.TUS_Till), date(@currentDateTime)) >= date(@currentDateTime)
                                                       )
                             )";


      private const string OnlyCustomerFromMyTerritoryAndSubTerritoryStatement = @"
      and Customer.CUS_ID in (select CusTerr.CUS_ID 
                                from UserPrimaryTerritoriesView as Parent 
                                     join Territory as Child 
                                       on Child.TER_IDPATH like Parent.TER_IDPATH || '%' 
                                     join CusTerr 
                                       on CusTerr.TER_ID = Child.TER_ID
                                       and Coalesce(date(CusTerr.CTR_From), date(@dateTime)) <= date(@dateTime) 
                                       and Coalesce(date(CusTerr.CTR_Till), date(@dateTime)) >= date(@dateTime)
                               where Parent.TER_ID in (select UserPrimaryTerritoriesView.TER_ID
                                                         from UserPrimaryTerritoriesView
                                                        where UserPrimaryTerritoriesView.USR_ID = @user_id 
                                                      )%@territoriesFromSecondaryUser%)";
      private const string OnlyTerritoriesFromSecondaryUser = @"or Parent.TER_ID in (select TerritoryUserSecondary.TER_ID  
                                                                                       from TerritoryUserSecondary 
                                                                                      where TerritoryUserSecondary.USR_ID = @user_id
                                                                                        and Coalesce(date(TerritoryUserSecondary.TUS_From), date(@dateTime)) <= date(@dateTime) 
                                                                                        and Coalesce(date(TerritoryUserSecondary.TUS_Till), date(@dateTime)) >= date(@dateTime)
                                                                                    )";
      /// <summary>
      /// Replaced by OnlyTerritoriesFromSecondaryUser or by an empty string, which leaves only the
      /// primary-territory test.
      /// </summary>
      private const string MacroTerritoriesFromSecondaryUser = "%@territoriesFromSecondaryUser%";


        private const string OnlyCustomerFromTerritoryAndItsSubTerritoriesStatement = @"
      and Customer.CUS_ID in (select CusTerr.CUS_ID 
                                from Territory
                                     join Territory as SubTerritory 
                                       on SubTerritory.TER_IDPath like Territory.TER_IDPath || '%'
                                     join CusTerr 
                                       on CusTerr.TER_ID = SubTerritory.TER_ID   
                                       and Coalesce(date(CusTerr.CTR_From), date(@currentDateTime)) <= date(@currentDateTime) 
                                       and Coalesce(date(CusTerr.CTR_Till), date(@currentDateTime)) >= date(@currentDateTime)
                               where Territory.TER_ID = @terid)";

      /// <summary>
      /// Replaced in ReplaceCodelistItemsIds with the comma-joined item IDs as literal text.
      /// </summary>
      private const string MacroCodelistItemInternalIds = "%@codelistItemInternalIds%";

      /// <summary>
      /// Each of the twelve CUS_CLn statements tests one codelist column on the customer row
      /// against the spliced ID list. With an empty item list the macro becomes empty and the text
      /// reads "in ()".
      /// </summary>
      private const string OnlyCustomerFromCodelist1Statement = @"
      and Customer.CUS_CL1 in (%@codelistItemInternalIds%)";

      private const string OnlyCustomerFromCodelist2Statement = @"
      and Customer.CUS_CL2 in (%@codelistItemInternalIds%)";

      private const string OnlyCustomerFromCodelist3Statement = @"
      and Customer.CUS_CL3 in (%@codelistItemInternalIds%)";

      private const string OnlyCustomerFromCodelist4Statement = @"
      and Customer.CUS_CL4 in (%@codelistItemInternalIds%)";

      private const string OnlyCustomerFromCodelist5Statement = @"
      and Customer.CUS_CL5 in (%@codelistItemInternalIds%)";

      private const string OnlyCustomerFromCodelist6Statement = @"
      and Customer.CUS_CL6 in (%@codelistItemInternalIds%)";

      private const string OnlyCustomerFromCodelist7Statement = @"
      and Customer.CUS_CL7 in (%@codelistItemInternalIds%)";

      private const string OnlyCustomerFromCodelist8Statement = @"
      and Customer.CUS_CL8 in (%@codelistItemInternalIds%)";

      private const string OnlyCustomerFromCodelist9Statement = @"
      and Customer.CUS_CL9 in (%@codelistItemInternalIds%)";

      private const string OnlyCustomerFromCodelist10Statement = @"
      and Customer.CUS_CL10 in (%@codelistItemInternalIds%)";

      private const string OnlyCustomerFromCodelist11Statement = @"
      and Customer.CUS_CL11 in (%@codelistItemInternalIds%)";

      private const string OnlyCustomerFromCodelist12Statement = @"
      and Customer.CUS_CL12 in (%@codelistItemInternalIds%)";

      /// <summary>
      /// {0} receives the OR chain of ST_ID comparisons built in FilterCustomersForSalesTeams. The
      /// parentheses keep the chain from binding loosely with the CUS_ID join.
      /// </summary>
      private const string OnlyCustomersForSalesTeamsStatement = @"
         and Exists (select 1 
                     from CustomerST 
                     where CustomerST.CUS_ID = Customer.CUS_ID
                       and ({0}))";

      /// <summary>
      /// Passes when at least one sales-team row has every order-block bit set. It does not require
      /// all rows of the customer to be blocked.
      /// </summary>
      private const string CustomersWithOrderBlockAllStStatement = @" 
      and Exists (select 1 
                     from CustomerST 
                     where CustomerST.CUS_ID = Customer.CUS_ID
                       and ((CustomerST.CST_FLAGS & @flagOrderBlock) = @flagOrderBlock))";

      /// <summary>
      /// Passes when at least one sales-team row has the order-block bits clear. A customer blocked
      /// in one team and not in another passes both order-block filters.
      /// </summary>
      private const string CustomersWithoutOrderBlockAllStStatement = @" 
      and Exists (select 1 
                     from CustomerST 
                     where CustomerST.CUS_ID = Customer.CUS_ID
                       and ((CustomerST.CST_FLAGS & @flagOrderBlock) = 0))";

      /// <summary>
      /// The twelve CST_CLn statements test the per-sales-team codelist column. A customer passes
      /// if any one of its CustomerST rows holds a listed ID, whichever team that row belongs to.
      /// </summary>
      private const string OnlyCustomerFromSTCodelist1AllStStatement = @"
      and Exists (select 1 
                     from CustomerST 
                     where CustomerST.CUS_ID = Customer.CUS_ID
                       and CST_CL1 in (%@codelistItemInternalIds%))";

      private const string OnlyCustomerFromSTCodelist2AllStStatement = @"
         and Exists (select 1 
                     from CustomerST 
                     where CustomerST.CUS_ID = Customer.CUS_ID
                       and CST_CL2 in (%@codelistItemInternalIds%))";

      private const string OnlyCustomerFromSTCodelist3AllStStatement = @"
          and Exists (select 1 
                     from CustomerST 
                     where CustomerST.CUS_ID = Customer.CUS_ID
                       and CST_CL3 in (%@codelistItemInternalIds%))";

      private const string OnlyCustomerFromSTCodelist4AllStStatement = @"
          and Exists (select 1 
                     from CustomerST 
                     where CustomerST.CUS_ID = Customer.CUS_ID
                       and CST_CL4 in (%@codelistItemInternalIds%))";

      private const string OnlyCustomerFromSTCodelist5AllStStatement = @"
          and Exists (select 1 
                     from CustomerST 
                     where CustomerST.CUS_ID = Customer.CUS_ID
                       and CST_CL5 in (%@codelistItemInternalIds%))";

      private const string OnlyCustomerFromSTCodelist6AllStStatement = @"
         and Exists (select 1 
                     from CustomerST 
                     where CustomerST.CUS_ID = Customer.CUS_ID
                       and CST_CL6 in (%@codelistItemInternalIds%))";

      private const string OnlyCustomerFromSTCodelist7AllStStatement = @"
         and Exists (select 1 
                     from CustomerST 
                     where CustomerST.CUS_ID = Customer.CUS_ID
                       and CST_CL7 in (%@codelistItemInternalIds%))";

      private const string OnlyCustomerFromSTCodelist8AllStStatement = @"
         and Exists (select 1 
                     from CustomerST 
                     where CustomerST.CUS_ID = Customer.CUS_ID
                       and CST_CL8 in (%@codelistItemInternalIds%))";

      private const string OnlyCustomerFromSTCodelist9AllStStatement = @"
         and Exists (select 1 
                     from CustomerST 
                     where CustomerST.CUS_ID = Customer.CUS_ID
                       and CST_CL9  in (%@codelistItemInternalIds%))";

      private const string OnlyCustomerFromSTCodelist10AllStStatement = @"
         and Exists (select 1 
                     from CustomerST 
                     where CustomerST.CUS_ID = Customer.CUS_ID
                       and CST_CL10 in (%@codelistItemInternalIds%))";

      private const string OnlyCustomerFromSTCodelist11AllStStatement = @"
         and Exists (select 1 
                     from CustomerST 
                     where CustomerST.CUS_ID = Customer.CUS_ID
                       and CST_CL11 in (%@codelistItemInternalIds%))";

      private const string OnlyCustomerFromSTCodelist12AllStStatement = @"
         and Exists (select 1 
                     from CustomerST 
                     where CustomerST.CUS_ID = Customer.CUS_ID
                       and CST_CL12 in (%@codelistItemInternalIds%))";

      /// <summary>
      /// If the parent customer has no distributor links whose distributor also has a CustomerST
      /// row in the same sales team, the first branch is true and every distributor passes.
      /// Otherwise only the linked distributors pass. In both cases the customer must itself be a
      /// distributor.
      /// </summary>
      private const string WholeSalerPartnersForCustomerOnlyStatement = @"
                 and (not exists(select CustomerDistributor.CD_Distributor
                                  from CustomerDistributor
                                       join CustomerST as CustomerDistributorST
                                         on CustomerDistributorST.CUS_ID = CustomerDistributor.CD_Distributor
                                        and CustomerDistributorST.ST_ID = CustomerDistributor.ST_ID
                                  where CustomerDistributor.CUS_ID = @parentCustomerId
                                  )
                    or Customer.CUS_ID in (select CustomerDistributor.CD_Distributor
                                             from CustomerDistributor
                                                  join CustomerST as CustomerDistributorST
                                                    on CustomerDistributorST.CUS_ID = CustomerDistributor.CD_Distributor
                                                   and CustomerDistributorST.ST_ID = CustomerDistributor.ST_ID
                                             where CustomerDistributor.CUS_ID = @parentCustomerId
                                              )
                     )                      
                  and Customer.CUS_Distrib = 1 ";

      /// <summary>
      /// Replaced by the comma-joined campaign internal IDs as literal text. The macro appears
      /// three times in CustomersFromCampaigns, and Replace fills all of them.
      /// </summary>
      private const string MacroCampaignIds = "%@campaignIds%";

      private const string CustomersFromCampaigns = @"
                 and (   (exists (select 1 
                                  from markact
                                   join CusGroup 
                                     on CusGroup.Grp_ID = markact.GRP_IDCus  
                                    and CusGroup.CUS_ID = customer.CUS_ID
                                 where ma_id in (%@campaignIds%)
                                   and Ter_Id is null
                                   and GRP_IDCus is not null))
                      or (exists (select 1 
                                 from markact
                                     join Territory
                                       on Territory.TER_ID = markact.TER_ID
                                     join Territory as SubTerritory 
                                       on SubTerritory.TER_IDPath like Territory.TER_IDPath || '%'
                                     join CusTerr 
                                       on CusTerr.TER_ID = SubTerritory.TER_ID  
                                       and CusTerr.CUS_ID = customer.CUS_ID
                                       and Coalesce(date(CusTerr.CTR_From), date(@territoryCurrentDateTime)) <= date(@territoryCurrentDateTime) 
                                       and Coalesce(date(CusTerr.CTR_Till), date(@territoryCurrentDateTime)) >= date(@territoryCurrentDateTime)
                               where ma_id in (%@campaignIds%)
                                   and markact.Ter_Id is not null
                                   and (   GRP_IDCus is null
                                        or exists (select 1 
                                                   from CusGroup 
                                                   where CusGroup.Grp_ID = markact.GRP_IDCus  
                                                     and CusGroup.CUS_ID = customer.CUS_ID) 
                                       )
                                   and MA_AssignedToSubterritories = 1))
                      or (exists (select 1
                                  from markact
                                  join CusTerr
                                    on CusTerr.TER_ID = markact.TER_ID
                                   and CusTerr.CUS_ID = customer.CUS_ID
                                   and Coalesce(date(CusTerr.CTR_From), date(@territoryCurrentDateTime)) <= date(@territoryCurrentDateTime) 
                                   and Coalesce(date(CusTerr.CTR_Till), date(@territoryCurrentDateTime)) >= date(@territoryCurrentDateTime)
                               where ma_id in (%@campaignIds%)
                                   and markact.Ter_Id is not null
                                    and (   GRP_IDCus is null
                                        or exists (select 1 
                                                   from CusGroup 
                                                   where CusGroup.Grp_ID = markact.GRP_IDCus  
                                                     and CusGroup.CUS_ID = customer.CUS_ID) 
                                       )
                                   and MA_AssignedToSubterritories = 0))

                     )";

      /// <summary>
      /// A rating row counts only if its appointment is the customer's latest appointment rated in
      /// the same sales team, and the user must belong to that team through User_tabST. Latest
      /// means the greatest local APP_START, with the higher APP_ID breaking ties. The Min or Max
      /// of the counted ratings, rounded to one decimal, must lie between the two bounds inclusive.
      /// With no counted rows the aggregate is NULL and the customer drops out.
      /// </summary>
      private const string OnlyCustomerFromSTStoreRatingAllStStatement = @"
         and (select round(%@minMaxStoreRating%, 1)
                from StoreRatingHistory 
                join Appointment
                  on Appointment.APP_ID = StoreRatingHistory.APP_ID 
                 and Appointment.CUS_ID = Customer.CUS_ID 
                join CustomerST
                  on CustomerST.CUS_ID = Customer.CUS_ID
                 and CustomerST.ST_ID = StoreRatingHistory.ST_ID
               where 1 = 1
                     %@salesTeam%
                 and StoreRatingHistory.APP_ID = (select Appointment.APP_ID
                                                    from Appointment
                                                    join StoreRatingHistory as SRHistory
                                                      on SRHistory.APP_ID = Appointment.APP_ID
                                                     and SRHistory.ST_ID = StoreRatingHistory.ST_ID
                                                    join User_tabST 
                                                      on User_tabST.ST_ID = SRHistory.ST_ID
                                                     and User_tabST.USR_ID = @userIdStoreRatingFilter
                                                   where Appointment.CUS_ID = Customer.CUS_ID
                                                order by datetime(Appointment.APP_START,'localtime') desc, Appointment.APP_ID desc limit 1)
                  ) between @fromRatingFilter and @tillRatingFilter";

      /// <summary>
      /// Replaced by MaxStoreRating when the user's score mode is Highest. Every other mode gets
      /// MinStoreRating.
      /// </summary>
      private const string MinMaxStoreRatingMacro = "%@minMaxStoreRating%";
      private const string MinStoreRating = "Min(StoreRatingHistory.SRH_StoreRating)";
      private const string MaxStoreRating = "Max(StoreRatingHistory.SRH_StoreRating)";
      private const string SalesTeamMacro = "%@salesTeam%";
      private const string SalesTeamCondition = "and CustomerST.ST_ID = @salesTeam";


      private const string OnlyCustomersFromDistanceRangeStatement = @"
            and Customer.CUS_Lat is not null and Customer.CUS_Long is not null
            and (@dist > (
                  ((Customer.CUS_Lat - @currentLat) * (Customer.CUS_Lat - @currentLat))
                  + ((min(abs(Customer.CUS_Long - @currentLong), 360 - abs(Customer.CUS_Long - @currentLong )))
                  * (min(abs(Customer.CUS_Long - @currentLong), 360 - abs(Customer.CUS_Long - @currentLong ))))
                  ))";

      private const string OnlyCustomerDefaultPayersStatement = @"
      and Customer.CUS_ID in (select CustomerPayer.CP_Payer
         from CustomerPayer
         where    CustomerPayer.CUS_ID = @parentCustomerId
              and CP_Default = 1
      )";

      /// <summary>
      /// Follows User_tab.USR_SelectedRoute to RouteCustomer. A user with no selected route yields
      /// no customers.
      /// </summary>
      private const string OnlyCustomersFromUserRouteStatement =
         @"
         and Customer.CUS_ID in (select RouteCustomer.CUS_ID
                                   from User_tab
                                        join RouteCustomer
                                          on RouteCustomer.ROU_ID = User_tab.USR_SelectedRoute
                                  where User_tab.USR_ID = @userIdRouteFilter)";


      public void FilterCustomersWhereCustomerIsWholesaler()
      {
         // The statement has no parameters, so the filter is only its SQL text.
         AddFilter(new Filter(OnlyWholesalerStatement));
      }

      //Hide full wholesaler mode
      public void FilterCustomersWhereCustomerIsNotWholesaler()
      {
         // Requires CUS_Distrib = 0, the opposite of FilterCustomersWhereCustomerIsWholesaler.
         AddFilter(new Filter(WholesalerHidingStatement));
      }

      public void FilterCustomerWithProspect()
      {
         // The prospect flag value is bound under the name flagProspectBlock, which the statement
         // uses as both mask and expected value.
         AddFilter(new Filter(CustomersWithProspectStatement, new DbIntParameter("flagProspectBlock", CustomerSTData.FlagProspect)));
      }

      public void FilterCustomerWithoutProspect()
      {
         // Binds the same flag as the prospect filter but tests for the bits being clear on at
         // least one sales-team row.
         AddFilter(new Filter(CustomersWithoutProspectStatement, new DbIntParameter("flagProspectBlock", CustomerSTData.FlagProspect)));
      }

      public void FilterCustomerWithDirect()
      {
         // The "direct" test binds CustomerSTData.FlagIndirect and requires it clear, as laid out
         // in CustomersDirectStatement.
         AddFilter(new Filter(CustomersDirectStatement, new DbIntParameter("flagDirectBlock", CustomerSTData.FlagIndirect)));
      }

      public void FilterCustomerWithoutDirect()
      {
         // Requires the indirect flag set on at least one sales-team row.
         AddFilter(new Filter(CustomersIndirectStatement, new DbIntParameter("flagIndirectBlock", CustomerSTData.FlagIndirect)));
      }

      public void FilterCustomerWithActivityBlock()
      {
         // Uses the customer-level Customer.FlagActivityBlocked, which is tested against CUS_FLAGS
         // and not against the sales-team flags.
         AddFilter(new Filter(CustomerWithActivityBlockStatement, new DbIntParameter("flagActivityBlock", Customer.FlagActivityBlocked)));
      }

      public void FilterCustomerWithoutActivityBlock()
      {
         // Same mask as the previous method, but requires the bits clear.
         AddFilter(new Filter(CustomerWithoutActivityBlockStatement, new DbIntParameter("flagActivityBlock", Customer.FlagActivityBlocked)));
      }

      public void FilterCustomerWithCreditBlock()
      {
         // Credit blocking is read from the customer row's flags, like activity blocking.
         AddFilter(new Filter(CustomerWithCreditBlockStatement, new DbIntParameter("flagCreditBlock", Customer.FlagCreditBlocked)));
      }

      public void FilterCustomerWithoutCreditBlock()
      {
         // Same mask as the previous method, but requires the credit bits clear.
         AddFilter(new Filter(CustomerWithoutCreditBlockStatement, new DbIntParameter("flagCreditBlock", Customer.FlagCreditBlocked)));
      }

      public void FilterCustomersWhereCustomerIsGlobalWholesaler()
      {
         // The value is bound as the parameter @globalCustomerIntType instead of being written
         // into the SQL text.
         const int globalCustomerIntType = 1;
         AddFilter(new Filter(OnlyGlobalWholesalerStatement, new DbIntParameter("globalCustomerIntType", globalCustomerIntType)));
      }

      public void FilterCustomerWhereCustomerIsWholesalerForCustomer(Customer customer)
      {
         // The given customer's internal ID becomes @parentCustomerId, the customer whose
         // distributor links decide which wholesalers pass.
         AddFilter(new Filter(WholeSalerPartnersForCustomerOnlyStatement, new DbIntParameter("parentCustomerId", customer.CustomerInternalId)));
      }

      public void FilterCustomersFromTerritoryAndItsSubTerritories(Territory territory)
      {
         // CurrentDateTime.Instance.Get() is read when the filter is added, not when the query
         // runs. A builder kept and run later still tests assignments against the time the filter
         // was built.
         AddFilter(new Filter(OnlyCustomerFromTerritoryAndItsSubTerritoriesStatement,
            new DbIntParameter("terid", territory.TerritoryInternalId), new DbDateParameter("currentDateTime", CurrentDateTime.Instance.Get())));

      }

      public void FilterCustomersFromUsersPrimaryTerritory(User user)
      {
         // The date for the primary-territory test is taken at call time, the same as in the
         // territory filter above.
         AddFilter(new Filter(OnlyCustomerFromMyPrimaryTerritoryStatement,
            new DbIntParameter("usr_id", user.UserInternalId), new DbDateParameter("currentDateTime", CurrentDateTime.Instance.Get())));

      }

      public void FilterCustomersFromUsersSecondaryTerritory(User user)
      {
         // The date is taken once and used for both the customer-territory window and the user's
         // secondary-assignment window.
         AddFilter(new Filter(OnlyCustomerFromMySecondaryTerritoryStatement,
            new DbIntParameter("usr_id", user.UserInternalId), new DbDateParameter("currentDateTime", CurrentDateTime.Instance.Get())));

      }

      public void FilterCustomersFromUsersTerritoryAndItsSubTerritories(User user, bool includeSecondaryUserTerritories = false)
      {
         // The macro is replaced before the Filter is built. With includeSecondaryUserTerritories
         // false it becomes an empty string, and only primary territories of the user act as
         // parents.
         AddFilter(new Filter(OnlyCustomerFromMyTerritoryAndSubTerritoryStatement.Replace(MacroTerritoriesFromSecondaryUser, includeSecondaryUserTerritories ? OnlyTerritoriesFromSecondaryUser : string.Empty),
           "FilterCustomersFromUsersTerritoryAndItsSubTerritories", new DbIntParameter("user_id", user.UserInternalId),
           new DbDateParameter("dateTime", CurrentDateTime.Instance.Get())));

      }

      /// <summary>
      /// All twelve codelist methods differ only in the template. The items' internal IDs are
      /// spliced in as literal text by ReplaceCodelistItemsIds.
      /// </summary>
      public void FilterCustomersWhereCodelist1ValueIs(IEnumerable<CodelistItem> codelist1Items)
      {
         AddFilter(new Filter(ReplaceCodelistItemsIds(OnlyCustomerFromCodelist1Statement, codelist1Items)));
      }

      public void FilterCustomersWhereCodelist2ValueIs(IEnumerable<CodelistItem> codelist2Items)
      {
         AddFilter(new Filter(ReplaceCodelistItemsIds(OnlyCustomerFromCodelist2Statement, codelist2Items)));
      }

      public void FilterCustomersWhereCodelist3ValueIs(IEnumerable<CodelistItem> codelist3Items)
      {
         AddFilter(new Filter(ReplaceCodelistItemsIds(OnlyCustomerFromCodelist3Statement, codelist3Items)));
      }

      public void FilterCustomersWhereCodelist4ValueIs(IEnumerable<CodelistItem> codelist4Items)
      {
         AddFilter(new Filter(ReplaceCodelistItemsIds(OnlyCustomerFromCodelist4Statement, codelist4Items)));
      }

      public void FilterCustomersWhereCodelist5ValueIs(IEnumerable<CodelistItem> codelist5Items)
      {
         AddFilter(new Filter(ReplaceCodelistItemsIds(OnlyCustomerFromCodelist5Statement, codelist5Items)));
      }

      public void FilterCustomersWhereCodelist6ValueIs(IEnumerable<CodelistItem> codelist6Items)
      {
         AddFilter(new Filter(ReplaceCodelistItemsIds(OnlyCustomerFromCodelist6Statement, codelist6Items)));
      }

      public void FilterCustomersWhereCodelist7ValueIs(IEnumerable<CodelistItem> codelist7Items)
      {
         AddFilter(new Filter(ReplaceCodelistItemsIds(OnlyCustomerFromCodelist7Statement, codelist7Items)));
      }

      public void FilterCustomersWhereCodelist8ValueIs(IEnumerable<CodelistItem> codelist8Items)
      {
         AddFilter(new Filter(ReplaceCodelistItemsIds(OnlyCustomerFromCodelist8Statement, codelist8Items)));
      }

      public void FilterCustomersWhereCodelist9ValueIs(IEnumerable<CodelistItem> codelist9Items)
      {
         AddFilter(new Filter(ReplaceCodelistItemsIds(OnlyCustomerFromCodelist9Statement, codelist9Items)));
      }

      public void FilterCustomersWhereCodelist10ValueIs(IEnumerable<CodelistItem> codelist10Items)
      {
         AddFilter(new Filter(ReplaceCodelistItemsIds(OnlyCustomerFromCodelist10Statement, codelist10Items)));
      }

      public void FilterCustomersWhereCodelist11ValueIs(IEnumerable<CodelistItem> codelist11Items)
      {
         AddFilter(new Filter(ReplaceCodelistItemsIds(OnlyCustomerFromCodelist11Statement, codelist11Items)));
      }

      public void FilterCustomersWhereCodelist12ValueIs(IEnumerable<CodelistItem> codelist12Items)
      {
         AddFilter(new Filter(ReplaceCodelistItemsIds(OnlyCustomerFromCodelist12Statement, codelist12Items)));
      }

      public void FilterCustomersWithGenInfoSetTo(GenInfoOfTypeTextDefinition genInfoDefinition, string answer)
      {
         // Contains match on the stored text: the answer is bound as a string and wrapped in %
         // wildcards by the SQL.
         AddFilter(new Filter(string.Format(OnlyGenInfoLieAnswerStatement, genInfoDefinition.GenInfoInternalId)
            , new DbIntParameter("genInfoInternalId" + genInfoDefinition.GenInfoInternalId, genInfoDefinition.GenInfoInternalId)
            , new DbStringParameter("answer" + genInfoDefinition.GenInfoInternalId, answer, true)));
      }

      public void FilterCustomersWithGenInfoSetTo(GenInfoOfTypeDecimalDefinition genInfoDefinition, decimal answer, FilterComparisonOperator filterComparisonOperator)
      {
         // Equal and GreaterOrEqual get their own templates. Every other operator value,
         // LowerOrEqual included, takes the <= template in the final else.
         if (filterComparisonOperator == FilterComparisonOperator.Equal)
         {
            AddFilter(new Filter(string.Format(OnlNumericyGenInfoEqualAnswerStatement, genInfoDefinition.GenInfoInternalId)
            , new DbIntParameter("genInfoInternalId" + genInfoDefinition.GenInfoInternalId, genInfoDefinition.GenInfoInternalId)
            , new DbDecimalParameter("answer" + genInfoDefinition.GenInfoInternalId, answer)));
         }
         else if (filterComparisonOperator == FilterComparisonOperator.GreaterOrEqual)
         {
            AddFilter(new Filter(string.Format(OnlyNumericGenInfoGreaterOrEqualAnswerStatement, genInfoDefinition.GenInfoInternalId)
              , new DbIntParameter("genInfoInternalId" + genInfoDefinition.GenInfoInternalId, genInfoDefinition.GenInfoInternalId)
              , new DbDecimalParameter("answer" + genInfoDefinition.GenInfoInternalId, answer)));
         }
         else
         {
            // Reached for LowerOrEqual and for any operator not tested above.
            AddFilter(new Filter(string.Format(OnlyNumericGenInfoLowerOrEqualAnswerStatement, genInfoDefinition.GenInfoInternalId),
              new DbIntParameter("genInfoInternalId" + genInfoDefinition.GenInfoInternalId, genInfoDefinition.GenInfoInternalId),
              new DbDecimalParameter("answer" + genInfoDefinition.GenInfoInternalId, answer)));

         }
      }

      public void FilterCustomersWithGenInfoSetTo(GenInfoOfTypeDateDefinition genInfoDefinition, DateTime answer, FilterComparisonOperator filterComparisonOperator)
      {
         // Same operator choice as the decimal overload, with DbDateTimeParameter answers and
         // date-part comparison. Any operator other than Equal and GreaterOrEqual gives <=.
         if (filterComparisonOperator == FilterComparisonOperator.Equal)
         {
            AddFilter(new Filter(string.Format(OnlyDateGenInfoEqualAnswerStatement, genInfoDefinition.GenInfoInternalId)
            , new DbIntParameter("genInfoInternalId" + genInfoDefinition.GenInfoInternalId, genInfoDefinition.GenInfoInternalId)
            , new DbDateTimeParameter("answer" + genInfoDefinition.GenInfoInternalId, answer)));
         }
         else if (filterComparisonOperator == FilterComparisonOperator.GreaterOrEqual)
         {
            AddFilter(new Filter(string.Format(OnlyDateGenInfoGreaterOrEqualAnswerStatement, genInfoDefinition.GenInfoInternalId)
              , new DbIntParameter("genInfoInternalId" + genInfoDefinition.GenInfoInternalId, genInfoDefinition.GenInfoInternalId)
              , new DbDateTimeParameter("answer" + genInfoDefinition.GenInfoInternalId, answer)));
         }
         else
         {
            // Reached for LowerOrEqual and for any operator not tested above.
            AddFilter(new Filter(string.Format(OnlyDateGenInfoLowerOrEqualAnswerStatement, genInfoDefinition.GenInfoInternalId),
              new DbIntParameter("genInfoInternalId" + genInfoDefinition.GenInfoInternalId, genInfoDefinition.GenInfoInternalId),
              new DbDateTimeParameter("answer" + genInfoDefinition.GenInfoInternalId, answer)));

         }
      }

      public void FilterCustomersWithGenInfoSetTo(GenInfoOfTypeLogicalDefinition genInfoDefinition, bool answer)
      {
         // Plain equality between GI_Info and the bound bool. The match depends on how
         // DbBoolParamter stores the value compared with the stored text.
         AddFilter(new Filter(string.Format(OnlyGenInfoEqualAnswerStatement, genInfoDefinition.GenInfoInternalId)
            , new DbIntParameter("genInfoInternalId" + genInfoDefinition.GenInfoInternalId, genInfoDefinition.GenInfoInternalId)
            , new DbBoolParamter("answer" + genInfoDefinition.GenInfoInternalId, answer)));
      }

      public void FilterCustomersWithGenInfoSetTo(GenInfoOfTypeManyFromManyDefinition genInfoDefinition, IEnumerable<GenInfoAnswerOption> answer)
      {
         // The factory turns the selected options, read against the definition's PossibleAnswers,
         // into the LIKE pattern bound as the answer.
         GenInfoFactory genInfoFactory = new GenInfoFactory();
         AddFilter(new Filter(string.Format(OnlyGenInfoLieManyFromManyAnswerStatement, genInfoDefinition.GenInfoInternalId)
            , new DbIntParameter("genInfoInternalId" + genInfoDefinition.GenInfoInternalId, genInfoDefinition.GenInfoInternalId)
            , new DbStringParameter("answer" + genInfoDefinition.GenInfoInternalId, genInfoFactory.ConvertAnswersToRawAnswerForFilters(answer, genInfoDefinition.PossibleAnswers), true)));
      }

      public void FilterCustomersWithGenInfoSetTo(GenInfoOfTypeOneFromManyDefinition genInfoDefinition, IEnumerable<GenInfoAnswerOption> answer)
      {
         GenInfoFactory genInfoFactory = new GenInfoFactory();
         // string.Format runs before the value list is spliced in. If the factory's text held a
         // brace, formatting it afterwards would throw a FormatException.
         AddFilter(new Filter(string.Format(OnlyGenInfoLieOneFromManyAnswerInOperatorStatement, genInfoDefinition.GenInfoInternalId).
            Replace(MacroGenInfoValues,
            genInfoFactory.ConvertAnswersToRawAnswerForFiltersWithInOperator(answer, genInfoDefinition.PossibleAnswers))
            , new DbIntParameter("genInfoInternalId" + genInfoDefinition.GenInfoInternalId, genInfoDefinition.GenInfoInternalId)));
      }

      public void FilterCustomersWithContacts(IEnumerable<ContractType> types, IEnumerable<ContractStatus> statuses, DateTime? date, FilterComparisonOperator? dateComparisonOperator)
      {
         // Turns each ContractStatus into its stored database value, which is then quoted for the
         // IN list.
         var statusWhereClauseConverter = new ContractStatusToDbValueConverter();
         // Starts at equality, so a date with a null or unrecognized operator still yields valid
         // SQL.
         string dateOperator = "=";
         // With no date the operator is irrelevant, because @till is null and the date clause is
         // true. An unknown or null operator with a date falls back to equality.
         if (!date.HasValue || dateComparisonOperator == FilterComparisonOperator.Equal)
         {
            dateOperator = "=";
         }
         else if (dateComparisonOperator == FilterComparisonOperator.LowerOrEqual)
         {
            dateOperator = "<=";
         }
         else if (dateComparisonOperator == FilterComparisonOperator.GreaterOrEqual)
         {
            dateOperator = ">=";
         }

         // An empty type list gives an empty string, which removes the type restriction instead of
         // matching nothing. Type internal IDs are joined bare, for example "3,8".
         var typesOperator = !types.Any() ? string.Empty : CustomerContractTypeIdsWhereStatement.Replace(MacroContractTypeIds, string.Join(",", types.Select(x => x.ContractTypeInternalId)));
         // Each converted status is wrapped in single quotes. Two statuses converting to A and B
         // give "AND (Contract.CNT_Status in ('A','B'))", and an empty status list adds no status
         // test.
         var statusesOperator = !statuses.Any() ? string.Empty : CustomerContractStatusesWhereStatement.Replace(MacroContractStatuses, string.Join(",", statuses.Select(x => "'" + statusWhereClauseConverter.Convert(x) + "'")));

         // The three macros are distinct and the inserted clauses are already filled in, so the
         // Replace order does not change the result. A null date binds @till as NULL, which
         // switches off the date test in the SQL.
         AddFilter(new Filter(OnlyCustomersWithContractsDate.Replace(MacroContractDateOperator, dateOperator)
             .Replace(MacroContractTypeIdsWhereClause, typesOperator)
             .Replace(MacroContractStatusesWhereClause, statusesOperator),
            new DbDateParameter("till", date)
            ));
      }

      /// <summary>
      /// Null from or till leaves that side open, because the SQL checks each parameter for null.
      /// </summary>
      public void FilterCustomersLastVisitedBewteen(DateTime? from, DateTime? till, User user)
      {
         AddFilter(new Filter(OnlyLastVisitWithinStatement
            , new DbDateTimeParameter("lastVisitFrom", from)
            , new DbDateTimeParameter("lastVisitTill", till)
            , new DbIntParameter("lastVisitUsrId", user.UserInternalId)));
      }

      public void FilterCustomersNotVisitedBewteen(DateTime? from, DateTime? till, User user)
      {
         // The parameters are built first because, when an earlier filter is found, they are only
         // used to compare against it and are then dropped.
         var parameters = new DbParameter[] { new DbDateTimeParameter("notVisitFrom", from),
            new DbDateTimeParameter("notVisitTill", till),
            new DbIntParameter("notVisitUsrId", user.UserInternalId)
         };
         Filter newFilter = new Filter(OnlyNotVisitedStatement
            , parameters);

         // Looks for an earlier not-visited filter with the same Id and the same user, so each
         // user gets at most one such filter and a repeat call merges into it.
         Filter filter = Filters.FirstOrDefault(x => x.Id == newFilter.Id
                                    && ((DbIntParameter)x.Parameters.First(y => y.Name == "notVisitUsrId")).Value == user.UserInternalId);
         // The first call for this user adds the filter as built.
         if (filter == null)
         {
            AddFilter(newFilter);
            return;
         }

         DbDateTimeParameter notVisitedFromFilter;
         // The stored from is moved earlier only when the new one is earlier. A lifted comparison
         // with a null operand is false, so a stored null (open start) is kept, and a null
         // argument leaves the stored value as it was.
         if (from != null)
         {
            notVisitedFromFilter = (DbDateTimeParameter)filter.Parameters.First(x => x.Name == "notVisitFrom");
            if (from < notVisitedFromFilter.Value)
            {
               notVisitedFromFilter.Value = from;
            }
         }

         // The stored till is moved later only when the new one is later. For example, stored days
         // 10..20 and new days 5..15 end as 5..20, so the merged window covers both calls.
         if (till != null)
         {
            DbDateTimeParameter notVisitedTillFilter = (DbDateTimeParameter)filter.Parameters.First(x => x.Name == "notVisitTill");
            if (till > notVisitedTillFilter.Value)
            {
               notVisitedTillFilter.Value = till;
            }
         }
      }

      public void FilterCustomersUsingFulltext(string searchText)
      {
         FullTextSearchCustomer fullTextSearchCustomer = new FullTextSearchCustomer();
         // FullTextSearchCustomer builds the whole filter for the given text, tied to the
         // Customer.CUS_ID column. Its SQL and parameters come from that class.
         AddFilter(fullTextSearchCustomer.GetFilter(searchText, "Customer.CUS_ID"));
      }

      public void FilterCustomersForSalesTeams(params SalesTeam[] salesTeams)
      {
         // An empty argument list adds no filter, which leaves customers unrestricted by sales
         // team rather than matching none.
         if (salesTeams.Length != 0)
         {
            // The HashSet removes repeated team IDs, so each ID gets exactly one parameter and the
            // parameters array has no empty slots.
            var ids = new HashSet<int>(salesTeams.Select(x => x.SalesTeamInternalId)).ToArray();

            var parameters = new DbParameter[ids.Length];
            string statement = string.Empty;
            var isFirst = true;
            for (int i = 0; i < ids.Length; i++)
            {
               var id = ids[i];
               if (isFirst)
               {
                  // On the first pass both this line and the "or" line run. IDs 3 and 5 give
                  // "CustomerST.ST_ID = @3 or CustomerST.ST_ID = @3 or CustomerST.ST_ID = @5"; the
                  // repeated term leaves the result unchanged.
                  statement += "CustomerST.ST_ID = @" + id + Environment.NewLine;
                  isFirst = false;
               }

               statement += "or CustomerST.ST_ID = @" + id + Environment.NewLine;
               // The parameter is named by the team ID itself, so team 7 is bound as @7, matching
               // the text built above.
               parameters[i] = new DbIntParameter(id.ToString(), id);
            }

            var res = string.Format(OnlyCustomersForSalesTeamsStatement, statement);
            AddFilter(new Filter(res, parameters));
         }

      }

      public void FilterCustomersWithoutOrderBlock()
      {
         // Requires at least one sales-team row whose order-block bits are clear.
         AddFilter(new Filter(CustomersWithoutOrderBlockAllStStatement, new DbIntParameter("flagOrderBlock", CustomerSTData.FlagOrderingBlocked)));
      }
      //Filter Customer With OrderBlock At All ST
      public void FilterCustomersWithOrderBlock()
      {
         // Requires at least one sales-team row with every order-block bit set.
         AddFilter(new Filter(CustomersWithOrderBlockAllStStatement, new DbIntParameter("flagOrderBlock", CustomerSTData.FlagOrderingBlocked)));
      }

      public void FilterCustomersWhereSTCodelist1ValueIs(IEnumerable<CodelistItem> codelist1Items)
      {
         // The twelve ST codelist methods use the same ID splicing as the customer codelist
         // methods but test the CustomerST columns.
         AddFilter(new Filter(ReplaceCodelistItemsIds(OnlyCustomerFromSTCodelist1AllStStatement, codelist1Items)));
      }

      public void FilterCustomersWhereSTCodelist2ValueIs(IEnumerable<CodelistItem> codelist2Items)
      {
         AddFilter(new Filter(ReplaceCodelistItemsIds(OnlyCustomerFromSTCodelist2AllStStatement, codelist2Items)));
      }

      public void FilterCustomersWhereSTCodelist3ValueIs(IEnumerable<CodelistItem> codelist3Items)
      {
         AddFilter(new Filter(ReplaceCodelistItemsIds(OnlyCustomerFromSTCodelist3AllStStatement, codelist3Items)));
      }

      public void FilterCustomersWhereSTCodelist4ValueIs(IEnumerable<CodelistItem> codelist4Items)
      {
         AddFilter(new Filter(ReplaceCodelistItemsIds(OnlyCustomerFromSTCodelist4AllStStatement, codelist4Items)));
      }

      public void FilterCustomersWhereSTCodelist5ValueIs(IEnumerable<CodelistItem> codelist5Items)
      {
         AddFilter(new Filter(ReplaceCodelistItemsIds(OnlyCustomerFromSTCodelist5AllStStatement, codelist5Items)));
      }

      public void FilterCustomersWhereSTCodelist6ValueIs(IEnumerable<CodelistItem> codelist6Items)
      {
         AddFilter(new Filter(ReplaceCodelistItemsIds(OnlyCustomerFromSTCodelist6AllStStatement, codelist6Items)));
      }

      public void FilterCustomersWhereSTCodelist7ValueIs(IEnumerable<CodelistItem> codelist7Items)
      {
         AddFilter(new Filter(ReplaceCodelistItemsIds(OnlyCustomerFromSTCodelist7AllStStatement, codelist7Items)));
      }

      public void FilterCustomersWhereSTCodelist8ValueIs(IEnumerable<CodelistItem> codelist8Items)
      {
         AddFilter(new Filter(ReplaceCodelistItemsIds(OnlyCustomerFromSTCodelist8AllStStatement, codelist8Items)));
      }

      public void FilterCustomersWhereSTCodelist9ValueIs(IEnumerable<CodelistItem> codelist9Items)
      {
         AddFilter(new Filter(ReplaceCodelistItemsIds(OnlyCustomerFromSTCodelist9AllStStatement, codelist9Items)));
      }

      public void FilterCustomersWhereSTCodelist10ValueIs(IEnumerable<CodelistItem> codelist10Items)
      {
         AddFilter(new Filter(ReplaceCodelistItemsIds(OnlyCustomerFromSTCodelist10AllStStatement, codelist10Items)));
      }

      public void FilterCustomersWhereSTCodelist11ValueIs(IEnumerable<CodelistItem> codelist11Items)
      {
         AddFilter(new Filter(ReplaceCodelistItemsIds(OnlyCustomerFromSTCodelist11AllStStatement, codelist11Items)));
      }

      public void FilterCustomersWhereSTCodelist12ValueIs(IEnumerable<CodelistItem> codelist12Items)
      {
         AddFilter(new Filter(ReplaceCodelistItemsIds(OnlyCustomerFromSTCodelist12AllStStatement, codelist12Items)));
      }

      public void FilterCustomersFromCampaings(IEnumerable<Campaign> campaigns)
      {
         // Enumerates the input at most once, reusing it when it is already a list, because it is
         // read both by All and by Select.
         IList<Campaign> campaignsToUse = campaigns as IList<Campaign> ?? campaigns.ToList();
         // The filter is added only when every campaign has a customer group or a territory. If
         // any campaign has neither, no filter is added at all. All is true for an empty input, so
         // an empty input still adds a filter.
         if (campaignsToUse.All(x => x.CustomerGroup != null || x.Territory != null))
         {
            string customerByCampaignStatement = CustomersFromCampaigns.Replace(MacroCampaignIds, string.Join(",", campaignsToUse.Select(x => x.CampaignInternalId)));
            // Only the territory assignment date is bound. The campaign IDs are already in the
            // text.
            AddFilter(new Filter(customerByCampaignStatement, new DbDateParameter("territoryCurrentDateTime", CurrentDateTime.Instance.Get())));
         }

      }

      public void FilterCustomersWhereStoreRatingIs(User user, decimal? ratingFrom, decimal? ratingTo)
      {
         // The score mode chooses Max or Min and decides whether the rating is limited to the
         // user's default sales team. @salesTeam is bound from user.DefaultSalesTeam in every
         // case, even when the condition is left out.
         AddFilter(new Filter(OnlyCustomerFromSTStoreRatingAllStStatement.Replace(MinMaxStoreRatingMacro, user.StoreRatingScore == StoreRatingScore.Highest ? MaxStoreRating : MinStoreRating)
                              .Replace(SalesTeamMacro, user.StoreRatingScore == StoreRatingScore.SalesTeamSequence ? SalesTeamCondition : string.Empty)
            , new DbIntParameter("userIdStoreRatingFilter", user.UserInternalId)
            , new DbDoubleParameter("fromRatingFilter", decimal.ToDouble(ratingFrom ?? decimal.MinValue))
            , new DbDoubleParameter("tillRatingFilter", decimal.ToDouble(ratingTo ?? decimal.MaxValue))
            , new DbIntParameter("salesTeam", user.DefaultSalesTeam.SalesTeamInternalId)));
      }
      
      /// <summary>
      /// Filled with the comma-joined customer internal IDs as literal text, so the listed
      /// customers are left out of the result.
      /// </summary>
      private const string WithoutCustomers = @" and Customer.CUS_ID not in (%@customerIds%)";
      private const string MacroCustomerIds = "%@customerIds%";

      public void FilterCustomersExcept(IEnumerable<Customer> customers)
      {
         // Joins the customers' internal IDs, for example "12,40", into the NOT IN list. An empty
         // input leaves "not in ()".
         AddFilter(new Filter(WithoutCustomers.Replace(MacroCustomerIds, string.Join(",", customers.Select(x => x.CustomerInternalId)))));
      }

      // Distance computed for really close neighborhoods (less than 50 km)
      public void FilterCustomersWhereDistanceIsInRange(decimal? distanceFromInKm, decimal? distanceToInKm, GeographicCoordinates geographicCoordinates)
      {
         // With no coordinates or no upper distance, no filter is added and distance does not
         // limit the result.
         if (geographicCoordinates != null && distanceToInKm != null)
         {
            var radius = Convert.ToDouble(distanceToInKm.Value);
            // Bearings 0, 90, 180 and 270 give the points at the radius to the north, east, south
            // and west of the center.
            var max = geographicCoordinates.CalculateFromDistanceAndBearingAngle(radius, 0);
            var e = geographicCoordinates.CalculateFromDistanceAndBearingAngle(radius, 90);
            var w = geographicCoordinates.CalculateFromDistanceAndBearingAngle(radius, 270);
            var min = geographicCoordinates.CalculateFromDistanceAndBearingAngle(radius, 180);

            var minLat = min.Latitude;
            var maxLat = max.Latitude;
            var maxLon = e.Longitude;
            var minLon = w.Longitude;
            var centerLat = geographicCoordinates.Latitude;
            var centerLon = geographicCoordinates.Longitude;
            // Half the east-west longitude span is the radius in degrees of longitude, and it is
            // squared to match the squared sum in SQL. If east and west are center ±0.1, dist =
            // 0.01. A customer 0.06 north and 0.05 east gives 0.0036 + 0.0025 = 0.0061, which is
            // less than 0.01, so it is kept.
            var dist = Math.Pow(Math.Abs(maxLon - minLon) / 2, 2);

            AddFilter(new Filter(OnlyCustomersFromDistanceRangeStatement,
               new DbDoubleParameter("minLat", minLat),
               new DbDoubleParameter("maxLat", maxLat),
               new DbDoubleParameter("minLon", minLon),
               new DbDoubleParameter("maxLon", maxLon),
               new DbDoubleParameter("dist", dist),
               new DbDoubleParameter("currentLong", centerLon),
               new DbDoubleParameter("currentLat", centerLat)
               ));
         }


      }

      public void FilterCustomerDefaultPayers(Customer parentCustomer)
      {
         // The parent customer's internal ID is bound as @parentCustomerId, the same name the
         // wholesaler-partner filter uses.
         AddFilter(new Filter(OnlyCustomerDefaultPayersStatement, new DbIntParameter("parentCustomerId", parentCustomer.CustomerInternalId)));
      }

      public void FilterCustomersByGameQuests(string query, params DbParameter[] parameters)
      {
         // The query text is added as-is with its parameters, so it must begin with its own AND.
         AddFilter(new Filter(query, parameters));
      }

      public void FilterCustomWhereCondition(string @where, params DbParameter[] parameters)
      {
         // The condition text is added as-is with its parameters, so it must begin with its own
         // AND.
         AddFilter(new Filter(@where, parameters));
      }

      internal const string UserIdMacro = "%@userId%";

      /// <summary>
      /// Contains the FROM and WHERE body without a SELECT, for callers that add their own SELECT.
      /// A recommendation counts if it is for the customer, valid today (a null bound is open), and
      /// in a sales team of both the customer and the user. Its type must be open to all or limited
      /// to a user group the user belongs to, whose group definition is GRP_INTTYPE 3 and active
      /// today. Its status must be 1. The left join keeps recommendations without an active
      /// deployment.
      /// </summary>
      internal const string OnlyCustomerWithOpportunityStatement = @"
           from Recommendation
           join RecommendationType on RecommendationType.RECT_ID = Recommendation.RECT_ID
           left outer join ActiveDeployment 
              on  Recommendation.REC_ID = ActiveDeployment.REC_ID
              and ActiveDeployment.CUS_ID = Customer.CUS_ID
              and (ActiveDeployment.AD_ValidFrom is null or date(ActiveDeployment.AD_ValidFrom) <= date('now', 'localtime'))
              and (ActiveDeployment.AD_ValidTill is null or date(ActiveDeployment.AD_ValidTill) >= date('now', 'localtime'))
          where Recommendation.CUS_ID = Customer.CUS_ID
            and (Recommendation.REC_ValidFrom is null or date(Recommendation.REC_ValidFrom) <= date('now', 'localtime'))
            and (Recommendation.REC_ValidTill is null or date(Recommendation.REC_ValidTill) >= date('now', 'localtime'))
            and exists( select 1
                          from CustomerST
                         where CustomerST.CUS_ID = Customer.CUS_ID
                           and CustomerST.ST_ID = Recommendation.ST_ID)
            and exists( select 1
                          from User_tabST
                         where User_tabST.USR_ID = %@userId%
                           and User_tabST.ST_ID = Recommendation.ST_ID)
            and (RecommendationType.GRP_IDUsr is null or exists(    select 1
                                                                      from UserGroup
                                                                inner join GroupDefinition GroupDefinition
                                                                        on UserGroup.GRP_ID = GroupDefinition.GRP_ID
                                                                       and GroupDefinition.GRP_INTTYPE = 3
                                                                       and date(Coalesce(GroupDefinition.GRP_FROM, date('now', 'localtime'))) <= date('now', 'localtime')
                                                                       and date(Coalesce(GroupDefinition.GRP_TILL, date('now', 'localtime'))) >= date('now', 'localtime')
                                                                     where UserGroup.GRP_ID = RecommendationType.GRP_IDUsr
                                                                       and UserGroup.USR_ID = %@userId%))
            and Recommendation.REC_Status = 1";
      /// <summary>
      /// A SELECT prefix that turns the shared body into the summed recommendation value per
      /// customer.
      /// </summary>
      internal const string SelectSumOfRecommendationValues = "select sum(Recommendation.REC_Value) ";
      private const string SelectSingleRecommendation = "select 1 ";
      /// <summary>
      /// A recommendation is priority if it is flagged high priority or has an ActiveDeployment row
      /// active today. A missing deployment leaves AD_ID null through the left join.
      /// </summary>
      private const string AndRecommendationIsHighPriority = " and (Recommendation.REC_HighPriority = 1 or ActiveDeployment.AD_ID is not null) ";

      /// <summary>
      /// Uses the same recommendation rules as OnlyCustomerWithOpportunityStatement. Both sides are
      /// rounded to two decimals, so a sum of 10.004 matches the value 10. A customer with no
      /// qualifying recommendations has a NULL sum, so it fails even for the value 0.
      /// </summary>
      private const string OnlyCustomerWithOpportunityValueEqualStatement = @"
      and ((select round((select sum(Recommendation.REC_Value) 
           from Recommendation
           join RecommendationType on RecommendationType.RECT_ID = Recommendation.RECT_ID
           left outer join ActiveDeployment 
              on  Recommendation.REC_ID = ActiveDeployment.REC_ID
              and ActiveDeployment.CUS_ID = Customer.CUS_ID
              and (ActiveDeployment.AD_ValidFrom is null or date(ActiveDeployment.AD_ValidFrom) <= date('now', 'localtime'))
              and (ActiveDeployment.AD_ValidTill is null or date(ActiveDeployment.AD_ValidTill) >= date('now', 'localtime'))
          where Recommendation.CUS_ID = Customer.CUS_ID
            and (Recommendation.REC_ValidFrom is null or date(Recommendation.REC_ValidFrom) <= date('now', 'localtime'))
            and (Recommendation.REC_ValidTill is null or date(Recommendation.REC_ValidTill) >= date('now', 'localtime'))
            and exists( select 1
                          from CustomerST
                         where CustomerST.CUS_ID = Customer.CUS_ID
                           and CustomerST.ST_ID = Recommendation.ST_ID)
            and exists( select 1
                          from User_tabST
                         where User_tabST.USR_ID = %@userId%
                           and User_tabST.ST_ID = Recommendation.ST_ID)
            and (RecommendationType.GRP_IDUsr is null or exists(    select 1
                                                                      from UserGroup
                                                                inner join GroupDefinition GroupDefinition
                                                                        on UserGroup.GRP_ID = GroupDefinition.GRP_ID
                                                                       and GroupDefinition.GRP_INTTYPE = 3
                                                                       and date(Coalesce(GroupDefinition.GRP_FROM, date('now', 'localtime'))) <= date('now', 'localtime')
                                                                       and date(Coalesce(GroupDefinition.GRP_TILL, date('now', 'localtime'))) >= date('now', 'localtime')
                                                                     where UserGroup.GRP_ID = RecommendationType.GRP_IDUsr
                                                                       and UserGroup.USR_ID = %@userId%))
            and Recommendation.REC_Status = 1), 2)) = round(@value, 2))";
      /// <summary>
      /// Inclusive upper bound on the rounded sum. A NULL sum still excludes the customer.
      /// </summary>
      private const string OnlyCustomerWithOpportunityValueLowerOrEqualStatement = @"
      and ((select round((select sum(Recommendation.REC_Value) 
           from Recommendation
           join RecommendationType on RecommendationType.RECT_ID = Recommendation.RECT_ID
           left outer join ActiveDeployment 
              on  Recommendation.REC_ID = ActiveDeployment.REC_ID
              and ActiveDeployment.CUS_ID = Customer.CUS_ID
              and (ActiveDeployment.AD_ValidFrom is null or date(ActiveDeployment.AD_ValidFrom) <= date('now', 'localtime'))
              and (ActiveDeployment.AD_ValidTill is null or date(ActiveDeployment.AD_ValidTill) >= date('now', 'localtime'))
          where Recommendation.CUS_ID = Customer.CUS_ID
            and (Recommendation.REC_ValidFrom is null or date(Recommendation.REC_ValidFrom) <= date('now', 'localtime'))
            and (Recommendation.REC_ValidTill is null or date(Recommendation.REC_ValidTill) >= date('now', 'localtime'))
            and exists( select 1
                          from CustomerST
                         where CustomerST.CUS_ID = Customer.CUS_ID
                           and CustomerST.ST_ID = Recommendation.ST_ID)
            and exists( select 1
                          from User_tabST
                         where User_tabST.USR_ID = %@userId%
                           and User_tabST.ST_ID = Recommendation.ST_ID)
            and (RecommendationType.GRP_IDUsr is null or exists(    select 1
                                                                      from UserGroup
                                                                inner join GroupDefinition GroupDefinition
                                                                        on UserGroup.GRP_ID = GroupDefinition.GRP_ID
                                                                       and GroupDefinition.GRP_INTTYPE = 3
                                                                       and date(Coalesce(GroupDefinition.GRP_FROM, date('now', 'localtime'))) <= date('now', 'localtime')
                                                                       and date(Coalesce(GroupDefinition.GRP_TILL, date('now', 'localtime'))) >= date('now', 'localtime')
                                                                     where UserGroup.GRP_ID = RecommendationType.GRP_IDUsr
                                                                       and UserGroup.USR_ID = %@userId%))
            and Recommendation.REC_Status = 1), 2)) <= round(@value, 2))";
      /// <summary>
      /// Inclusive lower bound on the rounded sum. Customers with no qualifying recommendations are
      /// excluded.
      /// </summary>
      private const string OnlyCustomerWithOpportunityValueGreaterOrEqualStatement = @"
      and ((select round((select sum(Recommendation.REC_Value) 
           from Recommendation
           join RecommendationType on RecommendationType.RECT_ID = Recommendation.RECT_ID
           left outer join ActiveDeployment 
              on  Recommendation.REC_ID = ActiveDeployment.REC_ID
              and ActiveDeployment.CUS_ID = Customer.CUS_ID
              and (ActiveDeployment.AD_ValidFrom is null or date(ActiveDeployment.AD_ValidFrom) <= date('now', 'localtime'))
              and (ActiveDeployment.AD_ValidTill is null or date(ActiveDeployment.AD_ValidTill) >= date('now', 'localtime'))
          where Recommendation.CUS_ID = Customer.CUS_ID
            and (Recommendation.REC_ValidFrom is null or date(Recommendation.REC_ValidFrom) <= date('now', 'localtime'))
            and (Recommendation.REC_ValidTill is null or date(Recommendation.REC_ValidTill) >= date('now', 'localtime'))
            and exists( select 1
                          from CustomerST
                         where CustomerST.CUS_ID = Customer.CUS_ID
                           and CustomerST.ST_ID = Recommendation.ST_ID)
            and exists( select 1
                          from User_tabST
                         where User_tabST.USR_ID = %@userId%
                           and User_tabST.ST_ID = Recommendation.ST_ID)
            and (RecommendationType.GRP_IDUsr is null or exists(    select 1
                                                                      from UserGroup
                                                                inner join GroupDefinition GroupDefinition
                                                                        on UserGroup.GRP_ID = GroupDefinition.GRP_ID
                                                                       and GroupDefinition.GRP_INTTYPE = 3
                                                                       and date(Coalesce(GroupDefinition.GRP_FROM, date('now', 'localtime'))) <= date('now', 'localtime')
                                                                       and date(Coalesce(GroupDefinition.GRP_TILL, date('now', 'localtime'))) >= date('now', 'localtime')
                                                                     where UserGroup.GRP_ID = RecommendationType.GRP_IDUsr
                                                                       and UserGroup.USR_ID = %@userId%))
            and Recommendation.REC_Status = 1), 2)) >= round(@value, 2))";
      /// <summary>
      /// The same string is spliced into the SQL through UserIdMacro and used as the DbIntParameter
      /// name, so the text and the binding always refer to one name.
      /// </summary>
      private const string UserIdOpportunityValueParameter = "@userIdOppValue";

      /// <summary>
      /// Only Equal, LowerOrEqual and GreaterOrEqual add a filter. Any other operator adds nothing
      /// and leaves the result unrestricted by opportunity value.
      /// </summary>
      public void FilterCustomersByOpportunityValue(decimal value, FilterComparisonOperator filterComparisonOperator, User user)
      {
         if (filterComparisonOperator == FilterComparisonOperator.Equal)
         {
            AddFilter(new Filter(OnlyCustomerWithOpportunityValueEqualStatement.Replace(UserIdMacro, UserIdOpportunityValueParameter),
               new DbDecimalParameter("@value", value),
               new DbIntParameter(UserIdOpportunityValueParameter, user.UserInternalId)));
         }
         else if (filterComparisonOperator == FilterComparisonOperator.LowerOrEqual)
         {
            AddFilter(new Filter(OnlyCustomerWithOpportunityValueLowerOrEqualStatement.Replace(UserIdMacro, UserIdOpportunityValueParameter),
               new DbDecimalParameter("@value", value),
               new DbIntParameter(UserIdOpportunityValueParameter, user.UserInternalId)));
         }
         else if (filterComparisonOperator == FilterComparisonOperator.GreaterOrEqual)
         {
            AddFilter(new Filter(OnlyCustomerWithOpportunityValueGreaterOrEqualStatement.Replace(UserIdMacro, UserIdOpportunityValueParameter),
               new DbDecimalParameter("@value", value),
               new DbIntParameter(UserIdOpportunityValueParameter, user.UserInternalId)));
         }
      }

      /// <summary>
      /// The same recommendation rules as the value statements, plus the priority test:
      /// high-priority flag, or a deployment active today.
      /// </summary>
      private const string OnlyCustomerWithPriorityOpportunitiesOnlyStatement = @"
      and exists(select 1 
           from Recommendation
           join RecommendationType on RecommendationType.RECT_ID = Recommendation.RECT_ID
           left outer join ActiveDeployment 
              on  Recommendation.REC_ID = ActiveDeployment.REC_ID
              and ActiveDeployment.CUS_ID = Customer.CUS_ID
              and (ActiveDeployment.AD_ValidFrom is null or date(ActiveDeployment.AD_ValidFrom) <= date('now', 'localtime'))
              and (ActiveDeployment.AD_ValidTill is null or date(ActiveDeployment.AD_ValidTill) >= date('now', 'localtime'))
          where Recommendation.CUS_ID = Customer.CUS_ID
            and (Recommendation.REC_ValidFrom is null or date(Recommendation.REC_ValidFrom) <= date('now', 'localtime'))
            and (Recommendation.REC_ValidTill is null or date(Recommendation.REC_ValidTill) >= date('now', 'localtime'))
            and exists( select 1
                          from CustomerST
                         where CustomerST.CUS_ID = Customer.CUS_ID
                           and CustomerST.ST_ID = Recommendation.ST_ID)
            and exists( select 1
                          from User_tabST
                         where User_tabST.USR_ID = %@userId%
                           and User_tabST.ST_ID = Recommendation.ST_ID)
            and (RecommendationType.GRP_IDUsr is null or exists(    select 1
                                                                      from UserGroup
                                                                inner join GroupDefinition GroupDefinition
                                                                        on UserGroup.GRP_ID = GroupDefinition.GRP_ID
                                                                       and GroupDefinition.GRP_INTTYPE = 3
                                                                       and date(Coalesce(GroupDefinition.GRP_FROM, date('now', 'localtime'))) <= date('now', 'localtime')
                                                                       and date(Coalesce(GroupDefinition.GRP_TILL, date('now', 'localtime'))) >= date('now', 'localtime')
                                                                     where UserGroup.GRP_ID = RecommendationType.GRP_IDUsr
                                                                       and UserGroup.USR_ID = %@userId%))
            and Recommendation.REC_Status = 1 and (Recommendation.REC_HighPriority = 1 or ActiveDeployment.AD_ID is not null) )";
      /// <summary>
      /// Also used by FilterCustomersWithAnyOpportunity, so the priority and any-opportunity
      /// filters bind the same parameter name to the user's ID.
      /// </summary>
      private const string UserIdOpportunityPriorityParameter = "@userIdOppPriority";
      public void FilterCustomersWithPriorityOpportunitiesOnly(User user)
      {
         // Replace turns both %@userId% places into @userIdOppPriority, and one parameter serves
         // both places.
         AddFilter(new Filter(OnlyCustomerWithPriorityOpportunitiesOnlyStatement.Replace(UserIdMacro, UserIdOpportunityPriorityParameter),
            new DbIntParameter(UserIdOpportunityPriorityParameter, user.UserInternalId)));
      }

      private const string OnlyCustomerWithAnyOpportunityStatement = @"
      and exists(select 1 
           from Recommendation
           join RecommendationType on RecommendationType.RECT_ID = Recommendation.RECT_ID
           left outer join ActiveDeployment 
              on  Recommendation.REC_ID = ActiveDeployment.REC_ID
              and ActiveDeployment.CUS_ID = Customer.CUS_ID
              and (ActiveDeployment.AD_ValidFrom is null or date(ActiveDeployment.AD_ValidFrom) <= date('now', 'localtime'))
              and (ActiveDeployment.AD_ValidTill is null or date(ActiveDeployment.AD_ValidTill) >= date('now', 'localtime'))
          where Recommendation.CUS_ID = Customer.CUS_ID
            and (Recommendation.REC_ValidFrom is null or date(Recommendation.REC_ValidFrom) <= date('now', 'localtime'))
            and (Recommendation.REC_ValidTill is null or date(Recommendation.REC_ValidTill) >= date('now', 'localtime'))
            and exists( select 1
                          from CustomerST
                         where CustomerST.CUS_ID = Customer.CUS_ID
                           and CustomerST.ST_ID = Recommendation.ST_ID)
            and exists( select 1
                          from User_tabST
                         where User_tabST.USR_ID = %@userId%
                           and User_tabST.ST_ID = Recommendation.ST_ID)
            and (RecommendationType.GRP_IDUsr is null or exists(    select 1
                                                                      from UserGroup
                                                                inner join GroupDefinition GroupDefinition
                                                                        on UserGroup.GRP_ID = GroupDefinition.GRP_ID
                                                                       and GroupDefinition.GRP_INTTYPE = 3
                                                                       and date(Coalesce(GroupDefinition.GRP_FROM, date('now', 'localtime'))) <= date('now', 'localtime')
                                                                       and date(Coalesce(GroupDefinition.GRP_TILL, date('now', 'localtime'))) >= date('now', 'localtime')
                                                                     where UserGroup.GRP_ID = RecommendationType.GRP_IDUsr
                                                                       and UserGroup.USR_ID = %@userId%))
            and Recommendation.REC_Status = 1)";

      public void FilterCustomersWithAnyOpportunity(User user)
      {
         // Needs at least one recommendation meeting the shared rules, whatever its priority. It
         // binds the same parameter name as the priority filter.
         AddFilter(new Filter(OnlyCustomerWithAnyOpportunityStatement.Replace(UserIdMacro, UserIdOpportunityPriorityParameter),
            new DbIntParameter(UserIdOpportunityPriorityParameter, user.UserInternalId)));
      }

      public void FilterCustomersFromUserRoute(User user)
      {
         // The user's internal ID picks the User_tab row whose selected route supplies the
         // customers.
         AddFilter(new Filter(OnlyCustomersFromUserRouteStatement, new DbIntParameter("userIdRouteFilter", user.UserInternalId)));
      }

      private string ReplaceCodelistItemsIds(string codelistStatement, IEnumerable<CodelistItem> codelistItems)
      {
         // Joins the items' internal IDs with commas. Items 4 and 9 give "4,9", so the template
         // reads "in (4,9)".
         return codelistStatement.Replace(MacroCodelistItemInternalIds, string.Join(",", codelistItems.Select(x => x.CodelistItemInternalId)));
      }
   }
}
