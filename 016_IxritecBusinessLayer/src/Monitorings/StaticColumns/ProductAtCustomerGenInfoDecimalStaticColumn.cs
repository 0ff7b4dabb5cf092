/*
 * Supplies a decimal column holding one general-info answer about a product at the monitoring
 * answer's customer. The general-info definition is chosen by GenInfoDefinitionId. That id fills
 * the SQL ordering template, and it is also passed to GenInfoOfTypeDecimal together with the
 * customer and product ids, which GetValue passes as strings.
 */
using System;
using Ixritec.BusinessLayer.GeneralInfo;
using Ixritec.BusinessLayer.Products;

namespace Ixritec.BusinessLayer.Monitorings.StaticColumns
{
   internal class ProductAtCustomerGenInfoDecimalStaticColumn : DecimalStaticColumn
   {
      private const string SortingStatement =
      @"
         cast (GenInfo%GenInfoInternalId%.GI_Info as numeric) ";

      /// <summary>
      /// The stored GI_Info is cast to numeric so that rows order by number rather than by text.
      /// Rows whose cast value is null come last in ascending order.
      /// </summary>
      private const string SortingStatementForAnswer =
      @"
         (case when(
         cast (GenInfo%GenInfoInternalId%.GI_Info as numeric)  is NULL) THEN 1 ELSE 0 END),
         cast (GenInfo%GenInfoInternalId%.GI_Info as numeric) ";

      internal readonly int GenInfoDefinitionId;

      public ProductAtCustomerGenInfoDecimalStaticColumn(int monitoringId, int monitoringRowId,
         int genInfoDefinitionId) : base(monitoringId, monitoringRowId)
      {
         GenInfoDefinitionId = genInfoDefinitionId;
      }

      public override MonitoringStaticColumnType StaticColumnType =>
         MonitoringStaticColumnType.ProductAtCustomerGenInfo;

      internal override string GetSortingField()
      {
         // Every placeholder is replaced with the id, so an id of 7 gives GenInfo7.GI_Info inside
         // each cast.
         return SortingStatementForAnswer.Replace("%GenInfoInternalId%", GenInfoDefinitionId.ToString());
      }

      internal override decimal? GetValue(Product product,
         HistoricalMonitoringAnswerStorageProxy historicalMonitoringAnswerStorageProxy)
      {
         var customerId =
            historicalMonitoringAnswerStorageProxy.MonitoringAnswer.Customer.CustomerInternalId;

         // A new general-info object is built on every call, and nothing is cached.
         var genInfo = new GenInfoOfTypeDecimal(GenInfoDefinitionId, customerId.ToString(),
            product.ProductInternalId.ToString(), null, true);

         return genInfo.Answer;
      }
   }
}
