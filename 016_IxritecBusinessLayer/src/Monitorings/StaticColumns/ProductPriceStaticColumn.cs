namespace Ixritec.BusinessLayer.Monitorings.StaticColumns
{
   using System.Linq;
   using Ixritec.BusinessLayer.Products;

   /// <summary>
   /// A class to allow a representation of a column for the static data about from the price of the product.
   /// </summary>
   internal class ProductPriceStaticColumn : DecimalStaticColumn
   {
      /// <summary>
      /// Initializes a new instance of the <see cref="ProductPriceStaticColumn" /> class.
      /// </summary>
      /// <param name="monitoringId">The monitoring identifier.</param>
      /// <param name="monitoringRowId">The monitoring row identifier.</param>
      internal ProductPriceStaticColumn(int monitoringId, int monitoringRowId)
         : base(monitoringId, monitoringRowId)
      {
      }

      /// <summary>
      /// Gets the type of the static column.
      /// </summary>
      /// <value>
      /// The type of the static column.
      /// </value>
      public override MonitoringStaticColumnType StaticColumnType
      {
         get
         {
            return MonitoringStaticColumnType.ProductPrice;
         }
      }

      #region Private methods

      /// <summary>
      /// Gets the field which can be used for the SQL sorting statements.
      /// </summary>
      /// <returns>
      /// All sorting statements which should be inserted as a database column
      /// </returns>
      internal override string GetSortingField()
      {
         // A bare column without a null flag, so where products without a price fall follows the
         // database's default null ordering.
         return "Product.PRD_Price";
      }

      /// <inheritdoc />
      internal override decimal? GetValue(Product product, HistoricalMonitoringAnswerStorageProxy historicalMonitoringAnswerStorageProxy)
      {
         // Reads Price, which pairs with the PRD_Price sort column. Keep the two in step when
         // changing either.
         return product.Price;
      }

      #endregion Private methods
   }
}
