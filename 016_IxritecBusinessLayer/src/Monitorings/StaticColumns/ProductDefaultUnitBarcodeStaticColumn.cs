/*
 * Gives a monitoring column the barcode identifier of a product's default packaging unit: the
 * lowest PRDBC_ID among the product's barcodes whose unit equals the product's default unit. A
 * per-product query fills the value, cached per instance, while an equivalent correlated
 * expression is given to an outer query over Product for ordering.
 */
using System.Collections.Generic;
using Ixritec.BusinessLayer.Infrastructure.Database;
using Ixritec.BusinessLayer.Infrastructure.Database.DbWrappers;
using Ixritec.BusinessLayer.Products;

namespace Ixritec.BusinessLayer.Monitorings.StaticColumns
{
   internal class ProductDefaultUnitBarcodeStaticColumn : TextStaticColumn
   {
      private const string ProductDefaultUnitBarcodeStatementForSorting = @"
         (select ProdBarCode.PRDBC_ID
           from ProdBarCode
          where ProdBarCode.PRD_ID = Product.PRD_ID
            and ProdBarCode.PRDBC_Unit = Product.PRD_DefaultPackagingUnit 
         order by ProdBarCode.PRDBC_ID asc limit 1)";

      /// <summary>
      /// The leading case puts products without such a barcode after the others in ascending order,
      /// and the second expression then orders by the identifier.
      /// </summary>
      private const string SortingStatementForProductDefaultUnitBarcode = @"
      (case when(
         (select ProdBarCode.PRDBC_ID
           from ProdBarCode
          where ProdBarCode.PRD_ID = Product.PRD_ID
            and ProdBarCode.PRDBC_Unit = Product.PRD_DefaultPackagingUnit 
         order by ProdBarCode.PRDBC_ID asc limit 1) is null) THEN 1 ELSE 0 END), 
         (select ProdBarCode.PRDBC_ID
           from ProdBarCode
          where ProdBarCode.PRD_ID = Product.PRD_ID
            and ProdBarCode.PRDBC_Unit = Product.PRD_DefaultPackagingUnit 
         order by ProdBarCode.PRDBC_ID asc limit 1)";

      /// <summary>
      /// The join on the default unit leaves no rows when the product has no barcode in that unit,
      /// so the scalar read gives null.
      /// </summary>
      private const string ProductDefaultUnitBarcodeCodeStatement = @"
         select ProdBarCode.PRDBC_ID
           from ProdBarCode
           join Product
             on Product.PRD_ID = ProdBarCode.PRD_ID
            and Product.PRD_DefaultPackagingUnit = ProdBarCode.PRDBC_Unit
          where ProdBarCode.PRD_ID = @prdId 
         order by ProdBarCode.PRDBC_ID asc limit 1";

      /// <summary>
      /// Cache keyed by product internal id. Null results are stored as well, so each product is
      /// queried at most once per instance.
      /// </summary>
      private readonly Dictionary<int, string> _values;

      public ProductDefaultUnitBarcodeStaticColumn(int monitoringId, int monitoringRowId) : base(monitoringId, monitoringRowId)
      {
         _values = new Dictionary<int, string>();
      }

      public override MonitoringStaticColumnType StaticColumnType
      {
         get { return MonitoringStaticColumnType.ProductDefaultUnitBarcode; }
      }

      internal override string GetSortingField()
      {
         return SortingStatementForProductDefaultUnitBarcode;
      }

      internal override string GetValue(Product product, HistoricalMonitoringAnswerStorageProxy historicalMonitoringAnswerStorageProxy)
      {
         if (!_values.ContainsKey(product.ProductInternalId))
         {
            string barCode = DatabaseContext.Current.Database.ExecuteScalar<string>(
               ProductDefaultUnitBarcodeCodeStatement, true,
               new DbIntParameter("@prdId", product.ProductInternalId));

            _values.Add(product.ProductInternalId, barCode);
         }

         return _values[product.ProductInternalId];
      }
   }
}
