/*
 * Integer monitoring column that sorts on MarkActRow.MAR_LReserved2 and reads each product's value
 * from CampaignProductIntegerField2 of the answer's campaign. Results are cached per product
 * internal ID for the life of the instance. A cached value is reused whichever answer later asks
 * for that product.
 */
using System.Collections.Generic;
using Ixritec.BusinessLayer.Campaigns;
using Ixritec.BusinessLayer.Products;

namespace Ixritec.BusinessLayer.Monitorings.StaticColumns
{
    internal class CampaignLReserved2StaticColumn : IntegerStaticColumn
    {
        /// <summary>
        /// Casts the reserved field to integer and sorts nulls last: the flag is 1 for null and 0
        /// otherwise, followed by the value itself.
        /// </summary>
        private const string SortingStatement = @"
      (case when(cast(MarkActRow.MAR_LReserved2 as integer) is null) THEN 1 ELSE 0 END), cast(MarkActRow.MAR_LReserved2 as integer)";

        /// <summary>
        /// Maps product internal ID to the looked-up value. Nulls are stored as well, so products
        /// without a value are not looked up again.
        /// </summary>
        private readonly Dictionary<int, int?> _values;

        internal CampaignLReserved2StaticColumn(int monitoringId, int monitoringRowId) :
            base(monitoringId, monitoringRowId)
        {
            _values = new Dictionary<int, int?>();
        }

        internal override MonitoringStaticColumnType StaticColumnType
        {
            get { return MonitoringStaticColumnType.CampaignLReserved2; }
        }

        internal override string GetSortingField()
        {
            return SortingStatement;
        }

        internal override int? GetValue(Product product, HistoricalMonitoringAnswerStorageProxy historicalMonitoringAnswerStorageProxy)
        {
            if (!_values.ContainsKey(product.ProductInternalId))
            {
                int? retVal = null;
                // An answer without a campaign ID gives null, and that null is cached like any
                // other value.
                if (historicalMonitoringAnswerStorageProxy.MonitoringAnswer.CampaignId.HasValue)
                {
                    var campaignProduct = new CampaignProduct(product.ProductInternalId, historicalMonitoringAnswerStorageProxy.MonitoringAnswer.CampaignId.Value);
                    retVal = campaignProduct.CampaignProductIntegerField2;
                }
                _values.Add(product.ProductInternalId, retVal);
            }
            return _values[product.ProductInternalId];
        }


    }
}
