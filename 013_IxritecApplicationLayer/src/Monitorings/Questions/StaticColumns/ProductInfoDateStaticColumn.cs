/*
 * Product-info column for date questions. It reads one product's date answer on the custom task
 * scheduler and gives it back as a nullable DateTime.
 */
using System;
using System.Threading.Tasks;
using Ixritec.ApplicationLayer.Core.AyncSupport;
using Ixritec.BusinessLayer.Monitorings;

namespace Ixritec.ApplicationLayer.Monitorings.Questions.StaticColumns
{
    using DateMonitoringQuestion = Ixritec.BusinessLayer.Monitorings.DateMonitoringQuestion;

    public class ProductInfoDateStaticColumn : StaticColumn
    {
        private readonly DateMonitoringQuestion _dateMonitoringQuestion;

        internal ProductInfoDateStaticColumn(DateMonitoringQuestion dateMonitoringDateMonitoringQuestion) : base(dateMonitoringDateMonitoringQuestion)
        {

            _dateMonitoringQuestion = dateMonitoringDateMonitoringQuestion;
        }

        /// <summary>
        /// The lambda assigns the captured local inside the scheduled action. The value is read
        /// only after the await, so the caller gets whatever the action stored, and null if it
        /// stored nothing.
        /// </summary>
        public async Task<DateTime?> GetValueAsync(HistoricalMonitoringProduct product)
        {
            DateTime? result = null;
            await CustomTaskScheduler.Schedule(() => { result = product.MonitoringProduct.GetAnswer(_dateMonitoringQuestion); });
            return result;
        }
        public override StaticColumnType StaticColumnType => StaticColumnType.ProductInfo;

    }
}
