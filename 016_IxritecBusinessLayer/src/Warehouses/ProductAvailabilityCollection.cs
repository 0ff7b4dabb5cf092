/*
 * Holds the product availability records of one warehouse, keyed by product id and built on the
 * generic business object collection. The constructor passes the base a key column, a data source
 * that joins every Product to the single Stock row chosen by @stoId, and a fixed condition that
 * keeps only products stocked in that warehouse. Items are ordered by product name. Load turns a
 * product id into a ProductAvailability tied to the same warehouse, and LoadItems accepts only
 * this collection's own filter builder type.
 */
using System.Collections.Generic;
using Ixritec.BusinessLayer.Infrastructure;
using Ixritec.BusinessLayer.Infrastructure.Database.DbWrappers;

namespace Ixritec.BusinessLayer.Warehouses
{
    public class ProductAvailabilityCollection :
        BusinessObjectCollection<int, ProductAvailability>
    {
        #region Constants and Fields

        /// <summary>
        /// Begins with "and", so it is appended to a condition that already exists. A plain product
        /// (PRD_ComboProduct = 0) qualifies when a ProdAvail row for this Stock has a quantity
        /// above zero. A combo product qualifies when it has at least one member and no member
        /// lacks enough stock. The quantity test sits in the ProdAvail join's on clause, so a short
        /// member keeps ProdAvail.PRD_ID null and fails its parent. Example: available 12, member
        /// quantity 2, pack size 6 gives 12 / 2 / 6 = 1 &gt; 0, so the member counts. A missing
        /// ProdPackU row uses a pack size of 1.
        /// </summary>
        internal const string OnlyAvailabilityStatement =
            @"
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
         ))";

        private const string DataSourceStatement =
            @"
         Product
            join Stock
              on Stock.STO_ID = @stoId";

        /// <summary>
        /// The plain-product branch of the availability condition on its own, with no leading
        /// "and".
        /// </summary>
        private const string OnlyProductStatement =
            @"
         (    Product.PRD_ComboProduct = 0
          and (exists (select 1
                         from ProdAvail
                        where ProdAvail.PRD_ID = Product.PRD_ID
                          and ProdAvail.STO_ID = Stock.STO_ID 
                          and ProdAvail.PRA_Quantity > 0))
         )";

        /// <summary>
        /// The combo-product branch of the availability condition on its own, with no leading
        /// "and".
        /// </summary>
        private const string OnlyComboProductStatement =
            @" 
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
         )";

        /// <summary>
        /// The warehouse handed to every ProductAvailability that Load creates.
        /// </summary>
        private readonly Warehouse _warehouse;

        #endregion


        #region Constructors and Destructors
        internal ProductAvailabilityCollection(Warehouse warehouse) : base(
            "Product.PRD_ID",
            DataSourceStatement,
            OnlyAvailabilityStatement,
            new DbIntParameter("stoId", warehouse.WarehouseInternalId))
        {
            _warehouse = warehouse;
            // Sets the default order to product name ascending.
            SetItemsOrder(
                new SortingDescription("Product.PRD_Name", SortingDirection.Ascending));
        }

        #endregion


        #region Public Methods
        /// <summary>
        /// Looks the product id up through the base collection. ValidationRepository treats a null
        /// result as no available stock.
        /// </summary>
        public ProductAvailability GetProductAvailability(int productItnernalId)
        {
            return GetObjectByInternalId(productItnernalId);
        }

        public ProductAvailability GetProductAvailabilityAtIndex(int index)
        {
            return GetObjectAtIndex(index);
        }

        /// <summary>
        /// Hides the base LoadItems so that only a ProductAvailabilityCollectionFilterBuilder can
        /// be passed. It returns whatever ids the base yields.
        /// </summary>
        public new IEnumerable<int> LoadItems(
            ProductAvailabilityCollectionFilterBuilder filterBuilder)
        {
            return base.LoadItems(filterBuilder);
        }

        #endregion


        #region Protected Methods
        /// <summary>
        /// Creates the availability object for this collection's warehouse and the given product
        /// id. No query runs here.
        /// </summary>
        protected override ProductAvailability Load(int productItnernalId)
        {
            return new ProductAvailability(_warehouse, productItnernalId);
        }
        #endregion
    }
}
