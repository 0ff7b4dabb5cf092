/*
 * Serves as the base for tasks that are assigned rather than executed. It keeps the business-layer
 * task, works out from that task's command which kind of definition the task is linked to, and
 * then uses that kind to look up the linked definition's name. IntType is the single point that
 * maps commands to link kinds, and GetLinkedObjectNameAsync switches on it inside a delegate that
 * it hands to CustomTaskScheduler.Schedule and awaits.
 */
using System;
using System.Threading.Tasks;
using Ixritec.ApplicationLayer.Activities;
using Ixritec.ApplicationLayer.Core.AyncSupport;
using Ixritec.ApplicationLayer.Tasks.Data;
using Ixritec.BusinessLayer.Monitorings;
using Ixritec.BusinessLayer.Tasks;

namespace Ixritec.ApplicationLayer.Tasks
{
    public abstract class AssignedTask : Task
    {
        /// <summary>
        /// Held here so IntType and GetLinkedObjectNameAsync can read the business task's command
        /// and its linked definitions.
        /// </summary>
        private readonly BusinessLayer.Tasks.Task _task;

        /// <summary>
        /// Each subclass returns a fixed value, so callers can tell the assignment variants apart
        /// without type checks.
        /// </summary>
        public abstract AssignedTaskType AssignedTaskType { get; }

        internal AssignedTask(BusinessLayer.Tasks.Task task, CustomerActivity activity, TaskPresenter taskPresenter, 
            Action<Task> removeAction, Func<Task, bool, System.Threading.Tasks.Task> saveFunc) : base(task, activity, taskPresenter, removeAction, saveFunc)
        {
            _task = task;
        }

        /// <summary>
        /// Marks every assigned task as not being an execution.
        /// </summary>
        public override bool IsExecution => false;

        public override TaskIntType IntType
        {
            get
            {
                // The starting value covers Empty and any command not listed below; for example, a
                // command outside these six cases falls through and yields Unlinked.
                TaskIntType type = TaskIntType.Unlinked;
                switch (_task.Command)
                {
                    case TaskCommand.BookingSheet:
                        type = TaskIntType.LinkedToBookingSheet;
                        break;

                    case TaskCommand.FormAnswer:
                        type = TaskIntType.LinkedToForm;
                        break;

                    case TaskCommand.MonitoringAnswer:
                        type = TaskIntType.LinkedToMonitoring;
                        break;

                    // Full and partial POS audits both map to the same link kind.
                    case TaskCommand.FullPosAudit:
                    case TaskCommand.PartialPosAudit:
                        type = TaskIntType.LinkedToPosAudit;
                        break;

                    case TaskCommand.Empty:
                        type = TaskIntType.Unlinked;
                        break;
                }

                return type;
            }
        }

        /// <summary>
        /// Získá název objektu, na který je úloha navázána.
        /// </summary>
        public async Task<string> GetLinkedObjectNameAsync()
        {
            // Stays null unless a matching case finds a non-null definition.
            string name = null;

            // The delegate assigns the captured local, which is read only after the scheduled work
            // has been awaited.
            await CustomTaskScheduler.Schedule(() =>
            {
                // LinkedToPosAudit and Unlinked have no case here, so tasks of either kind always
                // return null.
                switch (IntType)
                {
                    case TaskIntType.LinkedToBookingSheet:
                        var bookingSheetDefinition = _task.GetBookingSheetDefinition();
                        if (bookingSheetDefinition != null)
                        {
                            name = bookingSheetDefinition.Name;
                        }
                        break;

                    case TaskIntType.LinkedToForm:
                        var formDefinition = _task.GetFormDefinition();
                        if (formDefinition != null)
                        {
                            name = formDefinition.Name;
                        }
                        break;

                    case TaskIntType.LinkedToMonitoring:
                        var monitoringDefinition = _task.GetMonitoringDefinition();
                        if (monitoringDefinition != null)
                        {
                            name = monitoringDefinition.Name;
                        }
                        break;
                }
            });
            
            return name;
        }
    }
}
