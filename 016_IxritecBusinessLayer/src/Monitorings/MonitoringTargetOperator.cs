/*
 * Target comparison direction: at least (MoreOrEqual) or at most (LessOrEqual).
 */
namespace Ixritec.BusinessLayer.Monitorings
{
    public enum MonitoringTargetOperator
    {
        MoreOrEqual,
        LessOrEqual
    }
}
