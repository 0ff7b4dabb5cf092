namespace Ixritec.BusinessLayer.Monitorings.StaticColumns
{
   using Ixritec.BusinessLayer.Products;

   /// <summary>
   /// A class to allow a representation of a column for the static data about the integer reserved field 2 of the product.
   /// </summary>
   internal class ProductLReserved2StaticColumn : IntegerStaticColumn
   {
      #region Private constants

      /// <summary>
      /// The statement holding the static column sorting definition.
      /// </summary>
      private const string SortingStatement = @"
      (case when(cast(Product.PRD_LReserved2 as integer) is null) THEN 1 ELSE 0 END), cast(Product.PRD_LReserved2 as integer)";

      #endregion Private constants

      /// <summary>
      /// The value.
      /// </summary>
      private int? _value;

      /// <summary>
      /// The is loaded value.
      /// </summary>
      private bool _isLoaded;

      /// <summary>
      /// Initializes a new instance of the <see cref="ProductLReserved2StaticColumn" /> class.
      /// </summary>
      /// <param name="monitoringId">The monitoring identifier.</param>
      /// <param name="monitoringRowId">The monitoring row identifier.</param>
      internal ProductLReserved2StaticColumn(int monitoringId, int monitoringRowId)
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
            return MonitoringStaticColumnType.ProductLReserved2;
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
         // Two ORDER BY terms. The same cast appears in the null flag and in the sort key, so both
         // test one integer expression. Ascending, 7, null, 3 gives 3, 7, null, and nulls stay
         // last whatever direction follows.
         return SortingStatement;
      }

      /// <inheritdoc />
      internal override int? GetValue(Product product, HistoricalMonitoringAnswerStorageProxy historicalMonitoringAnswerStorageProxy)
      {
         int? result = default(int?);

         // An unset field stays null rather than becoming 0, so it is reported as missing, not as
         // zero.
         if (product.IntegerField2.HasValue)
         {
            result = product.IntegerField2;
         }
         return result;
      }

      #endregion Private methods
   }
}
