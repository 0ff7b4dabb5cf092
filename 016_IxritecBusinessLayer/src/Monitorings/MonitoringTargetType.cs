/*
 * Internal kinds of monitoring target, valued 0 to 3 in order.
 */
namespace Ixritec.BusinessLayer.Monitorings
{
    internal enum MonitoringTargetType
    {
        ShareOfShelf,
        Facings,
        OutOfStock,
        Distribution
    }
}
