/*
 * Defines the fixed set of named product filter kinds that a configuration can refer to, and turns
 * such a name into a ProductFilter. The static constructor creates one instance of each concrete
 * kind and registers it in PossibleInstances, inherited from NamedInstance. Parse finds an
 * instance by name, ignoring case, and that instance's GetFilter builds the filter from the
 * configured parameter, a customer and sales teams. Subclasses only pass their fixed name to the
 * base constructor and implement GetFilter.
 */
using Ixritec.ApplicationLayer.Core;
using Ixritec.ApplicationLayer.Products.Filters;
using Ixritec.BusinessLayer.Customers;
using Ixritec.BusinessLayer.SalesTeams;
using System.Collections.Generic;
using System.Linq;

namespace Ixritec.ApplicationLayer.Products.Configurations.ProductFilters
{
    /// <summary>
    /// The base supplies the Name and PossibleInstances members used below.
    /// </summary>
    internal abstract class ConfigurationProductFilterType : NamedInstance<ConfigurationProductFilterType>
    {
        /// <summary>
        /// There is one static field per concrete kind, twenty-one in all, and each is assigned
        /// once in the static constructor.
        /// </summary>
        private static readonly CategoryHierarchyProductFilterType CategoryHierarchyProductFilterType;
        private static readonly BrandHierarchyProductFilterType BrandHierarchyProductFilterType;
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
        private static readonly ListingProductFilterType ListingProductFilterType;
        private static readonly CampaignProductFilterType CampaignProductFilterType;
        private static readonly PowerProductFilterType PowerProductFilterType;
        private static readonly NewProductProductFilterType NewProductProductFilterType;
        private static readonly HighlightedProductFilterType HighlightedProductFilterType;
        private static readonly ComboProductProductFilterType ComboProductProductFilterType;
        private static readonly ReturnablesProductFilterType ReturnablesProductFilterType;

        /// <summary>
        /// Runs once before the type is first used, so PossibleInstances is filled before Instances
        /// or Parse read it. A new kind needs both an instance here and an Add call below, or Parse
        /// will not find it.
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
            ListingProductFilterType = new ListingProductFilterType();
            CampaignProductFilterType = new CampaignProductFilterType();
            PowerProductFilterType = new PowerProductFilterType();
            NewProductProductFilterType = new NewProductProductFilterType();
            HighlightedProductFilterType = new HighlightedProductFilterType();
            ComboProductProductFilterType = new ComboProductProductFilterType();
            ReturnablesProductFilterType = new ReturnablesProductFilterType();

            // Parse takes the first match FirstOrDefault finds in PossibleInstances, so kind names
            // must stay distinct even when case is ignored.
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
            PossibleInstances.Add(ListingProductFilterType);
            PossibleInstances.Add(CampaignProductFilterType);
            PossibleInstances.Add(PowerProductFilterType);
            PossibleInstances.Add(NewProductProductFilterType);
            PossibleInstances.Add(HighlightedProductFilterType);
            PossibleInstances.Add(ComboProductProductFilterType);
            PossibleInstances.Add(ReturnablesProductFilterType);
        }

        /// <summary>
        /// The name is what Parse matches against; each concrete kind passes a fixed literal, such
        /// as ProductCodelist5 or CustomerListing.
        /// </summary>
        protected ConfigurationProductFilterType(string name) : base(name)
        {
        }

        /// <summary>
        /// Builds a filter for one use. Each kind reads only the arguments it needs, and the
        /// listing and power kinds return null when customer is null, so callers must handle a null
        /// result.
        /// </summary>
        internal abstract ProductFilter GetFilter(string filterParameter, Customer customer,
            IEnumerable<SalesTeam> salesTeams);

        /// <summary>
        /// Returns PossibleInstances typed as IEnumerable, so callers enumerate the registered
        /// kinds without an add method in view.
        /// </summary>
        internal static IEnumerable<ConfigurationProductFilterType> Instances => PossibleInstances;

        internal static ConfigurationProductFilterType Parse(string name)
        {
            // The comparison is ordinal and ignores case, so "customerlisting" returns the
            // ListingProductFilterType instance. An unknown name gives null instead of throwing,
            // and a null name also gives null because string.Equals returns false for a null
            // argument.
            return PossibleInstances.FirstOrDefault(x => x.Name.Equals(name, System.StringComparison.OrdinalIgnoreCase));
        }
    }
}
