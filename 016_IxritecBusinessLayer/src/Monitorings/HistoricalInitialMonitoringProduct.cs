
/*
 * Represents a historical monitoring product whose type is always Initial; everything else comes
 * from the base class.
 */
namespace Ixritec.BusinessLayer.Monitorings
{
    public class HistoricalInitialMonitoringProduct : HistoricalMonitoringProduct
    {
        /// <summary>
        /// Internal, so only code in this assembly can create one; both arguments go unchanged to
        /// the base constructor.
        /// </summary>
        internal HistoricalInitialMonitoringProduct(int productId, HistoricalMonitoringAnswerStorageProxy historicalMonitoringAnswerStorageProxy)
            : base(productId, historicalMonitoringAnswerStorageProxy)
        {

        }

        public override MonitoringProductType Type =>MonitoringProductType.Initial;
    }
}
