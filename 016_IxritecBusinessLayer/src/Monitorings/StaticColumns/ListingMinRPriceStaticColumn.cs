/*
 * Delivers the lower recommended price from a product's listing data at the answering customer,
 * together with its SQL sort fragment. The product is first checked for a listing at that customer
 * under the monitoring definition's sales team. Only then is ProductListingData built, and its
 * minimum price, or null, becomes the result. Each product id is resolved once and then served
 * from this instance's cache, whatever answer is passed later.
 */
using System.Collections.Generic;
using Ixritec.BusinessLayer.Products;
using Ixritec.BusinessLayer.SalesTeams;

namespace Ixritec.BusinessLayer.Monitorings.StaticColumns
{
    internal class ListingMinRPriceStaticColumn : DecimalStaticColumn
    {
        private readonly Dictionary<int, decimal?> _values;
        /// <summary>
        /// Missing minima are given sort key 1 and present ones 0, so an ascending sort lists 3, 6
        /// before any null RecommendedPriceMin row.
        /// </summary>
        private const string SortingStatement =
                      @"
      (case when(cast(ListedProducts.RecommendedPriceMin as numeric) is null) THEN 1 ELSE 0 END), cast(ListedProducts.RecommendedPriceMin as numeric)";

        internal ListingMinRPriceStaticColumn(int monitoringId, int monitoringRowId) : 
              base(monitoringId, monitoringRowId)
        {
            _values = new Dictionary<int, decimal?>();
        }

        public override MonitoringStaticColumnType StaticColumnType => 
            MonitoringStaticColumnType.ListingMinRPrice;

        internal override string GetSortingField()
        {
            return SortingStatement;
        }

        internal override decimal? GetValue(Product product, HistoricalMonitoringAnswerStorageProxy historicalMonitoringAnswerStorageProxy)
        {
            if (!_values.ContainsKey(product.ProductInternalId))
            {
                decimal? value = null;
                if (product.CheckIfIsListedAtCustomer(
                  historicalMonitoringAnswerStorageProxy.MonitoringAnswer.Customer,
                  new[] { historicalMonitoringAnswerStorageProxy.MonitoringAnswer.MonitoringDefinition.SalesTeam }))
                {
                    ProductListingData productListingData = new ProductListingData(
                      product.ProductInternalId,
                      historicalMonitoringAnswerStorageProxy.MonitoringAnswer.Customer.CustomerInternalId,
                      new SalesTeam[] { historicalMonitoringAnswerStorageProxy.MonitoringAnswer.MonitoringDefinition.SalesTeam },
                      historicalMonitoringAnswerStorageProxy.MonitoringAnswer);
                    if (productListingData.RecommendedPriceMin.HasValue)
                        value = productListingData.RecommendedPriceMin;
                }

                // Using Add is fine only because the ContainsKey check above ensures each id
                // enters once.
                _values.Add(product.ProductInternalId, value);
            }
            return _values[product.ProductInternalId];
        }
    }
}
