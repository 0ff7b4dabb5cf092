/*
 * Builds a decimal monitoring column holding the width of a product's default packaging unit. SQL
 * reads PPU_Width from the ProdPackU row whose name equals Product.PRD_DefaultPackagingUnit for
 * the same product. GetValue reads the Width of product.GetDefaultPackage() and keeps the result
 * per product id, so repeated calls for one product do not look up the package again.
 */
using System.Collections.Generic;
using Ixritec.BusinessLayer.Products;

namespace Ixritec.BusinessLayer.Monitorings.StaticColumns
{
   internal class ProductUnitWidthOfUnitDefaultStaticColumn : DecimalStaticColumn
   {
      private const string SortingStatement = @"(select ProdPackU.PPU_Width 
                                                  from ProdPackU
                                                 where ProdPackU.PRD_ID = PRoduct.PRD_ID
                                                   and ProdPackU.PPU_Name = Product.PRD_DefaultPackagingUnit)";

      /// <summary>
      /// Two sort keys: 1 or 0 for a null width, then the width, so ascending order lists products
      /// without a width after those with one.
      /// </summary>
      private const string SortingStatementForWidthOfUnit = @"
         (case when((select ProdPackU.PPU_Width 
                                                  from ProdPackU
                                                 where ProdPackU.PRD_ID = PRoduct.PRD_ID
                                                   and ProdPackU.PPU_Name = Product.PRD_DefaultPackagingUnit) is null) THEN 1 ELSE 0 END),(select ProdPackU.PPU_Width 
                                                  from ProdPackU
                                                 where ProdPackU.PRD_ID = PRoduct.PRD_ID
                                                   and ProdPackU.PPU_Name = Product.PRD_DefaultPackagingUnit)";

      /// <summary>
      /// Cache keyed by ProductInternalId, holding null for products without a default package.
      /// </summary>
      private readonly Dictionary<int, decimal?> _values;

      internal ProductUnitWidthOfUnitDefaultStaticColumn(int monitoringId, int monitoringRowId) : base(monitoringId, monitoringRowId)
      {
         _values = new Dictionary<int, decimal?>();
      }

      public override MonitoringStaticColumnType StaticColumnType => MonitoringStaticColumnType.ProductUnitWidthOfUnitDefault;

      internal override string GetSortingField()
      {
            return SortingStatementForWidthOfUnit;
      }

      /// <summary>
      /// Computes the width on the first call for a product and serves every later call from
      /// _values; null when there is no default package.
      /// </summary>
      internal override decimal? GetValue(Product product, HistoricalMonitoringAnswerStorageProxy historicalMonitoringAnswerStorageProxy)
      {
         if (!_values.ContainsKey(product.ProductInternalId))
         {
            decimal? width = null;

            var productPackage = product.GetDefaultPackage();
            if (productPackage != null)
            {
               width = productPackage.Width;
            }
            _values.Add(product.ProductInternalId, width);
         }

         return _values[product.ProductInternalId];
      }
   }
}
