/*
 * Kinds of suspended object; None is 0 and the default. Forms and monitorings have activity-step,
 * task and task-activity-step variants, while orders have only an activity-step one.
 */
namespace Ixritec.ApplicationLayer.Core.SuspendedObjects
{
    public enum SuspendedObjectType
    {
        None,
        Order,
        OrderViaActivityStep,
        Form,
        FormViaActivityStep,
        FormViaTask,
        FormViaTaskActivityStep,
        ServiceRequest,
        Monitoring,
        MonitoringViaActivityStep,
        MonitoringViaTask,
        MonitoringViaTaskActivityStep,
        NewExpense
    }
}
