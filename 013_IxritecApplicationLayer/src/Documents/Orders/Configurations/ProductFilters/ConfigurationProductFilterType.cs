/*
 * Keeps one registry of the product filter types that an order configuration can refer to by name,
 * and turns a named entry into a concrete filter for an order draft. The static constructor
 * creates one instance of each concrete type and adds it to PossibleInstances, inherited from
 * NamedInstance. The language runs it before any static member is read, so Instances and Parse see
 * a filled registry. Callers look a type up with Parse or enumerate Instances. They then call
 * GetFilter with the configured parameter and the draft to obtain an OrderProductFilterBase. Each
 * subclass fixes its name through the protected constructor and decides how its filter is built.
 */
namespace Ixritec.ApplicationLayer.Documents.Orders.Configurations.ProductFilters
{
    using System.Collections.Generic;
    using System.Linq;
    using Ixritec.ApplicationLayer.Core;
    using Ixritec.ApplicationLayer.Documents.Orders.Filters;

    /// <summary>
    /// Base class for the named product filter types; the generic NamedInstance base supplies the
    /// Name and the PossibleInstances collection used below.
    /// </summary>
    internal abstract class ConfigurationProductFilterType : NamedInstance<ConfigurationProductFilterType>
    {
        /// <summary>
        /// The static readonly fields hold the single instance of each filter type; each is
        /// assigned once in the static constructor and then registered.
        /// </summary>
        private static readonly CategoryHierarchyProductFilterType CategoryHierarchyProductFilterType;
        private static readonly BrandHierarchyProductFilterType BrandHierarchyProductFilterType;

        /// <summary>
        /// Product codelist filter types, one per codelist number from 1 to 12; for example
        /// Codelist9ProductFilterType registers under the name ProductCodelist9.
        /// </summary>
        private static readonly Codelist1ProductFilterType Codelist1ProductFilterType;
        private static readonly Codelist2ProductFilterType Codelist2ProductFilterType;
        private static readonly Codelist3ProductFilterType Codelist3ProductFilterType;
        private static readonly Codelist4ProductFilterType Codelist4ProductFilterType;
        private static readonly Codelist5ProductFilterType Codelist5ProductFilterType;
        private static readonly Codelist6ProductFilterType Codelist6ProductFilterType;
        private static readonly Codelist7ProductFilterType Codelist7ProductFilterType;
        private static readonly Codelist8ProductFilterType Codelist8ProductFilterType;
        private static readonly Codelist9ProductFilterType Codelist9ProductFilterType;
        private static readonly Codelist10ProductFilterType Codelist10ProductFilterType;
        private static readonly Codelist11ProductFilterType Codelist11ProductFilterType;
        private static readonly Codelist12ProductFilterType Codelist12ProductFilterType;

        /// <summary>
        /// Sales team codelist filter types, also numbered 1 to 12, held apart from the product
        /// codelist types.
        /// </summary>
        private static readonly SalesTeamCodelist1ProductFilterType SalesTeamCodelist1ProductFilterType;
        private static readonly SalesTeamCodelist2ProductFilterType SalesTeamCodelist2ProductFilterType;
        private static readonly SalesTeamCodelist3ProductFilterType SalesTeamCodelist3ProductFilterType;
        private static readonly SalesTeamCodelist4ProductFilterType SalesTeamCodelist4ProductFilterType;
        private static readonly SalesTeamCodelist5ProductFilterType SalesTeamCodelist5ProductFilterType;
        private static readonly SalesTeamCodelist6ProductFilterType SalesTeamCodelist6ProductFilterType;
        private static readonly SalesTeamCodelist7ProductFilterType SalesTeamCodelist7ProductFilterType;
        private static readonly SalesTeamCodelist8ProductFilterType SalesTeamCodelist8ProductFilterType;
        private static readonly SalesTeamCodelist9ProductFilterType SalesTeamCodelist9ProductFilterType;
        private static readonly SalesTeamCodelist10ProductFilterType SalesTeamCodelist10ProductFilterType;
        private static readonly SalesTeamCodelist11ProductFilterType SalesTeamCodelist11ProductFilterType;
        private static readonly SalesTeamCodelist12ProductFilterType SalesTeamCodelist12ProductFilterType;

