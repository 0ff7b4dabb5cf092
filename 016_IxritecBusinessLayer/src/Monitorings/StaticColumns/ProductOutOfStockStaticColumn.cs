namespace Ixritec.BusinessLayer.Monitorings.StaticColumns
{
   using Ixritec.BusinessLayer.Products;

   /// <summary>
   /// A class to allow a representation of a column for the static data about whether or not the product is out of stock.
   /// </summary>
   internal class ProductOutOfStockStaticColumn : LogicalStaticColumn
   {
      #region Private constants

      // Note that the sorting statement has nine spaces before the first character which is in reality optional.
      // This allows to correctly format this element in a massively generated SQL output
      /// <summary>
      /// The statement holding the static column sorting definition.
      /// </summary>
      private const string SortingStatement = @"
         (Product.PRD_FLAGS & @productFlagForSorting)";

      #endregion Private constants

      /// <summary>
      /// Initializes a new instance of the <see cref="ProductOutOfStockStaticColumn" /> class.
      /// </summary>
      /// <param name="monitoringId">The monitoring identifier.</param>
      /// <param name="monitoringRowId">The monitoring row identifier.</param>
      internal ProductOutOfStockStaticColumn(int monitoringId, int monitoringRowId)
         : base(monitoringId, monitoringRowId)
      {
      }

      /// <summary>
      /// Gets the type of the static column.
      /// </summary>
      /// <value>
      /// The type of the static column.
      /// </value>
      internal override MonitoringStaticColumnType StaticColumnType
      {
         get
         {
            return MonitoringStaticColumnType.ProductOutOfStock;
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
         // Sorts by PRD_FLAGS ANDed with the @productFlagForSorting parameter, so any query using
         // this term must bind that parameter or it fails. Unflagged rows give 0 and flagged rows
         // give the flag bits, which groups the two sets. There is no null flag term here.
         return SortingStatement;
      }

      /// <inheritdoc />
      internal override bool? GetValue(Product product, HistoricalMonitoringAnswerStorageProxy historicalMonitoringAnswerStorageProxy)
      {
         // The displayed value comes from the product object, not from the flag expression used
         // for sorting.
         return product.IsOutOfStock;
      }

      #endregion Private methods
   }
}
