/*
 * Presents a task assignment as an activity step whose description, validity date and enabled
 * state come from an ExecutionTask. That task is produced by a TaskPresenter built over the
 * current customer's tasks. Each access calls LoadTask, which rebuilds the task from the current
 * session's activity and user. Completion is allowed only when the task's status is Completed. In
 * that case, it is also refused with an exception if the task reports itself disabled.
 */
using System;
using System.Threading.Tasks;
using JetBrains.Annotations;
using Ixritec.ApplicationLayer.Core.AyncSupport;
using Ixritec.ApplicationLayer.Tasks;
using Ixritec.ApplicationLayer.Users;
using Ixritec.BusinessLayer.Activities;
using Task = System.Threading.Tasks.Task;
using TaskStatus = Ixritec.ApplicationLayer.Tasks.TaskStatus;

namespace Ixritec.ApplicationLayer.Activities
{
  [PublicAPI]
  public class ActivityStepRelatedToTask : ActivityStepRelatedToObject
  {
    readonly ActivityStepAssignmentOfTypeTask _activityStepAssignmentOfTypeTask;

    /// <summary>
    /// Replaced on every LoadTask call; it is disposed and set to null in InternalDispose.
    /// </summary>
    private ExecutionTask _executionTask;

    internal ActivityStepRelatedToTask(ActivityStepAssignmentOfTypeTask activityStepAssignmentOfTypeTask, Ixritec.BusinessLayer.Activities.ActivityStepWithCommand parentActivityStepWithCommand,
      CustomerActivity activity)
      : base(activityStepAssignmentOfTypeTask, parentActivityStepWithCommand, activity)
    {
      _activityStepAssignmentOfTypeTask = activityStepAssignmentOfTypeTask;
    }

    public override ActivityStepType Type
    {
      get { return ActivityStepType.RelatedToTask; }
    }

    public override async Task<DateTime?> GetValidityDateAsync()
    {
      await LoadTask();
      return _executionTask.ValidTill;
    }

    public override async Task<string> GetDescriptionAsync()
    {
      await LoadTask();
      return _executionTask.Subject;
    }

    public override async Task<bool> MarkAsCompletedAsync()
    {
      // The step may only be completed once the underlying task itself reports
      // TaskStatus.Completed.
      bool result = await CheckIfTaskWasDoneOnActivity();
      if (result)
      {
        // Only checked after the task is known to be completed; a completed task on a disabled
        // form raises instead of returning false.
        if (!await GetIsEnabledAsync())
        {
          throw new InvalidOperationException("Form is disabled");
        }
        // The return value is the task check, not the step Status, so it is true even if the base
        // call leaves the step in another state.
        await MarkAsCompletedOnBlAsync();
      }
      return result;
    }

    public async Task<Ixritec.ApplicationLayer.Tasks.Task> GetTaskAsync()
    {
      await LoadTask();

      return _executionTask;
    }

    /// <summary>
    /// With no task, or a task that is not an ExecutionTask, the step counts as enabled.
    /// </summary>
    public override async Task<bool> GetIsEnabledAsync()
    {
      bool result = true;
      var executionTask = await GetTaskAsync();
      if (executionTask != null)
      {
        if (executionTask is ExecutionTask)
        {
          result = await ((ExecutionTask)executionTask).GetIsEnabledAsync();
        }
      }
      return result;
    }
    public override async Task<string> GetDisabledMessageAsync()
    {
      // Stays null unless the task is an ExecutionTask that supplies its own message.
      string result = null;
      var executionTask = await GetTaskAsync();
      if (executionTask != null)
      {
        if (executionTask is ExecutionTask)
        {
          result = await ((ExecutionTask)executionTask).GetDisabledMessageAsync();
        }
      }
      return result;
    }

    internal override void InternalDispose()
    {
      base.InternalDispose();

      if (_executionTask != null)
      {
        // Uses the task's internal dispose rather than Dispose; the field is cleared afterwards
        // either way.
        _executionTask.InternalDispose();
      }

      _executionTask = null;
    }

    private async Task LoadTask()
    {
      var activity = ApplicationSessionContext.Instance.CurrentCustomerActivity;
      var customer = await activity.GetCustomerAsync();
      // The presenter receives a delegate, so the customer's tasks for the current user are
      // fetched only when the presenter invokes it.
      var taskPresenter = new TaskPresenter(() => customer.BlCustomer.GetAllTasks(ApplicationSessionContext.Instance.CurrentUser.BlUser), customer, activity);
      // Conversion of the assignment's task to an ExecutionTask runs through CustomTaskScheduler;
      // the false argument is passed through as is.
      await CustomTaskScheduler.Schedule(() => _executionTask = taskPresenter.ToAlExecutionTask(_activityStepAssignmentOfTypeTask.Task, false));
    }

    private async Task<bool> CheckIfTaskWasDoneOnActivity()
    {
      await LoadTask();

      // Reloads first, so the status reflects the task as rebuilt from the current session.
      return _executionTask.GetStatus() == TaskStatus.Completed;
    }
  }
}
