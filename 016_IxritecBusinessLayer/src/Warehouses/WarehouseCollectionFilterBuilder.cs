/*
 * Builds "and" conditions on Stock for WarehouseCollection queries. Each method appends one filter
 * with its own named parameter, so calling several methods narrows the result to warehouses that
 * meet all of them.
 */
using Ixritec.BusinessLayer.Customers;
using Ixritec.BusinessLayer.Infrastructure;
using Ixritec.BusinessLayer.Infrastructure.Database.DbWrappers;
using Ixritec.BusinessLayer.Products;
using Ixritec.BusinessLayer.Users;

namespace Ixritec.BusinessLayer.Warehouses
{
    public class WarehouseCollectionFilterBuilder :BusinessObjectCollectionFilterBuilder
    {
        #region Constants and Fields

        private const string OnlyWithAvailableProductStatement =
            @"
         and (exists (select 1 
                        from Product 
                       where Product.PRD_ID = @prd_id 
         and (
         (    Product.PRD_ComboProduct = 0
          and (exists (select 1
                         from ProdAvail
                        where ProdAvail.PRD_ID = Product.PRD_ID
                          and ProdAvail.STO_ID = Stock.STO_ID 
                          and ProdAvail.PRA_Quantity > 0))
         ) or  
         (    Product.PRD_ComboProduct = 1
          and (exists (select 1
                         from ComboProductMember
                        where ComboProductMember.CPRD_ParentProductID = Product.PRD_ID))
          and (not exists (select 1
                             from ComboProductMember
                                  left outer join ProdPackU
                                    on ProdPackU.PRD_ID = ComboProductMember.CPRD_MemberProductID
                                   and ProdPackU.PPU_Name = ComboProductMember.CPRD_Unit
                                  left outer join ProdAvail
                                    on ProdAvail.PRD_ID = ComboProductMember.CPRD_MemberProductID
                                   and ProdAvail.STO_ID = Stock.STO_ID
                                   and (ProdAvail.PRA_Quantity / ComboProductMember.CPRD_QTY / coalesce(ProdPackU.PPU_Qty, 1)) > 0
                            where ComboProductMember.CPRD_ParentProductID = Product.PRD_ID
                              and ProdAvail.PRD_ID is null))
         )))
             )";

        private const string OnlyTypeStatement =
            @"
         and Stock.STO_Type = @typeId";

        private const string OnlyUserStatement =
            @"
         and Stock.USR_ID = @userId";
        #endregion


        #region Public Methods
        /// <summary>
        /// Reads product.ProductInternalId, so product must not be null.
        /// </summary>
        public void FilterWarehousesWhereProductIsAvailable(Product product)
        {
            AddFilter(new Filter(OnlyWithAvailableProductStatement, new DbIntParameter("prd_id", product.ProductInternalId)));
        }

        /// <summary>
        /// Turns the enum into its stored text through the converter. A type that is not in the
        /// converter's table throws KeyNotFoundException.
        /// </summary>
        public void FilterWarehousesWithType(WarehouseType type)
        {
            var converter = new WarehouseTypeToDbValueConverter();
            AddFilter(new Filter(OnlyTypeStatement, new DbStringParameter("typeId", converter.Convert(type), true)));
        }

        /// <summary>
        /// Reads user.UserInternalId, so user must not be null.
        /// </summary>
        public void FilterWarehousesForUser(User user)
        {
            AddFilter(new Filter(OnlyUserStatement, new DbIntParameter("userId", user.UserInternalId)));
        }

        #endregion
    }
}
