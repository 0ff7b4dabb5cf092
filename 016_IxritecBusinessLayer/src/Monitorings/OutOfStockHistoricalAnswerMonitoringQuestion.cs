/*
 * Loads and caches, per product id, the dated history of an out-of-stock question, turning each
 * stored answer text into a nullable bool. The first GetValue call for a product queries the
 * storage proxy. Later calls return the cached list.
 */
using Ixritec.BusinessLayer.Products;
using System;
using System.Collections.Generic;

namespace Ixritec.BusinessLayer.Monitorings
{
    public class OutOfStockHistoricalAnswerMonitoringQuestion : HistoricalAnswerMonitoringQuestion
    {
        private readonly Dictionary<int, List<Tuple<DateTime, bool?>>> _values;

        internal OutOfStockHistoricalAnswerMonitoringQuestion(int monitoringId, int monitoringRowId)
            : base(monitoringId, monitoringRowId, "text")
        {
            _values = new Dictionary<int, List<Tuple<DateTime, bool?>>>();
        }

        public override MonitoringQuestionDataType DataType
        {
            get { return MonitoringQuestionDataType.OutOfStock; }
        }

        internal List<Tuple<DateTime, bool?>> GetValue(Product product,
            HistoricalMonitoringAnswerStorageProxy historicalMonitoringAnswerStorageProxy)
        {
            if (!_values.ContainsKey(product.ProductInternalId))
            {
                var resultSet = new List<Tuple<DateTime, bool?>>();

                var lastDbAnswers = historicalMonitoringAnswerStorageProxy.GetLastDbAnswers(
                    product.ProductInternalId, RelatedQuestion, IntParam);
                foreach (var answer in lastDbAnswers)
                {
                    var dbInstance = answer.Item1;
                    bool? dbValue = null;
                    // Only the exact text "1" becomes true. Any other non-blank text, such as "0"
                    // or "yes", becomes false, and blank text stays null. Every row still yields
                    // one entry.
                    if (!string.IsNullOrWhiteSpace(answer.Item2)) dbValue = answer.Item2.Equals("1");

                    var resultItem = new Tuple<DateTime, bool?>(dbInstance, dbValue);
                    resultSet.Add(resultItem);
                }

                // The list is cached only after every row is converted, so it is stored once per
                // product id.
                _values.Add(product.ProductInternalId, resultSet);
            }

            return _values[product.ProductInternalId];
        }
    }
}
