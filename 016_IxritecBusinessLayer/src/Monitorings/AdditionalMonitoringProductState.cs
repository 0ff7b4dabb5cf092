/*
 * Two states, with Extension an alias of Added sharing value 1.
 */
namespace Ixritec.BusinessLayer.Monitorings
{
    public enum AdditionalMonitoringProductState
    {
        NotAdded,
        Added,
        Extension = Added,
    }
}
