/*
 * Returns a product's sequence number from its listing data at the answering customer, and the SQL
 * ordering fragment for that column. The product must first be listed at that customer for the
 * monitoring definition's sales team, and only then is ProductListingData built and its Seqno
 * read. Unlisted products yield null. Results, null included, are cached per product id on this
 * instance.
 */
using System.Collections.Generic;
using Ixritec.BusinessLayer.Products;
using Ixritec.BusinessLayer.SalesTeams;

namespace Ixritec.BusinessLayer.Monitorings.StaticColumns
{
    internal class ListingSeqnoStaticColumn : IntegerStaticColumn
    {
        private readonly Dictionary<int, int?> _values;
        /// <summary>
        /// Sorts by Seqno cast to integer after a null key (1 for null, 0 otherwise), so with an
        /// ascending sort 3, null, 1 orders as 1, 3, null.
        /// </summary>
        private const string SortingStatement = 
                      @"
      (case when(cast(ListedProducts.Seqno as integer) is null) THEN 1 ELSE 0 END), cast(ListedProducts.Seqno as integer)";

        internal ListingSeqnoStaticColumn(int monitoringId, int monitoringRowId) : 
              base(monitoringId, monitoringRowId)
        {
            _values = new Dictionary<int, int?>();
        }

        internal override MonitoringStaticColumnType StaticColumnType => 
            MonitoringStaticColumnType.ListingSeqno;

        internal override string GetSortingField()
        {
            return SortingStatement;
        }

        internal override int? GetValue(Product product, HistoricalMonitoringAnswerStorageProxy historicalMonitoringAnswerStorageProxy)
        {
            if (!_values.ContainsKey(product.ProductInternalId))
            {
                int? value = null;
                if (product.CheckIfIsListedAtCustomer(
                  historicalMonitoringAnswerStorageProxy.MonitoringAnswer.Customer, 
                  new[] { historicalMonitoringAnswerStorageProxy.MonitoringAnswer.MonitoringDefinition.SalesTeam }))
                {
                    ProductListingData productListingData = new ProductListingData(
                      product.ProductInternalId,
                      historicalMonitoringAnswerStorageProxy.MonitoringAnswer.Customer.CustomerInternalId,
                      new SalesTeam[] { historicalMonitoringAnswerStorageProxy.MonitoringAnswer.MonitoringDefinition.SalesTeam },
                      historicalMonitoringAnswerStorageProxy.MonitoringAnswer);
                    // Value remains null when the listing carries no sequence number.
                    if (productListingData.Seqno.HasValue)
                        value = productListingData.Seqno;
                }

                _values.Add(product.ProductInternalId, value);
            }
            return _values[product.ProductInternalId];
        }
    }
}
