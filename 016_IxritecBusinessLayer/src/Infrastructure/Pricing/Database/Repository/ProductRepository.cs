using System;
using System.Collections.Generic;
using Ixritec.BusinessLayer.Infrastructure.Pricing.Products;
using Ixritec.BusinessLayer.Infrastructure.Database;
using Ixritec.BusinessLayer.Infrastructure.Database.DbWrappers;

namespace Ixritec.BusinessLayer.Infrastructure.Pricing.Database.Repository
{
    /// <summary>
    /// Provides functions for repository access to <seealso cref="Product"/>s 
    /// </summary>
    internal class ProductRepository : IProductRepository
    {
        #region Constants (their order matches the order of the database constants within the methods below)

        /// <summary>
        /// SQL Statement with product data including sales team specific data by pool definition sales team specific workflow
        /// </summary>
        internal const string ProductStatement =
            @"
         select Product.PRD_ID as ProductInternalId,
                Product.PRD_CL1 as ProductCodelist1,
                Product.PRD_CL2 as ProductCodelist2,
                Product.PRD_CL3 as ProductCodelist3,
                Product.PRD_CL4 as ProductCodelist4,
                Product.PRD_CL5 as ProductCodelist5, 
                Product.PRD_CL6 as ProductCodelist6,
                Product.PRD_CL7 as ProductCodelist7,
                Product.PRD_CL8 as ProductCodelist8,
                Product.PRD_CL9 as ProductCodelist9,
                Product.PRD_CL10 as ProductCodelist10,
                Product.PRD_CL11 as ProductCodelist11, 
                Product.PRD_CL12 as ProductCodelist12,
                ProdPackUMinimalUnit.PPU_Qty as MinimalUnitQty,
                (select min(ProdPackU.PPU_Qty)
                   from ProdPackU
                  where ProdPackU.PRD_ID = Product.PRD_ID) as SmallestUnitQty,
                Product.PRC_ID as CategoryId,
                ProdCat.PRC_IDPath as CategoryIdPath,
                ProductST.PST_CL1 as STCodelist1, 
                ProductST.PST_CL2 as STCodelist2, 
                ProductST.PST_CL3 as STCodelist3, 
                ProductST.PST_CL4 as STCodelist4, 
                ProductST.PST_CL5 as STCodelist5, 
                ProductST.PST_CL6 as STCodelist6,
                ProductST.PST_CL7 as STCodelist7, 
                ProductST.PST_CL8 as STCodelist8, 
                ProductST.PST_CL9 as STCodelist9, 
                ProductST.PST_CL10 as STCodelist10, 
                ProductST.PST_CL11 as STCodelist11, 
                ProductST.PST_CL12 as STCodelist12,
                ProductST.PST_ReferenceProduct as ReferenceProductId
           from Product
                join ProductST
                  on ProductST.PRD_ID = Product.PRD_ID
                  and ProductST.ST_ID = @salesTeamId
                left outer join ProdCat
                  on ProdCat.PRC_ID = Product.PRC_ID                     
                left outer join ProdPackU as ProdPackUMinimalUnit
                  on ProdPackUMinimalUnit.PRD_ID = Product.PRD_ID
                 and ProdPackUMinimalUnit.PPU_Name = Product.PRD_MinimalPackagingUnit
          where Product.PRD_ID = @productInternalId ";

        /// <summary>
        /// SQL Statement with group identifiers assigned to product identified by the passed product and sales team id
        /// </summary>
        internal const string ProductGroupDefStatement =
            @" 
         select ProdGroupDef.GRP_ID as GroupInternalId,
                ProdGroupDef.GRP_FROM as ValidForm,
                ProdGroupDef.GRP_TILL as ValidTill
           from GroupDefinition as ProdGroupDef 
                join GroupDefinitionST as GroupDefinitionST 
                  on GroupDefinitionST.GRP_ID = ProdGroupDef.GRP_ID 
                 and GroupDefinitionST.ST_ID = @salesTeamId
                join ProdGroup as ProdGroup 
                  on     ProdGroup.GRP_ID = ProdGroupDef.GRP_ID 
                    and ProdGroup.PRD_ID = @productInternalId 
          order by ProdGroupDef.GRP_ID asc ";

