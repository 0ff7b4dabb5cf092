namespace Ixritec.BusinessLayer.Monitorings.StaticColumns
{
   using Ixritec.BusinessLayer.Products;

   /// <summary>
   /// A class to allow a representation of a column for the static data about the name of the product.
   /// </summary>
   internal class ProductNameStaticColumn : TextStaticColumn
   {
      /// <summary>
      /// Initializes a new instance of the <see cref="ProductNameStaticColumn" /> class.
      /// </summary>
      /// <param name="monitoringId">The monitoring identifier.</param>
      /// <param name="monitoringRowId">The monitoring row identifier.</param>
      internal ProductNameStaticColumn(int monitoringId, int monitoringRowId)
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
            return MonitoringStaticColumnType.ProductName;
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
         // A bare column with no null flag, unlike the reserved fields. Where empty names fall
         // therefore follows the database's own null ordering, which differs between SQL Server
         // and PostgreSQL.
         return "Product.PRD_Name";
      }

      /// <inheritdoc />
      internal override string GetValue(Product product, HistoricalMonitoringAnswerStorageProxy historicalMonitoringAnswerStorageProxy)
      {
         // The name is returned as held by the product, including null.
         return product.Name;
      }

      #endregion Private methods
   }
}
