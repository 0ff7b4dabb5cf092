namespace Ixritec.BusinessLayer.Monitorings.StaticColumns
{
   using Ixritec.BusinessLayer.Products;

   /// <summary>
   /// A class to allow a representation of a column for the static data about the sequence number of the product.
   /// </summary>
   internal class ProductSeqnoStaticColumn : IntegerStaticColumn
   {
      #region Private constants

      /// <summary>
      /// The statement holding the static column sorting definition.
      /// </summary>
      private const string SortingStatement = @"
      (case when(cast(Product.PRD_SeqNo as integer) is null) THEN 1 ELSE 0 END), cast(Product.PRD_SeqNo as integer)";

      #endregion Private constants

      ///<inheritdoc/>
      internal ProductSeqnoStaticColumn(int monitoringId, int monitoringRowId)
         : base(monitoringId, monitoringRowId)
      {
      }

      ///<inheritdoc/>
      internal override MonitoringStaticColumnType StaticColumnType
      {
         get
         {
            return MonitoringStaticColumnType.ProductSeqno;
         }
      }

      #region Private methods

      ///<inheritdoc/>
      internal override string GetSortingField()
      {
         // A null flag followed by the integer cast. Ascending, 40, null, 10 gives 10, 40, null,
         // and nulls stay last whatever direction is appended.
         return SortingStatement;
      }

      ///<inheritdoc/>
      internal override int? GetValue(Product product, HistoricalMonitoringAnswerStorageProxy historicalMonitoringAnswerStorageProxy)
      {
         // Reads SequenceNumber, which pairs with PRD_SeqNo in the sort.
         return product.SequenceNumber;
      }

      #endregion Private methods
   }
}
