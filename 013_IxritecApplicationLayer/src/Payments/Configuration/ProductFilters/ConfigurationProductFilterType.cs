/*
 * Keeps a fixed registry of payment product filter types, one instance each, that configuration
 * can refer to by name. The static constructor creates the category hierarchy, brand hierarchy,
 * budget and twelve codelist filter types and adds them to PossibleInstances. Parse maps a
 * configured name back to its instance. That instance's GetFilter then builds the
 * PaymentProductFilter for a given customer and sales team.
 */
using System;
using System.Linq;
using Ixritec.ApplicationLayer.Core;
using Ixritec.ApplicationLayer.Customers;
using Ixritec.ApplicationLayer.SalesTeams;

namespace Ixritec.ApplicationLayer.Payments.Configuration.ProductFilters
{
    abstract class ConfigurationProductFilterType : NamedInstance<ConfigurationProductFilterType>
    {
        protected ConfigurationProductFilterType(string name) : base(name)
        {
        }

        /// <summary>
        /// Runs once before the type is first used, for example on the first Parse call, so the
        /// registry is full by the time any name is looked up.
        /// </summary>
        static ConfigurationProductFilterType()
        {
            CategoryHierarchyProductFilterType = new CategoryHierarchyProductFilterType();
            BrandHierarchyProductFilterType = new BrandHierarchyProductFilterType();
            BudgetProductFilterType = new BudgetProductFilterType();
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
            // Registration order is the order Parse searches; if two instances shared a name, the
            // one added first would be returned.
            PossibleInstances.Add(CategoryHierarchyProductFilterType);
            PossibleInstances.Add(BrandHierarchyProductFilterType);
            PossibleInstances.Add(BudgetProductFilterType);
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
        }

        /// <summary>
        /// One shared instance per filter type, created in the static constructor and never
        /// replaced, since the fields are readonly.
        /// </summary>
        private static readonly CategoryHierarchyProductFilterType CategoryHierarchyProductFilterType;
        private static readonly BrandHierarchyProductFilterType BrandHierarchyProductFilterType;
        private static readonly BudgetProductFilterType BudgetProductFilterType;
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
        /// Builds a new PaymentProductFilter for this type from the given customer and sales team.
        /// Codelist8ProductFilterType and Codelist9ProductFilterType ignore both and build the
        /// filter from product codelist values.
        /// </summary>
        internal abstract PaymentProductFilter GetFilter(Customer customer, SalesTeam salesTeam);

        /// <summary>
        /// Compares the configured name with each registered Name, ignoring case, so
        /// ProductCodelist8 and productcodelist8 find the same instance; an unknown or null name
        /// matches nothing and returns null.
        /// </summary>
        internal static ConfigurationProductFilterType Parse(string name)
        {
            return PossibleInstances.FirstOrDefault(x => x.Name.Equals(name, StringComparison.OrdinalIgnoreCase));
        }
    }
}
