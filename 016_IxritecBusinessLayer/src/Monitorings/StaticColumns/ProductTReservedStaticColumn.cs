namespace Ixritec.BusinessLayer.Monitorings.StaticColumns
{
   using Ixritec.BusinessLayer.Products;

   /// <summary>
   /// A class to allow a representation of a column for the static data about the text reserved field 1 of the product.
   /// </summary>
   internal class ProductTReservedStaticColumn : TextStaticColumn
   {
      #region Private constants

      /// <summary>
      /// The statement holding the static column sorting definition.
      /// </summary>
      private const string SortingStatement = @"
      (case when(Product.PRD_TReserved is null) THEN 1 ELSE 0 END), Product.PRD_TReserved";

      #endregion Private constants

      /// <summary>
      /// Initializes a new instance of the <see cref="ProductTReservedStaticColumn" /> class.
      /// </summary>
      /// <param name="monitoringId">The monitoring identifier.</param>
      /// <param name="monitoringRowId">The monitoring row identifier.</param>
      internal ProductTReservedStaticColumn(int monitoringId, int monitoringRowId)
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
            return MonitoringStaticColumnType.ProductTReserved;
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
         // There is no cast on this text column. The null flag sorts missing rows last, and the
         // remaining values follow the database collation. Ascending, "y", null, "x" gives "x",
         // "y", null.
         return SortingStatement;
      }

      ///<inheritdoc/>
      internal override string GetValue(Product product, HistoricalMonitoringAnswerStorageProxy historicalMonitoringAnswerStorageProxy)
      {
         // Returned as held by the product, including null, matching the sort.
         return product.TextField1;
      }

      #endregion Private methods
   }
}
