/*
 * Decides whether a customer activity can be closed and gathers what blocks it, lists the
 * customer's currently valid execution tasks, and creates automatic tasks for a customer. The
 * finish check first rejects an activity that is already closed. Otherwise it runs the wrapper's
 * validation against the Closed status at the given position, and loads the unfilled mandatory
 * forms, monitorings or tasks only for the kinds of failure actually reported. A separate plain
 * class carries the data an activity contributes to a daily plan.
 */
namespace Ixritec.ApplicationLayer.Activities
{
    using Ixritec.ApplicationLayer.Infrastructure;
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using Customers;
    using Ixritec.ApplicationLayer.Activities.ActivityActionsValidations;
    using Ixritec.ApplicationLayer.Activities.ExternalActivitySupport;
    using Ixritec.ApplicationLayer.Codelists;
    using Ixritec.ApplicationLayer.Forms;
    using Ixritec.ApplicationLayer.Monitorings;
    using Ixritec.ApplicationLayer.SalesTeams;
    using Ixritec.ApplicationLayer.Tasks;
    using Ixritec.BusinessLayer.Activities;
    using Ixritec.BusinessLayer.Forms;
    using Ixritec.BusinessLayer.Monitorings;
    using Ixritec.BusinessLayer.Tasks;

    public partial class CustomerActivity : Activity
    {
        /// <summary>
        /// Returns a tuple of the finish validation, the counts of unfilled mandatory forms and
        /// monitorings, then the lists of unfilled forms, monitorings and tasks. Each list is null
        /// unless its matching failure was reported.
        /// </summary>
        public (ActivityActionsValidations.FinishActivityValidation, int, int, List<Forms.FormDefinition>, List<Monitorings.MonitoringDefinition>, List<ExecutionTask>) GetValidFinishActivityValidationResult(GeographicCoordinates currentPosition)
        {
            var customer = GetCustomer();

            List<FinishActivityValidationResult> failedValidations = new List<FinishActivityValidationResult>();

            // An already closed activity fails at once with a WrongActivityStatus error, zero
            // counts and null lists, without running the full validation.
            if (CustomerActivityWrapper.Status == Ixritec.BusinessLayer.Activities.ActivityStatus.Closed)
            {
                failedValidations.Add(new FinishActivityValidationResult(FinishActivityValidationFailure.WrongActivityStatus, ValidationResultType.Error));
                return (new ActivityActionsValidations.FinishActivityValidation(failedValidations, null, null, null, null, null, null, null, null, null), 0, 0, null, null, null);
            }

            // Validation is run as if the activity were moving to Closed, so the failures describe
            // what prevents finishing it.
            var validation = CustomerActivityWrapper.Validate(Ixritec.BusinessLayer.Activities.ActivityStatus.Closed, currentPosition);
            List<Forms.FormDefinition> notFilledMandatoryForms = null;
            List<Monitorings.MonitoringDefinition> notFilledMandatoryMonitorings = null;
            List<ExecutionTask> notFilledMandatoryTasks = null;

            if (validation.FailedValidations.Any())
            {
                if (validation.FailedValidations.Any(x => x.Identification == CustomerActivityValidationFailure.MandatoryFormNotFilled))
                {
                    notFilledMandatoryForms = GetNotFilledMandatoryForms().Select(x => new Forms.FormDefinition(x)).ToList();
                }

                if (validation.FailedValidations.Any(x => x.Identification == CustomerActivityValidationFailure.MandatoryMonitoringNotFilled)) 
                {
                    notFilledMandatoryMonitorings = GetNotFilledMandatoryMonitorings().Select(x => new Monitorings.MonitoringDefinition(x, CustomerActivityWrapper.Customer)).ToList();
                }

                if (validation.FailedValidations.Any(x => x.Identification == CustomerActivityValidationFailure.MandatoryTaskNotFilled))
                {
                    notFilledMandatoryTasks = GetNotFilledMandatoryTasks();
                }

                // Every business-layer failure is converted into a finish result and appended
                // after any earlier entries.
                failedValidations.AddRange(validation.FailedValidations.Select(x => x.AsFinishActivityValidationResult()));
            }

            // The counts come from fresh calls made regardless of which failures were reported, so
            // a count can be non-zero while its list stays null. A null result counts as 0.
            int countOfNotFilledMandatoryForms = GetNotFilledMandatoryForms()?.Count() ?? 0;
            int countOfUnFilledMandatoryMonitorings = GetNotFilledMandatoryMonitorings()?.Count() ?? 0;

            return (new ActivityActionsValidations.FinishActivityValidation(failedValidations, null, null, null, null, null, null, null, null, null), countOfNotFilledMandatoryForms, countOfUnFilledMandatoryMonitorings, notFilledMandatoryForms, notFilledMandatoryMonitorings, notFilledMandatoryTasks);
        }

        public List<ExecutionTask> GetTasks(TaskPresenter taskPresenter = null)
        {
            // Unless a presenter is passed in, the default one loads the customer's tasks through
            // a delegate, using the activity's business-layer user.
            taskPresenter = taskPresenter ?? new TaskPresenter(() => CustomerActivityWrapper.Customer.GetTasks(CustomerActivityBl!.User, _customerActivityBl), new ApplicationLayer.Customers.Customer(CustomerActivityWrapper.Customer), this);
            var filterBuilder = new Ixritec.BusinessLayer.Tasks.TaskCollectionFilterBuilder();
            // Keeps only the tasks valid now.
            filterBuilder.FilterOnlyValidTasks();
            var tasks = taskPresenter.GetExecutionTasks(filterBuilder);
            // Returns null rather than an empty list when no valid task remains, so callers must
            // check for null.
            return tasks.Any() == true ? tasks.ToList() : null;
        }

        public void CreateTask(DateTime startOfActivity, Customer customer, SalesTeam defaultSalesTeam, CodelistItem type, string subject, string note, Tasks.TaskPriority? taskPriority)
        {
            // The new task is added to the customer's task collection as seen by the current
            // session user.
            var newTask = customer.BlCustomer.GetAllTasks(ApplicationSessionContext.Instance.CurrentUser.BlUser).AddAutomaticTask();

            newTask.SalesTeam = defaultSalesTeam.BlSalesTeam;
            newTask.Note = note;
            newTask.Subject = subject;
            newTask.Type = type?.BlCodelistItem;
            // Deadline, ValidFrom and ValidTill all equal the activity start, so the task is valid
            // only at that instant.
            newTask.Deadline = startOfActivity;
            newTask.ValidFrom = startOfActivity;
            newTask.ValidTill = startOfActivity;

            if (taskPriority.HasValue)
            {
                // The cast maps the priority between the two enums by its numeric value. Without a
                // priority, the task keeps the value AddAutomaticTask gave it.
                newTask.Priority = (BusinessLayer.Tasks.TaskPriority)taskPriority.Value;
            }

            newTask.Save(_customerActivityBl);
        }
    }

    /// <summary>
    /// Holds an activity's planned times, travel data and identifier, which only this assembly can
    /// set, beside its public type, duration and customer.
    /// </summary>
    public class CustomerActivityDataForActivitiesDailyPlan
    {
        internal DateTime? Start { get; set; }
        internal DateTime? End { get; set; }
        internal TravelTimeData TravelTimeData { get; set; }
        internal int? ActivityIdentificator { get; set; }
        public CodelistItem ActivityType { get; set; }
        public int DurationInMinutes { get; set; }
        public Customer Customer { get; set; }
    }
}
