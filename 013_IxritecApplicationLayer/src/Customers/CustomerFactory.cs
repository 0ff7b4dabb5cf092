/*
 * Builds the customer list's filter objects, each filled with the choices that apply to the user
 * held in ApplicationSessionContext. The territory, contract, campaign, codelist and general-info
 * filters load their options when their getter is called. Each of those loads calls LoadItems on a
 * business-layer collection and wraps every business object in its application-layer counterpart.
 * The remaining getters only construct a filter and load nothing. Codelist filters also receive a
 * callback that, once items are picked, unwraps them to business items and adds the matching
 * condition to a CustomerCollectionFilterBuilder. Sales-team codelists and general-info
 * definitions are limited to the user's default sales team, while the plain customer codelists
 * load every value.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Ixritec.ApplicationLayer.Codelists;
using Ixritec.ApplicationLayer.Contracts;
using Ixritec.ApplicationLayer.Customers.Filters;
using Ixritec.ApplicationLayer.GeneralInfo;
using Ixritec.ApplicationLayer.Territories;
using Ixritec.BusinessLayer.Contracts;
using Ixritec.BusinessLayer.Codelists;
using Ixritec.BusinessLayer.Customers;
using Ixritec.BusinessLayer.SalesTeams;
using Ixritec.BusinessLayer.Territories;
using Ixritec.BusinessLayer.GeneralInfo.GenInfoDefinitions;
using CustomerContractFilter = Ixritec.ApplicationLayer.Customers.Filters.CustomerContractFilter;
using CustomerCampaignFilter = Ixritec.ApplicationLayer.Customers.Filters.CustomerCampaignFilter;
using TerritoryFilterType = Ixritec.ApplicationLayer.Customers.Filters.TerritoryFilterType;
using Ixritec.ApplicationLayer.Campaigns.Data;
using Ixritec.BusinessLayer.Campaigns;
using CustomerDirectFilter = Ixritec.ApplicationLayer.Customers.Filters.CustomerDirectFilter;
using ContractType = Ixritec.ApplicationLayer.Contracts.ContractType;
using CodelistItem = Ixritec.ApplicationLayer.Codelists.CodelistItem;
using Territory = Ixritec.ApplicationLayer.Territories.Territory;
using ContractStatus = Ixritec.ApplicationLayer.Contracts.ContractStatus;
using GenInfoType = Ixritec.BusinessLayer.GeneralInfo.GenInfoType;
using ApplicationGenInfoDefinitions = Ixritec.ApplicationLayer.GeneralInfo.GenInfoDefinitions;

namespace Ixritec.ApplicationLayer.Customers
{
    /// <summary>
    /// The class has no fields, so every getter reads the session user afresh and reloads its
    /// collections on each call. Repeated calls return new, independent filter instances.
    /// </summary>
    internal class CustomerFactory
    {
        /// <summary>
        /// Builds the entries in a fixed order. The My, My and subterritories, and Alternate
        /// entries come first, each present only when its query for the current user finds at least
        /// one territory. One entry then follows per assigned top territory. For a user with a
        /// primary territory, no subterritory, a secondary territory and top territories A and B,
        /// the list is My, Alternate, A, B. The first three kinds carry a null territory, so only
        /// their filter type tells them apart.
        /// </summary>
        public CustomerFilter GetTerritoryCustomerFilter()
        {
            List<TerritoryFilterValue> listOfTerritoryFilterValues = new List<TerritoryFilterValue>();

            // Add "My" to the list if the current user has primary territory
            TerritoryCollection primaryTerritories = new TerritoryCollection(false);
            // This builder carries only the condition that limits loading to the session user's
            // primary territory.
            TerritoryCollectionFilterBuilder filter = new TerritoryCollectionFilterBuilder();
            filter.FilterOnlyPrimaryTerritoryForUser(ApplicationSessionContext.Instance.CurrentUser.BlUser);
            primaryTerritories.LoadItems(filter);

            // The loaded territories are only counted; their contents are not passed into the
            // filter, so one or many give the same single My entry.
            if (primaryTerritories.Count > 0)
                listOfTerritoryFilterValues.Add(new TerritoryFilterValue(null, TerritoryFilterType.My));

            // Add "My and subterritories" to the list if the user has subterritory
            TerritoryCollection subterritories = new TerritoryCollection(false);
            // A new builder replaces the previous one, which already holds the primary-territory
            // condition, so this query carries only the subterritory condition.
            filter = new TerritoryCollectionFilterBuilder();
            filter.FilterOnlySubTerritoryForUser(ApplicationSessionContext.Instance.CurrentUser.BlUser);
            subterritories.LoadItems(filter);

            // With zero subterritories the My and subterritories entry is left out; the other
            // entries do not depend on this count.
            if (subterritories.Count > 0)
                listOfTerritoryFilterValues.Add(new TerritoryFilterValue(null, TerritoryFilterType.MyAndSubterritories));

            // Add "Alternate" to the list if the user has secondary territory
            TerritoryCollection secondaryTerritories = new TerritoryCollection(false);
            // Again a fresh builder, so the subterritory condition from the previous query is not
            // carried into this one.
            filter = new TerritoryCollectionFilterBuilder();
            filter.FilterOnlySecondaryTerritoryForUser(ApplicationSessionContext.Instance.CurrentUser.BlUser);
            secondaryTerritories.LoadItems(filter);

            // A secondary territory adds the Alternate entry even when the user has no primary
            // territory, since each check is independent.
            if (secondaryTerritories.Count > 0)
                listOfTerritoryFilterValues.Add(new TerritoryFilterValue(null, TerritoryFilterType.Alternate));

            // Add all remaining territories to the list

            var userTopTerritoriesBusinessObjects = ApplicationSessionContext.Instance.CurrentUser.BlUser.AssignedTopTerritories;
            // Top territories are loaded through the user object's own collection with no filter
            // builder, unlike the three queries above.
            userTopTerritoriesBusinessObjects.LoadItems();

            // ToList materialises the Territory wrappers once, so the next projection works over a
            // fixed list rather than re-reading the business collection.
            var userTopTerritoriesPresentationObjects = userTopTerritoriesBusinessObjects.Select(territory => new Territory(territory)).ToList();

            // Appended after the special entries. With no assigned top territories nothing is
            // added, so the filter may hold only special entries, or nothing at all.
            listOfTerritoryFilterValues.AddRange(userTopTerritoriesPresentationObjects.Select(x => new TerritoryFilterValue(x, TerritoryFilterType.Territory)).ToList());

            return new CustomerTerritoryFilter(listOfTerritoryFilterValues);
        }

        /// <summary>
        /// Offers every contract type loaded for the current user together with a fixed set of five
        /// statuses. The type list follows the data, while the status list changes only in this
        /// code.
        /// </summary>
        public CustomerFilter GetContractCustomerFilter()
        {
            List<ContractType> types = new List<ContractType>();
            // The collection is built around the session user's business object before loading, so
            // the types offered can differ between users.
            ContractTypeCollection businessTypes = new ContractTypeCollection(ApplicationSessionContext.Instance.CurrentUser.BlUser);
            businessTypes.LoadItems();
            // The ContractType alias at the top makes this the application-layer type, wrapping
            // each business contract type; without the alias both imported namespaces would make
            // the name ambiguous.
            types.AddRange(businessTypes.Select(x => new ContractType(x)));

            // Only these five ContractStatus values are offered, in this order, whatever contract
            // types were loaded.
            return new CustomerContractFilter(new List<ContractStatus>
                                              {
                                                  ContractStatus.Draft,
                                                  ContractStatus.Submitted,
                                                  ContractStatus.Signed,
                                                  ContractStatus.Active,
                                                  ContractStatus.Rejected
                                              }, types);
        }

        /// <summary>
        /// Pairs every possible campaign-type value with three fixed campaign period types.
        /// </summary>
        public CustomerFilter GetCampaignCustomerFilter()
        {
            List<CodelistItem> campaignTypes = new List<CodelistItem>();
            CodelistItemCollection campaignContractTypeCollection = Campaign.CampaignTypePossibleValues;
            // LoadItems is called with no builder, so campaign types are not limited by sales team
            // as the sales-team codelists are.
            campaignContractTypeCollection.LoadItems();
            // Each business codelist item is wrapped in the application-layer CodelistItem chosen
            // by the alias at the top.
            campaignTypes.AddRange(campaignContractTypeCollection.Select(x => new CodelistItem(x)));

            // Only these three CampaignPeriodType values are offered, in this order.
            return new CustomerCampaignFilter(new List<CampaignPeriodType>
                                              {
                                                  CampaignPeriodType.InStorePeriod,
                                                  CampaignPeriodType.PlanningPeriod,
                                                  CampaignPeriodType.WHBuyingPeriod
                                              }, campaignTypes);
        }

        /// <summary>
        /// Calls all twelve customer codelist builders at once, so each call runs twelve LoadItems.
        /// The filters come back in order from Codelist1 to Codelist12. A
        /// List&lt;CustomerCodelistFilter&gt; can be returned as IEnumerable&lt;CustomerFilter&gt;
        /// because IEnumerable&lt;T&gt; is covariant.
        /// </summary>
        public IEnumerable<CustomerFilter> GetCodelistCustomerFilters()
        {
            return new List<CustomerCodelistFilter>
                   {
                       GetCodelist1CustomerFilter(),
                       GetCodelist2CustomerFilter(),
                       GetCodelist3CustomerFilter(),
                       GetCodelist4CustomerFilter(),
                       GetCodelist5CustomerFilter(),
                       GetCodelist6CustomerFilter(),
                       GetCodelist7CustomerFilter(),
                       GetCodelist8CustomerFilter(),
                       GetCodelist9CustomerFilter(),
                       GetCodelist10CustomerFilter(),
                       GetCodelist11CustomerFilter(),
                       GetCodelist12CustomerFilter()
                   };
        }

        /// <summary>
        /// Creates one filter per general-info definition for the user's default sales team, in the
        /// order the collection yields them. Each filter is shaped by CreateGenInfoFilter according
        /// to the definition's data type.
        /// </summary>
        public IEnumerable<CustomerFilter> GetGenInfoCustomerFilters()
        {
            List<CustomerFilter> filters = new List<CustomerFilter>();
            // Definitions are scoped by DefaultSalesTeam, so users in different sales teams can
            // get different general-info filters.
            GenInfoDefinitionCollection definitions = BusinessLayer.Customers.Customer.GetGenInfoDefinitions(ApplicationSessionContext.Instance.CurrentUser.BlUser.DefaultSalesTeam);
            definitions.LoadItems();

            // CreateGenInfoFilter is passed as a method group. A definition whose type it does not
            // handle yields null, and that null is added to the list as it is.
            filters.AddRange(definitions.Select(CreateGenInfoFilter));

            return filters;
        }

        /// <summary>
        /// This and the following simple getters call parameterless constructors, so the factory
        /// loads nothing for them and each call returns a new instance.
        /// </summary>
        public CustomerFilter OrderBlockCustomerFilter()
        {
            return new CustomerOrderBlockFilter();
        }

        public CustomerFilter CreditBlockCustomerFilter()
        {
            return new CustomerCreditBlockFilter();
        }

        public CustomerFilter ActivityBlockCustomerFilter()
        {
            return new CustomerActivityBlockFilter();
        }
        /// <summary>
        /// Resolves through the using alias to the CustomerDirectFilter of the Filters namespace.
        /// </summary>
        public CustomerFilter DirectBlockCustomerFilter()
        {
            return new CustomerDirectFilter();
        }

        public CustomerFilter ProspectBlockCustomerFilter()
        {
            return new CustomerProspectFilter();
        }

        public CustomerFilter LastVisitCustomerFilter()
        {
            return new CustomerLastVisitFilter();
        }

        /// <summary>
        /// Constructed empty, like LastVisitCustomerFilter; this factory sets no data on it.
        /// </summary>
        public CustomerFilter NotVisitedSinceFilter()
        {
            return new CustomerNotVisitedSinceFilter();
        }

        public CustomerFilter WholesalerCustomerFilter()
        {
            return new CustomerWholesalerStatusFilter();
        }

        /// <summary>
        /// Same shape as GetCodelistCustomerFilters, but for the twelve sales-team codelists on
        /// CustomerSTData. Their values are limited to the user's default sales team, so each call
        /// runs twelve filtered loads.
        /// </summary>
        public IEnumerable<CustomerFilter> GetSTCodelistCustomerFilters()
        {
            return new List<CustomerCodelistFilter>
                   {
                       GetSTCodelist1CustomerFilter(),
                       GetSTCodelist2CustomerFilter(),
                       GetSTCodelist3CustomerFilter(),
                       GetSTCodelist4CustomerFilter(),
                       GetSTCodelist5CustomerFilter(),
                       GetSTCodelist6CustomerFilter(),
                       GetSTCodelist7CustomerFilter(),
                       GetSTCodelist8CustomerFilter(),
                       GetSTCodelist9CustomerFilter(),
                       GetSTCodelist10CustomerFilter(),
                       GetSTCodelist11CustomerFilter(),
                       GetSTCodelist12CustomerFilter()
                   };
        }

        public CustomerFilter StoreRatingFilter()
        {
            return new CustomerStoreRatingFilter();
        }

        /// <summary>
        /// Built with no arguments; this factory passes no location or distance data to the filter.
        /// </summary>
        public CustomerFilter DistanceFilter()
        {
            return new CustomerDistanceFilter();
        }

        public CustomerFilter GameQuestsFilter()
        {
            return new CustomerGameQuestsFilter();
        }

        /// <summary>
        /// The opportunity value and priority filters are constructed empty, like the other
        /// parameterless filters.
        /// </summary>
        public CustomerFilter GetOpportunityValueFilter()
        {
            return new CustomerOpportunityValueFilter();
        }

        public CustomerFilter GetOpportunityPriorityFilter()
        {
            return new CustomerOpportunityPriorityFilter();
        }

        /// <summary>
        /// Last of the parameterless getters; like the others, it reads nothing from the session
        /// user.
        /// </summary>
        public CustomerFilter GetCustomerRouteFilter()
        {
            return new CustomerRouteFilter();
        }

        /// <summary>
        /// Loads every value of customer codelist 1 and wraps each in the application CodelistItem.
        /// It then hands the filter its type, label, options and a callback that applies the chosen
        /// items. The collection is loaded with no builder, so values are not limited by sales
        /// team.
        /// </summary>
        private CustomerCodelistFilter GetCodelist1CustomerFilter()
        {
            CodelistItemCollection codelistItems = BusinessLayer.Customers.Customer.Codelist1PossibleValues;
            codelistItems.LoadItems();
            // ToList fixes the wrapped options now, so later enumeration by the filter does not
            // rerun the projection over the business collection.
            IEnumerable<CodelistItem> codelistItemsAsPresentation = codelistItems.Select(x => new CodelistItem(x)).ToList();

            // The filter type, label, value collection and callback must all refer to codelist 1.
            // Mixing numbers here would show one codelist's values but filter on another.
            return new CustomerCodelistFilter(CustomerFilterType.Codelist1,
                BusinessLayer.Customers.Customer.Codelist1Label,
                codelistItemsAsPresentation,
                (filter, codelist) => ExecuteSetFilterCodelist1(filter, codelist));
        }

        /// <summary>
        /// Same as the codelist 1 builder, except that every member used belongs to codelist 2.
        /// </summary>
        private CustomerCodelistFilter GetCodelist2CustomerFilter()
        {
            CodelistItemCollection codelistItems = BusinessLayer.Customers.Customer.Codelist2PossibleValues;
            codelistItems.LoadItems();
            IEnumerable<CodelistItem> codelistItemsAsPresentation = codelistItems.Select(x => new CodelistItem(x)).ToList();

            return new CustomerCodelistFilter(CustomerFilterType.Codelist2,
                BusinessLayer.Customers.Customer.Codelist2Label,
                codelistItemsAsPresentation,
                (filter, codelist) => ExecuteSetFilterCodelist2(filter, codelist));
        }

        /// <summary>
        /// Same pattern for codelist 3; keep the filter type, label, values and callback numbers in
        /// step.
        /// </summary>
        private CustomerCodelistFilter GetCodelist3CustomerFilter()
        {
            CodelistItemCollection codelistItems = BusinessLayer.Customers.Customer.Codelist3PossibleValues;
            codelistItems.LoadItems();
            IEnumerable<CodelistItem> codelistItemsAsPresentation = codelistItems.Select(x => new CodelistItem(x)).ToList();

            return new CustomerCodelistFilter(CustomerFilterType.Codelist3,
                BusinessLayer.Customers.Customer.Codelist3Label,
                codelistItemsAsPresentation,
                (filter, codelist) => ExecuteSetFilterCodelist3(filter, codelist));
        }

        private CustomerCodelistFilter GetCodelist4CustomerFilter()
        {
            CodelistItemCollection codelistItems = BusinessLayer.Customers.Customer.Codelist4PossibleValues;
            codelistItems.LoadItems();
            IEnumerable<CodelistItem> codelistItemsAsPresentation = codelistItems.Select(x => new CodelistItem(x)).ToList();

            return new CustomerCodelistFilter(CustomerFilterType.Codelist4,
                BusinessLayer.Customers.Customer.Codelist4Label,
                codelistItemsAsPresentation,
                (filter, codelist) => ExecuteSetFilterCodelist4(filter, codelist));
        }

        private CustomerCodelistFilter GetCodelist5CustomerFilter()
        {
            CodelistItemCollection codelistItems = BusinessLayer.Customers.Customer.Codelist5PossibleValues;
            codelistItems.LoadItems();
            IEnumerable<CodelistItem> codelistItemsAsPresentation = codelistItems.Select(x => new CodelistItem(x)).ToList();

            return new CustomerCodelistFilter(CustomerFilterType.Codelist5,
                BusinessLayer.Customers.Customer.Codelist5Label,
                codelistItemsAsPresentation,
                (filter, codelist) => ExecuteSetFilterCodelist5(filter, codelist));
        }

        /// <summary>
        /// Same pattern for codelist 6; if a collection has no items, the filter gets an empty
        /// option list rather than being left out.
        /// </summary>
        private CustomerCodelistFilter GetCodelist6CustomerFilter()
        {
            CodelistItemCollection codelistItems = BusinessLayer.Customers.Customer.Codelist6PossibleValues;
            codelistItems.LoadItems();
            IEnumerable<CodelistItem> codelistItemsAsPresentation = codelistItems.Select(x => new CodelistItem(x)).ToList();

            return new CustomerCodelistFilter(CustomerFilterType.Codelist6,
                BusinessLayer.Customers.Customer.Codelist6Label,
                codelistItemsAsPresentation,
                (filter, codelist) => ExecuteSetFilterCodelist6(filter, codelist));
        }

        private CustomerCodelistFilter GetCodelist7CustomerFilter()
        {
            CodelistItemCollection codelistItems = BusinessLayer.Customers.Customer.Codelist7PossibleValues;
            codelistItems.LoadItems();
            IEnumerable<CodelistItem> codelistItemsAsPresentation = codelistItems.Select(x => new CodelistItem(x)).ToList();

            return new CustomerCodelistFilter(CustomerFilterType.Codelist7,
                BusinessLayer.Customers.Customer.Codelist7Label,
                codelistItemsAsPresentation,
                (filter, codelist) => ExecuteSetFilterCodelist7(filter, codelist));
        }

        private CustomerCodelistFilter GetCodelist8CustomerFilter()
        {
            CodelistItemCollection codelistItems = BusinessLayer.Customers.Customer.Codelist8PossibleValues;
            codelistItems.LoadItems();
            IEnumerable<CodelistItem> codelistItemsAsPresentation = codelistItems.Select(x => new CodelistItem(x)).ToList();

            return new CustomerCodelistFilter(CustomerFilterType.Codelist8,
                BusinessLayer.Customers.Customer.Codelist8Label,
                codelistItemsAsPresentation,
                (filter, codelist) => ExecuteSetFilterCodelist8(filter, codelist));
        }

        private CustomerCodelistFilter GetCodelist9CustomerFilter()
        {
            CodelistItemCollection codelistItems = BusinessLayer.Customers.Customer.Codelist9PossibleValues;
            codelistItems.LoadItems();
            IEnumerable<CodelistItem> codelistItemsAsPresentation = codelistItems.Select(x => new CodelistItem(x)).ToList();

            return new CustomerCodelistFilter(CustomerFilterType.Codelist9,
                BusinessLayer.Customers.Customer.Codelist9Label,
                codelistItemsAsPresentation,
                (filter, codelist) => ExecuteSetFilterCodelist9(filter, codelist));
        }

        private CustomerCodelistFilter GetCodelist10CustomerFilter()
        {
            CodelistItemCollection codelistItems = BusinessLayer.Customers.Customer.Codelist10PossibleValues;
            codelistItems.LoadItems();
            IEnumerable<CodelistItem> codelistItemsAsPresentation = codelistItems.Select(x => new CodelistItem(x)).ToList();

            return new CustomerCodelistFilter(CustomerFilterType.Codelist10,
                BusinessLayer.Customers.Customer.Codelist10Label,
                codelistItemsAsPresentation,
                (filter, codelist) => ExecuteSetFilterCodelist10(filter, codelist));
        }

        private CustomerCodelistFilter GetCodelist11CustomerFilter()
        {
            CodelistItemCollection codelistItems = BusinessLayer.Customers.Customer.Codelist11PossibleValues;
            codelistItems.LoadItems();
            IEnumerable<CodelistItem> codelistItemsAsPresentation = codelistItems.Select(x => new CodelistItem(x)).ToList();

            return new CustomerCodelistFilter(CustomerFilterType.Codelist11,
                BusinessLayer.Customers.Customer.Codelist11Label,
                codelistItemsAsPresentation,
                (filter, codelist) => ExecuteSetFilterCodelist11(filter, codelist));
        }

        /// <summary>
        /// Last of the twelve. Adding a codelist would need a new builder, a new ExecuteSetFilter
        /// method and an entry in GetCodelistCustomerFilters.
        /// </summary>
        private CustomerCodelistFilter GetCodelist12CustomerFilter()
        {
            CodelistItemCollection codelistItems = BusinessLayer.Customers.Customer.Codelist12PossibleValues;
            codelistItems.LoadItems();
            IEnumerable<CodelistItem> codelistItemsAsPresentation = codelistItems.Select(x => new CodelistItem(x)).ToList();

            return new CustomerCodelistFilter(CustomerFilterType.Codelist12,
                BusinessLayer.Customers.Customer.Codelist12Label,
                codelistItemsAsPresentation,
                (filter, codelist) => ExecuteSetFilterCodelist12(filter, codelist));
        }

        /// <summary>
        /// Builds a new condition that limits codelist items to the session user's default sales
        /// team, passed as a one-element array. Each sales-team codelist builder calls this
        /// separately, so no builder object is shared between loads.
        /// </summary>
        private CodelistItemCollectionFilterBuilder CreateFilterForDefaultSalesTeam()
        {
            CodelistItemCollectionFilterBuilder filter = new CodelistItemCollectionFilterBuilder();
            filter.FilterCodelistItemForSalesTeams(new[]
            {
                ApplicationSessionContext.Instance.CurrentUser.BlUser.DefaultSalesTeam
            });

            return filter;
        }

        /// <summary>
        /// Differs from the plain codelist builders in reading values and label from CustomerSTData
        /// and loading them through CreateFilterForDefaultSalesTeam. Only items of the default
        /// sales team are offered; with none matching, the option list is empty.
        /// </summary>
        private CustomerCodelistFilter GetSTCodelist1CustomerFilter()
        {
            CodelistItemCollection codelistItems = BusinessLayer.Customers.CustomerSTData.STCodelist1PossibleValues;
            codelistItems.LoadItems(CreateFilterForDefaultSalesTeam());
            IEnumerable<CodelistItem> codelistItemsAsPresentation = codelistItems.Select(x => new CodelistItem(x)).ToList();

            // The SalesTeamCodelist1 filter type keeps this filter apart from Codelist1, although
            // both are CustomerCodelistFilter instances.
            return new CustomerCodelistFilter(CustomerFilterType.SalesTeamCodelist1,
                BusinessLayer.Customers.CustomerSTData.STCodelist1Label,
                codelistItemsAsPresentation,
                (filter, codelist) => ExecuteSetFilterSTCodelist1(filter, codelist));
        }

        /// <summary>
        /// Same as the sales-team codelist 1 builder, with every member switched to number 2.
        /// </summary>
        private CustomerCodelistFilter GetSTCodelist2CustomerFilter()
        {
            CodelistItemCollection codelistItems = BusinessLayer.Customers.CustomerSTData.STCodelist2PossibleValues;
            codelistItems.LoadItems(CreateFilterForDefaultSalesTeam());
            IEnumerable<CodelistItem> codelistItemsAsPresentation = codelistItems.Select(x => new CodelistItem(x)).ToList();

            return new CustomerCodelistFilter(CustomerFilterType.SalesTeamCodelist2,
                BusinessLayer.Customers.CustomerSTData.STCodelist2Label,
                codelistItemsAsPresentation,
                (filter, codelist) => ExecuteSetFilterSTCodelist2(filter, codelist));
        }

        private CustomerCodelistFilter GetSTCodelist3CustomerFilter()
        {
            CodelistItemCollection codelistItems = BusinessLayer.Customers.CustomerSTData.STCodelist3PossibleValues;
            codelistItems.LoadItems(CreateFilterForDefaultSalesTeam());
            IEnumerable<CodelistItem> codelistItemsAsPresentation = codelistItems.Select(x => new CodelistItem(x)).ToList();

            return new CustomerCodelistFilter(CustomerFilterType.SalesTeamCodelist3,
                BusinessLayer.Customers.CustomerSTData.STCodelist3Label,
                codelistItemsAsPresentation,
                (filter, codelist) => ExecuteSetFilterSTCodelist3(filter, codelist));
        }

        private CustomerCodelistFilter GetSTCodelist4CustomerFilter()
        {
            CodelistItemCollection codelistItems = BusinessLayer.Customers.CustomerSTData.STCodelist4PossibleValues;
            codelistItems.LoadItems(CreateFilterForDefaultSalesTeam());
            IEnumerable<CodelistItem> codelistItemsAsPresentation = codelistItems.Select(x => new CodelistItem(x)).ToList();

            return new CustomerCodelistFilter(CustomerFilterType.SalesTeamCodelist4,
                BusinessLayer.Customers.CustomerSTData.STCodelist4Label,
                codelistItemsAsPresentation,
                (filter, codelist) => ExecuteSetFilterSTCodelist4(filter, codelist));
        }

        private CustomerCodelistFilter GetSTCodelist5CustomerFilter()
        {
            CodelistItemCollection codelistItems = BusinessLayer.Customers.CustomerSTData.STCodelist5PossibleValues;
            codelistItems.LoadItems(CreateFilterForDefaultSalesTeam());
            IEnumerable<CodelistItem> codelistItemsAsPresentation = codelistItems.Select(x => new CodelistItem(x)).ToList();

            return new CustomerCodelistFilter(CustomerFilterType.SalesTeamCodelist5,
                BusinessLayer.Customers.CustomerSTData.STCodelist5Label,
                codelistItemsAsPresentation,
                (filter, codelist) => ExecuteSetFilterSTCodelist5(filter, codelist));
        }

        private CustomerCodelistFilter GetSTCodelist6CustomerFilter()
        {
            CodelistItemCollection codelistItems = BusinessLayer.Customers.CustomerSTData.STCodelist6PossibleValues;
            codelistItems.LoadItems(CreateFilterForDefaultSalesTeam());
            IEnumerable<CodelistItem> codelistItemsAsPresentation = codelistItems.Select(x => new CodelistItem(x)).ToList();

            return new CustomerCodelistFilter(CustomerFilterType.SalesTeamCodelist6,
                BusinessLayer.Customers.CustomerSTData.STCodelist6Label,
                codelistItemsAsPresentation,
                (filter, codelist) => ExecuteSetFilterSTCodelist6(filter, codelist));
        }

        /// <summary>
        /// Same pattern for sales-team codelist 7; the filter type, label, values and callback must
        /// share the number.
        /// </summary>
        private CustomerCodelistFilter GetSTCodelist7CustomerFilter()
        {
            CodelistItemCollection codelistItems = BusinessLayer.Customers.CustomerSTData.STCodelist7PossibleValues;
            codelistItems.LoadItems(CreateFilterForDefaultSalesTeam());
            IEnumerable<CodelistItem> codelistItemsAsPresentation = codelistItems.Select(x => new CodelistItem(x)).ToList();

            return new CustomerCodelistFilter(CustomerFilterType.SalesTeamCodelist7,
                BusinessLayer.Customers.CustomerSTData.STCodelist7Label,
                codelistItemsAsPresentation,
                (filter, codelist) => ExecuteSetFilterSTCodelist7(filter, codelist));
        }

        private CustomerCodelistFilter GetSTCodelist8CustomerFilter()
        {
            CodelistItemCollection codelistItems = BusinessLayer.Customers.CustomerSTData.STCodelist8PossibleValues;
            codelistItems.LoadItems(CreateFilterForDefaultSalesTeam());
            IEnumerable<CodelistItem> codelistItemsAsPresentation = codelistItems.Select(x => new CodelistItem(x)).ToList();

            return new CustomerCodelistFilter(CustomerFilterType.SalesTeamCodelist8,
                BusinessLayer.Customers.CustomerSTData.STCodelist8Label,
                codelistItemsAsPresentation,
                (filter, codelist) => ExecuteSetFilterSTCodelist8(filter, codelist));
        }

        private CustomerCodelistFilter GetSTCodelist9CustomerFilter()
        {
            CodelistItemCollection codelistItems = BusinessLayer.Customers.CustomerSTData.STCodelist9PossibleValues;
            codelistItems.LoadItems(CreateFilterForDefaultSalesTeam());
            IEnumerable<CodelistItem> codelistItemsAsPresentation = codelistItems.Select(x => new CodelistItem(x)).ToList();

            return new CustomerCodelistFilter(CustomerFilterType.SalesTeamCodelist9,
                BusinessLayer.Customers.CustomerSTData.STCodelist9Label,
                codelistItemsAsPresentation,
                (filter, codelist) => ExecuteSetFilterSTCodelist9(filter, codelist));
        }

        private CustomerCodelistFilter GetSTCodelist10CustomerFilter()
        {
            CodelistItemCollection codelistItems = BusinessLayer.Customers.CustomerSTData.STCodelist10PossibleValues;
            codelistItems.LoadItems(CreateFilterForDefaultSalesTeam());
            IEnumerable<CodelistItem> codelistItemsAsPresentation = codelistItems.Select(x => new CodelistItem(x)).ToList();

            return new CustomerCodelistFilter(CustomerFilterType.SalesTeamCodelist10,
                BusinessLayer.Customers.CustomerSTData.STCodelist10Label,
                codelistItemsAsPresentation,
                (filter, codelist) => ExecuteSetFilterSTCodelist10(filter, codelist));
        }

        private CustomerCodelistFilter GetSTCodelist11CustomerFilter()
        {
            CodelistItemCollection codelistItems = BusinessLayer.Customers.CustomerSTData.STCodelist11PossibleValues;
            codelistItems.LoadItems(CreateFilterForDefaultSalesTeam());
            IEnumerable<CodelistItem> codelistItemsAsPresentation = codelistItems.Select(x => new CodelistItem(x)).ToList();

            return new CustomerCodelistFilter(CustomerFilterType.SalesTeamCodelist11,
                BusinessLayer.Customers.CustomerSTData.STCodelist11Label,
                codelistItemsAsPresentation,
                (filter, codelist) => ExecuteSetFilterSTCodelist11(filter, codelist));
        }

        /// <summary>
        /// Last sales-team codelist. A new number needs a builder, an ExecuteSetFilterSTCodelist
        /// method and an entry in GetSTCodelistCustomerFilters.
        /// </summary>
        private CustomerCodelistFilter GetSTCodelist12CustomerFilter()
        {
            CodelistItemCollection codelistItems = BusinessLayer.Customers.CustomerSTData.STCodelist12PossibleValues;
            codelistItems.LoadItems(CreateFilterForDefaultSalesTeam());
            IEnumerable<CodelistItem> codelistItemsAsPresentation = codelistItems.Select(x => new CodelistItem(x)).ToList();

            return new CustomerCodelistFilter(CustomerFilterType.SalesTeamCodelist12,
                BusinessLayer.Customers.CustomerSTData.STCodelist12Label,
                codelistItemsAsPresentation,
                (filter, codelist) => ExecuteSetFilterSTCodelist12(filter, codelist));
        }

        /// <summary>
        /// Callback for the codelist 1 filter. It unwraps the chosen application items to their
        /// business items and adds them as the codelist 1 condition on the given builder. The work
        /// is synchronous, so Task.FromResult(0) returns an already finished Task to satisfy the
        /// Task-returning signature.
        /// </summary>
        private Task ExecuteSetFilterCodelist1(CustomerCollectionFilterBuilder filter, IEnumerable<CodelistItem> codelistItems)
        {
            // Select is deferred, so the chosen items are read when the builder enumerates this
            // sequence, not at this line.
            filter.FilterCustomersWhereCodelist1ValueIs(codelistItems.Select(x => x.BlCodelistItem));
            return Task.FromResult(0);
        }

        /// <summary>
        /// Same as the codelist 1 callback, but the condition goes to codelist 2 on the builder.
        /// </summary>
        private Task ExecuteSetFilterCodelist2(CustomerCollectionFilterBuilder filter, IEnumerable<CodelistItem> codelistItems)
        {
            filter.FilterCustomersWhereCodelist2ValueIs(codelistItems.Select(x => x.BlCodelistItem));
            return Task.FromResult(0);
        }

        private Task ExecuteSetFilterCodelist3(CustomerCollectionFilterBuilder filter, IEnumerable<CodelistItem> codelistItems)
        {
            filter.FilterCustomersWhereCodelist3ValueIs(codelistItems.Select(x => x.BlCodelistItem));
            return Task.FromResult(0);
        }

        private Task ExecuteSetFilterCodelist4(CustomerCollectionFilterBuilder filter, IEnumerable<CodelistItem> codelistItems)
        {
            filter.FilterCustomersWhereCodelist4ValueIs(codelistItems.Select(x => x.BlCodelistItem));
            return Task.FromResult(0);
        }

        private Task ExecuteSetFilterCodelist5(CustomerCollectionFilterBuilder filter, IEnumerable<CodelistItem> codelistItems)
        {
            filter.FilterCustomersWhereCodelist5ValueIs(codelistItems.Select(x => x.BlCodelistItem));
            return Task.FromResult(0);
        }

        private Task ExecuteSetFilterCodelist6(CustomerCollectionFilterBuilder filter, IEnumerable<CodelistItem> codelistItems)
        {
            filter.FilterCustomersWhereCodelist6ValueIs(codelistItems.Select(x => x.BlCodelistItem));
            return Task.FromResult(0);
        }

        /// <summary>
        /// Codelist 7 callback; an empty selection passes an empty sequence, and what that means is
        /// decided by the builder.
        /// </summary>
        private Task ExecuteSetFilterCodelist7(CustomerCollectionFilterBuilder filter, IEnumerable<CodelistItem> codelistItems)
        {
            filter.FilterCustomersWhereCodelist7ValueIs(codelistItems.Select(x => x.BlCodelistItem));
            return Task.FromResult(0);
        }

        private Task ExecuteSetFilterCodelist8(CustomerCollectionFilterBuilder filter, IEnumerable<CodelistItem> codelistItems)
        {
            filter.FilterCustomersWhereCodelist8ValueIs(codelistItems.Select(x => x.BlCodelistItem));
            return Task.FromResult(0);
        }

        private Task ExecuteSetFilterCodelist9(CustomerCollectionFilterBuilder filter, IEnumerable<CodelistItem> codelistItems)
        {
            filter.FilterCustomersWhereCodelist9ValueIs(codelistItems.Select(x => x.BlCodelistItem));
            return Task.FromResult(0);
        }

        private Task ExecuteSetFilterCodelist10(CustomerCollectionFilterBuilder filter, IEnumerable<CodelistItem> codelistItems)
        {
            filter.FilterCustomersWhereCodelist10ValueIs(codelistItems.Select(x => x.BlCodelistItem));
            return Task.FromResult(0);
        }

        private Task ExecuteSetFilterCodelist11(CustomerCollectionFilterBuilder filter, IEnumerable<CodelistItem> codelistItems)
        {
            filter.FilterCustomersWhereCodelist11ValueIs(codelistItems.Select(x => x.BlCodelistItem));
            return Task.FromResult(0);
        }

        /// <summary>
        /// Last plain codelist callback; each one is tied to its builder only through the lambda in
        /// the matching GetCodelist method.
        /// </summary>
        private Task ExecuteSetFilterCodelist12(CustomerCollectionFilterBuilder filter, IEnumerable<CodelistItem> codelistItems)
        {
            filter.FilterCustomersWhereCodelist12ValueIs(codelistItems.Select(x => x.BlCodelistItem));
            return Task.FromResult(0);
        }

        /// <summary>
        /// Sales-team counterpart of the codelist callbacks: the unwrapping is the same, but the
        /// condition goes to the builder's STCodelist1 method.
        /// </summary>
        private Task ExecuteSetFilterSTCodelist1(CustomerCollectionFilterBuilder filter, IEnumerable<CodelistItem> codelistItems)
        {
            filter.FilterCustomersWhereSTCodelist1ValueIs(codelistItems.Select(x => x.BlCodelistItem));
            return Task.FromResult(0);
        }

        /// <summary>
        /// Same as the sales-team codelist 1 callback, for STCodelist2.
        /// </summary>
        private Task ExecuteSetFilterSTCodelist2(CustomerCollectionFilterBuilder filter, IEnumerable<CodelistItem> codelistItems)
        {
            filter.FilterCustomersWhereSTCodelist2ValueIs(codelistItems.Select(x => x.BlCodelistItem));
            return Task.FromResult(0);
        }

        private Task ExecuteSetFilterSTCodelist3(CustomerCollectionFilterBuilder filter, IEnumerable<CodelistItem> codelistItems)
        {
            filter.FilterCustomersWhereSTCodelist3ValueIs(codelistItems.Select(x => x.BlCodelistItem));
            return Task.FromResult(0);
        }

        private Task ExecuteSetFilterSTCodelist4(CustomerCollectionFilterBuilder filter, IEnumerable<CodelistItem> codelistItems)
        {
            filter.FilterCustomersWhereSTCodelist4ValueIs(codelistItems.Select(x => x.BlCodelistItem));
            return Task.FromResult(0);
        }

        private Task ExecuteSetFilterSTCodelist5(CustomerCollectionFilterBuilder filter, IEnumerable<CodelistItem> codelistItems)
        {
            filter.FilterCustomersWhereSTCodelist5ValueIs(codelistItems.Select(x => x.BlCodelistItem));
            return Task.FromResult(0);
        }

        private Task ExecuteSetFilterSTCodelist6(CustomerCollectionFilterBuilder filter, IEnumerable<CodelistItem> codelistItems)
        {
            filter.FilterCustomersWhereSTCodelist6ValueIs(codelistItems.Select(x => x.BlCodelistItem));
            return Task.FromResult(0);
        }

        private Task ExecuteSetFilterSTCodelist7(CustomerCollectionFilterBuilder filter, IEnumerable<CodelistItem> codelistItems)
        {
            filter.FilterCustomersWhereSTCodelist7ValueIs(codelistItems.Select(x => x.BlCodelistItem));
            return Task.FromResult(0);
        }

        private Task ExecuteSetFilterSTCodelist8(CustomerCollectionFilterBuilder filter, IEnumerable<CodelistItem> codelistItems)
        {
            filter.FilterCustomersWhereSTCodelist8ValueIs(codelistItems.Select(x => x.BlCodelistItem));
            return Task.FromResult(0);
        }

        private Task ExecuteSetFilterSTCodelist9(CustomerCollectionFilterBuilder filter, IEnumerable<CodelistItem> codelistItems)
        {
            filter.FilterCustomersWhereSTCodelist9ValueIs(codelistItems.Select(x => x.BlCodelistItem));
            return Task.FromResult(0);
        }

        private Task ExecuteSetFilterSTCodelist10(CustomerCollectionFilterBuilder filter, IEnumerable<CodelistItem> codelistItems)
        {
            filter.FilterCustomersWhereSTCodelist10ValueIs(codelistItems.Select(x => x.BlCodelistItem));
            return Task.FromResult(0);
        }

        private Task ExecuteSetFilterSTCodelist11(CustomerCollectionFilterBuilder filter, IEnumerable<CodelistItem> codelistItems)
        {
            filter.FilterCustomersWhereSTCodelist11ValueIs(codelistItems.Select(x => x.BlCodelistItem));
            return Task.FromResult(0);
        }

        /// <summary>
        /// Last sales-team callback; its completed Task carries no result that callers could use.
        /// </summary>
        private Task ExecuteSetFilterSTCodelist12(CustomerCollectionFilterBuilder filter, IEnumerable<CodelistItem> codelistItems)
        {
            filter.FilterCustomersWhereSTCodelist12ValueIs(codelistItems.Select(x => x.BlCodelistItem));
            return Task.FromResult(0);
        }

        /// <summary>
        /// Maps a business general-info definition to the filter for its data type, wrapping the
        /// definition in the application-layer definition class of that type. Each cast relies on
        /// definition.Type matching the runtime class; a mismatch throws InvalidCastException. A
        /// Type the switch does not list leaves filter null, and null is returned.
        /// </summary>
        private CustomerFilter CreateGenInfoFilter(GenInfoDefinition definition)
        {
            CustomerFilter filter = null;

            // Six types are handled: Date, Decimal, Logical, ManyFromMany, Text and OneFromMany.
            switch (definition.Type)
            {
                case GenInfoType.Date:
                    filter = new CustomerGenInfoDateFilter(new ApplicationGenInfoDefinitions.GenInfoOfTypeDateDefinition((GenInfoOfTypeDateDefinition)definition));
                    break;
                case GenInfoType.Decimal:
                    filter = new CustomerGenInfoDecimalFilter(new ApplicationGenInfoDefinitions.GenInfoOfTypeDecimalDefinition((GenInfoOfTypeDecimalDefinition)definition));
                    break;
                case GenInfoType.Logical:
                    filter = new CustomerGenInfoLogicalFilter(new ApplicationGenInfoDefinitions.GenInfoOfTypeLogicalDefinition((GenInfoOfTypeLogicalDefinition)definition));
                    break;
                case GenInfoType.ManyFromMany:
                    // The wrapped definition is kept in a local because it is needed twice: as the
                    // filter's definition and as the source of its answer options.
                    ApplicationGenInfoDefinitions.GenInfoOfTypeManyFromManyDefinition manyFromMany = new ApplicationGenInfoDefinitions.GenInfoOfTypeManyFromManyDefinition((GenInfoOfTypeManyFromManyDefinition)definition);
                    // The answer options are read once, while the filter is built, and passed in
                    // alongside the definition.
                    filter = new CustomerGenInfoManyFromManyFilter(manyFromMany, manyFromMany.GetPossibleAnswerOptions());
                    break;
                case GenInfoType.Text:
                    filter = new CustomerGenInfoTextFilter(new ApplicationGenInfoDefinitions.GenInfoOfTypeTextDefinition((GenInfoOfTypeTextDefinition)definition));
                    break;
                // One-from-many definitions use the same CustomerGenInfoManyFromManyFilter class
                // as many-from-many and are built the same way from their own answer options.
                case GenInfoType.OneFromMany:
                    ApplicationGenInfoDefinitions.GenInfoOfTypeOneFromManyDefinition oneFromMany = new ApplicationGenInfoDefinitions.GenInfoOfTypeOneFromManyDefinition((GenInfoOfTypeOneFromManyDefinition)definition);
                    filter = new CustomerGenInfoManyFromManyFilter(oneFromMany, oneFromMany.GetPossibleAnswerOptions());
                    break;
            }

            return filter;
        }
    }
}
