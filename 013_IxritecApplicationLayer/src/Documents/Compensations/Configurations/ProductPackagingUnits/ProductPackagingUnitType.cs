/*
 * Base for the packaging-unit strategies that choose which package a compensation item starts
 * with. A static constructor creates one instance of each of the three strategies and adds it to
 * the shared PossibleInstances list. Callers look a strategy up by its configured name through
 * Parse or enumerate all of them through Instances.
 */
using System.Collections.Generic;
using System.Linq;
using Ixritec.ApplicationLayer.Core;
using Ixritec.BusinessLayer.Customers;
using Ixritec.BusinessLayer.Products;
using ProductPackage = Ixritec.ApplicationLayer.Products.ProductPackage;

namespace Ixritec.ApplicationLayer.Documents.Compensations.Configurations.ProductPackagingUnits
{
    internal abstract class ProductPackagingUnitType : NamedInstance<ProductPackagingUnitType>
    {
        private static readonly DefaultProductPackagingUnitType DefaultProductPackagingUnitType;

        private static readonly MinimalProductPackagingUnitType MinimalProductPackagingUnitType;
        
        private static readonly LastUsedProductPackagingUnitType LastUsedProductPackagingUnitType;
        
        /// <summary>
        /// Runs before Instances or Parse is first used, so both see all three strategies in the
        /// order Default, Minimal, LastUsed.
        /// </summary>
        static ProductPackagingUnitType()
        {
            DefaultProductPackagingUnitType = new DefaultProductPackagingUnitType();
            MinimalProductPackagingUnitType = new MinimalProductPackagingUnitType();
            LastUsedProductPackagingUnitType = new LastUsedProductPackagingUnitType();
            
            PossibleInstances.Add(DefaultProductPackagingUnitType);
            PossibleInstances.Add(MinimalProductPackagingUnitType);
            PossibleInstances.Add(LastUsedProductPackagingUnitType);
        }

        protected ProductPackagingUnitType(string name) : base(name)
        {
        }

        internal static IEnumerable<ProductPackagingUnitType> Instances => PossibleInstances;

        /// <summary>
        /// Matches names ordinally and ignoring case, so "minimaluom" finds the minimal strategy.
        /// An unknown or null name returns null.
        /// </summary>
        internal static ProductPackagingUnitType Parse(string name)
        {
            return PossibleInstances.FirstOrDefault(x => x.Name.Equals(name, System.StringComparison.OrdinalIgnoreCase));
        }

        /// <summary>
        /// Each strategy returns an application-layer package, or null when it finds none.
        /// </summary>
        internal abstract ProductPackage GetProductPackage(EditableCompensationDraft editableCompensationDraft, Product product);
    }
}
