/*
 * Builds a decimal monitoring column holding the height of a product's default packaging unit. SQL
 * reads PPU_Height from the ProdPackU row named by Product.PRD_DefaultPackagingUnit for the same
 * product. GetValue reads the Height of product.GetDefaultPackage() and keeps one result per
 * product id.
 */
using System.Collections.Generic;
using Ixritec.BusinessLayer.Products;

namespace Ixritec.BusinessLayer.Monitorings.StaticColumns
{
   internal class ProductUnitHeightOfUnitDefaultStaticColumn : DecimalStaticColumn
   {
      private const string SortingStatement = @"(select ProdPackU.PPU_Height from ProdPackU 
                                                 where ProdPackU.PRD_ID = PRoduct.PRD_ID 
                                                   and ProdPackU.PPU_Name = Product.PRD_DefaultPackagingUnit)";

      /// <summary>
      /// A null flag, 1 when no matching unit row or no height exists, then the height; ascending
      /// order puts missing heights after present ones.
      /// </summary>
      private const string SortingStatementForHeightOfUnit = @"
         (case when((select ProdPackU.PPU_Height from ProdPackU 
                                                 where ProdPackU.PRD_ID = PRoduct.PRD_ID 
                                                   and ProdPackU.PPU_Name = Product.PRD_DefaultPackagingUnit) is null) THEN 1 ELSE 0 END),(select ProdPackU.PPU_Height from ProdPackU 
                                                 where ProdPackU.PRD_ID = PRoduct.PRD_ID 
                                                   and ProdPackU.PPU_Name = Product.PRD_DefaultPackagingUnit)";

      /// <summary>
      /// Cache keyed by ProductInternalId; null entries stop a repeated package lookup for products
      /// lacking a default package.
      /// </summary>
      private readonly Dictionary<int, decimal?> _values;

      internal ProductUnitHeightOfUnitDefaultStaticColumn(int monitoringId, int monitoringRowId) : base(monitoringId, monitoringRowId)
      {
         _values = new Dictionary<int, decimal?>();
      }

      public override MonitoringStaticColumnType StaticColumnType => MonitoringStaticColumnType.ProductUnitHeightOfUnitDefault;

      internal override string GetSortingField()
      {
            return SortingStatementForHeightOfUnit;
      }

      /// <summary>
      /// Returns the cached height, computing it on the first call for a product; null when
      /// GetDefaultPackage returns null.
      /// </summary>
      internal override decimal? GetValue(Product product, HistoricalMonitoringAnswerStorageProxy historicalMonitoringAnswerStorageProxy)
      {
         if (!_values.ContainsKey(product.ProductInternalId))
         {
            decimal? height = null;

            var productPackage = product.GetDefaultPackage();
            if (productPackage != null)
            {
               height = productPackage.Height;
            }
            _values.Add(product.ProductInternalId, height);
         }

         return _values[product.ProductInternalId];
      }
   }
}
