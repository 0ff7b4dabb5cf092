namespace Ixritec.BusinessLayer.Monitorings.StaticColumns
{
   using Ixritec.BusinessLayer.Products;

   /// <summary>
   /// A class to allow a representation of a column for the static data about the text reserved field 2 of the product.
   /// </summary>
   internal class ProductTReserved2StaticColumn : TextStaticColumn
   {
      #region Private constants

      /// <summary>
      /// The statement holding the static column sorting definition.
      /// </summary>
      private const string SortingStatement = @"
      (case when(Product.PRD_TReserved2 is null) THEN 1 ELSE 0 END), Product.PRD_TReserved2";

      #endregion Private constants

      /// <summary>
      /// Initializes a new instance of the <see cref="ProductTReserved2StaticColumn" /> class.
      /// </summary>
      /// <param name="monitoringId">The monitoring identifier.</param>
      /// <param name="monitoringRowId">The monitoring row identifier.</param>
      internal ProductTReserved2StaticColumn(int monitoringId, int monitoringRowId)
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
            return MonitoringStaticColumnType.ProductTReserved2;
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
         // A text column, so there is no cast. The null flag keeps empty rows last, and the values
         // follow the database collation. Ascending, "b", null, "a" gives "a", "b", null.
         return SortingStatement;
      }

      ///<inheritdoc/>
      internal override string GetValue(Product product, HistoricalMonitoringAnswerStorageProxy historicalMonitoringAnswerStorageProxy)
      {
         // Returned as held by the product, including null, to match the null-last sort.
         return product.TextField2;
      }

      #endregion Private methods
   }
}
