/*
 * Two priority levels, Low as 0 and High as 1.
 */
namespace Ixritec.BusinessLayer.Monitorings
{
    public enum SLAPriority
    {
        Low,
        High
    }
}
