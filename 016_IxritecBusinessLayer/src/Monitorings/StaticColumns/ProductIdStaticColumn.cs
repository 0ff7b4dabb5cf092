namespace Ixritec.BusinessLayer.Monitorings.StaticColumns
{
   using Ixritec.BusinessLayer.Products;

   /// <summary>
   /// A class to allow a representation of a column for the static data about the Product ID.
   /// </summary>
   internal class ProductIdStaticColumn : TextStaticColumn
   {
      #region Private constants

      /// <summary>
      /// The statement holding the static column sorting definition.
      /// </summary>
      /// <remarks>
      /// The <c>CASE</c> statement is done in order to have to NULL values at the very end of the result.
      /// This will ensure the same sorting for both MSSQL and PSQL
      /// </remarks>
      private const string SortingStatement = @"
      (case when(Product.PRD_RealID is null) THEN 1 ELSE 0 END), Product.PRD_RealID";

      #endregion Private constants

      /// <summary>
      /// Initializes a new instance of the <see cref="ProductIdStaticColumn" /> class.
      /// </summary>
      /// <param name="monitoringId">The monitoring identifier.</param>
      /// <param name="monitoringRowId">The monitoring row identifier.</param>
      internal ProductIdStaticColumn(int monitoringId, int monitoringRowId)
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
            return MonitoringStaticColumnType.ProductId;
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
         // Returns two comma-separated ORDER BY terms, starting with a newline. A direction
         // appended after this string applies only to PRD_RealID, so the null flag stays ascending
         // and nulls end last either way. Ascending, 9, null, 4 gives 4, 9, null.
         return SortingStatement;
      }

      ///<inheritdoc/>
      internal override string GetValue(Product product, HistoricalMonitoringAnswerStorageProxy historicalMonitoringAnswerStorageProxy)
      {
         // The grid shows the product's Id, while sorting uses the PRD_RealID column.
         return product.Id;
      }

      #endregion Private methods
   }
}
