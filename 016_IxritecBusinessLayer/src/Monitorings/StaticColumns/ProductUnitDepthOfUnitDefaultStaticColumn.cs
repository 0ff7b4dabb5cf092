/*
 * Builds a decimal monitoring column holding the depth of a product's default packaging unit. SQL
 * reads PPU_Depth from the ProdPackU row whose name equals Product.PRD_DefaultPackagingUnit.
 * GetValue reads the Depth of product.GetDefaultPackage() and caches it per product id.
 */
using System.Collections.Generic;
using Ixritec.BusinessLayer.Products;

namespace Ixritec.BusinessLayer.Monitorings.StaticColumns
{
   internal class ProductUnitDepthOfUnitDefaultStaticColumn : DecimalStaticColumn
   {
      private const string SortingStatement = @"
         (select ProdPackU.PPU_Depth 
            from ProdPackU 
           where ProdPackU.PRD_ID = PRoduct.PRD_ID
               and ProdPackU.PPU_Name = Product.PRD_DefaultPackagingUnit)";

      /// <summary>
      /// A null flag, then the depth, so ascending order places products without a depth after
      /// those with one.
      /// </summary>
      private const string SortingStatementForDepthOfUnit = @"
         (case when(
         (select ProdPackU.PPU_Depth 
            from ProdPackU 
           where ProdPackU.PRD_ID = PRoduct.PRD_ID
               and ProdPackU.PPU_Name = Product.PRD_DefaultPackagingUnit) is null) THEN 1 ELSE 0 END),
         (select ProdPackU.PPU_Depth 
            from ProdPackU 
           where ProdPackU.PRD_ID = PRoduct.PRD_ID
               and ProdPackU.PPU_Name = Product.PRD_DefaultPackagingUnit)";

      /// <summary>
      /// Per-product cache, including null results for products without a default package.
      /// </summary>
      private readonly Dictionary<int, decimal?> _values;

      internal ProductUnitDepthOfUnitDefaultStaticColumn(int monitoringId, int monitoringRowId) : base(monitoringId, monitoringRowId)
      {
         _values = new Dictionary<int, decimal?>();
      }

      public override MonitoringStaticColumnType StaticColumnType => MonitoringStaticColumnType.ProductUnitDepthOfUnitDefault;

      internal override string GetSortingField()
      {
            return SortingStatementForDepthOfUnit;
      }

      /// <summary>
      /// The local named height holds the package's Depth; it is null when there is no default
      /// package.
      /// </summary>
      internal override decimal? GetValue(Product product, HistoricalMonitoringAnswerStorageProxy historicalMonitoringAnswerStorageProxy)
      {
         if (!_values.ContainsKey(product.ProductInternalId))
         {
            decimal? height = null;

            var productPackage = product.GetDefaultPackage();
            if (productPackage != null)
            {
               height = productPackage.Depth;
            }
            _values.Add(product.ProductInternalId, height);
         }

         return _values[product.ProductInternalId];
      }
   }
}
