/*
 * Builds a monitoring column holding a product's free-text general info. It sorts on
 * GenInfo<id>.GI_Info in SQL and reads the value through GenInfoOfTypeText, without caching.
 */
using Ixritec.BusinessLayer.GeneralInfo;
using Ixritec.BusinessLayer.Products;

namespace Ixritec.BusinessLayer.Monitorings.StaticColumns
{
   internal class ProductGenInfoTextStaticColumn : TextStaticColumn
   {
      private const string SortingStatement = @"
         GenInfo%GenInfoInternalId%.GI_Info";

        /// <summary>
        /// A null flag comes first, 1 when the text is null, then the text itself, so ascending
        /// order puts products without text last.
        /// </summary>
        private const string SortingStatementForAnswer = @"
         (case when(
         GenInfo%GenInfoInternalId%.GI_Info is NULL) THEN 1 ELSE 0 END),
         GenInfo%GenInfoInternalId%.GI_Info";

      internal readonly int GenInfoDefinitionId;

      public ProductGenInfoTextStaticColumn(int monitoringId, int monitoringRowId, int genInfoDefinitionId) : base(monitoringId, monitoringRowId)
      {
         GenInfoDefinitionId = genInfoDefinitionId;
      }

      public override MonitoringStaticColumnType StaticColumnType => MonitoringStaticColumnType.ProductGenInfo;

      internal override string GetSortingField()
      {
            // With definition id 12, both keys refer to GenInfo12.GI_Info.
            return SortingStatementForAnswer.Replace("%GenInfoInternalId%", GenInfoDefinitionId.ToString());
      }

      internal override string GetValue(Product product, HistoricalMonitoringAnswerStorageProxy historicalMonitoringAnswerStorageProxy)
      {
         var genInfo = new GenInfoOfTypeText(GenInfoDefinitionId, product.ProductInternalId.ToString(), null, null, true);
         return genInfo.Answer;
      }
   }
}
