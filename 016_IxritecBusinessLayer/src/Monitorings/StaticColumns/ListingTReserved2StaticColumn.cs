/*
 * Supplies a text column for monitoring rows that shows the second reserved text field of the
 * product's listing at the answer's customer. It also supplies the SQL ordering expression used to
 * sort by that listing field. GetValue checks whether the product is listed before it loads the
 * listing data, and it caches the result per product in _values.
 */
using System.Collections.Generic;
using Ixritec.BusinessLayer.Products;

namespace Ixritec.BusinessLayer.Monitorings.StaticColumns
{
   internal class ListingTReserved2StaticColumn : TextStaticColumn
   {
      /// <summary>
      /// In ascending order the case expression puts rows whose TReserved2 is null after all
      /// others, and the remaining rows are then ordered by the text itself.
      /// </summary>
      private const string SortingStatement =
      @"
      (case when(ListedProducts.TReserved2 is null) THEN 1 ELSE 0 END), ListedProducts.TReserved2";
      /// <summary>
      /// Cache of computed values keyed by ProductInternalId, living as long as this column
      /// instance.
      /// </summary>
      private readonly Dictionary<int, string> _values;

      internal ListingTReserved2StaticColumn(int monitoringId, int monitoringRowId) : base(monitoringId, monitoringRowId)
      {
         _values = new Dictionary<int, string>();
      }

      public override MonitoringStaticColumnType StaticColumnType =>
            MonitoringStaticColumnType.ListingTReserved2;

      internal override string GetSortingField()
      {
         return SortingStatement;
      }
      internal override string GetValue(Product product,
         HistoricalMonitoringAnswerStorageProxy historicalMonitoringAnswerStorageProxy)
      {
         // Null results are cached too, so an unlisted product is checked only once. The key is
         // only the product id, so a later call with a different answer returns the value stored
         // on the first call.
         if (!_values.ContainsKey(product.ProductInternalId))
         {
            string value = null;
            // The answer's single sales team is wrapped in a one-element array, both for the
            // listing check and for loading the listing.
            if (product.CheckIfIsListedAtCustomer(historicalMonitoringAnswerStorageProxy.MonitoringAnswer.Customer,
               new[] { historicalMonitoringAnswerStorageProxy.MonitoringAnswer.MonitoringDefinition.SalesTeam }))
            {
               var listing = new ProductListingData(product.ProductInternalId,
                  historicalMonitoringAnswerStorageProxy.MonitoringAnswer.Customer.CustomerInternalId,
                  new[] { historicalMonitoringAnswerStorageProxy.MonitoringAnswer.MonitoringDefinition.SalesTeam },
                  historicalMonitoringAnswerStorageProxy.MonitoringAnswer);

               value = listing.TextField2;
            }

            _values.Add(product.ProductInternalId, value);
         }
         return _values[product.ProductInternalId];
      }
   }
}
