/*
 * Product-info column for logical questions. It reads one product's answer as a nullable bool on
 * the custom task scheduler and passes the question's PositiveValue through unchanged.
 */
using System.Threading.Tasks;
using Ixritec.ApplicationLayer.Core.AyncSupport;
using Ixritec.BusinessLayer.Monitorings;

namespace Ixritec.ApplicationLayer.Monitorings.Questions.StaticColumns
{
    using LogicalMonitoringQuestion = Ixritec.BusinessLayer.Monitorings.LogicalMonitoringQuestion;

    public class ProductInfoLogicalStaticColumn : StaticColumn
    {
        private readonly LogicalMonitoringQuestion _logicalMonitoringQuestion;

        internal ProductInfoLogicalStaticColumn(LogicalMonitoringQuestion logicalMonitoringDateMonitoringQuestion) : base(logicalMonitoringDateMonitoringQuestion)
        {


            _logicalMonitoringQuestion = logicalMonitoringDateMonitoringQuestion;
        }


        /// <summary>
        /// The captured local is written inside the scheduled action and returned after the await.
        /// It stays null if nothing is assigned.
        /// </summary>
        public async Task<bool?> GetValueAsync(HistoricalMonitoringProduct product)
        {

            bool? result = null;
            await CustomTaskScheduler.Schedule(() => { result = product.MonitoringProduct.GetAnswer(_logicalMonitoringQuestion); });
            return result;
        }
        public override StaticColumnType StaticColumnType => StaticColumnType.ProductInfo;
        public bool PositiveValue => _logicalMonitoringQuestion.PositiveValue;
    }
}
