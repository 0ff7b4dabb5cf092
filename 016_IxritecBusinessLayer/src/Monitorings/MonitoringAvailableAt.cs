/*
 * Internal choice between availability at a visit or driven by a task.
 */
namespace Ixritec.BusinessLayer.Monitorings
{
    internal enum MonitoringAvailableAt
    {
        Visit,
        DrivenByTask
    }
}
