/*
 * Reads a product's date-typed general information for one definition into a monitoring column,
 * through GenInfoOfTypeDate on each call with no caching. Ordering in SQL uses the GI_Info field
 * of an alias named after the definition id.
 */
using System;
using Ixritec.BusinessLayer.GeneralInfo;
using Ixritec.BusinessLayer.Products;

namespace Ixritec.BusinessLayer.Monitorings.StaticColumns
{
   internal class ProductGenInfoDateStaticColumn : DateStaticColumn
   {
      private const string SortingStatement = @"
         GenInfo%GenInfoInternalId%.GI_Info";

      private const string SortingStatementForAnswer = @"
         (case when(
         GenInfo%GenInfoInternalId%.GI_Info is NULL) THEN 1 ELSE 0 END),
         GenInfo%GenInfoInternalId%.GI_Info";

      internal readonly int GenInfoDefinitionId;

      public ProductGenInfoDateStaticColumn(int monitoringId, int monitoringRowId, int genInfoDefinitionId) : base(monitoringId, monitoringRowId)
      {
         GenInfoDefinitionId = genInfoDefinitionId;
      }

      internal override MonitoringStaticColumnType StaticColumnType
      {
         get { return MonitoringStaticColumnType.ProductGenInfo; }
      }

      /// <summary>
      /// With id 12 the result reads GenInfo12.GI_Info, so the outer query must join that alias.
      /// The null flag puts products without a value last in ascending order.
      /// </summary>
      internal override string GetSortingField()
      {
         return SortingStatementForAnswer
                   .Replace("%GenInfoInternalId%", GenInfoDefinitionId.ToString());
      }

      internal override DateTime? GetValue(Product product, HistoricalMonitoringAnswerStorageProxy historicalMonitoringAnswerStorageProxy)
      {
         GenInfoOfTypeDate genInfo = new GenInfoOfTypeDate(GenInfoDefinitionId, product.ProductInternalId.ToString(), null, null, true);

         return genInfo.Answer;
      }
   }
}
