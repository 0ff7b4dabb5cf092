using System;
using System.Collections.Generic;
using System.Globalization;
using Ixritec.BusinessLayer.Products;

namespace Ixritec.BusinessLayer.Monitorings
{
    /// <summary>
    /// Past numeric answers per product, parsed once per product and cached for the lifetime of
    /// this question.
    /// </summary>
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
            if (!_values.ContainsKey(product.ProductInternalId))
            {
                var eddd = new List<Tuple<DateTime, decimal?>>();
                foreach (var aaa in historicalMonitoringAnswerStorageProxy.GetLastDbAnswers(product.ProductInternalId, RelatedQuestion, IntParam))
                {
                    // Parsed with the invariant culture, so "12.5" is 12.5 whatever the device
                    // locale is; blank values become null.
                    var eek = new Tuple<DateTime, decimal?>(aaa.Item1, !string.IsNullOrWhiteSpace(aaa.Item2) ? decimal.Parse(aaa.Item2, CultureInfo.InvariantCulture):(decimal?)null);
                    eddd.Add(eek);
                }

                _values.Add(product.ProductInternalId, eddd );
            }

            return _values[product.ProductInternalId];
        }
    }
}
