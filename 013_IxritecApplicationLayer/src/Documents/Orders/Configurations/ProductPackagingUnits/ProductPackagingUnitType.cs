/*
 * Registry and base class for the ways of choosing a product's packaging unit. Its static
 * constructor registers one instance each of the default, minimal and last-used types in
 * PossibleInstances, and Parse finds one of them by name. Each type's GetProductPackage picks a
 * package for a product within an editable draft, or returns null.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Ixritec.ApplicationLayer.Core;
using Ixritec.ApplicationLayer.Products;

namespace Ixritec.ApplicationLayer.Documents.Orders.Configurations.ProductPackagingUnits
{
    internal abstract class ProductPackagingUnitType : NamedInstance<ProductPackagingUnitType>
    {
        #region Fields

        private static readonly DefaultProductPackagingUnitType DefaultProductPackagingUnitType;

        private static readonly MinimalProductPackagingUnitType MinimalProductPackagingUnitType;

        private static readonly LastUsedProductPackagingUnitType LastUsedProductPackagingUnitType;

        #endregion

        #region Constructors

        /// <summary>
        /// Runs before any static member is first used, so a new packaging unit type has to be
        /// created and added here to become parseable.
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

        protected ProductPackagingUnitType(string name)
            : base(name)
        {
        }

        #endregion

        #region Internal Static Properties

        internal static System.Collections.Generic.IEnumerable<ProductPackagingUnitType> Instances
        {
            get
            {
                return PossibleInstances;
            }
        }

        #endregion

        #region Internal Static Methods

        /// <summary>
        /// Matches names ordinally and case-insensitively, so "minimaluom" selects
        /// MinimalProductPackagingUnitType; an unknown or null name gives null.
        /// </summary>
        internal static ProductPackagingUnitType Parse(string name)
        {
            return PossibleInstances.FirstOrDefault(x => x.Name.Equals(name, StringComparison.OrdinalIgnoreCase));
        }

        #endregion

        #region Internal Methods

        /// <summary>
        /// Implementations may return null when the product has no suitable package.
        /// </summary>
        internal abstract ProductPackage GetProductPackage(EditableOrderDraft editableOrderDraft, Ixritec.BusinessLayer.Products.Product product);

        #endregion
    }
}
