/*
 * Builds a monitoring column holding the name of a product's default packaging unit. In SQL it
 * reads the ProdPackU name that equals Product.PRD_DefaultPackagingUnit for the same product,
 * which gives null when no such row exists. GetValue takes the name from
 * product.GetDefaultPackage() and caches it per product id.
 */
using System.Collections.Generic;
using Ixritec.BusinessLayer.Products;

namespace Ixritec.BusinessLayer.Monitorings.StaticColumns
{
   internal class ProductUnitDefaultStaticColumn : TextStaticColumn
   {
      private const string SortingStatement = @"
         (select ProdPackU.PPU_Name 
            from ProdPackU 
           where ProdPackU.PRD_ID = PRoduct.PRD_ID
               and ProdPackU.PPU_Name = Product.PRD_DefaultPackagingUnit)";

      /// <summary>
      /// The flag key is 1 when no matching unit row exists, so an ascending sort puts those
      /// products after the ones with a name.
      /// </summary>
      private const string SortingStatementForDefaultUnit = @"
         (case when(
         (select ProdPackU.PPU_Name 
            from ProdPackU 
           where ProdPackU.PRD_ID = PRoduct.PRD_ID
               and ProdPackU.PPU_Name = Product.PRD_DefaultPackagingUnit) is null) THEN 1 ELSE 0 END),
         (select ProdPackU.PPU_Name 
            from ProdPackU 
           where ProdPackU.PRD_ID = PRoduct.PRD_ID
               and ProdPackU.PPU_Name = Product.PRD_DefaultPackagingUnit)";

      /// <summary>
      /// Per-product cache; null names are stored too, so ContainsKey decides whether the package
      /// is looked up again.
      /// </summary>
      private readonly Dictionary<int, string> _values;

      internal ProductUnitDefaultStaticColumn(int monitoringId, int monitoringRowId) : base(monitoringId, monitoringRowId)
      {
         _values = new Dictionary<int, string>();
      }

      public override MonitoringStaticColumnType StaticColumnType => MonitoringStaticColumnType.ProductUnitDefault;

      internal override string GetSortingField()
      {
            return SortingStatementForDefaultUnit;
      }

      internal override string GetValue(Product product, HistoricalMonitoringAnswerStorageProxy historicalMonitoringAnswerStorageProxy)
      {
         if (!_values.ContainsKey(product.ProductInternalId))
         {
            string resultValue = null;

            // When the product has no default package the cached value stays null.
            var productPackage = product.GetDefaultPackage();
            if (productPackage != null)
            {
               resultValue = productPackage.Name;
            }

            _values.Add(product.ProductInternalId, resultValue);
         }

         return _values[product.ProductInternalId];
      }
   }
}
