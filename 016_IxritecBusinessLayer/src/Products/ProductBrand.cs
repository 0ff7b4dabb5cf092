/*
 * Models nodes of the brand hierarchy stored in HierarchyNode. The brand hierarchy is chosen in
 * SQL as the Hierarchy row with the lowest HIE_ID among those whose HIE_INTTYPE equals IntType,
 * and the single-node query and both collection queries repeat that subquery. A ProductBrand is
 * filled by one query in its constructor, while its children and parent load only on first access
 * through Lazy wrappers, each issuing further queries. ProductBrandCollection supplies the key
 * column, source and filter fragments, and its Load builds one ProductBrand per key.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Ixritec.BusinessLayer.Infrastructure;
using Ixritec.BusinessLayer.Infrastructure.Database;
using Ixritec.BusinessLayer.Infrastructure.Database.DbWrappers;

namespace Ixritec.BusinessLayer.Products
{
    public class ProductBrand
    {
        internal const int IntType = 10;
        
        private readonly Lazy<ProductBrandCollection> _productCategoryCollection;

        /// <summary>
        /// Not readonly because it is assigned in FillFieldsFromDataReader rather than in the
        /// constructor; Parent relies on that call having run.
        /// </summary>
        private Lazy<ProductBrand> _parentBrandCategory;

        internal ProductBrand(int productBrandInternalId)
        {
            const string productBrandStatement = @"
         select HierarchyNode.HIN_ID as ProductBrandInternalId,
                HierarchyNode.HIN_Name as Name,
                HierarchyNode.HIN_IDPath as IdPath,
                HierarchyNode.HIN_SuperID as SuperId,
                HierarchyNode.HIE_ID as BrandHierarchyInternalId
           from HierarchyNode
          where HierarchyNode.HIE_ID = (select BrandHierarchy.HIE_ID
                                          from Hierarchy as BrandHierarchy
                                         where BrandHierarchy.HIE_INTTYPE = @brandHierarchyIntType 
                                           order by BrandHierarchy.HIE_ID limit 1)
            and HierarchyNode.HIN_ID = @hinId";

            using (var reader = DatabaseContext.Current.Database.ExecuteQueryTopOne(productBrandStatement, true,
                new DbIntParameter("brandHierarchyIntType", IntType),
                new DbIntParameter("hinId", productBrandInternalId)))
            {
                if (reader == null)
                {
                    throw new RecordNotFoundException();
                }

                FillFieldsFromDataReader(reader);

            }

            // Built only after the row has been read; on first access Childrend runs a collection
            // query with this same id as parent.
            _productCategoryCollection = new Lazy<ProductBrandCollection>(() => new ProductBrandCollection(productBrandInternalId));
        }

        public int ProductBrandInternalId { get; internal set; }

        public string Name { get; internal set; }

        public ProductBrandCollection Childrend => _productCategoryCollection.Value;

        public ProductBrand Parent => _parentBrandCategory.Value;

        public List<int> HierarchyPath { get; private set; }

        internal string IdPath { get; set; }

        internal int? SuperId { get; set; }

        internal int BrandHierarchyInternalId { get; set; }

        private void FillFieldsFromDataReader(DbDataReaderRow dataReaderRow)
        {
            // A null id or hierarchy id becomes 0 through GetValueOrDefault, while SuperId keeps
            // its null to mark a top node.
            ProductBrandInternalId = dataReaderRow.GetIntValue("ProductBrandInternalId").GetValueOrDefault();
            Name = dataReaderRow.GetStringValue("Name");
            IdPath = dataReaderRow.GetStringValue("IdPath");
            SuperId = dataReaderRow.GetIntValue("SuperId");
            BrandHierarchyInternalId = dataReaderRow.GetIntValue("BrandHierarchyInternalId").GetValueOrDefault();

            // Parent resolves to null for a top node; otherwise it constructs the parent, which
            // runs its own query and throws RecordNotFoundException if that node no longer exists.
            _parentBrandCategory = new Lazy<ProductBrand>(() =>
            {
                if (!SuperId.HasValue)
                {
                    return null;
                }

                return new ProductBrand(SuperId.Value);
            });

            // Splits IdPath on dots and drops empty segments, e.g. "3.17." gives [3, 17]; a
            // non-numeric segment makes Convert.ToInt32 throw.
            HierarchyPath = IdPath.Split('.').Where(x => !string.IsNullOrWhiteSpace(x)).Select(y => System.Convert.ToInt32(y)).ToList();
        }

        internal bool IsSubBrandOf(ProductBrand ancestor)
        {
            // String prefix test on IdPath that excludes the node itself; e.g. an ancestor path
            // "3." and this path "3.17." give true, while equal ids give false.
            return this.IdPath.StartsWith(ancestor.IdPath) && ancestor.ProductBrandInternalId != this.ProductBrandInternalId;
        }
    }

    public class ProductBrandCollection : BusinessObjectCollection<int, ProductBrand>
    {
        private const string ProductBrandCollectionStatement = @"
         Hierarchy 
              join HierarchyNode
                on HierarchyNode.HIE_ID = Hierarchy.HIE_ID";

        private const string ProductBrandDefaultConditionStatement = @" AND
         Hierarchy.HIE_ID = (select BrandHierarchy.HIE_ID
                               from Hierarchy as BrandHierarchy
                              where BrandHierarchy.HIE_INTTYPE = @brandHierarchyIntType 
                                 order by BrandHierarchy.HIE_ID limit 1)";

        private const string OnlyTopProductBrand = @"
         and HierarchyNode.HIN_SuperID is null";

        private const string OnlyChildrensProductBrand = @"
         and HierarchyNode.HIN_SuperID = @parentId";

        private const string OnlyBottomCondition = @"
         and not exists (select 1
                           from HierarchyNode as ChildHierarchyNode
                          where ChildHierarchyNode.HIE_ID = Hierarchy.HIE_ID
                            and ChildHierarchyNode.HIN_SuperID = HierarchyNode.HIN_ID)";

        /// <summary>
        /// hierarchy keeps only top nodes (null HIN_SuperID); onlyBottom keeps only nodes with no
        /// child in the same hierarchy; both true leaves childless top nodes, both false lists
        /// every node of the brand hierarchy.
        /// </summary>
        public ProductBrandCollection(bool hierarchy = true, bool onlyBottom = false) 
            : base("HierarchyNode.HIN_ID as HinId", ProductBrandCollectionStatement, 
                  $"{ProductBrandDefaultConditionStatement}{(hierarchy ? OnlyTopProductBrand : string.Empty)}{(onlyBottom ? OnlyBottomCondition : string.Empty)}",
                  new DbIntParameter("brandHierarchyIntType", ProductBrand.IntType))
        {
           
        }

        /// <summary>
        /// Lists the direct children of one node: nodes in the brand hierarchy whose HIN_SuperID
        /// equals the given id.
        /// </summary>
        internal ProductBrandCollection(int parentProductBrandInternalId)
            : base("HierarchyNode.HIN_ID as HinId", ProductBrandCollectionStatement,
                $"{ProductBrandDefaultConditionStatement}{OnlyChildrensProductBrand}", 
                new DbIntParameter("brandHierarchyIntType", ProductBrand.IntType),
                new DbIntParameter("parentId",parentProductBrandInternalId))
        {
            
        }

        public ProductBrand GetProductBrand(int productBrandInternalId)
        {
            return GetObjectByInternalId(productBrandInternalId);
        }

        public ProductBrand GetProductBrandAtIndex(int index)
        {
            return GetObjectAtIndex(index);
        }

        protected override ProductBrand Load(int primaryKey)
        {
            return new ProductBrand(primaryKey);
        }
    }
}