        /// <summary>
        /// Listing, campaign, must-list, point-of-sale and new-product filter types; for example
        /// MinimumMustListProductFilterType registers as MinimumMustList but returns a
        /// PowerProductsFilter.
        /// </summary>
        private static readonly CustomerListingProductFilterType CustomerListingProductFilterType;
        private static readonly WholesalerListingProductFilterType WholesalerListingProductFilterType;
        private static readonly CampaignProductFilterType CampaignProductFilterType;
        private static readonly MinimumMustListProductFilterType MinimumMustListProductFilterType;
        private static readonly PosMaterialsProductFilterType PosMaterialsProductFilterType;
        private static readonly NewProductProductFilterType NewProductProductFilterType;

        /// <summary>
        /// MonitoringProductFilterType registers under RelatedMonitoring, so that is the string
        /// Parse must receive, not Monitoring.
        /// </summary>
        private static readonly HighlightedFilterType HighlightedFilterType;
        private static readonly MonitoringProductFilterType MonitoringProductFilterType;
        private static readonly OrderHistoryProductFilterType OrderHistoryProductFilterType;
        /// <summary>
        /// The field name NewInListingFilterType differs from its class
        /// NewInListingProductFilterType; Parse goes by the registered name NewInListing, never by
        /// field names.
        /// </summary>
        private static readonly NewInListingProductFilterType NewInListingFilterType;

        private static readonly ComboProductProductFilterType ComboProductProductFilterType;
        private static readonly ReturnablesProductFilterType ReturnablesProductFilterType;

        /// <summary>
        /// All instances are created first and registered second. A new filter type needs a field,
        /// a creation line and a PossibleInstances.Add call, or Parse and Instances will never see
        /// it.
        /// </summary>
        static ConfigurationProductFilterType()
        {
            CategoryHierarchyProductFilterType = new CategoryHierarchyProductFilterType();
            BrandHierarchyProductFilterType = new BrandHierarchyProductFilterType();
            Codelist1ProductFilterType = new Codelist1ProductFilterType();
            Codelist2ProductFilterType = new Codelist2ProductFilterType();
            Codelist3ProductFilterType = new Codelist3ProductFilterType();
            Codelist4ProductFilterType = new Codelist4ProductFilterType();
            Codelist5ProductFilterType = new Codelist5ProductFilterType();
            Codelist6ProductFilterType = new Codelist6ProductFilterType();
            Codelist7ProductFilterType = new Codelist7ProductFilterType();
            Codelist8ProductFilterType = new Codelist8ProductFilterType();
            Codelist9ProductFilterType = new Codelist9ProductFilterType();
            Codelist10ProductFilterType = new Codelist10ProductFilterType();
            Codelist11ProductFilterType = new Codelist11ProductFilterType();
            Codelist12ProductFilterType = new Codelist12ProductFilterType();
            SalesTeamCodelist1ProductFilterType = new SalesTeamCodelist1ProductFilterType();
            SalesTeamCodelist2ProductFilterType = new SalesTeamCodelist2ProductFilterType();
            SalesTeamCodelist3ProductFilterType = new SalesTeamCodelist3ProductFilterType();
            SalesTeamCodelist4ProductFilterType = new SalesTeamCodelist4ProductFilterType();
            SalesTeamCodelist5ProductFilterType = new SalesTeamCodelist5ProductFilterType();
            SalesTeamCodelist6ProductFilterType = new SalesTeamCodelist6ProductFilterType();
            SalesTeamCodelist7ProductFilterType = new SalesTeamCodelist7ProductFilterType();
            SalesTeamCodelist8ProductFilterType = new SalesTeamCodelist8ProductFilterType();
            SalesTeamCodelist9ProductFilterType = new SalesTeamCodelist9ProductFilterType();
            SalesTeamCodelist10ProductFilterType = new SalesTeamCodelist10ProductFilterType();
            SalesTeamCodelist11ProductFilterType = new SalesTeamCodelist11ProductFilterType();
            SalesTeamCodelist12ProductFilterType = new SalesTeamCodelist12ProductFilterType();
            CustomerListingProductFilterType = new CustomerListingProductFilterType();
            WholesalerListingProductFilterType = new WholesalerListingProductFilterType();
            CampaignProductFilterType = new CampaignProductFilterType();
            MinimumMustListProductFilterType = new MinimumMustListProductFilterType();
            PosMaterialsProductFilterType = new PosMaterialsProductFilterType();
            NewProductProductFilterType = new NewProductProductFilterType();
            HighlightedFilterType = new HighlightedFilterType();
            MonitoringProductFilterType = new MonitoringProductFilterType();
            OrderHistoryProductFilterType = new OrderHistoryProductFilterType();
            NewInListingFilterType = new NewInListingProductFilterType();
            ComboProductProductFilterType = new ComboProductProductFilterType();
            ReturnablesProductFilterType = new ReturnablesProductFilterType();

            // Parse returns the first matching entry, so if two types had names equal when case is
            // ignored, the one added earlier here would win.
            PossibleInstances.Add(CategoryHierarchyProductFilterType);
            PossibleInstances.Add(BrandHierarchyProductFilterType);
            PossibleInstances.Add(Codelist1ProductFilterType);
            PossibleInstances.Add(Codelist2ProductFilterType);
            PossibleInstances.Add(Codelist3ProductFilterType);
            PossibleInstances.Add(Codelist4ProductFilterType);
            PossibleInstances.Add(Codelist5ProductFilterType);
            PossibleInstances.Add(Codelist6ProductFilterType);
            PossibleInstances.Add(Codelist7ProductFilterType);
            PossibleInstances.Add(Codelist8ProductFilterType);
            PossibleInstances.Add(Codelist9ProductFilterType);
            PossibleInstances.Add(Codelist10ProductFilterType);
            PossibleInstances.Add(Codelist11ProductFilterType);
            PossibleInstances.Add(Codelist12ProductFilterType);
            PossibleInstances.Add(SalesTeamCodelist1ProductFilterType);
            PossibleInstances.Add(SalesTeamCodelist2ProductFilterType);
            PossibleInstances.Add(SalesTeamCodelist3ProductFilterType);
            PossibleInstances.Add(SalesTeamCodelist4ProductFilterType);
            PossibleInstances.Add(SalesTeamCodelist5ProductFilterType);
            PossibleInstances.Add(SalesTeamCodelist6ProductFilterType);
            PossibleInstances.Add(SalesTeamCodelist7ProductFilterType);
            PossibleInstances.Add(SalesTeamCodelist8ProductFilterType);
            PossibleInstances.Add(SalesTeamCodelist9ProductFilterType);
            PossibleInstances.Add(SalesTeamCodelist10ProductFilterType);
            PossibleInstances.Add(SalesTeamCodelist11ProductFilterType);
            PossibleInstances.Add(SalesTeamCodelist12ProductFilterType);
            PossibleInstances.Add(CustomerListingProductFilterType);
            PossibleInstances.Add(WholesalerListingProductFilterType);
            PossibleInstances.Add(CampaignProductFilterType);
            PossibleInstances.Add(MinimumMustListProductFilterType);
            PossibleInstances.Add(PosMaterialsProductFilterType);
            PossibleInstances.Add(NewProductProductFilterType);
            PossibleInstances.Add(HighlightedFilterType);
            PossibleInstances.Add(MonitoringProductFilterType);
            PossibleInstances.Add(OrderHistoryProductFilterType);
            PossibleInstances.Add(NewInListingFilterType);
            PossibleInstances.Add(ComboProductProductFilterType);
            PossibleInstances.Add(ReturnablesProductFilterType);
        }

