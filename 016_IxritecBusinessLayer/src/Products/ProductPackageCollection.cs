/*
 * Lists the packaging units of one product, keyed by ProdPackU.PPU_ID and filtered to that product
 * through the base collection. Load builds each item with the id-based ProductPackage constructor.
 * The sort order places the product's minimal package first and its default package second, ahead
 * of all others.
 */
using System.Collections.Generic;
using Ixritec.BusinessLayer.Infrastructure;
using Ixritec.BusinessLayer.Infrastructure.Database.AdditionalObjects.Tables;
using Ixritec.BusinessLayer.Infrastructure.Database.DbWrappers;

namespace Ixritec.BusinessLayer.Products
{
    public class ProductPackageCollection : BusinessObjectCollection<int, ProductPackage>
    {
        private const string OnlyProductsStatement = @" AND
         ProdPackU.PRD_ID = @prdId";
        /// <summary>
        /// Ranks rows for ascending order: the minimal package gets 0, the default package 1 and
        /// every other package 2. With minimal id 5 and default id 9, package 5 comes first, then
        /// 9, then the rest. A package that is both minimal and default ranks 0.
        /// </summary>
        private const string PackageSecondarySortingStatement = @"case when(@minimalProductPackageId is not null and ProdPackU.PPU_ID = @minimalProductPackageId)
                                                                     then 0
                                                                     when(@defaultProductPackageId is not null and ProdPackU.PPU_ID = @defaultProductPackageId)
                                                                     then 1
                                                                     else 2 
                                                                 end";

        private readonly int _productInternalId;

        /// <summary>
        /// Packages of the given product; the minimal and the default package, when given, come
        /// first.
        /// </summary>
        internal ProductPackageCollection(Product product, ProductPackage minimalProductPackage, ProductPackage defaultProductPackage)
            : base("ProdPackU.PPU_ID", "ProdPackU", OnlyProductsStatement, new DbIntParameter("prdId", product.ProductInternalId))
        {
            _productInternalId = product.ProductInternalId;
            // A missing package gives a null parameter value, and the "is not null" test stops
            // that branch from matching any row.
            AddSortingParameter(new DbIntParameter("minimalProductPackageId", minimalProductPackage?.ProductPackageInternalId));
            AddSortingParameter(new DbIntParameter("defaultProductPackageId", defaultProductPackage?.ProductPackageInternalId));
            SetItemsOrder(new SortingDescription(PackageSecondarySortingStatement, SortingDirection.Ascending));
        }

        public ProductPackage GetProductPackageAtIndex(int index)
        {
            return GetObjectAtIndex(index);
        }

        public ProductPackage GetProductPackage(int productPackageInternalId)
        {
            return GetObjectByInternalId(productPackageInternalId);
        }

        /// <summary>
        /// Hides the base method so that callers pass the package-specific filter builder; it
        /// returns the ids of the matching packages.
        /// </summary>
        public new IEnumerable<int> LoadItems(ProductPackageCollectionFilterBuilder filterBuilder)
        {
            return base.LoadItems(filterBuilder);
        }

        /// <summary>
        /// Uses the stored product id, so the id of another product's package throws
        /// RecordNotFoundException here.
        /// </summary>
        protected override ProductPackage Load(int primaryKey)
        {
            return new ProductPackage(_productInternalId, primaryKey);
        }
    }
}
