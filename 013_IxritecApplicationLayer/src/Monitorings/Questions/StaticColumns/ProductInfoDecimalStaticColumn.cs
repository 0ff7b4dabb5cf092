/*
 * Product-info column for decimal questions. It exposes digit count, allowed ranges and precision
 * from the business question, and can override the precision. The override comes from the static
 * column factory and is only set for certain column types. It also reads a product's decimal
 * answer on the custom task scheduler.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using Ixritec.ApplicationLayer.Core.AyncSupport;
using Ixritec.BusinessLayer.Infrastructure;
using Ixritec.BusinessLayer.Monitorings;

namespace Ixritec.ApplicationLayer.Monitorings.Questions.StaticColumns
{
    using DecimalMonitoringQuestion = Ixritec.BusinessLayer.Monitorings.DecimalMonitoringQuestion;

    public class ProductInfoDecimalStaticColumn : StaticColumn
    {
        private readonly DecimalMonitoringQuestion _decimalMonitoringQuestion;
        /// <summary>
        /// A null value means no override, so the question's own precision applies.
        /// </summary>
        private readonly int? _numberOfDecimalPlaces;

        internal ProductInfoDecimalStaticColumn(DecimalMonitoringQuestion decimalMonitoringQuestion, int? numberOfDecimalPlaces) : base(decimalMonitoringQuestion)
        {
            _decimalMonitoringQuestion = decimalMonitoringQuestion;
            _numberOfDecimalPlaces = numberOfDecimalPlaces;
        }

        public int NumberOfDigits => _decimalMonitoringQuestion.NumberOfDigits;

        /// <summary>
        /// The override wins when present. For example, an override of 2 gives 2 with
        /// ShowAllDecimalPlaces true. Without an override, the question's value is used and
        /// ShowAllDecimalPlaces is false.
        /// </summary>
        public int NumberOfDecimalPlaces => _numberOfDecimalPlaces ?? _decimalMonitoringQuestion.NumberOfDecimalPlaces;

        public bool ShowAllDecimalPlaces => _numberOfDecimalPlaces != null;

        public IEnumerable<Range<decimal>> AllowedRanges => _decimalMonitoringQuestion.AllowedRanges;
        /// <summary>
        /// The answer is assigned inside the scheduled action and returned after the await. It
        /// stays null if the action assigns nothing.
        /// </summary>
        public async Task<decimal?> GetValueAsync(HistoricalMonitoringProduct product)
        {
            decimal? result = null;
            await CustomTaskScheduler.Schedule(() => { result = product.MonitoringProduct.GetAnswer(_decimalMonitoringQuestion); });
            return result;
        }
        public override StaticColumnType StaticColumnType => StaticColumnType.ProductInfo;
    }
}
