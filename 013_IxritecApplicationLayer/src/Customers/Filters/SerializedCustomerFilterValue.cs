/*
 * Converts customer filters to and from a flat data-contract object whose members carry fixed
 * upper-case names, with Newtonsoft converters on the codelist lists. The filter-taking
 * constructor passes each filter to LoadFilterValue, which copies that filter's value into the
 * matching member or nested settings object. SetFilterValue goes the other way: it first resolves
 * TerritoryInternalId into a TerritoryItem, then gives this object to each filter's SetNewValue.
 * Territory and route choices are held as an enum plus an id, and are written and read through
 * private int properties. The direct flag is stored inverted as INDIRECT.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Runtime.Serialization;
using System.Linq;
using Newtonsoft.Json;

using Ixritec.ApplicationLayer.Core.AyncSupport;
using Ixritec.ApplicationLayer.Recommendations;

namespace Ixritec.ApplicationLayer.Customers.Filters
{
    [DataContract]
    internal class SerializedCustomerFilterValue
    {
        /// <summary>
        /// Creates every nested settings object and the GenInfo list, so a new instance has no null
        /// settings to write into. The codelist lists, the flags and the territory and route values
        /// stay null until something sets them.
        /// </summary>
        internal SerializedCustomerFilterValue()
        {
            this.GenInfoFilterSettings = new List<SerializedGenInfoFilterSetting>();
            this.CampaignFilterSettings = new SerializedCampaignsFilterSettings();
            this.StoreRatingFilterSettings = new SerializedStoreRatingFilterSettings();
            // Date is created here as well, because the Contract case in LoadFilterValue writes
            // Date.ContractDateOperator and Date.ContractValidFrom without checking Date for null.
            this.ContractFilterSettings = new SerializedContractFilterSettings() { Date = new SerializedContractDateFilterSettings() };
            this.OpportunityValueFilterSettings = new SerializedOpportunityValueFilterSettings();
            this.DistanceFilterSettings = new SerializedDistanceFilterSettings();
        }

        /// <summary>
        /// Builds the serialized form from live filters. Setup repeats the default constructor,
        /// then each filter is loaded in the order given. A null filters sequence throws when the
        /// loop starts. With two filters of the same type, most cases keep the later value, but
        /// GenInfo filters add to one list, so all of them are kept.
        /// </summary>
        internal SerializedCustomerFilterValue(string fulltext, CustomerSorting sorting, IEnumerable<CustomerFilter> filters)
        {
            this.Fulltext = fulltext;
            this.Sorting = sorting;

            // These must exist before the loop below, because LoadFilterValue assigns into their
            // members and appends to the GenInfo list rather than replacing them.
            this.GenInfoFilterSettings = new List<SerializedGenInfoFilterSetting>();
            this.CampaignFilterSettings = new SerializedCampaignsFilterSettings();
            this.StoreRatingFilterSettings = new SerializedStoreRatingFilterSettings();
            this.ContractFilterSettings = new SerializedContractFilterSettings() { Date = new SerializedContractDateFilterSettings() };
            this.OpportunityValueFilterSettings = new SerializedOpportunityValueFilterSettings();
            this.DistanceFilterSettings = new SerializedDistanceFilterSettings();

            foreach (CustomerFilter filter in filters)
            {
                // The filter's own Type chooses the switch branch, and that branch casts the
                // filter to a concrete class. If the Type does not match the runtime class, an
                // InvalidCastException is thrown.
                this.LoadFilterValue(filter.Type, filter);
            }
        }

        #region DataMember attributes

        [DataMember(Name = "FULLTEXT")]
        internal string Fulltext { get; set; }

        /// <summary>
        /// The twelve customer codelists and the twelve sales-team codelists that follow hold item
        /// internal ids. Each list is null when its filter was never loaded. It is an empty list
        /// when the filter was loaded with no values, so the two cases stay distinct.
        /// </summary>
        [DataMember(Name = "CODELIST_CUSTOMER_CL1")]
        [JsonConverter(typeof(CustomerListJsonConverterWithHistoricalValuesAsSingleObject<int>))]
        internal List<int> Codelist1InternalIds { get; set; }

        [DataMember(Name = "CODELIST_CUSTOMER_CL2")]
        [JsonConverter(typeof(CustomerListJsonConverterWithHistoricalValuesAsSingleObject<int>))]
        internal List<int> Codelist2InternalIds { get; set; }

        [DataMember(Name = "CODELIST_CUSTOMER_CL3")]
        [JsonConverter(typeof(CustomerListJsonConverterWithHistoricalValuesAsSingleObject<int>))]
        internal List<int> Codelist3InternalIds { get; set; }

        [DataMember(Name = "CODELIST_CUSTOMER_CL4")]
        [JsonConverter(typeof(CustomerListJsonConverterWithHistoricalValuesAsSingleObject<int>))]
        internal List<int> Codelist4InternalIds { get; set; }

        [DataMember(Name = "CODELIST_CUSTOMER_CL5")]
        [JsonConverter(typeof(CustomerListJsonConverterWithHistoricalValuesAsSingleObject<int>))]
        internal List<int> Codelist5InternalIds { get; set; }

        [DataMember(Name = "CODELIST_CUSTOMER_CL6")]
        [JsonConverter(typeof(CustomerListJsonConverterWithHistoricalValuesAsSingleObject<int>))]
        internal List<int> Codelist6InternalIds { get; set; }

        [DataMember(Name = "CODELIST_CUSTOMER_CL7")]
        [JsonConverter(typeof(CustomerListJsonConverterWithHistoricalValuesAsSingleObject<int>))]
        internal List<int> Codelist7InternalIds { get; set; }

        [DataMember(Name = "CODELIST_CUSTOMER_CL8")]
        [JsonConverter(typeof(CustomerListJsonConverterWithHistoricalValuesAsSingleObject<int>))]
        internal List<int> Codelist8InternalIds { get; set; }

        [DataMember(Name = "CODELIST_CUSTOMER_CL9")]
        [JsonConverter(typeof(CustomerListJsonConverterWithHistoricalValuesAsSingleObject<int>))]
        internal List<int> Codelist9InternalIds { get; set; }

        [DataMember(Name = "CODELIST_CUSTOMER_CL10")]
        [JsonConverter(typeof(CustomerListJsonConverterWithHistoricalValuesAsSingleObject<int>))]
        internal List<int> Codelist10InternalIds { get; set; }

        [DataMember(Name = "CODELIST_CUSTOMER_CL11")]
        [JsonConverter(typeof(CustomerListJsonConverterWithHistoricalValuesAsSingleObject<int>))]
        internal List<int> Codelist11InternalIds { get; set; }

        [DataMember(Name = "CODELIST_CUSTOMER_CL12")]
        [JsonConverter(typeof(CustomerListJsonConverterWithHistoricalValuesAsSingleObject<int>))]
        internal List<int> Codelist12InternalIds { get; set; }

        [DataMember(Name = "ST_CODELIST_CUSTOMERST_CL1")]
        [JsonConverter(typeof(CustomerListJsonConverterWithHistoricalValuesAsSingleObject<int>))]
        internal List<int> StCodelist1InternalIds { get; set; }

        [DataMember(Name = "ST_CODELIST_CUSTOMERST_CL2")]
        [JsonConverter(typeof(CustomerListJsonConverterWithHistoricalValuesAsSingleObject<int>))]
        internal List<int> StCodelist2InternalIds { get; set; }

        [DataMember(Name = "ST_CODELIST_CUSTOMERST_CL3")]
        [JsonConverter(typeof(CustomerListJsonConverterWithHistoricalValuesAsSingleObject<int>))]
        internal List<int> StCodelist3InternalIds { get; set; }

        [DataMember(Name = "ST_CODELIST_CUSTOMERST_CL4")]
        [JsonConverter(typeof(CustomerListJsonConverterWithHistoricalValuesAsSingleObject<int>))]
        internal List<int> StCodelist4InternalIds { get; set; }

        [DataMember(Name = "ST_CODELIST_CUSTOMERST_CL5")]
        [JsonConverter(typeof(CustomerListJsonConverterWithHistoricalValuesAsSingleObject<int>))]
        internal List<int> StCodelist5InternalIds { get; set; }

        [DataMember(Name = "ST_CODELIST_CUSTOMERST_CL6")]
        [JsonConverter(typeof(CustomerListJsonConverterWithHistoricalValuesAsSingleObject<int>))]
        internal List<int> StCodelist6InternalIds { get; set; }

        [DataMember(Name = "ST_CODELIST_CUSTOMERST_CL7")]
        [JsonConverter(typeof(CustomerListJsonConverterWithHistoricalValuesAsSingleObject<int>))]
        internal List<int> StCodelist7InternalIds { get; set; }

        [DataMember(Name = "ST_CODELIST_CUSTOMERST_CL8")]
        [JsonConverter(typeof(CustomerListJsonConverterWithHistoricalValuesAsSingleObject<int>))]
        internal List<int> StCodelist8InternalIds { get; set; }

        [DataMember(Name = "ST_CODELIST_CUSTOMERST_CL9")]
        [JsonConverter(typeof(CustomerListJsonConverterWithHistoricalValuesAsSingleObject<int>))]
        internal List<int> StCodelist9InternalIds { get; set; }

        [DataMember(Name = "ST_CODELIST_CUSTOMERST_CL10")]
        [JsonConverter(typeof(CustomerListJsonConverterWithHistoricalValuesAsSingleObject<int>))]
        internal List<int> StCodelist10InternalIds { get; set; }

        [DataMember(Name = "ST_CODELIST_CUSTOMERST_CL11")]
        [JsonConverter(typeof(CustomerListJsonConverterWithHistoricalValuesAsSingleObject<int>))]
        internal List<int> StCodelist11InternalIds { get; set; }

        [DataMember(Name = "ST_CODELIST_CUSTOMERST_CL12")]
        [JsonConverter(typeof(CustomerListJsonConverterWithHistoricalValuesAsSingleObject<int>))]
        internal List<int> StCodelist12InternalIds { get; set; }
        
        /// <summary>
        /// Not a data member. It reaches the serialized data only through the private Territory
        /// property, which prefers this id over TerritoryFilterType.
        /// </summary>
        internal int? TerritoryInternalId { get; set; }

        /// <summary>
        /// Not serialized. InitTerritoryItem fills it from TerritoryInternalId, and only when a
        /// matching business-layer territory is found.
        /// </summary>
        internal Territories.Territory TerritoryItem { get; set; }

        [DataMember(Name = "ORDER_BLOCK")]
        internal bool? OrderBlockValue { get; set; }

        [DataMember(Name = "CREDIT_BLOCK")]
        internal bool? CreditBlockValue { get; set; }

        [DataMember(Name = "ACTIVITY_BLOCK")]
        internal bool? ActivityBlockValue { get; set; }

        /// <summary>
        /// Holds the inverse of the direct filter's value, because the serialized key is INDIRECT.
        /// Callers read it through DirectValue, which inverts it back.
        /// </summary>
        [DataMember(Name = "INDIRECT")]
        private bool? IndirectValue { get; set; }

        /// <summary>
        /// Null stays null and any other value is negated. For example, a direct filter value of
        /// true is stored as IndirectValue false and reads back here as true.
        /// </summary>
        internal bool? DirectValue
        {
            get
            {
                bool? indirect = this.IndirectValue;
                return indirect == null ? (bool?)null : !indirect.Value;
            }
        }

        [DataMember(Name = "WHOLESALER")]
        internal bool? WholesalerStatusValue { get; set; }

        [DataMember(Name = "PROSPECT")]
        internal bool? ProspectValue { get; set; }

        [DataMember(Name = "CAMPAIGN")]
        internal SerializedCampaignsFilterSettings CampaignFilterSettings { get; set; }

        [DataMember(Name = "GEN_INFO")]
        internal List<SerializedGenInfoFilterSetting> GenInfoFilterSettings { get; set; }

        [DataMember(Name = "SORT_BY")]
        internal CustomerSorting Sorting { get; set; }
        
        [DataMember(Name = "LAST_VISIT")]
        internal LastVisitFilterOption? LastVisit { get; set; }

        [DataMember(Name = "NOT_VISITED_SINCE_DATE")]
        internal DateTime? NotVisitedSince { get; set; }

        /// <summary>
        /// Not a data member. It is written and read only through the private Territory property,
        /// either as a cast int or, for positive values, as the Territory member together with an
        /// id.
        /// </summary>
        internal TerritoryFilterType? TerritoryFilterType { get; set; }

        [DataMember(Name = "RATING")]
        internal SerializedStoreRatingFilterSettings StoreRatingFilterSettings { get; set; }

        /// <summary>
        /// Not a data member. It is serialized through the private Route property as its int value.
        /// </summary>
        internal RouteFilterType? RouteFilterType { get; set; }

        /// <summary>
        /// Carries RouteFilterType under the ROUTE key as an int. The getter returns null when no
        /// route type is set.
        /// </summary>
        [DataMember(Name = "ROUTE")]
        private int? Route
        {
            get
            {
                return this.RouteFilterType == null ? (int?)null : (int)this.RouteFilterType;
            }
            set
            {
                // Only a negative value is cast back into RouteFilterType. Null, zero and positive
                // values leave RouteFilterType as it was.
                if (value != null && value.Value < 0)
                {
                    RouteFilterType = (Customers.Filters.RouteFilterType)value.Value;
                }
            }
        }

        /// <summary>
        /// Combines a territory id and a territory filter type into one int under the TERRITORY
        /// key. Positive numbers are territory ids, and zero or negative numbers are cast enum
        /// values.
        /// </summary>
        [DataMember(Name = "TERRITORY")]
        private int? Territory
        {
            get
            {
                // A non-null TerritoryInternalId wins over TerritoryFilterType. If both are null,
                // the result is null.
                return TerritoryInternalId != null ? TerritoryInternalId :
                       TerritoryFilterType == null ? (int?)null :
                       (int)TerritoryFilterType;
            }
            set
            {
                if (value != null)
                {
                    // A positive value is read as a territory id. For example, 42 sets
                    // TerritoryFilterType to Territory and TerritoryInternalId to 42, and the
                    // getter then returns 42.
                    if (value.Value > 0)
                    {
                        TerritoryFilterType = Customers.Filters.TerritoryFilterType.Territory;
                        TerritoryInternalId = value.Value;
                    }
                    else
                    {
                        // Zero or a negative value is cast straight into TerritoryFilterType, and
                        // TerritoryInternalId is not touched. For example, -1 becomes
                        // (TerritoryFilterType)(-1), and the getter returns -1 while the id stays
                        // null.
                        TerritoryFilterType = (Customers.Filters.TerritoryFilterType)value.Value;
                    }
                }
            }
        }

        [DataMember(Name = "CONTRACT")]
        internal SerializedContractFilterSettings ContractFilterSettings { get; set; }

        [DataMember(Name = "DISTANCE")]
        internal SerializedDistanceFilterSettings DistanceFilterSettings { get; set; }

        [DataMember(Name = "GAME_QUESTS")]
        internal bool? GameQuests { get; set; }

        [DataMember(Name = "OPPORTUNITY_VALUE")]
        internal SerializedOpportunityValueFilterSettings OpportunityValueFilterSettings { get; set; }

        [DataMember(Name = "OPPORTUNITY_PRIORITY")]
        internal bool? OpportunityPriorityFilterSettings { get; set; }

        #endregion

        /// <summary>
        /// Pushes the stored values back into live filters. Each filter's SetNewValue receives this
        /// whole object, not a single member.
        /// </summary>
        internal async Task SetFilterValue(IEnumerable<CustomerFilter> filters)
        {
            // Runs before any filter is updated, so TerritoryItem is already resolved when a
            // filter reads it from this object. Reversing the order would leave TerritoryItem
            // unset at that point.
            await this.InitTerritoryItem();

            foreach (CustomerFilter filter in filters)
            {
                filter.SetNewValue(this);
            }
        }

        /// <summary>
        /// Flattens one filter into this object, choosing the branch from filterType. Any filter
        /// type without a case is ignored. Each case casts the filter to the class that goes with
        /// its type.
        /// </summary>
        private void LoadFilterValue(CustomerFilterType filterType, CustomerFilter filter)
        {
            switch (filterType)
            {
                case CustomerFilterType.Territory:
                    // The id is null when no specific territory is chosen. The filter type is
                    // always copied, so a type with no territory still serializes through the
                    // Territory property.
                    TerritoryFilterValue territoryValue = ((CustomerTerritoryFilter)filter).Value;

                    this.TerritoryInternalId = territoryValue.Territory == null ? (int?)null :
                                               territoryValue.Territory.TerritoryInternalId;
                    this.TerritoryFilterType = territoryValue.Type;
                    break;
                case CustomerFilterType.Route:
                    this.RouteFilterType = ((CustomerRouteFilter)filter).Value;
                    break;
                case CustomerFilterType.Contract:
                    ContractFilterValue contractValue = ((CustomerContractFilter)filter).Value;

                    // The contract type list keeps only each business-layer contract type's
                    // internal id, not the whole object. The Date members are written into the
                    // object created in the constructor.
                    this.ContractFilterSettings.ContractStatuses = contractValue.ContractStatusValues;
                    this.ContractFilterSettings.ContractTypeInternalIds = contractValue.ContractTypeValues.Select(x => x.BlContractType.ContractTypeInternalId).ToList();
                    this.ContractFilterSettings.Date.ContractDateOperator = contractValue.Operator;
                    this.ContractFilterSettings.Date.ContractValidFrom = contractValue.Date;
                    break;
                case CustomerFilterType.Codelist1:
                    // Each codelist case keeps only the item internal ids of the chosen values. It
                    // replaces any list set earlier for the same codelist.
                    this.Codelist1InternalIds = ((CustomerCodelistFilter)filter).Values.Select(x => x.CodelistItemInternalId).ToList();
                    break;
                case CustomerFilterType.Codelist2:
                    this.Codelist2InternalIds = ((CustomerCodelistFilter)filter).Values.Select(x => x.CodelistItemInternalId).ToList();
                    break;
                case CustomerFilterType.Codelist3:
                    this.Codelist3InternalIds = ((CustomerCodelistFilter)filter).Values.Select(x => x.CodelistItemInternalId).ToList();
                    break;
                case CustomerFilterType.Codelist4:
                    this.Codelist4InternalIds = ((CustomerCodelistFilter)filter).Values.Select(x => x.CodelistItemInternalId).ToList();
                    break;
                case CustomerFilterType.Codelist5:
                    this.Codelist5InternalIds = ((CustomerCodelistFilter)filter).Values.Select(x => x.CodelistItemInternalId).ToList();
                    break;
                case CustomerFilterType.Codelist6:
                    this.Codelist6InternalIds = ((CustomerCodelistFilter)filter).Values.Select(x => x.CodelistItemInternalId).ToList();
                    break;
                case CustomerFilterType.Codelist7:
                    this.Codelist7InternalIds = ((CustomerCodelistFilter)filter).Values.Select(x => x.CodelistItemInternalId).ToList();
                    break;
                case CustomerFilterType.Codelist8:
                    this.Codelist8InternalIds = ((CustomerCodelistFilter)filter).Values.Select(x => x.CodelistItemInternalId).ToList();
                    break;
                case CustomerFilterType.Codelist9:
                    this.Codelist9InternalIds = ((CustomerCodelistFilter)filter).Values.Select(x => x.CodelistItemInternalId).ToList();
                    break;
                case CustomerFilterType.Codelist10:
                    this.Codelist10InternalIds = ((CustomerCodelistFilter)filter).Values.Select(x => x.CodelistItemInternalId).ToList();
                    break;
                case CustomerFilterType.Codelist11:
                    this.Codelist11InternalIds = ((CustomerCodelistFilter)filter).Values.Select(x => x.CodelistItemInternalId).ToList();
                    break;
                case CustomerFilterType.Codelist12:
                    this.Codelist12InternalIds = ((CustomerCodelistFilter)filter).Values.Select(x => x.CodelistItemInternalId).ToList();
                    break;
                // Sales-team codelists use the same projection, but store into the St-prefixed
                // lists, whose keys begin with ST_.
                case CustomerFilterType.SalesTeamCodelist1:
                    this.StCodelist1InternalIds = ((CustomerCodelistFilter)filter).Values.Select(x => x.CodelistItemInternalId).ToList();
                    break;
                case CustomerFilterType.SalesTeamCodelist2:
                    this.StCodelist2InternalIds = ((CustomerCodelistFilter)filter).Values.Select(x => x.CodelistItemInternalId).ToList();
                    break;
                case CustomerFilterType.SalesTeamCodelist3:
                    this.StCodelist3InternalIds = ((CustomerCodelistFilter)filter).Values.Select(x => x.CodelistItemInternalId).ToList();
                    break;
                case CustomerFilterType.SalesTeamCodelist4:
                    this.StCodelist4InternalIds = ((CustomerCodelistFilter)filter).Values.Select(x => x.CodelistItemInternalId).ToList();
                    break;
                case CustomerFilterType.SalesTeamCodelist5:
                    this.StCodelist5InternalIds = ((CustomerCodelistFilter)filter).Values.Select(x => x.CodelistItemInternalId).ToList();
                    break;
                case CustomerFilterType.SalesTeamCodelist6:
                    this.StCodelist6InternalIds = ((CustomerCodelistFilter)filter).Values.Select(x => x.CodelistItemInternalId).ToList();
                    break;
                case CustomerFilterType.SalesTeamCodelist7:
                    this.StCodelist7InternalIds = ((CustomerCodelistFilter)filter).Values.Select(x => x.CodelistItemInternalId).ToList();
                    break;
                case CustomerFilterType.SalesTeamCodelist8:
                    this.StCodelist8InternalIds = ((CustomerCodelistFilter)filter).Values.Select(x => x.CodelistItemInternalId).ToList();
                    break;
                case CustomerFilterType.SalesTeamCodelist9:
                    this.StCodelist9InternalIds = ((CustomerCodelistFilter)filter).Values.Select(x => x.CodelistItemInternalId).ToList();
                    break;
                case CustomerFilterType.SalesTeamCodelist10:
                    this.StCodelist10InternalIds = ((CustomerCodelistFilter)filter).Values.Select(x => x.CodelistItemInternalId).ToList();
                    break;
                case CustomerFilterType.SalesTeamCodelist11:
                    this.StCodelist11InternalIds = ((CustomerCodelistFilter)filter).Values.Select(x => x.CodelistItemInternalId).ToList();
                    break;
                case CustomerFilterType.SalesTeamCodelist12:
                    this.StCodelist12InternalIds = ((CustomerCodelistFilter)filter).Values.Select(x => x.CodelistItemInternalId).ToList();
                    break;
                case CustomerFilterType.GenInfoLogical:
                    // GenInfo filters of all five kinds add their RawValue to one shared list
                    // rather than replacing it. Two GenInfo filters therefore produce two entries,
                    // in filter order.
                    this.GenInfoFilterSettings.Add(((CustomerGenInfoLogicalFilter)filter).RawValue);
                    break;
                case CustomerFilterType.GenInfoDecimal:
                    this.GenInfoFilterSettings.Add(((CustomerGenInfoDecimalFilter)filter).RawValue);
                    break;
                case CustomerFilterType.GenInfoText:
                    this.GenInfoFilterSettings.Add(((CustomerGenInfoTextFilter)filter).RawValue);
                    break;
                case CustomerFilterType.GenInfoDate:
                    this.GenInfoFilterSettings.Add(((CustomerGenInfoDateFilter)filter).RawValue);
                    break;
                case CustomerFilterType.GenInfoManyFromMany:
                    this.GenInfoFilterSettings.Add(((CustomerGenInfoManyFromManyFilter)filter).RawValue);
                    break;
                case CustomerFilterType.DocumentBlock:
                    this.OrderBlockValue = ((CustomerOrderBlockFilter)filter).Value;
                    break;
                case CustomerFilterType.CreditBlock:
                    this.CreditBlockValue = ((CustomerCreditBlockFilter)filter).Value;
                    break;
                case CustomerFilterType.ActivityBlock:
                    this.ActivityBlockValue = ((CustomerActivityBlockFilter)filter).Value;
                    break;
                case CustomerFilterType.Prospect:
                    this.ProspectValue = ((CustomerProspectFilter)filter).Value;
                    break;
                case CustomerFilterType.Direct:
                    // The direct filter's value is negated before storing, so the INDIRECT key
                    // holds its inverse. A null value stays null, and DirectValue undoes the
                    // negation.
                    bool? indirect = ((CustomerDirectFilter)filter).Value;

                    this.IndirectValue = indirect == null ? (bool?)null : !indirect.Value;
                    break;
                case CustomerFilterType.WholesalerStatus:
                    this.WholesalerStatusValue = ((CustomerWholesalerStatusFilter)filter).Value;
                    break;
                case CustomerFilterType.LastVisit:
                    this.LastVisit = ((CustomerLastVisitFilter)filter).Value;
                    break;
                case CustomerFilterType.NotVisitedSince:
                    this.NotVisitedSince = ((CustomerNotVisitedSinceFilter)filter).Value;
                    break;
                case CustomerFilterType.Campaigns:
                    // DisplayedDay is copied into TimeRange. The campaign type is reduced to its
                    // codelist item internal id, which is null when no campaign type is set.
                    this.CampaignFilterSettings.TimeRange = ((CustomerCampaignFilter)filter).Value.DisplayedDay;
                    this.CampaignFilterSettings.From = ((CustomerCampaignFilter)filter).Value.DateFrom;
                    this.CampaignFilterSettings.CampaignPeriodTypes = ((CustomerCampaignFilter)filter).Value.PeriodTypes;
                    this.CampaignFilterSettings.CampaignTypeId = ((CustomerCampaignFilter)filter).Value.CampaignType == null ? null : ((CustomerCampaignFilter)filter).Value.CampaignType.CodelistItemInternalId as int?;
                    break;
                case CustomerFilterType.StoreRating:
                    // The rating is scaled through StoreRatingFormater before storing, so the
                    // serialized rating is the scaled value, not the raw one.
                    this.StoreRatingFilterSettings.Rating = new StoreRatings.StoreRatingFormater(null).GetScaledStoreRatingValue(((CustomerStoreRatingFilter)filter).Value.Rating, false);
                    this.StoreRatingFilterSettings.Operator = ((CustomerStoreRatingFilter)filter).Value.Operator;
                    break;
                case CustomerFilterType.Distance:
                    // Both bounds are copied as they are, with no checks between them.
                    this.DistanceFilterSettings.From = ((CustomerDistanceFilter)filter).Value.From;
                    this.DistanceFilterSettings.To = ((CustomerDistanceFilter)filter).Value.To;
                    break;
                case CustomerFilterType.GameQuests:
                    this.GameQuests = ((CustomerGameQuestsFilter)filter).Value;
                    break;
                case CustomerFilterType.OpportunityValue:
                    // The opportunity value and its comparison operator are copied together into
                    // the settings object created in the constructor.
                    this.OpportunityValueFilterSettings.Value = ((CustomerOpportunityValueFilter)filter).Value.Value;
                    this.OpportunityValueFilterSettings.Operator = ((CustomerOpportunityValueFilter)filter).Value.Operator;
                    break;
                case CustomerFilterType.OpportunityPriority:
                    this.OpportunityPriorityFilterSettings = ((CustomerOpportunityPriorityFilter)filter).Value;
                    break;
            }
        }

        /// <summary>
        /// Resolves TerritoryInternalId into an application-layer Territory. With no id, it does
        /// nothing and TerritoryItem keeps its current value.
        /// </summary>
        private async Task InitTerritoryItem()
        {
            if (this.TerritoryInternalId != null)
            {
                // A fresh collection is created on each call, and all of its items are loaded
                // before the lookup.
                BusinessLayer.Territories.TerritoryCollection territoryBlCollection = new BusinessLayer.Territories.TerritoryCollection(false);
                BusinessLayer.Territories.Territory territoryBlItem = null;

                // The load and the lookup run inside the delegate passed to
                // CustomTaskScheduler.Schedule. The captured local territoryBlItem is read only
                // after that task is awaited.
                await CustomTaskScheduler.Schedule(() =>
                {
                    territoryBlCollection.LoadItems();
                    territoryBlItem = territoryBlCollection.GetTerritoryByInternalId(this.TerritoryInternalId.Value);
                });

                // If no territory has the stored id, TerritoryItem is left unchanged instead of
                // being set to null.
                if (territoryBlItem != null)
                {
                    this.TerritoryItem = new Territories.Territory(territoryBlItem);
                }
            }
        }
    }
}
