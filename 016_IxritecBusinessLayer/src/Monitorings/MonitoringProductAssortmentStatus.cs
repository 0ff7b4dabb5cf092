/*
 * Assortment change of a monitoring product: None is 0, then Added and Removed.
 */
namespace Ixritec.BusinessLayer.Monitorings
{
    public enum MonitoringProductAssortmentStatus
    {
        None,
        Added,
        Removed
    }
}
