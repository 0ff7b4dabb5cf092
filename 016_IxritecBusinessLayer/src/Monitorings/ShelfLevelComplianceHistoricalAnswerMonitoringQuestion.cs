/*
 * Caches, per product id, the recent stored answers of a shelf-level compliance question as pairs
 * of a date and a nullable yes/no. The first GetValue call for a product reads them from the given
 * proxy. Later calls for that product return the same cached list without asking the proxy again.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using Ixritec.BusinessLayer.Infrastructure.Database.DbWrappers;
using Ixritec.BusinessLayer.Products;

namespace Ixritec.BusinessLayer.Monitorings
{
    public class ShelfLevelComplianceHistoricalAnswerMonitoringQuestion : HistoricalAnswerMonitoringQuestion
    {
        private readonly Dictionary<int, List<Tuple<DateTime, bool?>>> _values;

        internal ShelfLevelComplianceHistoricalAnswerMonitoringQuestion(int monitoringId, int monitoringRowId)
            : base(monitoringId, monitoringRowId, "text")
        {
            _values = new Dictionary<int, List<Tuple<DateTime, bool?>>>();
        }

        public override MonitoringQuestionDataType DataType => MonitoringQuestionDataType.ShelfLevelCompliance;

        internal List<Tuple<DateTime, bool?>> GetValue(Product product, HistoricalMonitoringAnswerStorageProxy historicalMonitoringAnswerStorageProxy)
        {
            // The cache key is the product's internal id, so one instance keeps answers for every
            // product it has been asked about.
            if (!_values.ContainsKey(product.ProductInternalId))
            {
                var tmp = new List<Tuple<DateTime, bool?>>();
                foreach (var tuple in historicalMonitoringAnswerStorageProxy.GetLastDbAnswers(product.ProductInternalId, RelatedQuestion, IntParam))
                {
                    var date = tuple.Item1;
                    bool? value;
                    // Blank or whitespace text becomes null, exactly "1" becomes true, and any
                    // other text, such as "0" or "yes", becomes false.
                    if (!string.IsNullOrWhiteSpace(tuple.Item2))
                        value =  tuple.Item2.Equals("1");
                    else
                        value = null;

                    var value2 = new Tuple<DateTime, bool?>(date, value);
                    tmp.Add(value2);
                }
                

                _values.Add(product.ProductInternalId, tmp);

            }
            return _values[product.ProductInternalId];
        }
    }
}
