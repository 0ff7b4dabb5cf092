/*
 * Loads one campaign row from the MarkAct table by internal id and exposes its periods, type,
 * custom fields and related objects. The constructor runs the query, throws
 * RecordNotFoundException when no row comes back, and maps the columns into properties. Related
 * objects (product groups, condition groups, customer group, territory, codelist items) are
 * wrapped in Lazy, so each is built only on its first read. Budget lookups walk the campaign's
 * products and ask a lazily created PricingAvailabilityDiscounts for each product's discounts,
 * caching them per product id. They then gather the budgets tied to each discount and keep the
 * first budget seen for each primary key. The DocumentSettings given to the two-argument
 * constructor feed the pricing setup and the check in GetBudgetsForOrder; the one-argument
 * constructor leaves them null.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Ixritec.BusinessLayer.Budgets;
using Ixritec.BusinessLayer.Customers;
using Ixritec.BusinessLayer.Documents.Orders;
using Ixritec.BusinessLayer.Groups;
using Ixritec.BusinessLayer.Infrastructure;
using Ixritec.BusinessLayer.Infrastructure.Database.DbWrappers;
using Ixritec.BusinessLayer.Infrastructure.Pricing;
using Ixritec.BusinessLayer.Infrastructure.Pricing.Discounts;
using Ixritec.BusinessLayer.Infrastructure.Pricing.Settings;
using Ixritec.BusinessLayer.SalesFolder;
using Ixritec.BusinessLayer.SalesTeams;
using Ixritec.BusinessLayer.Territories;
using Ixritec.BusinessLayer.Users;
using Ixritec.BusinessLayer.Campaigns.Repository;
using Ixritec.BusinessLayer.Codelists;

namespace Ixritec.BusinessLayer.Campaigns
{
    public class Campaign
    {
        /// <summary>
        /// Loads the row inside a using block, so the reader is released before the caches are set
        /// up. A missing row throws, which means every constructed Campaign has had
        /// FillFieldsFromDataReader run and all its Lazy fields assigned.
        /// </summary>
        internal Campaign(int campaingId)
        {
            var database = DatabaseContext.Current.Database;

            // The id must be stored before the query is built, because the ma_id parameter is read
            // from CampaignInternalId rather than from the argument.
            CampaignInternalId = campaingId;

            using (var dataReaderRow = database.ExecuteQueryTopOne(CampaignStatement, true, new DbParameter[]
            {
                new DbIntParameter("ma_id", CampaignInternalId),
            }))
            {
                // A null row means no campaign has this id; the exception stops construction, so
                // no half-filled object is returned.
                if (dataReaderRow == null)
                {
                    throw new RecordNotFoundException();
                }

                FillFieldsFromDataReader(dataReaderRow);
            }

            // Per-product discount cache, keyed by ProductInternalId and filled on demand by
            // GetPricingDiscounts; it starts empty for each Campaign instance.
            _discontslist = new Dictionary<int, List<Discount>>();
            // The repository is created on the first GetNumberOfUsesPerCustomer call and then
            // reused by this instance.
            _campaignRepository = new Lazy<CampaignRepository>(() => { return new CampaignRepository(); });
        }

        /// <summary>
        /// Chains to the loading constructor, so the row is read before the settings are stored;
        /// _documentSettings is readonly and can only be set here.
        /// </summary>
        internal Campaign(int campaignId, DocumentSettings documentSettings) : this(campaignId)
        {
            _documentSettings = documentSettings;
        }

        public int CampaignInternalId { get; private set; }

        /// <summary>
        /// The CASE folds both a null and a zero MA_ConditionProductsMinQty into null, so a stored
        /// 0 reads as no minimum: 0 gives MinimalQuantity null, while 5 gives 5. ScaledCampaign
        /// drives the Type property, and the MA_Type column feeds the CampaignType codelist item.
        /// </summary>
        private const string CampaignStatement = @"
         select MarkAct.MA_Name as Name,
                MarkAct.MA_Note as Note,
                MarkAct.MA_InstorePeriodStart as InStorePeriodStart,
                MarkAct.MA_InstorePeriodEnd as InStorePeriodEnd,
                MarkAct.MA_WholesalerBuyingPeriodStart as WholesalerBuyingPeriodStart,
                MarkAct.MA_WholesalerBuyingPeriodEnd as WholesalerBuyingPeriodEnd,
                MarkAct.MA_PlanningPeriodStart as PlanningPeriodStart,
                MarkAct.MA_PlanningPeriodEnd as PlanningPeriodEnd,
                MarkAct.MA_Type as Type,
                case when (coalesce(MarkAct.MA_ConditionProductsMinQty, 0) = 0)
                  then null
                  else MarkAct.MA_ConditionProductsMinQty
                end as MinimalQuantity,
                MarkAct.MA_ConditionProductsMinQtyUnit as MinimalQuantityUnit,
                MarkAct.MA_FulfillmentUsage as FulfillmentUsage,
                MarkAct.MA_ConditionsMetBy as ConditionsMetBy, 
                MarkAct.MA_MaxUsagePerCustomer as MaximalUsagePerCustomer,
                MarkAct.MA_CL1 as Codelist1,
                MarkAct.MA_CL2 as Codelist2,
                MarkAct.MA_CL3 as Codelist3,
                MarkAct.MA_CL4 as Codelist4,
                MarkAct.MA_CL5 as Codelist5,
                MarkAct.MA_CL6 as Codelist6,
                MarkAct.MA_TReserved as TReserved,
                MarkAct.MA_LReserved as LReserved,
                MarkAct.MA_NReserved as NReserved,
                MarkAct.MA_TReserved2 as TReserved2,
                MarkAct.MA_LReserved2 as LReserved2,
                MarkAct.MA_NReserved2 as NReserved2,
                MarkAct.GRP_IDCus as CustomerGroupId,
                MarkAct.MA_Flags as Flags,
                MarkAct.TER_ID as TerritoryInternalId,
                MarkAct.MA_AssignedToSubterritories as AssignedToSubterritories,
                MarkAct.MA_ScaledCampaign as ScaledCampaign
         from MarkAct
         where MarkAct.MA_ID = @ma_id";

        private readonly DocumentSettings _documentSettings;
        private readonly Dictionary<int, List<Discount>> _discontslist;
        private readonly Lazy<CampaignRepository> _campaignRepository;

        public string Name { get; internal set; }

        public string Note { get; internal set; }

        public DateTime? InStorePeriodStart { get; internal set; }

        public DateTime? InStorePeriodEnd { get; internal set; }

        public DateTime? WholesalerBuyingPeriodStart { get; internal set; }

        public DateTime? WholesalerBuyingPeriodEnd { get; internal set; }

        public DateTime? PlanningPeriodStart { get; internal set; }

        public DateTime? PlanningPeriodEnd { get; internal set; }

        /// <summary>
        /// These Lazy fields are assigned in FillFieldsFromDataReader, not at declaration, because
        /// their factories capture values read from the row.
        /// </summary>
        private Lazy<CampaignProductGroupCollection> _campaignProductGroupCollection;

        private Lazy<CampaignConditionGroupCollection> _campaignConditionGroupCollection;

        private Lazy<CustomerGroup> _customerGroup;

        private Lazy<CodelistItem> _campaignType;

        /// <summary>
        /// Codelist item looked up from the MA_Type column; it is separate from the Type enum,
        /// which comes from ScaledCampaign.
        /// </summary>
        public CodelistItem CampaignType => _campaignType.Value;

        /// <summary>
        /// Tests bit value 1 (FlagIsWizardAllowed) of MA_Flags; a null Flags column is read as 0,
        /// so the result is then false.
        /// </summary>
        public bool IsWizardAllowed => _flags.IsSet(FlagIsWizardAllowed);

        /// <summary>
        /// Set from the ScaledCampaign column in FillFieldsFromDataReader, not from the MA_Type
        /// column.
        /// </summary>
        public CampaignType Type { get; private set; }

        public CampaignFulfillmentUsageType FulfillmentUsageType { get; private set; }

        public CampaignConditionsMetByType ConditionsMetByType { get; private set; }

        /// <summary>
        /// Static and shared by all campaigns: the collection is built once per process on first
        /// access and reused afterwards.
        /// </summary>
        public static CodelistItemCollection CampaignTypePossibleValues => _typeCollection.Value;

        public CampaignProductGroupCollection CampaignProductGroups => _campaignProductGroupCollection.Value;

        public CampaignConditionGroupCollection CampaignConditionGroups => _campaignConditionGroupCollection.Value;

        public CustomerGroup CustomerGroup => _customerGroup.Value;

        /// <summary>
        /// Labels are fetched through CustomLabelLoader on every read; this class keeps no copy.
        /// </summary>
        public static string Codelist1Label => CustomLabelLoader.GetLabel(CustomLabel.CampaignCodelist1);

        private Lazy<CodelistItem> _codelist1Value;

        public CodelistItem Codelist1Value => _codelist1Value.Value;

        public static CodelistItemCollection Codelist1PossibleValues => _codelist1Collection.Value;

        public static string Codelist2Label => CustomLabelLoader.GetLabel(CustomLabel.CampaignCodelist2);

        private Lazy<CodelistItem> _codelist2Value;

        public CodelistItem Codelist2Value => _codelist2Value.Value;

        public static CodelistItemCollection Codelist2PossibleValues => _codelist2Collection.Value;

        public static string Codelist3Label => CustomLabelLoader.GetLabel(CustomLabel.CampaignCodelist3);

        private Lazy<CodelistItem> _codelist3Value;

        public CodelistItem Codelist3Value => _codelist3Value.Value;

        public static CodelistItemCollection Codelist3PossibleValues => _codelist3Collection.Value;

        public static string Codelist4Label => CustomLabelLoader.GetLabel(CustomLabel.CampaignCodelist4);

        private Lazy<CodelistItem> _codelist4Value;

        public CodelistItem Codelist4Value => _codelist4Value.Value;

        public static CodelistItemCollection Codelist4PossibleValues => _codelist4Collection.Value;

        public static string Codelist5Label => CustomLabelLoader.GetLabel(CustomLabel.CampaignCodelist5);

        private Lazy<CodelistItem> _codelist5Value;

        public CodelistItem Codelist5Value => _codelist5Value.Value;

        public static CodelistItemCollection Codelist5PossibleValues => _codelist5Collection.Value;

        public static string Codelist6Label => CustomLabelLoader.GetLabel(CustomLabel.CampaignCodelist6);

        private Lazy<CodelistItem> _codelist6Value;

        public CodelistItem Codelist6Value => _codelist6Value.Value;

        public static CodelistItemCollection Codelist6PossibleValues => _codelist6Collection.Value;

        /// <summary>
        /// The custom fields map onto reserved columns: TextField1 and TextField2 come from
        /// TReserved and TReserved2, DecimalField1 and DecimalField2 from NReserved and NReserved2,
        /// and IntegerField1 and IntegerField2 from LReserved and LReserved2.
        /// </summary>
        public string TextField1 { get; internal set; }

        public static string TextField1Label => CustomLabelLoader.GetLabel(CustomLabel.CampaignCustomText);

        public string TextField2 { get; internal set; }

        public static string TextField2Label => CustomLabelLoader.GetLabel(CustomLabel.CampaignCustomText2);

        public decimal? DecimalField1 { get; internal set; }

        public static string DecimalField1Label => CustomLabelLoader.GetLabel(CustomLabel.CampaignCustomDecimal);

        public decimal? DecimalField2 { get; internal set; }

        public static string DecimalField2Label => CustomLabelLoader.GetLabel(CustomLabel.CampaignCustomDecimal2);

        public int? IntegerField1 { get; internal set; }

        public static string IntegerField1Label => CustomLabelLoader.GetLabel(CustomLabel.CampaignCustomInteger);

        public int? IntegerField2 { get; internal set; }

        public static string IntegerField2Label => CustomLabelLoader.GetLabel(CustomLabel.CampaignCustomInteger2);

        /// <summary>
        /// Created and initialized with DocumentSettings on the first GetPricingDiscounts call,
        /// then reused for every later product.
        /// </summary>
        private PricingAvailabilityDiscounts _pricingAvailabilityDiscounts;

        private Flags _flags;

        private Lazy<Territory> _territory;

        /// <summary>
        /// _territory is only assigned when TER_ID is non-null, so the null-conditional returns
        /// null for campaigns without a territory instead of reading a missing Lazy.
        /// </summary>
        public Territory Territory => _territory?.Value;

        public bool AssignedToSubterritories { get; private set; }

        /// <summary>
        /// Filled only for the Multiplicated type; for any other type it stays null, along with
        /// MinimalQuantity and MinimalQuantityUnit.
        /// </summary>
        public int? MaximalUsagePerCustomer { get; private set; }

        public int? MinimalQuantity { get; private set; }

        public string MinimalQuantityUnit { get; private set; }

        internal DocumentSettings DocumentSettings { get { return _documentSettings; } }

        internal static int FlagIsWizardAllowed => 1;

        /// <summary>
        /// Lazy&lt;T&gt; defaults to thread-safe ExecutionAndPublication mode, so each static
        /// collection is built only once even when several threads read it first at the same time.
        /// </summary>
        private static readonly Lazy<CodelistItemCollection> _typeCollection = new Lazy<CodelistItemCollection>(() =>
        {
            return new CodelistItemCollection(CodelistItemId.CampaignType);
        });

        private static readonly Lazy<CodelistItemCollection> _codelist1Collection = new Lazy<CodelistItemCollection>(() =>
        {
            return new CodelistItemCollection(CodelistItemId.CampaignCodelist1);
        });

        private static readonly Lazy<CodelistItemCollection> _codelist2Collection = new Lazy<CodelistItemCollection>(() =>
        {
            return new CodelistItemCollection(CodelistItemId.CampaignCodelist2);
        });

        private static readonly Lazy<CodelistItemCollection> _codelist3Collection = new Lazy<CodelistItemCollection>(() =>
        {
            return new CodelistItemCollection(CodelistItemId.CampaignCodelist3);
        });

        private static readonly Lazy<CodelistItemCollection> _codelist4Collection = new Lazy<CodelistItemCollection>(() =>
        {
            return new CodelistItemCollection(CodelistItemId.CampaignCodelist4);
        });

        private static readonly Lazy<CodelistItemCollection> _codelist5Collection = new Lazy<CodelistItemCollection>(() =>
        {
            return new CodelistItemCollection(CodelistItemId.CampaignCodelist5);
        });

        private static readonly Lazy<CodelistItemCollection> _codelist6Collection = new Lazy<CodelistItemCollection>(() =>
        {
            return new CodelistItemCollection(CodelistItemId.CampaignCodelist6);
        });

        private const string CheckCampaignStatement = @"
         select 1
           from MarkAct
          where MA_ID = @maId";

        /// <summary>
        /// Delegates to the repository, passing this campaign and the customer; the repository is
        /// created on the first call.
        /// </summary>
        public int GetNumberOfUsesPerCustomer(Customer customer)
        {
            return _campaignRepository.Value.GetNumberOfUsesPerCustomer(this, customer);
        }

        /// <summary>
        /// No customer or sales team filter, and budgets are not limited to the top territory.
        /// </summary>
        public IEnumerable<Budget> GetBudgetsForUser(User user)
        {
            return GetBudgets(user, null, null, false);
        }

        public IEnumerable<Budget> GetBudgetsForUserAndCustomer(User user, Customer customer)
        {
            return GetBudgets(user, customer, null, false);
        }

        /// <summary>
        /// The draft must belong to the same temporary document as the DocumentSettings this
        /// campaign was built with; otherwise an InvalidOperationException is thrown before any
        /// budget lookup runs. Only this path passes true for onlyTopTerritory.
        /// </summary>
        public IEnumerable<Budget> GetBudgetsForOrder(OrderDraft orderDraft)
        {
            if (orderDraft.TemporaryOrderInternalId != DocumentSettings.TemporaryDocumentId)
            {
                throw new InvalidOperationException("Campaign is not from OrderDraft");
            }

            return GetBudgets(orderDraft.User, orderDraft.Customer, orderDraft.SalesTeam, true);
        }

        /// <summary>
        /// A new collection is built for each call; nothing is cached on the campaign.
        /// </summary>
        public SalesFolderDocumentCollection GetSalesFolderDocuments(User user)
        {
            return new SalesFolderDocumentCollection(user,this);
        }

        public SalesFolderLabelNodeCollection GetSalesFolderLabelNodes(User user)
        {
            return new SalesFolderLabelNodeCollection(user,this);
        }

        /// <summary>
        /// For each campaign product and each of its discounts, asks a BudgetCollection for
        /// matching budgets and keeps the first budget per primary key. For example, if product A
        /// has discounts D1 and D2 and both return budget B1, B1 appears once, in the position
        /// where D1 first returned it. Null customer or sales team arguments are passed through
        /// unchanged.
        /// </summary>
        private IEnumerable<Budget> GetBudgets(User user, Customer customer, SalesTeam salesTeam, bool onlyTopTerritory)
        {
            var budgets = new List<Budget>();

            // The product list is loaded fresh on each call, while the discounts per product come
            // from the cache in GetPricingDiscounts.
            var campaignProducts = new CampaignProductCollection(this);

            campaignProducts.LoadItems();

            foreach (var campaignProduct in campaignProducts)
            {
                foreach (var discount in this.GetPricingDiscounts(campaignProduct))
                {
                    var collection = new BudgetCollection(user, false);
                    var budgetsFromDiscount = new List<Budget>(collection.GetBudgetForDiscount(discount.DiscountInternalId, salesTeam, customer, campaignProduct.ProductInternalId, onlyTopTerritory));
                    foreach (var budget in budgetsFromDiscount)
                    {
                        // Duplicates are found by a linear scan comparing PrimaryKey with Equals,
                        // so the cost grows with the square of the number of budgets.
                        if (budgets.FirstOrDefault(x=>x.PrimaryKey.Equals(budget.PrimaryKey)) == null)
                        {
                            budgets.Add(budget);
                        }
                    }
                }
            }

            return budgets;
        }

        /// <summary>
        /// Returns the discounts that apply to one campaign product. The first call for a given
        /// ProductInternalId runs the pricing lookup and stores the materialized list, and later
        /// calls for that id return the stored list. Two CampaignProduct objects with the same
        /// ProductInternalId therefore share whichever result was computed first.
        /// </summary>
        internal IEnumerable<Discount> GetPricingDiscounts(CampaignProduct campaignProduct)
        {
            // Pricing is initialized only once per Campaign, with the DocumentSettings present at
            // that moment.
            if (_pricingAvailabilityDiscounts == null)
            {
                _pricingAvailabilityDiscounts = new PricingAvailabilityDiscounts();
                _pricingAvailabilityDiscounts.Initialize(this.DocumentSettings);
            }

            if (!_discontslist.ContainsKey(campaignProduct.ProductInternalId))
            {
                // ToList materializes the result, so later reads do not run the discount lookup
                // again.
                _discontslist.Add(campaignProduct.ProductInternalId, _pricingAvailabilityDiscounts.GetDiscounts(campaignProduct).ToList());
            }

            return _discontslist[campaignProduct.ProductInternalId];
        }

        /// <summary>
        /// Runs a lightweight select instead of constructing a Campaign, so a missing id yields
        /// false rather than RecordNotFoundException.
        /// </summary>
        internal static bool CheckIfExists(int campaignInternalId)
        {
            bool exists;

            using (var dataReaderRow = DatabaseContext.Current.Database.ExecuteQueryTopOne(CheckCampaignStatement, true, new DbParameter[]
            {
                new DbIntParameter("maId", campaignInternalId),
            }))
            {
                exists = (dataReaderRow != null);
            }

            return exists;
        }

        /// <summary>
        /// Ids for related objects are copied into locals, and only those locals are captured by
        /// the Lazy factories, because the reader is disposed when the constructor's using block
        /// ends.
        /// </summary>
        private void FillFieldsFromDataReader(DbDataReaderRow dataReaderRow)
        {
            Name = dataReaderRow.GetStringValue("Name", true);
            Note = dataReaderRow.GetStringValue("Note", true);
            InStorePeriodStart = dataReaderRow.GetDateTimeValue("InStorePeriodStart");
            InStorePeriodEnd = dataReaderRow.GetDateTimeValue("InStorePeriodEnd");
            WholesalerBuyingPeriodStart = dataReaderRow.GetDateTimeValue("WholesalerBuyingPeriodStart");
            WholesalerBuyingPeriodEnd = dataReaderRow.GetDateTimeValue("WholesalerBuyingPeriodEnd");
            PlanningPeriodStart = dataReaderRow.GetDateTimeValue("PlanningPeriodStart");
            PlanningPeriodEnd = dataReaderRow.GetDateTimeValue("PlanningPeriodEnd");

            // Kept as a nullable int; a null Type column later makes CampaignType return null
            // without a lookup.
            var campaignTypeKey = dataReaderRow.GetIntValue("Type");
            var customerGroupId = dataReaderRow.GetIntValue("CustomerGroupId");

            // GetBoolValue yields a nullable bool, and comparing it with true maps both null and
            // false to enum value 0; only a stored true gives 1.
            Type = (CampaignType)(dataReaderRow.GetBoolValue("ScaledCampaign") == true ? 1 : 0);

            // MinimalQuantity, MaximalUsagePerCustomer and MinimalQuantityUnit are read only for
            // the Multiplicated type; for any other type they stay null whatever the row holds.
            if (Type == Campaigns.CampaignType.Multiplicated)
            {
                MinimalQuantity = dataReaderRow.GetIntValue("MinimalQuantity");
                MaximalUsagePerCustomer = dataReaderRow.GetIntValue("MaximalUsagePerCustomer");
                MinimalQuantityUnit = dataReaderRow.GetStringValue("MinimalQuantityUnit", true);
            }

            // Each codelist id stays nullable, and the matching Lazy below returns null for a null
            // id instead of looking it up.
            var codelist1 = dataReaderRow.GetIntValue("Codelist1");
            var codelist2 = dataReaderRow.GetIntValue("Codelist2");
            var codelist3 = dataReaderRow.GetIntValue("Codelist3");
            var codelist4 = dataReaderRow.GetIntValue("Codelist4");
            var codelist5 = dataReaderRow.GetIntValue("Codelist5");
            var codelist6 = dataReaderRow.GetIntValue("Codelist6");

            // The item is looked up in its codelist only when Codelist1Value is first read, and
            // the result is then kept for this instance.
            _codelist1Value = new Lazy<CodelistItem>(() => { if (codelist1 == null) return null; return CodelistItemCollection.GetCodelistItem(CodelistItemId.CampaignCodelist1, codelist1.Value); });
            _codelist2Value = new Lazy<CodelistItem>(() => { if (codelist2 == null) return null; return CodelistItemCollection.GetCodelistItem(CodelistItemId.CampaignCodelist2, codelist2.Value); });
            _codelist3Value = new Lazy<CodelistItem>(() => { if (codelist3 == null) return null; return CodelistItemCollection.GetCodelistItem(CodelistItemId.CampaignCodelist3, codelist3.Value); });
            _codelist4Value = new Lazy<CodelistItem>(() => { if (codelist4 == null) return null; return CodelistItemCollection.GetCodelistItem(CodelistItemId.CampaignCodelist4, codelist4.Value); });
            _codelist5Value = new Lazy<CodelistItem>(() => { if (codelist5 == null) return null; return CodelistItemCollection.GetCodelistItem(CodelistItemId.CampaignCodelist5, codelist5.Value); });
            _codelist6Value = new Lazy<CodelistItem>(() => { if (codelist6 == null) return null; return CodelistItemCollection.GetCodelistItem(CodelistItemId.CampaignCodelist6, codelist6.Value); });

            DecimalField1 = dataReaderRow.GetDecimalValue("NReserved");
            DecimalField2 = dataReaderRow.GetDecimalValue("NReserved2");

            IntegerField1 = dataReaderRow.GetIntValue("LReserved");
            IntegerField2 = dataReaderRow.GetIntValue("LReserved2");

            TextField1 = dataReaderRow.GetStringValue("TReserved", true);
            TextField2 = dataReaderRow.GetStringValue("TReserved2", true);

            // Any stored value other than the exact text of AllGroups, whether empty, differently
            // cased or unknown, maps to OneGroup. Renaming the enum member changes which rows
            // match.
            FulfillmentUsageType = dataReaderRow.GetStringValue("FulfillmentUsage", true).Equals(CampaignFulfillmentUsageType.AllGroups.ToString()) ? CampaignFulfillmentUsageType.AllGroups : CampaignFulfillmentUsageType.OneGroup;
            // Same rule as FulfillmentUsage: only an exact match of AllGroups.ToString() yields
            // AllGroups, and everything else falls back to EitherGroup.
            ConditionsMetByType = dataReaderRow.GetStringValue("ConditionsMetBy", true).Equals(CampaignConditionsMetByType.AllGroups.ToString()) ? CampaignConditionsMetByType.AllGroups : CampaignConditionsMetByType.EitherGroup;

            // The product and condition group collections receive this campaign and are built only
            // when their properties are first read.
            _campaignProductGroupCollection = new Lazy<CampaignProductGroupCollection>(() =>
            {
                return new CampaignProductGroupCollection(this);
            });

            _campaignConditionGroupCollection = new Lazy<CampaignConditionGroupCollection>(() =>
            {
                return new CampaignConditionGroupCollection(this);
            });

            // A null GRP_IDCus makes CustomerGroup return null; otherwise a CustomerGroup is built
            // for that id on first access.
            _customerGroup = new Lazy<CustomerGroup>(() =>
            {
                if (customerGroupId == null) return null;
                return new CustomerGroup(customerGroupId.Value);
            });

            _campaignType = new Lazy<CodelistItem>(() =>
            {
                if (campaignTypeKey == null) return null;
                return CodelistItemCollection.GetCodelistItem(CodelistItemId.CampaignType, campaignTypeKey.Value);
            });

            // A null Flags column becomes 0, so no flag is set.
            _flags = new Flags(dataReaderRow.GetIntValue("Flags") ?? 0);

            var territoryInternalId = dataReaderRow.GetIntValue("TerritoryInternalId");

            // Without a territory id, _territory stays null, and the Territory property depends on
            // that.
            if (territoryInternalId != null)
            {
                _territory = new Lazy<Territory>(() =>
                {
                    return new Territory(territoryInternalId.Value);
                });
            }

            // The column must hold a value: calling .Value on a null result throws
            // InvalidOperationException, and construction then fails after the reader has been
            // opened.
            AssignedToSubterritories = dataReaderRow.GetBoolValue("AssignedToSubterritories").Value;
        }
    }
}
