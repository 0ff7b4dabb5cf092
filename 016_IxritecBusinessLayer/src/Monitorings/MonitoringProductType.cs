/*
 * Whether a monitoring product is Initial (0) or Additional (1).
 */
namespace Ixritec.BusinessLayer.Monitorings
{
    public enum MonitoringProductType
    {
        Initial,
        Additional
    }
}
