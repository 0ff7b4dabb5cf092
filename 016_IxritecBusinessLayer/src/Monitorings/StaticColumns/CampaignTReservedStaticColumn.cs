/*
 * Produces the first text field of a product's campaign product in the monitoring answer's
 * campaign, together with the SQL sorting fragment for that column. The first request for a
 * product id creates the CampaignProduct, when there is a campaign, and records the result. Later
 * requests for that id read the record and ignore the answer passed in.
 */
using System.Collections.Generic;
using Ixritec.BusinessLayer.Campaigns;
using Ixritec.BusinessLayer.Products;

namespace Ixritec.BusinessLayer.Monitorings.StaticColumns
{
    internal class CampaignTReservedStaticColumn : TextStaticColumn
    {
        private readonly Dictionary<int, string> _values;
        /// <summary>
        /// Leading key 1 for null and 0 otherwise. It places missing MAR_TReserved values after all
        /// present ones when sorted ascending, and the present ones are then ordered as plain text.
        /// </summary>
        private const string SortingStatement =
                      @"
      (case when(MarkActRow.MAR_TReserved is null) THEN 1 ELSE 0 END),MarkActRow.MAR_TReserved";

        internal CampaignTReservedStaticColumn(int monitoringId, int monitoringRowId) :
              base(monitoringId, monitoringRowId)
        {
            _values = new Dictionary<int, string>();
        }

        public override MonitoringStaticColumnType StaticColumnType => 
            MonitoringStaticColumnType.CampaignTReserved;

        internal override string GetSortingField()
        {
            return SortingStatement;
        }

        internal override string GetValue(Product product, HistoricalMonitoringAnswerStorageProxy historicalMonitoringAnswerStorageProxy)
        {
            if (!_values.ContainsKey(product.ProductInternalId))
            {
                // Null is the result, and the cached value, whenever the answer has no campaign
                // id.
                string value = null;
                if (historicalMonitoringAnswerStorageProxy.MonitoringAnswer.CampaignId.HasValue)
                {
                    CampaignProduct campaignProduct = new CampaignProduct(
                        product.ProductInternalId,
                        historicalMonitoringAnswerStorageProxy.MonitoringAnswer.CampaignId.Value);
                    value = campaignProduct.CampaignProductTextField1;
                }
                _values.Add(product.ProductInternalId, value);
            }
            return _values[product.ProductInternalId];
        }
    }
}
