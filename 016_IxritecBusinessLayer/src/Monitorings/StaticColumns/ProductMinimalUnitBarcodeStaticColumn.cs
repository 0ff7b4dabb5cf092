/*
 * Builds a monitoring column holding the barcode of a product's minimal packaging unit. That is
 * the ProdBarCode row with the lowest PRDBC_ID whose unit equals Product.PRD_MinimalPackagingUnit.
 * Sorting uses a correlated subquery against the outer Product row. GetValue runs a parameterized
 * scalar query and remembers the result, so an instance reused across rows queries each product
 * only once.
 */
using System.Collections.Generic;
using Ixritec.BusinessLayer.Infrastructure.Database.DbWrappers;
using Ixritec.BusinessLayer.Products;

namespace Ixritec.BusinessLayer.Monitorings.StaticColumns
{
   internal class ProductMinimalUnitBarcodeStaticColumn : TextStaticColumn
   {
      private const string ProductMinimalUnitBarcodeStatementForSorting = @"
         (select ProdBarCode.PRDBC_ID
           from ProdBarCode
          where ProdBarCode.PRD_ID = Product.PRD_ID
            and ProdBarCode.PRDBC_Unit = Product.PRD_MinimalPackagingUnit 
         order by ProdBarCode.PRDBC_ID asc limit 1)";

      /// <summary>
      /// A null flag, then the barcode; the subquery appears twice because both keys need it.
      /// Sorting ascending on the flag puts products that lack such a barcode after the rest.
      /// </summary>
      private const string SortingStatementForProductMinimalUnitBarcode = @"
      (case when(
         (select ProdBarCode.PRDBC_ID
           from ProdBarCode
          where ProdBarCode.PRD_ID = Product.PRD_ID
            and ProdBarCode.PRDBC_Unit = Product.PRD_MinimalPackagingUnit 
         order by ProdBarCode.PRDBC_ID asc limit 1) is null) THEN 1 ELSE 0 END), 
         (select ProdBarCode.PRDBC_ID
           from ProdBarCode
          where ProdBarCode.PRD_ID = Product.PRD_ID
            and ProdBarCode.PRDBC_Unit = Product.PRD_MinimalPackagingUnit 
         order by ProdBarCode.PRDBC_ID asc limit 1)";

      private const string ProductMinimalUnitBarcodeCodeStatement = @"
         select ProdBarCode.PRDBC_ID
           from ProdBarCode
           join Product
             on Product.PRD_ID = ProdBarCode.PRD_ID
            and Product.PRD_MinimalPackagingUnit = ProdBarCode.PRDBC_Unit
          where ProdBarCode.PRD_ID = @prdId 
         order by ProdBarCode.PRDBC_ID asc limit 1";

      /// <summary>
      /// Results keyed by ProductInternalId; a null result is stored like any other value.
      /// </summary>
      private readonly Dictionary<int, string> _values;

      public ProductMinimalUnitBarcodeStaticColumn(int monitoringId, int monitoringRowId) : base(monitoringId, monitoringRowId)
      {
         _values = new Dictionary<int, string>();
      }

      public override MonitoringStaticColumnType StaticColumnType => MonitoringStaticColumnType.ProductDefaultUnitBarcode;

      internal override string GetSortingField()
      {
            return SortingStatementForProductMinimalUnitBarcode;
      }

      internal override string GetValue(Product product, HistoricalMonitoringAnswerStorageProxy historicalMonitoringAnswerStorageProxy)
      {
         // Testing ContainsKey rather than the value means a product with no barcode is not
         // queried again.
         if (!_values.ContainsKey(product.ProductInternalId))
         {
            var minimalUnitBarcode = DatabaseContext.Current.Database.ExecuteScalar<string>(ProductMinimalUnitBarcodeCodeStatement,
                                                                                 true,
                                                                                 new DbIntParameter("@prdId", product.ProductInternalId));
            _values.Add(product.ProductInternalId, minimalUnitBarcode);
         }

         return _values[product.ProductInternalId];
      }
   }
}
