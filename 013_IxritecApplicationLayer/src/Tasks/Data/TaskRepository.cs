/*
 * Classifies business-layer tasks by what they are linked to and wraps each in the matching
 * execution-task type. GetTaskIntType tests form, monitoring, POS-audit and booking-sheet links in
 * that fixed order, and ToAlExecutionTask switches on the result to choose the wrapper
 * constructor. Definition lookups use the customer activity given at construction when there is
 * one and otherwise ask the task without it. The permission to assign tasks to other users is read
 * from the current user's configuration on first use and cached for the repository's lifetime.
 */
using System;
using Ixritec.ApplicationLayer.Activities;
using Ixritec.ApplicationLayer.BookingSheets;
using Ixritec.ApplicationLayer.Core.Attributes;
using Ixritec.ApplicationLayer.Core.AyncSupport;
using Ixritec.ApplicationLayer.Core.Presenters;
using Ixritec.ApplicationLayer.Core.Security;
using Ixritec.ApplicationLayer.Customers;
using Ixritec.ApplicationLayer.Forms;
using Ixritec.ApplicationLayer.Monitorings;
using Ixritec.BusinessLayer.BookingSheets.Definition;
using Ixritec.BusinessLayer.Tasks;
using BlFormDefinition = Ixritec.BusinessLayer.Forms.FormDefinition;


namespace Ixritec.ApplicationLayer.Tasks.Data
{
    internal class TaskRepository
    {
        private readonly CustomerActivity _customerActivity;
        /// <summary>
        /// Null until the first IsAssignTasksToOtherUsersAllowed call, then holds the cached
        /// setting.
        /// </summary>
        private bool? _isAssignTasksToOtherUsersAllowed;

        internal TaskRepository(CustomerActivity customerActivity)
        {
            _customerActivity = customerActivity;
        }

        /// <summary>
        /// Order decides the type: a task with a form definition is a form task even if it also has
        /// a monitoring or booking-sheet link. Monitoring, POS audit and booking sheet all need a
        /// customer, so without one a task without a form becomes Unlinked.
        /// </summary>
        internal TaskIntType GetTaskIntType(BusinessLayer.Tasks.Task task, EditableTaskLog editableTaskLog, Customer customer)
        {
            TaskIntType result;
            if (GetTaskFormDefinition(task) != null)
            {
                result = TaskIntType.LinkedToForm;
            }
            else if (GetMonitoringDefinition(task, customer) != null)
            {
                result = TaskIntType.LinkedToMonitoring;
            }
            else if (customer != null && (task.Command.Equals(TaskCommand.FullPosAudit) || task.Command.Equals(TaskCommand.PartialPosAudit)))

            {
                // Full and partial POS audits both land here, but only when a customer is given.
                result = TaskIntType.LinkedToPosAudit;
            }
            else if (customer != null && task.Command.Equals(TaskCommand.BookingSheet) && ((editableTaskLog.Status == BusinessLayer.Tasks.TaskStatus.Completed && editableTaskLog.GetBookingSheetOrder() != null) || GetTaskBookingSheetDefinition(task) != null))
            {
                // Reached by a booking-sheet command when the completed log already has a
                // booking-sheet order, or when a booking-sheet definition can be found for the
                // task.
                result = TaskIntType.LinkedToBookingSheet;
            }
            else
            {
                result = TaskIntType.Unlinked;
            }

            return result;
        }

