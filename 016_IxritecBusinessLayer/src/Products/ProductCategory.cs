/*
 * Models product categories from the ProdCat table as a tree. A ProductCategory is filled by one
 * query in its constructor, and its parent, direct children and full subtree load on first access
 * through Lazy wrappers. ProductCategoryCollection offers several key queries, namely top or leaf
 * categories, children of one parent, everything under an id path, and the categories used by an
 * order's rows, all sorted by sequence number then name, with Load building one ProductCategory
 * per key.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Ixritec.BusinessLayer.Documents.Orders;
using Ixritec.BusinessLayer.Infrastructure;
using Ixritec.BusinessLayer.Infrastructure.Database;
using Ixritec.BusinessLayer.Infrastructure.Database.DbWrappers;

namespace Ixritec.BusinessLayer.Products
{
    public class ProductCategory
    {
        /// <summary>
        /// The left join to the parent makes SuperId null both for a root and for a row whose
        /// PRC_Super_ID names no existing category.
        /// </summary>
        private const string ProductCategoryStatement = @"
         select ProdCat.PRC_ID as ProductCategoryInternalId,
                ProdCat.PRC_Name as Name,
                ProdCat.PRC_IDPath as IdPath,
                ParentProdCat.PRC_ID as SuperId
           from ProdCat
                left outer join ProdCat as ParentProdCat
                  on ParentProdCat.PRC_ID = ProdCat.PRC_Super_ID
          where ProdCat.PRC_ID  = @prcId";

        private const string CheckProductCategoryStatement = @"
         select 1
         from ProdCat
         where ProdCat.PRC_ID = @prc_id";

        private readonly Lazy<ProductCategoryCollection> _productCategoryCollection;
        /// <summary>
        /// Holds every category whose IdPath starts with this one's, which by that prefix rule
        /// includes this category itself.
        /// </summary>
        private readonly Lazy<ProductCategoryCollection> _allProductCategoryCollection;

        /// <summary>
        /// Assigned in FillFieldsFromDataReader, so it exists only once the row has been read.
        /// </summary>
        private Lazy<ProductCategory> _parentProductCategory;

        internal ProductCategory(int productCategoryInternalId)
        {
            using (var reader = DatabaseContext.Current.Database.ExecuteQueryTopOne(ProductCategoryStatement, true,
                new DbIntParameter("prcId", productCategoryInternalId)))
            {
                if (reader == null)
                {
                    throw new RecordNotFoundException();
                }

                FillFieldsFromDataReader(reader);

            }

            _productCategoryCollection = new Lazy<ProductCategoryCollection>(() => new ProductCategoryCollection(productCategoryInternalId));
            // The lambda reads IdPath when AllChildren is first used, by which time
            // FillFieldsFromDataReader has set it.
            _allProductCategoryCollection = new Lazy<ProductCategoryCollection>(() => new ProductCategoryCollection(this.IdPath));
        }

        public int ProductCategoryInternalId { get; internal set; }

        public string Name { get; internal set; }

        public ProductCategoryCollection Children => _productCategoryCollection.Value;

        public ProductCategory Parent => _parentProductCategory.Value;

        public List<int> HierarchyPath { get; private set; }

        internal ProductCategoryCollection AllChildren => _allProductCategoryCollection.Value;

        internal string IdPath { get; private set; }

        internal int? SuperId { get; private set; }

        /// <summary>
        /// Returns true when the query yields any row, without building a ProductCategory or
        /// throwing for a missing id.
        /// </summary>
        internal static bool CheckIfExists(int productCategoryInternalId)
        {
            using (var reader = DatabaseContext.Current.Database.ExecuteQueryTopOne(CheckProductCategoryStatement, true,
                new DbIntParameter("prc_id", productCategoryInternalId)))
            {
                return reader != null;
            }
        }

        internal bool IsSubCategoryOf(ProductCategory ancestor)
        {
            // String prefix test on IdPath that excludes the category itself; e.g. ancestor "3."
            // with this path "3.17." gives true.
            return IdPath.StartsWith(ancestor.IdPath) && ancestor.ProductCategoryInternalId != this.ProductCategoryInternalId;
        }

        private void FillFieldsFromDataReader(DbDataReaderRow dataReaderRow)
        {
            // A null id becomes 0, whereas SuperId keeps null to mark a root.
            ProductCategoryInternalId = dataReaderRow.GetIntValue("ProductCategoryInternalId").GetValueOrDefault();
            Name = dataReaderRow.GetStringValue("Name");
            IdPath = dataReaderRow.GetStringValue("IdPath");
            SuperId = dataReaderRow.GetIntValue("SuperId");

            // Parent is null for a root; otherwise a new ProductCategory is built from SuperId,
            // costing one query on first access.
            _parentProductCategory = new Lazy<ProductCategory>(() =>
            {
                if (!SuperId.HasValue)
                {
                    return null;
                }

                return new ProductCategory(SuperId.Value);
            });

            // Empty segments are skipped, so "3.17." gives [3, 17]; a non-numeric segment throws.
            HierarchyPath = IdPath.Split('.').Where(x => !string.IsNullOrWhiteSpace(x)).Select(y => System.Convert.ToInt32(y)).ToList();
        }
    }

    public class ProductCategoryCollection : BusinessObjectCollection<int, ProductCategory>
    {
        private const string OnlyTopProductCategory = @"
         and PRC_Super_ID is null";

        private const string OnlyChildrensProductCategory = @"
         and PRC_Super_ID = @parentId";

        private const string OnlyAllChildrensProductCategory = @"
         and PRC_IDPath like @parentIdPath || '%'";

        #region [ProductCategoriesPerOrder]

        private const string OrderDataSourceStatement = @"
         OrderRow
         join Product 
           on Product.PRD_ID = OrderRow.PRD_ID
         join ProdCat
           on Product.PRC_ID = ProdCat.PRC_ID";

        /// <summary>
        /// Restricts rows to one order; with the DISTINCT key column a category used by several
        /// order rows appears once.
        /// </summary>
        private const string OnlyOrderCategory = @"
         and OrderRow.ORD_TID = @orderInternalId";


        /// <summary>
        /// Leaf test: a category passes only if no ProdCat row names it as its super.
        /// </summary>
        private const string OnlyBottomCondition = @"
         and not exists (select 1
                           from ProdCat as ChildProdCat
                          where ChildProdCat.PRC_Super_ID = ProdCat.PRC_ID)";

        #endregion

        /// <summary>
        /// hierarchy, true by default, keeps only root categories; onlyBottom keeps only leaves;
        /// both true leaves roots without children.
        /// </summary>
        public ProductCategoryCollection(bool hierarchy = true, bool onlyBottom = false)
            : base("PRC_ID", "ProdCat", 
                  $"{(hierarchy ? OnlyTopProductCategory : string.Empty)}{(onlyBottom ? OnlyBottomCondition : string.Empty)}")
        {
            // coalesce maps a missing PRC_SeqNo to 2147483648, one above Int32.MaxValue, so
            // unnumbered categories sort after every numbered one and then by name among
            // themselves.
            SetItemsOrder(new SortingDescription("coalesce(ProdCat.PRC_SeqNo,2147483648)", SortingDirection.Ascending), new SortingDescription("ProdCat.PRC_NAME", SortingDirection.Ascending));
        }

        internal ProductCategoryCollection(int parentProductCategoryInternalId) 
            : base("PRC_ID", "ProdCat", 
                   $"{OnlyChildrensProductCategory}",
                    new DbIntParameter("parentId", parentProductCategoryInternalId))
        {
            SetItemsOrder(new SortingDescription("coalesce(ProdCat.PRC_SeqNo,2147483648)", SortingDirection.Ascending), new SortingDescription("ProdCat.PRC_NAME", SortingDirection.Ascending));
        }

        internal ProductCategoryCollection(string parentProductCategoryIdPath) 
            : base("PRC_ID", "ProdCat",
                $"{OnlyAllChildrensProductCategory}",
                new DbStringParameter("parentIdPath", parentProductCategoryIdPath))
        {
            SetItemsOrder(new SortingDescription("coalesce(ProdCat.PRC_SeqNo,2147483648)", SortingDirection.Ascending), new SortingDescription("ProdCat.PRC_NAME", SortingDirection.Ascending));
        }

        internal ProductCategoryCollection(FinalOrder finalOrder)
            : base("DISTINCT ProdCat.PRC_ID", OrderDataSourceStatement,
                    OnlyOrderCategory,
                new DbIntParameter("orderInternalId", finalOrder.OrderInternalId))
        {
            SetItemsOrder(new SortingDescription("coalesce(ProdCat.PRC_SeqNo,2147483648)", SortingDirection.Ascending), new SortingDescription("ProdCat.PRC_NAME", SortingDirection.Ascending));
        }

        public ProductCategory GetProductCategory(int productCategoryInternalId)
        {
            return GetObjectByInternalId(productCategoryInternalId);
        }

        public ProductCategory GetProductCategoryAtIndex(int index)
        {
            return GetObjectAtIndex(index);
        }

        protected override ProductCategory Load(int primaryKey)
        {
            return new ProductCategory(primaryKey);
        }
    }
}
