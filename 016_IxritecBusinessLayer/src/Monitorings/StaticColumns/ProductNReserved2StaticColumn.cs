namespace Ixritec.BusinessLayer.Monitorings.StaticColumns
{
   using Ixritec.BusinessLayer.Products;

   /// <summary>
   /// A class to allow a representation of a column for the static data about the numeric reserved field 2 of the product.
   /// </summary>
   internal class ProductNReserved2StaticColumn : DecimalStaticColumn
   {
      #region Private constants

      /// <summary>
      /// The statement holding the static column sorting definition.
      /// </summary>
      private const string SortingStatement = @"
      (case when(cast(Product.PRD_NReserved2 as numeric) is null) THEN 1 ELSE 0 END), cast(Product.PRD_NReserved2 as numeric)";

      #endregion Private constants

      /// <summary>
      /// Initializes a new instance of the <see cref="ProductNReserved2StaticColumn" /> class.
      /// </summary>
      /// <param name="monitoringId">The monitoring identifier.</param>
      /// <param name="monitoringRowId">The monitoring row identifier.</param>
      internal ProductNReserved2StaticColumn(int monitoringId, int monitoringRowId)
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
            return MonitoringStaticColumnType.ProductNReserved2;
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
         // Casting to numeric keeps the fractional part in the sort key and the null test.
         // Ascending, 2.5, null, 1.25 gives 1.25, 2.5, null. A direction appended afterwards only
         // reverses the values, not the null placement.
         return SortingStatement;
      }

      /// <inheritdoc />
      internal override decimal? GetValue(Product product, HistoricalMonitoringAnswerStorageProxy historicalMonitoringAnswerStorageProxy)
      {
         decimal? result = default(decimal?);

         // An unset DecimalField2 yields null, not 0, so missing and zero stay distinguishable.
         if (product.DecimalField2.HasValue)
         {
            result = product.DecimalField2;
         }
         return result;
      }

      #endregion Private methods
   }
}
