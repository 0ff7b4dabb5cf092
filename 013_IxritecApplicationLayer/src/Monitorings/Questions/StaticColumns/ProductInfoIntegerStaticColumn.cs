/*
 * Product-info column for integer questions. It reads one product's integer answer on the custom
 * task scheduler and returns it as a nullable int.
 */
using System.Threading.Tasks;
using Ixritec.ApplicationLayer.Core.AyncSupport;
using Ixritec.BusinessLayer.Monitorings;

namespace Ixritec.ApplicationLayer.Monitorings.Questions.StaticColumns
{
    using IntegerMonitoringQuestion = Ixritec.BusinessLayer.Monitorings.IntegerMonitoringQuestion;

    public class ProductInfoIntegerStaticColumn : StaticColumn
    {
        private readonly IntegerMonitoringQuestion _integerMonitoringQuestion;

        internal ProductInfoIntegerStaticColumn(IntegerMonitoringQuestion integerMonitoringDateMonitoringQuestion) : base(integerMonitoringDateMonitoringQuestion)
        {
            _integerMonitoringQuestion = integerMonitoringDateMonitoringQuestion;
        }

        /// <summary>
        /// The captured local is set inside the scheduled action and read after the await. It stays
        /// null unless the action assigns a value.
        /// </summary>
        public async Task<int?> GetValueAsync(HistoricalMonitoringProduct product)
        {
            int? result = null;
            await CustomTaskScheduler.Schedule(() => { result = product.MonitoringProduct.GetAnswer(_integerMonitoringQuestion); });
            return result;
        }
        public override StaticColumnType StaticColumnType => StaticColumnType.ProductInfo;
    }
}
