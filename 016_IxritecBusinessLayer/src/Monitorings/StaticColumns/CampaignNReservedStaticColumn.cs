/*
 * Returns, per product, the first decimal field of the campaign product for the monitoring
 * answer's campaign, and supplies the matching SQL sort fragment. On the first call for a product
 * id a CampaignProduct is built from that id and the answer's campaign id, and the result is kept
 * per product for the lifetime of the instance.
 */
using System.Collections.Generic;
using Ixritec.BusinessLayer.Campaigns;
using Ixritec.BusinessLayer.Products;

namespace Ixritec.BusinessLayer.Monitorings.StaticColumns
{
    internal class CampaignNReservedStaticColumn : DecimalStaticColumn
    {
        /// <summary>
        /// Keyed by ProductInternalId, and filled once per id, so a cached null is returned as is
        /// without any new campaign lookup.
        /// </summary>
        private readonly Dictionary<int, decimal?> _values;
        /// <summary>
        /// Rows where MAR_NReserved casts to null get the leading key 1 and the rest get 0.
        /// Ascending order therefore sorts all real numbers first, by numeric value, and the nulls
        /// last.
        /// </summary>
        private const string SortingStatement =
                      @"
      (case when(cast(MarkActRow.MAR_NReserved as numeric) is null) THEN 1 ELSE 0 END), cast(MarkActRow.MAR_NReserved as numeric)";

        internal CampaignNReservedStaticColumn(int monitoringId, int monitoringRowId) :
              base(monitoringId, monitoringRowId)
        {
            _values = new Dictionary<int, decimal?>();
        }

        public override MonitoringStaticColumnType StaticColumnType => 
            MonitoringStaticColumnType.CampaignNReserved;

        internal override string GetSortingField()
        {
            return SortingStatement;
        }

        internal override decimal? GetValue(Product product, HistoricalMonitoringAnswerStorageProxy historicalMonitoringAnswerStorageProxy)
        {
            if (!_values.ContainsKey(product.ProductInternalId))
            {
                decimal? value = null;
                // Without a campaign on the answer nothing is built, and null is what gets cached.
                if (historicalMonitoringAnswerStorageProxy.MonitoringAnswer.CampaignId.HasValue)
                {
                    CampaignProduct campaignProduct = new CampaignProduct(
                        product.ProductInternalId,
                        historicalMonitoringAnswerStorageProxy.MonitoringAnswer.CampaignId.Value);
                    value = campaignProduct.CampaignProductDecimalField1;
                }
                _values.Add(product.ProductInternalId, value);
            }
            return _values[product.ProductInternalId];
        }
    }
}
