using System;
using System.Collections.Generic;
using System.Linq;
using Ixritec.ApplicationLayer.Activities;
using Ixritec.ApplicationLayer.Codelists;
using Ixritec.ApplicationLayer.Core.AyncSupport;
using Ixritec.ApplicationLayer.Customers;
using Ixritec.ApplicationLayer.Groups;
using Ixritec.ApplicationLayer.SalesTeams;
using Ixritec.ApplicationLayer.Tasks.Data;

namespace Ixritec.ApplicationLayer.Tasks
{
    /// <summary>
    /// Base of the application-layer tasks: wraps a business-layer task and reports its saving,
    /// removing and turning into another kind of task to the owning presenter through the given
    /// callbacks and event (the callbacks and the presenter may be null).
    /// Two wrappers are equal when they wrap the same stored task for the same customer and user
    /// group.
    /// </summary>
    public abstract class Task
    {
        private readonly CustomerActivity _activity;
        private readonly TaskPresenter _taskPresenter;
        private readonly Action<Task> _removeAction;
        private readonly Func<Task, bool, System.Threading.Tasks.Task> _saveFunc;

        public event EventHandler<Task> WasTransformedToOtherTask;

        internal Task(BusinessLayer.Tasks.Task task, CustomerActivity activity, TaskPresenter taskPresenter,
            Action<Task> removeAction, Func<Task, bool, System.Threading.Tasks.Task> saveFunc)
        {
            TaskBl = task;
            _activity = activity;
            _taskPresenter = taskPresenter;
            _removeAction = removeAction;
            _saveFunc = saveFunc;
        }

        public abstract bool IsExecution { get; }

        public abstract TaskIntType IntType { get; }

        internal BusinessLayer.Tasks.Task TaskBl { get; private set; }

        public int? TaskInternalId => TaskBl.TaskInternalId;

        public string Subject => TaskBl.Subject;

        public DateTime? ValidTill => TaskBl.ValidTill;

        public TaskPriority Priority => (TaskPriority)TaskBl.Priority;

        /// <summary>
        /// True for a task created here and not yet saved.
        /// </summary>
        public bool IsNew { get; internal set; }

        /// <summary>
        /// Stores the status of the task (in the context of the activity when there is one) and
        /// tells the owner that the task was saved.
        /// </summary>
        protected async System.Threading.Tasks.Task SaveStatusAsync()
        {
            await CustomTaskScheduler.Schedule(() =>
            {
                if (_activity != null)
                {
                    TaskBl.SaveStatus(_activity.CustomerActivityBl);
                }
                else
                {
                    TaskBl.SaveStatus();
                }
            });

            var isNew = IsNew;
            IsNew = false;
            if (_saveFunc != null)
            {
                await _saveFunc(this, isNew);
            }
        }

        /// <summary>
        /// A copy of the task's fields for editing; nothing changes on the task until SaveAsync.
        /// </summary>
        public async System.Threading.Tasks.Task<EditableTaskData> GetEditableTaskDataAsync()
        {
            EditableTaskData editableTaskData = null;
            await CustomTaskScheduler.Schedule(() =>
            {
                editableTaskData = new EditableTaskData(TaskBl.Subject, TaskBl.ValidFrom, TaskBl.ValidTill, TaskBl.Deadline,
                    (TaskPriority)TaskBl.Priority, TaskBl.Note, TaskBl.Type != null ? new CodelistItem(TaskBl.Type) : null,
                    TaskBl.Customer != null ? new Customer(TaskBl.Customer) : null,
                    TaskBl.SalesTeam != null ? new SalesTeam(TaskBl.SalesTeam) : null,
                    TaskBl.UserGroup != null ? new UserGroup(TaskBl.UserGroup) : null,
                    (UserGroupAssignmentType)TaskBl.ToBeDoneBy, GetAssignableObject(), TaskBl.CheckIfUserGroupIsEditable(),
                    TaskBl.AssignableMonitoringDefinitions, TaskBl.AssignableFormDefinitions);
            });
            return editableTaskData;
        }

