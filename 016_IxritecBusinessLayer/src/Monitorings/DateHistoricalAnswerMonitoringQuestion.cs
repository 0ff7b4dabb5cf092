/*
 * Loads historical date answers for a monitoring question and caches them per product. On the
 * first request for a product, GetValue fetches its raw answers for the related question from the
 * storage proxy. Each answer becomes a timestamp paired with an optional date, and the list is
 * kept under the product's internal id.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using Ixritec.BusinessLayer.Products;

namespace Ixritec.BusinessLayer.Monitorings
{
    public class DateHistoricalAnswerMonitoringQuestion: HistoricalAnswerMonitoringQuestion
    {
        private readonly Dictionary<int, List<Tuple<DateTime, DateTime?>>> _values;

        internal DateHistoricalAnswerMonitoringQuestion(int monitoringId, int monitoringRowId)          
            : base(monitoringId, monitoringRowId, "text")
        {
            _values = new Dictionary<int, List<Tuple<DateTime, DateTime?>>>();
        }
        public override MonitoringQuestionDataType DataType => MonitoringQuestionDataType.Date;
        internal IEnumerable<Tuple<DateTime, DateTime?>> GetValue(Product product, HistoricalMonitoringAnswerStorageProxy historicalMonitoringAnswerStorageProxy)
        {
            // Later calls for the same product return the cached list and do not consult the proxy
            // passed in, even if it is a different one.
            if (!_values.ContainsKey(product.ProductInternalId))
            {
                var values = new List<Tuple<DateTime, DateTime?>>();
                foreach (var answer in historicalMonitoringAnswerStorageProxy.GetLastDbAnswers(product.ProductInternalId, RelatedQuestion, IntParam))
                {
                    // Blank answers become null; any other answer must match yyyyMMdd exactly, or
                    // ParseExact throws FormatException and nothing is cached for this product.
                    var tuple = new Tuple<DateTime, DateTime?>(answer.Item1, !string.IsNullOrWhiteSpace(answer.Item2) ? DateTime.ParseExact(answer.Item2, "yyyyMMdd", CultureInfo.InvariantCulture):(DateTime?)null);
                    values.Add(tuple);
                }

                _values.Add(product.ProductInternalId, values );
            }

            return _values[product.ProductInternalId];
        }
    }
}