        /// <summary>
        /// SQL Statement with product packagings assigned to product identified by the passed product id
        /// </summary>
        internal const string ProductProdPackUStatement =
            @" 
         select ProdPackU.PPU_Name as PackagingName,
                ProdPackU.PPU_Qty as PackagingQty
           from ProdPackU
          where ProdPackU.PRD_ID = @productInternalId 
          order by ProdPackU.PPU_Name COLLATE NOCASE asc ";

        #endregion

        #region Statics
        /// <summary>
        /// Locker object used when reading products
        /// </summary>
        private static readonly object _readProductLock = new object();

        /// <summary>
        /// Locker object used when reading product groups
        /// </summary>
        private static readonly object _readGroupIdsLock = new object();

        /// <summary>
        /// Locker object used when reading product packagings
        /// </summary>
        private static readonly object _readPackagingsLock = new object();
        #endregion

        #region Interface Functions
        /// <summary>
        /// Returns product specified by parameters (product id, sales team id)
        /// </summary>
        /// <param name="productInternalId">id of product to get</param>
        /// <param name="salesTeamInternalId">sales team id</param>
        /// <returns>product specified by parameters (product id, sales team id)</returns>
        public Product GetProduct(int productInternalId, int salesTeamInternalId)
        {
            lock (_readProductLock)
            {
                // The product is created before the query, so a caller always gets a Product even
                // when no row matches.
                var product = new Product(productInternalId, this);

                // The inner join on ProductST means a product with no entry for this sales team
                // returns no row and keeps only its id.
                using (var row = DatabaseContext.Current.Database.ExecuteQueryTopOne(ProductStatement, true,
                    new DbIntParameter("@productInternalId", productInternalId),
                    new DbIntParameter("@salesTeamId", salesTeamInternalId)))
                {
                    // With no row all codelists stay at their defaults and SalesTeamInternalId is
                    // left unset.
                    if (row != null)
                    {
                        // Product codelists map null to 0, unlike the sales team codelists below,
                        // which keep null.
                        product.ProductCodelist1 = row.GetIntValue("ProductCodelist1").GetValueOrDefault();
                        product.ProductCodelist2 = row.GetIntValue("ProductCodelist2").GetValueOrDefault();
                        product.ProductCodelist3 = row.GetIntValue("ProductCodelist3").GetValueOrDefault();
                        product.ProductCodelist4 = row.GetIntValue("ProductCodelist4").GetValueOrDefault();
                        product.ProductCodelist5 = row.GetIntValue("ProductCodelist5").GetValueOrDefault();
                        product.ProductCodelist6 = row.GetIntValue("ProductCodelist6").GetValueOrDefault();
                        product.ProductCodelist7 = row.GetIntValue("ProductCodelist7").GetValueOrDefault();
                        product.ProductCodelist8 = row.GetIntValue("ProductCodelist8").GetValueOrDefault();
                        product.ProductCodelist9 = row.GetIntValue("ProductCodelist9").GetValueOrDefault();
                        product.ProductCodelist10 = row.GetIntValue("ProductCodelist10").GetValueOrDefault();
                        product.ProductCodelist11 = row.GetIntValue("ProductCodelist11").GetValueOrDefault();
                        product.ProductCodelist12 = row.GetIntValue("ProductCodelist12").GetValueOrDefault();
                        // Stays null when no packaging matches the product's minimal packaging
                        // unit name.
                        product.MinimalUnitQty = row.GetIntValue("MinimalUnitQty");
                        // Falls back to 1 when the product has no packagings, so a later division
                        // by this value does not hit zero; e.g. packagings of 6 and 24 give 6.
                        product.SmallestUnitQty = row.GetIntValue("SmallestUnitQty").GetValueOrDefault(1);
                        product.CategoryId = row.GetIntValue("CategoryId").GetValueOrDefault();
                        // Null when the product has no category or the category is missing from
                        // ProdCat, because of the left join.
                        product.CategoryIdPath = row.GetStringValue("CategoryIdPath", true);

                        // Set only when a row was found.
                        product.SalesTeamInternalId = salesTeamInternalId;
                        product.ProductSTCodelist1 = row.GetIntValue("STCodelist1");
                        product.ProductSTCodelist2 = row.GetIntValue("STCodelist2");
                        product.ProductSTCodelist3 = row.GetIntValue("STCodelist3");
                        product.ProductSTCodelist4 = row.GetIntValue("STCodelist4");
                        product.ProductSTCodelist5 = row.GetIntValue("STCodelist5");
                        product.ProductSTCodelist6 = row.GetIntValue("STCodelist6");
                        product.ProductSTCodelist7 = row.GetIntValue("STCodelist7");
                        product.ProductSTCodelist8 = row.GetIntValue("STCodelist8");
                        product.ProductSTCodelist9 = row.GetIntValue("STCodelist9");
                        product.ProductSTCodelist10 = row.GetIntValue("STCodelist10");
                        product.ProductSTCodelist11 = row.GetIntValue("STCodelist11");
                        product.ProductSTCodelist12 = row.GetIntValue("STCodelist12");
                        // Null when no reference product is defined for this sales team.
                        product.ReferenceProductInternalId = row.GetIntValue("ReferenceProductId");
                    }
                }

                return product;
            }
        }

