/*
 * Builds and queries the set of campaign records (MarkAct rows) visible in a given context by
 * handing SQL condition fragments and their parameters to the BusinessObjectCollection base. Three
 * constructors choose the filtering: user only, customer plus user, or an order draft, which adds
 * a wholesaler buying-period check, sales-team restrictions and optionally a campaign-type
 * assignment. Territory fragments carry placeholder macros that static helpers replace with
 * sales-team joins or with empty text before the fragment reaches the base. GetCampaignsRange
 * places the accumulated default and where conditions inside an aggregate query to find the
 * earliest start and latest end of the campaigns' periods. Each loaded campaign receives its own
 * copy of the shared document settings.
 */
namespace Ixritec.BusinessLayer.Campaigns
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using Codelists;
    using Customers;
    using Documents.Orders;
    using Documents.Orders.Repository;
    using Infrastructure;
    using Infrastructure.Database.DbWrappers;
    using Infrastructure.Pricing.Settings;
    using Users;
    /// <summary>
    /// Collection of campaigns keyed by the integer MA_ID column of the MarkAct table, sorted by
    /// MA_Name in every constructor.
    /// </summary>
    public class CampaignCollection : BusinessObjectCollection<int, Campaign>
    {
        /// <summary>
        /// Placeholder in the range query that is replaced with the current default and where
        /// conditions, so the range covers exactly the campaigns the collection would list.
        /// </summary>
        private const string CampaignRangeMacro = "%CampaignRangeMacro%";
        /// <summary>
        /// Placeholder for the table the range query reads; it is replaced with MarkActRowTable.
        /// </summary>
        private const string CampaignMarkActRowTableMacro = "%CampaignTableMacro%";
        private const string MarkActRowTable = "MarkAct";
        /// <summary>
        /// Placeholders inside CampaignTerritoryAssignmentCondition;
        /// GetCampaignTerritoryAssignmentCondition replaces each with a sales-team join or
        /// condition, or with empty text.
        /// </summary>
        private const string CampaignJoinUserPrimaryTerritoriesViewSalesTeamMacro = "%CampaignJoinUserPrimaryTerritoriesViewSalesTeamMacro%";
        private const string CampaignJoinUserSecondaryTerritorySalesTeamMacro = "%CampaignJoinUserSecondaryTerritorySalesTeamMacro%";
        private const string CampaignUserPrimaryTerritoryParentsSalesTeamMacro = "%CampaignUserPrimaryTerritoryParentsSalesTeamMacro%";
        private const string CampaignUserSecondaryTerritoryParentsSalesTeamMacro = "%CampaignUserSecondaryTerritoryParentsSalesTeamMacro%";
        private const string CampaignUserSecondaryTerritorySalesTeamMacro = "%CampaignUserSecondaryTerritorySalesTeamMacro%";

        /// <summary>
        /// Placeholders inside CampaignCusTerritoryCondition, filled the same way by
        /// GetCampaignCusTerritoryCondition.
        /// </summary>
        private const string CampaignJoinCustomerTerritorySalesTeamMacro = "%CampaignJoinCustomerTerritorySalesTeamMacro%";
        private const string CampaignCustomerTerritorySalesTeamMacro = "%CampaignCustomerTerritorySalesTeamMacro%";
        private const string CampaignCustomerTerritoryParentsSalesTeamMacro = "%CampaignCustomerTerritoryParentsSalesTeamMacro%";


        private const string OnlyCustomerStatement =
        @" AND
         (   (MarkAct.GRP_IDCus in (select CusGroup.GRP_ID 
                                      from CusGroup
                                      join GroupDefinition on GroupDefinition.GRP_ID = CusGroup.GRP_ID
                                     where CUS_ID = @customerId
                                       and Coalesce(date(GroupDefinition.GRP_From), date(@date)) <= date(@date) 
                                       and Coalesce(date(GroupDefinition.GRP_Till), date(@date)) >= date(@date)))
           or (MarkAct.GRP_IDCus is NULL))";

        private const string OnlyWithNotEmptyCustomerGroup =
        @" AND 
         (   (MarkAct.GRP_IDCus is null) 
          or (exists (select CusGroup.GRP_ID 
                      from CusGroup
                      join GroupDefinition on GroupDefinition.GRP_ID = CusGroup.GRP_ID
                     where CusGroup.GRP_ID = MarkAct.GRP_IDCus
                       and Coalesce(date(GroupDefinition.GRP_From), date(@date)) <= date(@date) 
                       and Coalesce(date(GroupDefinition.GRP_Till), date(@date)) >= date(@date))))";

        /// <summary>
        /// Keeps only campaigns with at least one MarkActRow whose product still exists in Product.
        /// </summary>
        private const string OnlyWithNotEmptyProductGroup =
        @" AND 
         (exists (select 1 
                    from MarkActRow
                        join Product 
                          on Product.PRD_ID = MarkActRow.PRD_ID
                   where MarkActRow.MA_ID = MarkAct.MA_ID))";

        private const string OnlyMaxAndMinPeriodDateStatement =
        @"select 
                                                                  Min(MinStart) as Start,
                                                                  Max(MaxEnd) as End 
                                                                from  
                                                                  (select Min(case when(MA_InstorePeriodStart is not null and MA_InstorePeriodEnd is not null) then date(MA_InstorePeriodStart) else date(@maxDate) end,
                                                                              case when(MA_WholesalerBuyingPeriodStart is not null and MA_WholesalerBuyingPeriodEnd is not null) then date(MA_WholesalerBuyingPeriodStart) else date(@maxDate) end,
                                                                              case when(MA_PlanningPeriodStart is not null and MA_PlanningPeriodEnd is not null) then date(MA_PlanningPeriodStart) else date(@maxDate) end) as MinStart,
                                                                          Max(case when(MA_InstorePeriodStart is not null and MA_InstorePeriodEnd is not null) then date(MA_InstorePeriodEnd) else date(@minDate) end,
                                                                              case when(MA_WholesalerBuyingPeriodStart is not null and MA_WholesalerBuyingPeriodEnd is not null) then date(MA_WholesalerBuyingPeriodEnd) else date(@minDate) end,
                                                                              case when(MA_PlanningPeriodStart is not null and MA_PlanningPeriodEnd is not null) then date(MA_PlanningPeriodEnd) else date(@minDate) end) as MaxEnd from %CampaignTableMacro% where 1=1 %CampaignRangeMacro%)";

        internal const string OnlyOrderCampaigStatement = @"
         and (MarkAct.MA_WholesalerBuyingPeriodStart is not null and date(MarkAct.MA_WholesalerBuyingPeriodStart) <= date(@dateForOnlyOrderCampaign)) 
         and (MarkAct.MA_WholesalerBuyingPeriodEnd is not null and date(MarkAct.MA_WholesalerBuyingPeriodEnd) >= date(@dateForOnlyOrderCampaign))";

        /// <summary>
        /// Keeps a campaign only when CodelistAssignment links the order type key (master) to the
        /// campaign's MA_Type (slave).
        /// </summary>
        internal const string OnlySpecificAvailableCampaignTypesStatement =
        @"
         and (exists (select 1 
                        from CodelistAssignment
                       where CodelistAssignment.CA_MasterCL_ID = @orderTypeClId
                         and CodelistAssignment.CA_MasterCL_Key = @orderTypeClKey
                         and CodelistAssignment.CA_SlaveCL_ID = @campaignTypeClId
                         and CodelistAssignment.CA_SlaveCL_Key = MarkAct.MA_Type))";

        internal const string CampaignTerritoryAssignmentCondition =
         @"
             and (   (MarkAct.TER_ID is null)
                  or ((MarkAct.MA_AssignedToSubterritories = 0 
                       and
                      (   (MarkAct.TER_ID in (select UserPrimaryTerritoriesView.TER_ID
                                                                  from UserPrimaryTerritoriesView
                                                                       %CampaignJoinUserPrimaryTerritoriesViewSalesTeamMacro% 
                                                                 where UserPrimaryTerritoriesView.USR_ID = @userId))
                       or (    MarkAct.TER_ID in (select TerritoryUserSecondary.TER_ID
                                                                      from TerritoryUserSecondary
                                                                           %CampaignJoinUserSecondaryTerritorySalesTeamMacro%  
                                                                     where TerritoryUserSecondary.USR_ID = @userId
                                                                       and Coalesce(date(TerritoryUserSecondary.TUS_From), date(@date)) <= date(@date) 
                                                                       and Coalesce(date(TerritoryUserSecondary.TUS_Till), date(@date)) >= date(@date)))
                      ))
                      or
                      (MarkAct.MA_AssignedToSubterritories = 1
                       and
                      (   (MarkAct.TER_ID in (select UserPrimaryTerritoriesParents.TER_ID
                                                                   from UserPrimaryTerritoriesView   
                                                                    %CampaignJoinUserPrimaryTerritoriesViewSalesTeamMacro% 
                                                                        join Territory as UserPrimaryTerritoriesParents                                                                    
                                                                          on UserPrimaryTerritoriesView.TER_IDPath like UserPrimaryTerritoriesParents.TER_IDPath || '%'
                                                                         %CampaignUserPrimaryTerritoryParentsSalesTeamMacro%
                                                                   where UserPrimaryTerritoriesView.USR_ID = @userId)
                          )
                       or (   MarkAct.TER_ID in (select SecondaryTerritoryParents.TER_ID
                                                                      from TerritoryUserSecondary                                                                 
                                                                        join Territory as SecondaryTerritory                                                                             
                                                                          on SecondaryTerritory.TER_ID = TerritoryUserSecondary.TER_ID
                                                                         %CampaignUserSecondaryTerritorySalesTeamMacro% 
                                                                        join Territory as SecondaryTerritoryParents                                                                    
                                                                          on SecondaryTerritory.TER_IDPath like SecondaryTerritoryParents.TER_IDPath || '%'
                                                                         %CampaignUserSecondaryTerritoryParentsSalesTeamMacro%   
                                                                   where TerritoryUserSecondary.USR_ID = @userId
                                                                     and Coalesce(date(TerritoryUserSecondary.TUS_From), date(@date)) <= date(@date) 
                                                                     and Coalesce(date(TerritoryUserSecondary.TUS_Till), date(@date)) >= date(@date))
                            )
                      )))
                 )";

        /// <summary>
        /// Same territory rule as CampaignTerritoryAssignmentCondition, applied to the customer's
        /// CusTerr territories, without any validity-date check.
        /// </summary>
        internal const string CampaignCusTerritoryCondition =
         @"
         and (   (MarkAct.TER_ID is null)
              or ((    MarkAct.MA_AssignedToSubterritories  = 0 
                   and MarkAct.TER_ID in (select CusTerr.TER_ID
                                                              from CusTerr
                                                                   %CampaignJoinCustomerTerritorySalesTeamMacro%
                                                             where CusTerr.CUS_ID = @customerId)                                                             
                  )
                  or
                  (    MarkAct.MA_AssignedToSubterritories = 1
                   and MarkAct.TER_ID in (select CustomerTerritoryParents.TER_ID
                                                              from CusTerr                                                                 
                                                                   join Territory as CustomerTerritory                                                                             
                                                                     on CustomerTerritory.TER_ID = CusTerr.TER_ID
                                                                    %CampaignCustomerTerritorySalesTeamMacro%
                                                                   join Territory as CustomerTerritoryParents                                                                    
                                                                     on CustomerTerritory.TER_IDPath like CustomerTerritoryParents.TER_IDPath || '%'
                                                                    %CampaignCustomerTerritoryParentsSalesTeamMacro%
                                                              where CusTerr.CUS_ID = @customerId)
                  )
                 )
             )";

        /// <summary>
        /// Excludes scaled campaigns; added only on some platforms by
        /// AddDefaultConditionOnlyWithoutScaledCampaign.
        /// </summary>
        private const string OnlyWithoutScaledCampaign = @"
         and MarkAct.MA_ScaledCampaign = 0";

        private const string TerritoryJoinWithSalesTeamCondition = @" 
            join Territory as CampaignTerritory                                                                             
              on CampaignTerritory.TER_ID = {0}.TER_ID  
             and (@salesTeamId is null or CampaignTerritory.ST_ID = @salesTeamId) ";

        private const string SalesTeamCondition = @"and (@salesTeamId is null or {0}.ST_ID = @salesTeamId)";

        /// <summary>
        /// Built in each constructor and rebuilt before every range query, so it follows conditions
        /// added later.
        /// </summary>
        private string _campaignRangeStatement;

        private readonly DocumentSettings _documentSettings;

        private DateTime MinDate = new DateTime(1, 1, 1);

        private DateTime MaxDate = new DateTime(9999, 12, 31);

        public CampaignCollection(User user)
            : base("MA_ID", "MarkAct", OnlyWithNotEmptyCustomerGroup + OnlyWithNotEmptyProductGroup + GetCampaignTerritoryAssignmentCondition(), new DbDateParameter("date", CurrentDateTime.Instance.Get()), new DbIntParameter("userId", user.UserInternalId))
        {
            // Added before the range statement is built so that the statement includes it in its
            // condition text.
            AddDefaultConditionOnlyWithoutScaledCampaign();
            SetItemsOrder(new SortingDescription("MA_Name", SortingDirection.Ascending));
            this._campaignRangeStatement = OnlyMaxAndMinPeriodDateStatement.Replace(CampaignRangeMacro, DefaultConditionStatement + WhereConditionStatement).Replace(CampaignMarkActRowTableMacro, MarkActRowTable);
            _documentSettings = new DocumentSettings();
        }

        /// <summary>
        /// Listing for one customer: campaigns must fit both the customer's groups and territories
        /// and the user's territories.
        /// </summary>
        internal CampaignCollection(Customer customer, User user)
            : base("MA_ID", "MarkAct", OnlyCustomerStatement + OnlyWithNotEmptyProductGroup + GetCampaignCusTerritoryCondition() + GetCampaignTerritoryAssignmentCondition(), new DbIntParameter("customerId", customer.CustomerInternalId), new DbDateParameter("date", CurrentDateTime.Instance.Get()), new DbIntParameter("userId", user.UserInternalId))
        {
            AddDefaultConditionOnlyWithoutScaledCampaign();
            SetItemsOrder(new SortingDescription("MA_Name", SortingDirection.Ascending));
            this._campaignRangeStatement = OnlyMaxAndMinPeriodDateStatement.Replace(CampaignRangeMacro, DefaultConditionStatement + WhereConditionStatement).Replace(CampaignMarkActRowTableMacro, MarkActRowTable);
            _documentSettings = new DocumentSettings();
            // Each campaign created by Load receives this customer id through its copy of the
            // settings.
            this._documentSettings.CustomerInternalId = customer.CustomerInternalId;
        }

        internal CampaignCollection(OrderDraft orderDraft)
            : base(
                "MA_ID",
                "MarkAct",
                OnlyCustomerStatement + OnlyWithNotEmptyProductGroup + OnlyOrderCampaigStatement + GetCampaignCusTerritoryCondition(true) + GetCampaignTerritoryAssignmentCondition(true),
                new DbIntParameter("customerId", orderDraft.Customer.CustomerInternalId),
                new DbIntParameter("salesTeamId", orderDraft.SalesTeam?.SalesTeamInternalId),
                new DbDateParameter("date", CurrentDateTime.Instance.Get()),
                new DbIntParameter("userId", orderDraft.User.UserInternalId),
                new DbDateParameter("dateForOnlyOrderCampaign", CurrentDateTime.Instance.Get()))
        {
            AddDefaultConditionOnlyWithoutScaledCampaign();
            // The campaign-type restriction is added only when the order configuration requests
            // it. A null order type gives a null key, and an equality with NULL is not true in
            // SQL, so the exists test then finds no row.
            if (orderDraft.OrderConfigurationRepository.Value.GetIsSpecificAvailableCampaignTypes())
            {
                AddDefaultCondition(
                    OnlySpecificAvailableCampaignTypesStatement, new DbIntParameter("orderTypeClId", (int)CodelistItemId.OrderType),
                    new DbIntParameter("orderTypeClKey", orderDraft.Type?.CodelistItemInternalId),
                    new DbIntParameter("campaignTypeClId", (int)CodelistItemId.CampaignType));
            }

            SetItemsOrder(new SortingDescription("MA_Name", SortingDirection.Ascending));
            _campaignRangeStatement = OnlyMaxAndMinPeriodDateStatement.Replace(CampaignRangeMacro, DefaultConditionStatement + WhereConditionStatement).Replace(CampaignMarkActRowTableMacro, MarkActRowTable);
            _documentSettings = new DocumentSettings();
            // Pricing-related settings are taken from the draft and later copied into every loaded
            // campaign.
            CommonPricingRepository.SetDocumentSettings(orderDraft, this._documentSettings);
        }

        internal DocumentSettings DocumentSettings
        {
            get
            {
                return this._documentSettings;
            }
        }

        /// <summary>
        /// Typed overload that forwards a campaign filter builder to the base loader and returns
        /// the matching ids.
        /// </summary>
        public IEnumerable<int> LoadItems(CampaignCollectionFilterBuilder filterBuilder)
        {
            return base.LoadItems(filterBuilder);
        }

        public Tuple<DateTime?, DateTime?> GetCampaignsRange()
        {
            // Rebuilt here because conditions or filters may have changed since construction.
            this.ConcatCampaignRangeStatement();

            // The range query needs every parameter its condition text references, plus the two
            // sentinel dates.
            var range = new List<DbParameter>();
            range.AddRange(DefaultConditionParameters);
            range.AddRange(FilterParameters);
            range.Add(new DbDateParameter("minDate", this.MinDate));
            range.Add(new DbDateParameter("maxDate", this.MaxDate));

            Tuple<DateTime?, DateTime?> result = null;
            using (DbDataReaderRow it = DatabaseContext.Current.Database.ExecuteQueryTopOne(_campaignRangeStatement, true, range.ToArray()))
            {
                // No returned row gives a null result. An aggregate over zero campaigns yields
                // NULL columns, which GetValueOrDefault turns into the DateTime default, so
                // callers get a tuple rather than null in that case.
                if (it != null)
                {
                    result = new Tuple<DateTime?, DateTime?>(it.GetDateTimeValue("Start").GetValueOrDefault(), it.GetDateTimeValue("End").GetValueOrDefault());
                }
            }

            return result;
        }

        public Campaign GetCampaign(int campaignInternalId)
        {
            return GetObjectByInternalId(campaignInternalId);
        }

        public Campaign GetCampaignAtIndex(int index)
        {
            return GetObjectAtIndex(index);
        }

        /// <summary>
        /// Copies the shared settings so each campaign gets its own CampaignInternalId without
        /// changing the settings later loads copy.
        /// </summary>
        protected override Campaign Load(int primaryKey)
        {
            var docSettings = _documentSettings.Copy();
            docSettings.CampaignInternalId = primaryKey;
            return new Campaign(primaryKey, docSettings);
        }

        /// <summary>
        /// Fills the range query with the current conditions and the MarkAct table name.
        /// </summary>
        private void ConcatCampaignRangeStatement()
        {
            this._campaignRangeStatement = OnlyMaxAndMinPeriodDateStatement.Replace(CampaignRangeMacro, DefaultConditionStatement + WhereConditionStatement).Replace(CampaignMarkActRowTableMacro, MarkActRowTable);
        }

        private static string GetCampaignTerritoryAssignmentCondition(bool withSalesTeamCondition = false)
        {
            return CampaignTerritoryAssignmentCondition
                .Replace(CampaignJoinUserPrimaryTerritoriesViewSalesTeamMacro, withSalesTeamCondition ? string.Format(TerritoryJoinWithSalesTeamCondition, "UserPrimaryTerritoriesView") : string.Empty)
                .Replace(CampaignJoinUserSecondaryTerritorySalesTeamMacro, withSalesTeamCondition ? string.Format(TerritoryJoinWithSalesTeamCondition, "TerritoryUserSecondary") : string.Empty)
                .Replace(CampaignUserPrimaryTerritoryParentsSalesTeamMacro, withSalesTeamCondition ? string.Format(SalesTeamCondition, "UserPrimaryTerritoriesParents") : string.Empty)
                .Replace(CampaignUserSecondaryTerritorySalesTeamMacro, withSalesTeamCondition ? string.Format(SalesTeamCondition, "SecondaryTerritory") : string.Empty)
                .Replace(CampaignUserSecondaryTerritoryParentsSalesTeamMacro, withSalesTeamCondition ? string.Format(SalesTeamCondition, "SecondaryTerritoryParents") : string.Empty);
        }

        /// <summary>
        /// Same filling for the customer territory macros, using the CusTerr, CustomerTerritory and
        /// CustomerTerritoryParents aliases.
        /// </summary>
        private static string GetCampaignCusTerritoryCondition(bool withSalesTeamCondition = false)
        {
            return CampaignCusTerritoryCondition
                .Replace(CampaignJoinCustomerTerritorySalesTeamMacro, withSalesTeamCondition ? string.Format(TerritoryJoinWithSalesTeamCondition, "CusTerr") : string.Empty)
                .Replace(CampaignCustomerTerritorySalesTeamMacro, withSalesTeamCondition ? string.Format(SalesTeamCondition, "CustomerTerritory") : string.Empty)
                .Replace(CampaignCustomerTerritoryParentsSalesTeamMacro, withSalesTeamCondition ? string.Format(SalesTeamCondition, "CustomerTerritoryParents") : string.Empty);
        }

        /// <summary>
        /// Scaled campaigns are hidden only on Mobile and UWP; other platforms list them.
        /// </summary>
        private void AddDefaultConditionOnlyWithoutScaledCampaign()
        {
            if (BusinessLayerStateInternal.Instance.PlatformType == PlatformType.Mobile || BusinessLayerStateInternal.Instance.PlatformType == PlatformType.UWP)
            {
                this.AddDefaultCondition(OnlyWithoutScaledCampaign);
            }
        }
    }
}
