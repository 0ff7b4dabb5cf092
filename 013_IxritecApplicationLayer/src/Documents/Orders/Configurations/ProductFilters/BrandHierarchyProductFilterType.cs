/*
 * Turns the "BrandHierarchy" configuration entry into a product filter: each call loads the
 * business-layer brand collection anew, wraps each brand as an application-layer ProductBrand and
 * passes that list to a new BrandHierarchyProductFilter.
 */
using System.Linq;
using Ixritec.ApplicationLayer.Core;
using Ixritec.ApplicationLayer.Documents.Orders.Configurations.Xml;
using Ixritec.ApplicationLayer.Documents.Orders.Filters;

namespace Ixritec.ApplicationLayer.Documents.Orders.Configurations.ProductFilters
{
    class BrandHierarchyProductFilterType : ConfigurationProductFilterType
    {
        #region Constructors

        internal BrandHierarchyProductFilterType()
            : base("BrandHierarchy")
        {
        }

        #endregion

        #region Internal Methods

        internal override OrderProductFilterBase GetFilter(string filterParameter, EditableOrderDraft editableOrderDraft)
        {
            Ixritec.BusinessLayer.Products.ProductBrandCollection brandCollection = new BusinessLayer.Products.ProductBrandCollection(true, false);
            brandCollection.LoadItems();

            // ToList fixes the wrapped brands in a list at this point, so the filter receives the
            // brands loaded just above.
            return new BrandHierarchyProductFilter(brandCollection.Select(x => new Ixritec.ApplicationLayer.Products.ProductBrand(x)).ToList());
        }

        #endregion
    }
}
