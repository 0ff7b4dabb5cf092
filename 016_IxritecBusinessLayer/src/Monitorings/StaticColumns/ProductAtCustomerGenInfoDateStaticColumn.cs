/*
 * Supplies a date column holding one general-info answer about a product at the monitoring
 * answer's customer. The general-info definition is chosen by GenInfoDefinitionId. That id is
 * substituted into the SQL ordering template, and it is also passed to GenInfoOfTypeDate together
 * with the customer and product ids, which GetValue passes as strings.
 */
using System;
using Ixritec.BusinessLayer.GeneralInfo;
using Ixritec.BusinessLayer.Products;

namespace Ixritec.BusinessLayer.Monitorings.StaticColumns
{
   internal class ProductAtCustomerGenInfoDateStaticColumn : DateStaticColumn
   {
      private const string SortingStatement =
      @"
         GenInfo%GenInfoInternalId%.GI_Info";

      /// <summary>
      /// Sorts rows with a null GI_Info last in ascending order, then by the value. The placeholder
      /// is replaced per definition before use.
      /// </summary>
      private const string SortingStatementForAnswer =
   @"
         (case when(
         GenInfo%GenInfoInternalId%.GI_Info is NULL) THEN 1 ELSE 0 END),
         GenInfo%GenInfoInternalId%.GI_Info";

      internal readonly int GenInfoDefinitionId;

      public ProductAtCustomerGenInfoDateStaticColumn(int monitoringId, int monitoringRowId,
         int genInfoDefinitionId) : base(monitoringId, monitoringRowId)
      {
         GenInfoDefinitionId = genInfoDefinitionId;
      }

      internal override MonitoringStaticColumnType StaticColumnType =>
         MonitoringStaticColumnType.ProductAtCustomerGenInfo;

      internal override string GetSortingField()
      {
         // Every placeholder is replaced with the id, so an id of 42 gives the alias
         // GenInfo42.GI_Info.
         return SortingStatementForAnswer.Replace("%GenInfoInternalId%", GenInfoDefinitionId.ToString());
      }

      internal override DateTime? GetValue(Product product,
         HistoricalMonitoringAnswerStorageProxy historicalMonitoringAnswerStorageProxy)
      {
         var customerId =
            historicalMonitoringAnswerStorageProxy.MonitoringAnswer.Customer.CustomerInternalId;


         // A new general-info object is built on every call, and nothing is cached, unlike the
         // listing columns.
         var genInfo = new GenInfoOfTypeDate(GenInfoDefinitionId, customerId.ToString(),
            product.ProductInternalId.ToString(), null, true);
         return genInfo.Answer;
      }
   }
}
