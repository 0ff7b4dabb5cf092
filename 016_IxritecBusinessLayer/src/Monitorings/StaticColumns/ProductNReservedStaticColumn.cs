namespace Ixritec.BusinessLayer.Monitorings.StaticColumns
{
   using Ixritec.BusinessLayer.Products;

   /// <summary>
   /// A class to allow a representation of a column for the static data about the numeric reserved field 1 of the product.
   /// </summary>
   internal class ProductNReservedStaticColumn : DecimalStaticColumn
   {
      #region Private constants

      /// <summary>
      /// The statement holding the static column sorting definition.
      /// </summary>
      private const string SortingStatement = @"
      (case when(cast(Product.PRD_NReserved as numeric) is null) THEN 1 ELSE 0 END), cast(Product.PRD_NReserved as numeric)";

      #endregion Private constants

      /// <summary>
      /// Initializes a new instance of the <see cref="ProductNReservedStaticColumn" /> class.
      /// </summary>
      /// <param name="monitoringId">The monitoring identifier.</param>
      /// <param name="monitoringRowId">The monitoring row identifier.</param>
      internal ProductNReservedStaticColumn(int monitoringId, int monitoringRowId)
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
            return MonitoringStaticColumnType.ProductNReserved;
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
         // Same shape as the other numeric reserved field: a null flag first, then the value cast
         // to numeric. Ascending, 3.75, null, 0.5 gives 0.5, 3.75, null, with nulls last in either
         // direction.
         return SortingStatement;
      }

      /// <inheritdoc />
      internal override decimal? GetValue(Product product, HistoricalMonitoringAnswerStorageProxy historicalMonitoringAnswerStorageProxy)
      {
         decimal? result = default(decimal?);

         // An unset DecimalField1 yields null, not 0, so missing and zero stay distinguishable.
         if (product.DecimalField1.HasValue)
         {
            result = product.DecimalField1;
         }
         return result;
      }

      #endregion Private methods
   }
}
