/*
 * Shows a product's yes/no general information for one definition in a monitoring column. It is
 * read per call through GenInfoOfTypeLogical without caching, and SQL ordering uses the GI_Info
 * field of the definition's alias.
 */
using Ixritec.BusinessLayer.GeneralInfo;
using Ixritec.BusinessLayer.Products;

namespace Ixritec.BusinessLayer.Monitorings.StaticColumns
{
   internal class ProductGenInfoLogicalStaticColumn : LogicalStaticColumn
   {
      private const string SortingStatement = @"
         GenInfo%GenInfoInternalId%.GI_Info";

      private const string SortingStatementForAnswer = @"
         (case when(
         GenInfo%GenInfoInternalId%.GI_Info is NULL) THEN 1 ELSE 0 END),
         GenInfo%GenInfoInternalId%.GI_Info";

      internal readonly int GenInfoDefinitionId;

      public ProductGenInfoLogicalStaticColumn(int monitoringId, int monitoringRowId,int genInfoDefinitionId) : base(monitoringId, monitoringRowId)
      {
         GenInfoDefinitionId = genInfoDefinitionId;
      }

      internal override MonitoringStaticColumnType StaticColumnType
      {
         get { return MonitoringStaticColumnType.ProductGenInfo; }
      }

      /// <summary>
      /// The definition id completes the alias, so an outer query joining GenInfo5 matches id 5.
      /// The null flag moves products lacking a value after the rest in ascending order.
      /// </summary>
      internal override string GetSortingField()
      {
         return SortingStatementForAnswer
                   .Replace("%GenInfoInternalId%", GenInfoDefinitionId.ToString());
      }

      internal override bool? GetValue(Product product, HistoricalMonitoringAnswerStorageProxy historicalMonitoringAnswerStorageProxy)
      {
         GenInfoOfTypeLogical genInfo = new GenInfoOfTypeLogical(GenInfoDefinitionId, product.ProductInternalId.ToString(), null, null, true);

         return genInfo.Answer;
      }
   }
}
