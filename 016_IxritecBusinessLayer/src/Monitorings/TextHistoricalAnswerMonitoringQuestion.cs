/*
 * Caches, per product id, the recent stored text answers of a question as date and text pairs.
 * They are fetched from the given proxy on the first GetValue call for that product and reused
 * afterwards.
 */
using System;
using System.Collections.Generic;
using Ixritec.BusinessLayer.Infrastructure.Database.DbWrappers;
using Ixritec.BusinessLayer.Products;

namespace Ixritec.BusinessLayer.Monitorings
{
    public class TextHistoricalAnswerMonitoringQuestion : HistoricalAnswerMonitoringQuestion
    {
        private readonly Dictionary<int, IEnumerable<Tuple<DateTime, string>>> _values;

        internal TextHistoricalAnswerMonitoringQuestion(int monitoringId, int monitoringRowId)
            : base(monitoringId, monitoringRowId, "text")
        {
            _values = new Dictionary<int, IEnumerable<Tuple<DateTime, string>>>();
        }

        public override MonitoringQuestionDataType DataType => MonitoringQuestionDataType.Text;

        internal IEnumerable<Tuple<DateTime, string>> GetValue(Product product, HistoricalMonitoringAnswerStorageProxy historicalMonitoringAnswerStorageProxy)
        {
            if (!_values.ContainsKey(product.ProductInternalId))
            {
                // The proxy's result is cached as it is, not turned into a list, so every later
                // call for the product returns that same sequence object.
                var tmp = historicalMonitoringAnswerStorageProxy.GetLastDbAnswers(product.ProductInternalId, RelatedQuestion, IntParam);
                _values.Add(product.ProductInternalId, tmp);
            }
            return _values[product.ProductInternalId];
        }
    }
}