        /// <summary>
        /// Every failure found is listed; the user group, customer and assigned object are checked
        /// against what the edited data offers for its sales team.
        /// </summary>
        public async System.Threading.Tasks.Task<TaskValidation> ValidateAsync(EditableTaskData editableTaskData)
        {
            var failedValidations = new List<TaskValidationFailure>();
            if (string.IsNullOrWhiteSpace(editableTaskData.Subject))
            {
                failedValidations.Add(TaskValidationFailure.EmptySubject);
            }
            if (editableTaskData.ValidFrom == default(DateTime))
            {
                failedValidations.Add(TaskValidationFailure.EmptyValidFrom);
            }
            if (editableTaskData.ValidTill?.Date < editableTaskData.ValidFrom.Date)
            {
                failedValidations.Add(TaskValidationFailure.ValidTillDateIsSoonerThanValidFromDate);
            }
            if (editableTaskData.Deadline?.Date < editableTaskData.ValidFrom.Date)
            {
                failedValidations.Add(TaskValidationFailure.DeadlineDateIsSoonerThanValidFromDate);
            }
            if (editableTaskData.ValidTill?.Date < editableTaskData.Deadline?.Date)
            {
                failedValidations.Add(TaskValidationFailure.ValidTillDateIsSoonerThanDeadlineDate);
            }
            if (editableTaskData.UserGroup != null && !(await editableTaskData.GetAvailableUserGroupsAsync()).Any(x => editableTaskData.EqualsUserGroup(x, editableTaskData.UserGroup)))
            {
                failedValidations.Add(TaskValidationFailure.UserGroupNotFromSalesTeam);
            }
            if (editableTaskData.Customer != null && !(await editableTaskData.GetAvailableSalesTeamsAsync()).Any(x => x.Equals(editableTaskData.SalesTeam)))
            {
                failedValidations.Add(TaskValidationFailure.CustomerNotFromSalesTeam);
            }
            if (editableTaskData.AssignableObject != null && !(await editableTaskData.GetAvailableAssignableObjectsToTaskAsync())
                    .Any(x => x.Type == editableTaskData.AssignableObject.Type && x.InternalId == editableTaskData.AssignableObject.InternalId))
            {
                failedValidations.Add(TaskValidationFailure.AssignedObjectNotFromSalesTeamOrNotAssignedToCustomer);
            }
            return new TaskValidation(failedValidations);
        }

