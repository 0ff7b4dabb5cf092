namespace Ixritec.BusinessLayer.Monitorings.StaticColumns
{
   using Ixritec.BusinessLayer.Products;

   /// <summary>
   /// A class to allow a representation of a column for the static data about the integer reserved field 1 of the product.
   /// </summary>
   internal class ProductLReservedStaticColumn : IntegerStaticColumn
   {
      #region Private constants

      /// <summary>
      /// The statement holding the static column sorting definition.
      /// </summary>
      private const string SortingStatement = @"
      (case when(cast(Product.PRD_LReserved as integer) is null) THEN 1 ELSE 0 END), cast(Product.PRD_LReserved as integer)";

      #endregion Private constants

      /// <summary>
      /// Initializes a new instance of the <see cref="ProductLReservedStaticColumn" /> class.
      /// </summary>
      /// <param name="monitoringId">The monitoring identifier.</param>
      /// <param name="monitoringRowId">The monitoring row identifier.</param>
      internal ProductLReservedStaticColumn(int monitoringId, int monitoringRowId)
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
            return MonitoringStaticColumnType.ProductLReserved;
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
         // Two ORDER BY terms that share one cast, so the null test and the key agree. Ascending,
         // 12, null, 5 gives 5, 12, null. A direction appended afterwards only affects the second
         // term.
         return SortingStatement;
      }

      /// <inheritdoc />
      internal override int? GetValue(Product product, HistoricalMonitoringAnswerStorageProxy historicalMonitoringAnswerStorageProxy)
      {
         int? result = default(int?);

         // When IntegerField1 is unset the result stays null; no default such as 0 is substituted.
         if (product.IntegerField1.HasValue)
         {
            result = product.IntegerField1;
         }
         return result;
      }

      #endregion Private methods
   }
}
