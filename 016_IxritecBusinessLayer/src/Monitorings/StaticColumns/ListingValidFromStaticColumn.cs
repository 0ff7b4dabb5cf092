/*
 * Supplies a date column for monitoring rows that shows the start date of the product's listing at
 * the answer's customer. It also supplies the SQL ordering expression used to sort by
 * ListedProducts.ValidFrom. GetValue checks whether the product is listed before it loads the
 * listing data, and it caches the nullable date per product in _values.
 */
using System;
using System.Collections.Generic;
using Ixritec.BusinessLayer.Products;

namespace Ixritec.BusinessLayer.Monitorings.StaticColumns
{
   internal class ListingValidFromStaticColumn : DateStaticColumn
   {
      /// <summary>
      /// Cache of computed dates keyed by ProductInternalId, living as long as this column
      /// instance.
      /// </summary>
      private readonly Dictionary<int, DateTime?> _values;
      /// <summary>
      /// The case expression sorts rows with no ValidFrom after dated rows in ascending order, and
      /// dated rows are then ordered by the date.
      /// </summary>
      private const string SortingStatement =
      @"
      (case when(ListedProducts.ValidFrom is null) THEN 1 ELSE 0 END), ListedProducts.ValidFrom";
      internal ListingValidFromStaticColumn(int monitoringId, int monitoringRowId) : base(monitoringId, monitoringRowId)
      {
         _values = new Dictionary<int, DateTime?>();
      }

      internal override MonitoringStaticColumnType StaticColumnType =>
            MonitoringStaticColumnType.ListingValidFrom;

      internal override string GetSortingField()
      {
         return SortingStatement;
      }
      internal override DateTime? GetValue(Product product,
         HistoricalMonitoringAnswerStorageProxy historicalMonitoringAnswerStorageProxy)
      {
         // Null dates are cached too, so an unlisted product is checked only once. The key is only
         // the product id, so a later call with a different answer returns the value stored on the
         // first call.
         if (!_values.ContainsKey(product.ProductInternalId))
         {
            DateTime? value = null;
            // The answer's single sales team is wrapped in a one-element array, both for the
            // listing check and for loading the listing.
            if (product.CheckIfIsListedAtCustomer(historicalMonitoringAnswerStorageProxy.MonitoringAnswer.Customer,
               new[] { historicalMonitoringAnswerStorageProxy.MonitoringAnswer.MonitoringDefinition.SalesTeam }))
            {
               var listing = new ProductListingData(product.ProductInternalId,
                  historicalMonitoringAnswerStorageProxy.MonitoringAnswer.Customer.CustomerInternalId,
                  new[] { historicalMonitoringAnswerStorageProxy.MonitoringAnswer.MonitoringDefinition.SalesTeam },
                  historicalMonitoringAnswerStorageProxy.MonitoringAnswer);

               value = listing.ValidFrom;
            }

            _values.Add(product.ProductInternalId, value);
         }
         return _values[product.ProductInternalId];
      }
   }
}