        /// <summary>
        /// Writes the edited fields to the task and saves it (in the context of the activity when
        /// there is one). Customer, sales team, user group and assigned object are set only when
        /// they changed, so the business layer's own checks apply to real changes only. When the
        /// saved task is of another kind now (e.g. a form was assigned), WasTransformedToOtherTask
        /// hands the owner the new task, which is then the one reported as saved.
        /// </summary>
        public async System.Threading.Tasks.Task SaveAsync(EditableTaskData editableTaskData)
        {
            Task transformedTask = null;
            await CustomTaskScheduler.Schedule(() =>
            {
                TaskBl.Subject = editableTaskData.Subject;
                TaskBl.ValidFrom = editableTaskData.ValidFrom;
                TaskBl.ValidTill = editableTaskData.ValidTill;
                TaskBl.Deadline = editableTaskData.Deadline;
                TaskBl.Priority = (BusinessLayer.Tasks.TaskPriority)editableTaskData.Priority;
                TaskBl.Note = editableTaskData.Note;
                TaskBl.Type = editableTaskData.Type?.BlCodelistItem;
                if (TaskBl.Customer?.CustomerInternalId != editableTaskData.Customer?.CustomerInternalId)
                {
                    TaskBl.Customer = editableTaskData.Customer?.BlCustomer;
                }
                if (TaskBl.SalesTeam?.SalesTeamInternalId != editableTaskData.SalesTeam?.BlSalesTeam.SalesTeamInternalId)
                {
                    TaskBl.SalesTeam = editableTaskData.SalesTeam?.BlSalesTeam;
                }
                if (editableTaskData.IsUserGroupChanged)
                {
                    TaskBl.UserGroup = editableTaskData.UserGroup?.BlUserGroup;
                }
                if (TaskBl.ToBeDoneBy != (BusinessLayer.Tasks.UserGroupAssignmentType)editableTaskData.ToBeDoneBy)
                {
                    TaskBl.ToBeDoneBy = (BusinessLayer.Tasks.UserGroupAssignmentType)editableTaskData.ToBeDoneBy;
                }
                var assignableObject = GetAssignableObject();
                if ((assignableObject?.Type, assignableObject?.InternalId) != (editableTaskData.AssignableObject?.Type, editableTaskData.AssignableObject?.InternalId))
                {
                    if (editableTaskData.AssignableObject is AssignableMonitoringToTask assignableMonitoring)
                    {
                        TaskBl.SetMonitoringDefinition(assignableMonitoring.MonitoringDefinitionBl);
                    }
                    else
                    {
                        TaskBl.SetFormDefinition((editableTaskData.AssignableObject as AssignableFormToTask)?.FormDefinitionBl);
                    }
                }

                if (_activity != null)
                {
                    TaskBl.Save(_activity.CustomerActivityBl);
                }
                else
                {
                    TaskBl.Save();
                }

                if (_taskPresenter != null)
                {
                    transformedTask = IsExecution ? (Task)_taskPresenter.ToAlExecutionTask(TaskBl, true) : _taskPresenter.ToAlAssignedTask(TaskBl, true);
                    // A task of the same kind stays as it is; the wrapper made for the comparison
                    // is let go.
                    if (transformedTask != null && transformedTask.GetType() == GetType())
                    {
                        transformedTask.InternalDispose();
                        transformedTask = null;
                    }
                }
            });

            var isNew = IsNew;
            IsNew = false;
            if (transformedTask != null)
            {
                WasTransformedToOtherTask?.Invoke(this, transformedTask);
            }
            if (_saveFunc != null)
            {
                await _saveFunc(transformedTask ?? this, isNew);
            }
        }

        /// <summary>
        /// Deletes the stored task (a task not saved yet leaves nothing to delete) and tells the
        /// owner that it was removed.
        /// </summary>
        public async System.Threading.Tasks.Task RemoveAsync()
        {
            await CustomTaskScheduler.Schedule(() => TaskBl.Delete());
            _removeAction?.Invoke(this);
        }

        internal virtual void InternalDispose()
        {
        }

        /// <summary>
        /// The form or survey the task is linked to, or null when it is linked to neither.
        /// </summary>
        private AssignableObjectToTask GetAssignableObject()
        {
            var formDefinition = TaskBl.GetFormDefinition();
            if (formDefinition != null)
            {
                return new AssignableFormToTask(formDefinition);
            }
            var monitoringDefinition = TaskBl.GetMonitoringDefinition();
            return monitoringDefinition != null ? new AssignableMonitoringToTask(monitoringDefinition) : null;
        }

        public override bool Equals(object obj)
        {
            var other = obj as Task;
            if (other == null)
            {
                return false;
            }
            if (ReferenceEquals(this, other))
            {
                return true;
            }
            // One stored task is listed once per customer and user group it is assigned to.
            return TaskBl.TaskInternalId.HasValue && TaskBl.TaskInternalId == other.TaskBl.TaskInternalId
                && TaskBl.Customer?.CustomerInternalId == other.TaskBl.Customer?.CustomerInternalId
                && TaskBl.UserGroup?.GroupInternalId == other.TaskBl.UserGroup?.GroupInternalId;
        }

        public override int GetHashCode()
        {
            return TaskBl.TaskInternalId.GetHashCode();
        }
    }
}
