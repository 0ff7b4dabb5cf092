/*
 * Loads and caches, per product id, the dated history of a price question, parsing each stored
 * answer text as a decimal. The first GetValue call for a product queries the storage proxy, and
 * later calls reuse the cached list.
 */
using Ixritec.BusinessLayer.Products;
using System;
using System.Collections.Generic;
using System.Globalization;

namespace Ixritec.BusinessLayer.Monitorings
{
    public class PriceHistoricalAnswerMonitoringQuestion : HistoricalAnswerMonitoringQuestion
    {
        private readonly Dictionary<int, List<Tuple<DateTime, decimal?>>> _values;

        internal PriceHistoricalAnswerMonitoringQuestion(int monitoringId, int monitoringRowId)
            : base(monitoringId, monitoringRowId, "numeric")
        {
            _values = new Dictionary<int, List<Tuple<DateTime, decimal?>>>();
        }

        public override MonitoringQuestionDataType DataType
        {
            get { return MonitoringQuestionDataType.Price; }
        }

        internal List<Tuple<DateTime, decimal?>> GetValue(Product product,
            HistoricalMonitoringAnswerStorageProxy historicalMonitoringAnswerStorageProxy)
        {
            if (!_values.ContainsKey(product.ProductInternalId))
            {
                var resultSet = new List<Tuple<DateTime, decimal?>>();

                var lastDbAnswers = historicalMonitoringAnswerStorageProxy.GetLastDbAnswers(
                    product.ProductInternalId, RelatedQuestion, IntParam);
                foreach (var answer in lastDbAnswers)
                {
                    var dbInstance = answer.Item1;
                    decimal? dbValue = null;
                    // Parsed in invariant culture, so "12.50" gives 12.50m. Non-numeric text
                    // throws, which ends the call before anything is cached for that product.
                    if (!string.IsNullOrWhiteSpace(answer.Item2))
                        dbValue = decimal.Parse(answer.Item2, CultureInfo.InvariantCulture);

                    var resultItem = new Tuple<DateTime, decimal?>(dbInstance, dbValue);
                    resultSet.Add(resultItem);
                }

                // Stored once the loop finishes. Later calls for this product return this same
                // list instance.
                _values.Add(product.ProductInternalId, resultSet);
            }

            return _values[product.ProductInternalId];
        }
    }
}
