/*
 * Builds a monitoring column holding the name of a product's minimal packaging unit. SQL takes the
 * ProdPackU name equal to Product.PRD_MinimalPackagingUnit for the same product, giving null when
 * no such unit row exists. GetValue reads the name from product.GetMinimalPackage() and caches it
 * per product id.
 */
using System.Collections.Generic;
using Ixritec.BusinessLayer.Products;

namespace Ixritec.BusinessLayer.Monitorings.StaticColumns
{
   internal class ProductUnitMinimalStaticColumn : TextStaticColumn
   {
      private const string SortingStatement = @"(select ProdPackU.PPU_Name from ProdPackU 
                                                 where ProdPackU.PRD_ID = PRoduct.PRD_ID 
                                                   and ProdPackU.PPU_Name = Product.PRD_MinimalPackagingUnit)";

      /// <summary>
      /// A null flag, then the unit name; ascending order on the flag puts products without a
      /// matching minimal unit last.
      /// </summary>
      private const string SortingStatementForMinimalUnit = @"
         (case when((select ProdPackU.PPU_Name from ProdPackU 
                                                 where ProdPackU.PRD_ID = PRoduct.PRD_ID 
                                                   and ProdPackU.PPU_Name = Product.PRD_MinimalPackagingUnit) is null) THEN 1 ELSE 0 END),(select ProdPackU.PPU_Name from ProdPackU 
                                                 where ProdPackU.PRD_ID = PRoduct.PRD_ID 
                                                   and ProdPackU.PPU_Name = Product.PRD_MinimalPackagingUnit)";

      /// <summary>
      /// Per-product cache; a null name is stored too, so the minimal package is fetched at most
      /// once per product.
      /// </summary>
      private readonly Dictionary<int, string> _values;

      internal ProductUnitMinimalStaticColumn(int monitoringId, int monitoringRowId) : base(monitoringId, monitoringRowId)
      {
         _values = new Dictionary<int, string>();
      }

      public override MonitoringStaticColumnType StaticColumnType => MonitoringStaticColumnType.ProductUnitMinimal;

      internal override string GetSortingField()
      {
            return SortingStatementForMinimalUnit;
      }

      /// <summary>
      /// Returns null when GetMinimalPackage yields no package; otherwise returns that package's
      /// Name.
      /// </summary>
      internal override string GetValue(Product product, HistoricalMonitoringAnswerStorageProxy historicalMonitoringAnswerStorageProxy)
      {
         if (!_values.ContainsKey(product.ProductInternalId))
         {
            string resultValue = null;

            var productPackage = product.GetMinimalPackage();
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