        /// <summary>
        /// The name passed here becomes the key that Parse compares against, ignoring case; each
        /// subclass passes a fixed string.
        /// </summary>
        protected ConfigurationProductFilterType(string name)
            : base(name)
        {
        }

        /// <summary>
        /// Returns the registry typed as a plain sequence, so callers can enumerate every instance
        /// added by the static constructor but get no Add method through this type.
        /// </summary>
        internal static IEnumerable<ConfigurationProductFilterType> Instances
        {
            get { return PossibleInstances; }
        }

        /// <summary>
        /// Looks a filter type up by its registered name with an ordinal, case-insensitive
        /// comparison, returning null when nothing matches. Example: "productcodelist9" and
        /// "PRODUCTCODELIST9" both return the Codelist9ProductFilterType instance, while
        /// "Codelist9" returns null because it is not the full name ProductCodelist9. A null name
        /// also yields null, since string.Equals with a null argument is false.
        /// </summary>
        internal static ConfigurationProductFilterType Parse(string name)
        {
            return PossibleInstances.FirstOrDefault(x => x.Name.Equals(name, System.StringComparison.OrdinalIgnoreCase));
        }

        /// <summary>
        /// Builds the filter for one use of this type: filterParameter carries the configured
        /// parameter and editableOrderDraft the order being edited. The subclasses in this folder
        /// create a new filter object on every call, and several of them leave one or both
        /// arguments aside.
        /// </summary>
        internal abstract OrderProductFilterBase GetFilter(string filterParameter, EditableOrderDraft editableOrderDraft);
    }
}
