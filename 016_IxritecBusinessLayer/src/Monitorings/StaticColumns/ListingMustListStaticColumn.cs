/*
 * Supplies a product's must-list flag from its listing data at the monitoring answer's customer,
 * and the SQL fragment for sorting on that flag. The flag is read only if the product is listed at
 * that customer for the monitoring definition's sales team; otherwise the result is null. Every
 * product id is evaluated once, and the result, null included, is cached on this instance.
 */
using System.Collections.Generic;
using Ixritec.BusinessLayer.Products;
using Ixritec.BusinessLayer.SalesTeams;

namespace Ixritec.BusinessLayer.Monitorings.StaticColumns
{
    internal class ListingMustListStaticColumn : LogicalStaticColumn
    {
        private readonly Dictionary<int, bool?> _values;
        /// <summary>
        /// Sorts the raw MustList column with no cast. The CASE key 1 for nulls and 0 otherwise
        /// sends rows without a flag after flagged rows in ascending order.
        /// </summary>
        private const string SortingStatement = 
                      @"
      (case when(ListedProducts.MustList is null) THEN 1 ELSE 0 END), ListedProducts.MustList";

        internal ListingMustListStaticColumn(int monitoringId, int monitoringRowId) : 
              base(monitoringId, monitoringRowId)
        {
            _values = new Dictionary<int, bool?>();
        }

        internal override MonitoringStaticColumnType StaticColumnType => 
            MonitoringStaticColumnType.ListingMustList;

        internal override string GetSortingField()
        {
            return SortingStatement;
        }

        internal override bool? GetValue(Product product, HistoricalMonitoringAnswerStorageProxy historicalMonitoringAnswerStorageProxy)
        {
            if (!_values.ContainsKey(product.ProductInternalId))
            {
                bool? value = null;
                if(product.CheckIfIsListedAtCustomer(
                  historicalMonitoringAnswerStorageProxy.MonitoringAnswer.Customer,
                  new[] { historicalMonitoringAnswerStorageProxy.MonitoringAnswer.MonitoringDefinition.SalesTeam }))
                {
                    ProductListingData productListingData = new ProductListingData(
                      product.ProductInternalId,
                      historicalMonitoringAnswerStorageProxy.MonitoringAnswer.Customer.CustomerInternalId,
                      new SalesTeam[] { historicalMonitoringAnswerStorageProxy.MonitoringAnswer.MonitoringDefinition.SalesTeam },
                      historicalMonitoringAnswerStorageProxy.MonitoringAnswer);
                    // Unlike the sibling listing columns, MustList is taken without a HasValue
                    // check.
                    value = productListingData.MustList;
                }

                _values.Add(product.ProductInternalId, value);
            }
            return _values[product.ProductInternalId];
        }
    }
}
