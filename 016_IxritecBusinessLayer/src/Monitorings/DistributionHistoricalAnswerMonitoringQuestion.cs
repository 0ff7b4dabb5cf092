/*
 * Loads historical distribution answers for a monitoring question and caches them per product. On
 * the first request for a product, GetValue fetches its raw answers for the related question from
 * the storage proxy. Each answer becomes a timestamp paired with an optional flag, and the list is
 * kept under the product's internal id.
 */
using System;
using System.Collections.Generic;
using Ixritec.BusinessLayer.Products;

namespace Ixritec.BusinessLayer.Monitorings
{
    public class DistributionHistoricalAnswerMonitoringQuestion: HistoricalAnswerMonitoringQuestion
    {
        private readonly Dictionary<int, List<Tuple<DateTime, bool?>>> _values;

        internal DistributionHistoricalAnswerMonitoringQuestion(int monitoringId, int monitoringRowId)          
            : base(monitoringId, monitoringRowId, "text")
        {
            _values = new Dictionary<int, List<Tuple<DateTime, bool?>>>();
        }
        public override MonitoringQuestionDataType DataType => MonitoringQuestionDataType.Distribution;
        internal List<Tuple<DateTime, bool?>> GetValue(Product product, HistoricalMonitoringAnswerStorageProxy historicalMonitoringAnswerStorageProxy)
        {
            // Once a product's list is cached, the proxy argument is ignored for that product.
            if (!_values.ContainsKey(product.ProductInternalId))
            {
                var values = new List<Tuple<DateTime, bool?>>();
                foreach (var answer in historicalMonitoringAnswerStorageProxy.GetLastDbAnswers(product.ProductInternalId, RelatedQuestion, IntParam))
                {
                    // Only the exact string "1" yields true; a blank answer yields null, and any
                    // other text, such as "0" or " 1", yields false.
                    var tuple = new Tuple<DateTime,bool?>(answer.Item1,!string.IsNullOrWhiteSpace(answer.Item2)?answer.Item2.Equals("1"):(bool?)null);
                    values.Add(tuple);
                }

                _values.Add(product.ProductInternalId, values );
            }

            return _values[product.ProductInternalId];
        }
    }
}
