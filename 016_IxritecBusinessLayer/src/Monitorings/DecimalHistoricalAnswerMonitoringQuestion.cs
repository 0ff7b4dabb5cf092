/*
 * Loads historical numeric answers for a monitoring question and caches them per product. On the
 * first request for a product, GetValue fetches its raw answers for the related question from the
 * storage proxy. Each answer becomes a timestamp paired with an optional decimal, and the list is
 * kept under the product's internal id.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using Ixritec.BusinessLayer.Products;

namespace Ixritec.BusinessLayer.Monitorings
{
    public class DecimalHistoricalAnswerMonitoringQuestion: HistoricalAnswerMonitoringQuestion
    {
        private readonly Dictionary<int, List<Tuple<DateTime, decimal?>>> _values;

        internal DecimalHistoricalAnswerMonitoringQuestion(int monitoringId, int monitoringRowId)          
            : base(monitoringId, monitoringRowId, "numeric")
        {
            _values = new Dictionary<int, List<Tuple<DateTime, decimal?>>>();
        }
        public override MonitoringQuestionDataType DataType => MonitoringQuestionDataType.Decimal;
        internal List<Tuple<DateTime, decimal?>> GetValue(Product product, HistoricalMonitoringAnswerStorageProxy historicalMonitoringAnswerStorageProxy)
        {
            // Once a product's list is cached, the proxy argument is ignored for that product.
            if (!_values.ContainsKey(product.ProductInternalId))
            {
                var values = new List<Tuple<DateTime, decimal?>>();
                foreach (var answer in historicalMonitoringAnswerStorageProxy.GetLastDbAnswers(product.ProductInternalId, RelatedQuestion, IntParam))
                {
                    // Blank answers map to null; others are parsed with invariant culture, so
                    // "12.5" gives 12.5, and non-numeric text throws FormatException before
                    // anything is cached.
                    var tuple = new Tuple<DateTime, decimal?>(answer.Item1, !string.IsNullOrWhiteSpace(answer.Item2) ? decimal.Parse(answer.Item2, CultureInfo.InvariantCulture):(decimal?)null);
                    values.Add(tuple);
                }

                _values.Add(product.ProductInternalId, values );
            }

            return _values[product.ProductInternalId];
        }
    }
}
