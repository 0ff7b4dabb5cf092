/*
 * Builds status texts from counts: the number of monitoring products, or the number monitored out
 * of that total.
 */
namespace Ixritec.ApplicationLayer.Monitorings
{
    public interface IMonitoringProductsCountStatusFormatter
    {
        string GetMonitoringProductsCountStatus(int monitoringProductsCount);
        string GetMonitoredProductsCountStatus(int monitoredProductsCount, int monitoringProductsCount);
    }
}
