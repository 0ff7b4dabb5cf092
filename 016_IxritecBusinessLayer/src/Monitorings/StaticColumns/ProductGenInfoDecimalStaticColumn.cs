/*
 * Shows a product's decimal general information for one definition in a monitoring column. The
 * value comes from GenInfoOfTypeDecimal on each call, uncached. Ordering uses the GI_Info text of
 * the definition's alias cast to numeric.
 */
using System;
using Ixritec.BusinessLayer.GeneralInfo;
using Ixritec.BusinessLayer.Products;

namespace Ixritec.BusinessLayer.Monitorings.StaticColumns
{
   internal class ProductGenInfoDecimalStaticColumn : DecimalStaticColumn
   {
      private const string SortingStatement = @"
         cast(GenInfo%GenInfoInternalId%.GI_Info as numeric)";

      private const string SortingStatementForAnswer = @"
         (case when(
         cast(GenInfo%GenInfoInternalId%.GI_Info as numeric) is NULL) THEN 1 ELSE 0 END),
         cast(GenInfo%GenInfoInternalId%.GI_Info as numeric)";

      internal readonly int GenInfoDefinitionId;

      public ProductGenInfoDecimalStaticColumn(int monitoringId, int monitoringRowId, int genInfoDefinitionId) : base(monitoringId, monitoringRowId)
      {
         GenInfoDefinitionId = genInfoDefinitionId;
      }

      public override MonitoringStaticColumnType StaticColumnType
      {
         get { return MonitoringStaticColumnType.ProductGenInfo; }
      }

      /// <summary>
      /// With id 7 this yields cast(GenInfo7.GI_Info as numeric), so the order is numeric rather
      /// than textual. Rows whose value is null get flag 1 and sort after the others.
      /// </summary>
      internal override string GetSortingField()
      {
         return SortingStatementForAnswer
                   .Replace("%GenInfoInternalId%", GenInfoDefinitionId.ToString());
      }

      internal override decimal? GetValue(Product product, HistoricalMonitoringAnswerStorageProxy historicalMonitoringAnswerStorageProxy)
      {
         GenInfoOfTypeDecimal genInfo = new GenInfoOfTypeDecimal(GenInfoDefinitionId, product.ProductInternalId.ToString(), null, null, true);

         return genInfo.Answer;
      }
   }
}
