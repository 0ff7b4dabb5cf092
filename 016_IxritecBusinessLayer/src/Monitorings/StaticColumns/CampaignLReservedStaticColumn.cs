/*
 * Integer monitoring column that sorts on MarkActRow.MAR_LReserved and takes each product's value
 * from CampaignProductIntegerField1 of the answer's campaign. Values are cached per product
 * internal ID within the instance, so only the first request for a product builds a
 * CampaignProduct.
 */
using System.Collections.Generic;
using Ixritec.BusinessLayer.Campaigns;
using Ixritec.BusinessLayer.Products;

namespace Ixritec.BusinessLayer.Monitorings.StaticColumns
{
    internal class CampaignLReservedStaticColumn : IntegerStaticColumn
    {
        /// <summary>
        /// Null-last ordering on the integer cast of the reserved field: a 1/0 null flag comes
        /// first, then the number.
        /// </summary>
        private const string SortingStatement = @"
      (case when(cast(MarkActRow.MAR_LReserved as integer) is null) THEN 1 ELSE 0 END), cast(MarkActRow.MAR_LReserved as integer)";

        /// <summary>
        /// Cache from product internal ID to value. It also keeps nulls, so a product with no
        /// campaign is not checked again.
        /// </summary>
        private readonly Dictionary<int, int?> _values;

        internal CampaignLReservedStaticColumn(int monitoringId, int monitoringRowId) :
            base(monitoringId, monitoringRowId)
        {
            _values = new Dictionary<int, int?>();
        }

        internal override MonitoringStaticColumnType StaticColumnType
        {
            get { return MonitoringStaticColumnType.CampaignLReserved; }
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
                // Without a campaign ID on the answer, nothing is looked up and null is cached.
                if (historicalMonitoringAnswerStorageProxy.MonitoringAnswer.CampaignId.HasValue)
                {
                    var campaignProduct = new CampaignProduct(product.ProductInternalId, historicalMonitoringAnswerStorageProxy.MonitoringAnswer.CampaignId.Value);
                    retVal = campaignProduct.CampaignProductIntegerField1;
                }
                _values.Add(product.ProductInternalId, retVal);
            }
            return _values[product.ProductInternalId];
        }


    }
}