        /// <summary>
        /// Returns null when the task has no editable log. Otherwise the log is fetched once and
        /// shared by the classification and the wrapper. The POS-audit and booking-sheet wrappers
        /// take no removeAction, so that callback is dropped for them.
        /// </summary>
        internal ExecutionTask ToAlExecutionTask(BusinessLayer.Tasks.Task task, TaskPresenter taskPresenter, Customer customer, Action<Task> removeAction = null, Func<Task, bool, System.Threading.Tasks.Task> saveFunc = null)
        {
            ExecutionTask result = null;

            var editableLog = task.GetEditableTaskLog();
            if (editableLog != null)
            {
                switch (GetTaskIntType(task, editableLog, customer))
                {
                    case TaskIntType.LinkedToForm:
                        result = new TaskLinkedToForm(task, editableLog, _customerActivity, taskPresenter, removeAction, saveFunc);
                        break;
                    case TaskIntType.LinkedToMonitoring:
                        result = new TaskLinkedToMonitoring(task, editableLog, customer, _customerActivity, taskPresenter, removeAction, saveFunc);
                        break;
                    case TaskIntType.LinkedToPosAudit:
                        result = new TaskLinkedToPosAudit(task, editableLog, _customerActivity, taskPresenter, saveFunc);
                        break;
                    case TaskIntType.LinkedToBookingSheet:
                        result = new TaskLinkedToBookingSheet(task, editableLog, customer, _customerActivity, taskPresenter, saveFunc);
                        break;
                    case TaskIntType.Unlinked:
                        result = new UnlinkedTask(task, editableLog, _customerActivity, taskPresenter, removeAction, saveFunc);
                        break;
                    // Any other enum value falls back to an unlinked wrapper.
                    default:
                        result = new UnlinkedTask(task, editableLog, _customerActivity, taskPresenter, removeAction, saveFunc);
                        break;
                }

                // Each wrapper built here comes from an existing business-layer task, so it is
                // flagged as not new.
                result.IsNew = false;
            }

            return result;
        }

        /// <summary>
        /// The first call reads the current user's business-layer configuration; later calls return
        /// the cached value, so changes to that configuration are not seen by this instance.
        /// </summary>
        [SchedulerInvocationRequired]
        internal bool IsAssignTasksToOtherUsersAllowed()
        {
            bool isAssignTasksToOtherUsersAllowed;

            if (_isAssignTasksToOtherUsersAllowed != null)
            {
                isAssignTasksToOtherUsersAllowed = (bool)_isAssignTasksToOtherUsersAllowed;
            }
            else
            {
                isAssignTasksToOtherUsersAllowed = ApplicationSessionContext.Instance.CurrentUser.BlUser.Configuration.IsAssignTasksToOtherUsersAllowed;
                _isAssignTasksToOtherUsersAllowed = isAssignTasksToOtherUsersAllowed;
            }

            return isAssignTasksToOtherUsersAllowed;
        }

        /// <summary>
        /// Uses the overload that takes the business-layer customer activity when one was given,
        /// and the parameterless overload otherwise.
        /// </summary>
        private BlFormDefinition GetTaskFormDefinition(BusinessLayer.Tasks.Task task)
        {
            BlFormDefinition blFormDefinition;

            if (_customerActivity != null)
            {
                blFormDefinition = task.GetFormDefinition(_customerActivity.CustomerActivityBl);
            }
            else
            {
                blFormDefinition = task.GetFormDefinition();
            }

            return blFormDefinition;
        }

        /// <summary>
        /// Returns null without any lookup when there is no customer, which is what keeps tasks
        /// without a customer out of the monitoring type.
        /// </summary>
        private BusinessLayer.Monitorings.MonitoringDefinition GetMonitoringDefinition(BusinessLayer.Tasks.Task task, Customer customer)
        {
            BusinessLayer.Monitorings.MonitoringDefinition monitoringDefinition = null;

            if (customer != null)
            {
                if (_customerActivity != null)
                {
                    monitoringDefinition = task.GetMonitoringDefinition(_customerActivity.CustomerActivityBl);
                }
                else
                {
                    monitoringDefinition = task.GetMonitoringDefinition();
                }
            }

            return monitoringDefinition;
        }

        /// <summary>
        /// Same activity-or-not choice as the form lookup; a null result leaves only the
        /// completed-order test for the booking-sheet type.
        /// </summary>
        private BusinessLayer.BookingSheets.Definition.BookingSheetDefinition GetTaskBookingSheetDefinition(BusinessLayer.Tasks.Task task)
        {
            if (_customerActivity != null)
            {
                return task.GetBookingSheetDefinition(_customerActivity.CustomerActivityBl);
            }
            else
            {
                return task.GetBookingSheetDefinition();
            }
        }
    }
}