        /// <summary>
        /// Returns a collection with group ids, from and till of product group relation for product specified by parameters (product id, sales team id)
        /// </summary>
        /// <param name="productInternalId">product id of product to get group relations for</param>
        /// <param name="salesTeamInternalId">sales team id of sales team to get group relations for</param>
        /// <returns>collection with group ids of product group relation for product specified by parameters (product id, sales team id)</returns>
        public List<Tuple<int, DateTime?, DateTime?>> GetGroupIds(int productInternalId, int salesTeamInternalId)
        {
            // The list is built outside the lock; only the database read is serialised.
            var result = new List<Tuple<int, DateTime?, DateTime?>>();
            lock (_readGroupIdsLock)
            {
                // Only groups linked to this sales team are returned, sorted by group id
                // ascending.
                using (var rd = DatabaseContext.Current.Database.ExecuteQuery(ProductGroupDefStatement, true,
                    new DbIntParameter("@salesTeamId", salesTeamInternalId),
                    new DbIntParameter("@productInternalId", productInternalId)))
                {
                    // create a new tuple (id, form, till) for each data set
                    foreach (var dr in rd)
                    {
                        // Each tuple holds group id, valid-from and valid-till; null dates are
                        // kept as null.
                        result.Add(new Tuple<int, DateTime?, DateTime?>(
                            dr.GetIntValue("GroupInternalId").GetValueOrDefault(),
                            dr.GetDateTimeValue("ValidForm"), dr.GetDateTimeValue("ValidTill")));
                    }
                }
            }

            // Empty when the product belongs to no group for this sales team.
            return result;
        }

        /// <summary>
        /// Returns a dictionary with packaging names and packaging qty values from prod pack u of product specified by parameters (product id)
        /// </summary>
        /// <param name="productInternalId">id of product product specified by parameters (product id)</param>
        /// <returns>dictionary with packaging names and packaging qty values from prod pack u of product specified by parameters (product id)</returns>
        public Dictionary<string, int> GetPackagings(int productInternalId)
        {
            // Keys use the default case-sensitive comparer, while the query sorts names
            // case-insensitively.
            var result = new Dictionary<string, int>();

            // One static lock serialises packaging reads for all instances.
            lock (_readPackagingsLock)
            {
                using (var rd = DatabaseContext.Current.Database.ExecuteQuery(ProductProdPackUStatement, true,
                    new DbIntParameter("@productInternalId", productInternalId)))
                {
                    // add a new entry (Name, Qty) for each data set
                    foreach (var dr in rd)
                    {
                        // Dictionary.Add throws ArgumentException if two packagings of the product
                        // share a name; a null quantity is stored as 0.
                        result.Add(dr.GetStringValue("PackagingName", true),
                            dr.GetIntValue("PackagingQty").GetValueOrDefault());
                    }
                }
            }

            // Empty when the product has no packagings.
            return result;
        }
        #endregion
    }
}
