/*
 * Wraps a business-layer form answer for the application layer: plain properties read straight
 * from the wrapped answer, and async getters build application-layer wrappers (user, customer,
 * activity, trip, source task) on demand. Each async getter runs its lookup inside
 * CustomTaskScheduler.Schedule, and the lambda writes its result into a local that is returned
 * once the await finishes. Subclasses can replace the wrapped answer through SetBlFormAnswer, and
 * every member reads whichever answer is current, while the form definition stays fixed. Two
 * wrappers are equal when both wrapped answers carry the same internal answer id.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Threading.Tasks;
using Ixritec.ApplicationLayer.Activities;
using Ixritec.ApplicationLayer.Core.AyncSupport;
using Ixritec.ApplicationLayer.Customers;
using Ixritec.ApplicationLayer.Forms.Data;
using Ixritec.ApplicationLayer.Forms.Questions;
using Ixritec.ApplicationLayer.Tasks;
using Ixritec.ApplicationLayer.Users;
using Ixritec.ApplicationLayer.WorkingDay;
using Ixritec.BusinessLayer.Tasks;
using TaskSorting = Ixritec.BusinessLayer.Tasks.TaskSorting;

namespace Ixritec.ApplicationLayer.Forms
{
    public abstract class FormAnswer
    {
        private readonly FormDefinition _formDefinition;
        /// <summary>
        /// Not readonly because SetBlFormAnswer can replace it after construction.
        /// </summary>
        private BusinessLayer.Forms.FormAnswer _formAnswer;

        internal FormAnswer(BusinessLayer.Forms.FormAnswer formAnswer, FormDefinition formDefinition)
        {
            _formAnswer = formAnswer;
            _formDefinition = formDefinition;

        }

        public byte[] Signature
        {
            get { return _formAnswer.Signature; }
        }

        public FormDefinition FormDefinition
        {
            get { return _formDefinition; }
        }

        [SuppressMessage("ReSharper", "InconsistentNaming")]
        public string TemporaryAnswerInternalId
        {
            get { return _formAnswer.TemporaryAnswerInternalId; }
        }

        /// <summary>
        /// Falls back to Posted when LastChanged is null, so an answer never edited after posting
        /// reports its post time; if both are null the result is null.
        /// </summary>
        public DateTime? LastChanged
        {
            get
            {
                DateTime? properDate = _formAnswer.LastChanged;
                if (properDate == null)
                {
                    return _formAnswer.Posted;
                }
                return properDate;
            }
        }

        public bool IsReadOnly
        {
            get { return _formAnswer.IsReadOnly; }
        }

        /// <summary>
        /// Searches all tasks of the current session user, keeping those linked to this answer that
        /// have an editable task log. The sort keys are passed in order: activity end schedule,
        /// task schedule end, valid-from, all ascending. Only the first task in that order is
        /// examined, and null is returned when there is no match or when that task's editable log
        /// is null or has no form.
        /// </summary>
        public virtual async Task<TaskLinkedToForm> GetSourceTaskAsync()
        {
            TaskLinkedToForm returnedValue = null;

            await CustomTaskScheduler.Schedule(() =>
            {
                var tasks =  ApplicationSessionContext.Instance.CurrentUser.BlUser.AllTasks;

                var filter = new TaskCollectionFilterBuilder();
                filter.FilterOnlyTaskLinkedToSpecificForm(BlFormAnswer);
                filter.FilterOnlyWithEditableTaskLog();
                tasks.LoadItems(filter, TaskSorting.ActivityEndScheduleAscending, TaskSorting.TaskScheduleEndAscending, TaskSorting.TaskValidFromAscending);

                if (tasks.Count > 0)
                {
                    BusinessLayer.Tasks.Task blTask = tasks.First();
                    EditableTaskLog editableTaskLog = blTask.GetEditableTaskLog();
                    if (editableTaskLog?.GetForm() != null)
                    {
                        // The four nulls leave the remaining TaskLinkedToForm inputs unset, and
                        // IsNew = false marks the link as an existing task rather than one being
                        // created.
                        returnedValue = new TaskLinkedToForm(blTask, editableTaskLog, null, null, null, null) { IsNew = false };
                    }
                }
            });

            return returnedValue;
        }

        /// <summary>
        /// Differs from the parameterless overload in three ways: it starts from the customer's
        /// tasks visible to the current user, it keeps only standard tasks, and it does not check
        /// that the editable log has a form, so editableTaskLog may be passed on as null. The
        /// customer argument is dereferenced inside the scheduled lambda and so must not be null.
        /// </summary>
        public virtual async Task<TaskLinkedToForm> GetSourceTaskAsync(Customer customer)
        {
            TaskLinkedToForm returnedValue = null;

            await CustomTaskScheduler.Schedule(() =>
            {
                BusinessLayer.Tasks.TaskCollection tasks = customer.BlCustomer.GetAllTasks(ApplicationSessionContext.Instance.CurrentUser.BlUser);

                var filter = new TaskCollectionFilterBuilder();
                filter.FilterOnlyStandardTasks();
                filter.FilterOnlyWithEditableTaskLog();
                filter.FilterOnlyTaskLinkedToSpecificForm(BlFormAnswer);
                tasks.LoadItems(filter, TaskSorting.ActivityEndScheduleAscending, TaskSorting.TaskScheduleEndAscending, TaskSorting.TaskValidFromAscending);

                if (tasks.Count > 0)
                {
                    BusinessLayer.Tasks.Task blTask = tasks.First();
                    EditableTaskLog editableTaskLog = blTask.GetEditableTaskLog();
                    returnedValue = new TaskLinkedToForm(blTask, editableTaskLog, null, null, null, null) { IsNew = false };
                }
            });

            return returnedValue;
        }

        /// <summary>
        /// Non-FormAnswer or null arguments give false. Otherwise the result starts as reference
        /// equality and is replaced by an id comparison only when both wrapped answers and both
        /// AnswerInternalId values are non-null. For example, two separate wrappers around answers
        /// with equal ids are equal, but if either id is null only the same instance counts as
        /// equal.
        /// </summary>
        [SuppressMessage("ReSharper", "BaseObjectEqualsIsObjectEquals")]
        public override bool Equals(object obj)
        {
            var result = false;
            var answer = obj as FormAnswer;
            if (answer != null)
            {

                result = base.Equals(obj);
                if (BlFormAnswer != null && answer.BlFormAnswer != null)
                {
                    if (BlFormAnswer.AnswerInternalId != null && answer.BlFormAnswer.AnswerInternalId != null)
                    {
                        result = BlFormAnswer.AnswerInternalId ==
                                 answer.BlFormAnswer.AnswerInternalId;
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// Each call builds a new User wrapper, so repeated calls return distinct instances; it
        /// returns null when the answer has no user.
        /// </summary>
        public async Task<User> GetUserAsync()
        {
            User returnedValue = null;
            await CustomTaskScheduler.Schedule(() =>
            {
                 if (_formAnswer.User != null)
                {
                    returnedValue = new User(_formAnswer.User);
                }
            });
            return returnedValue;
        }

        /// <summary>
        /// Same pattern as GetUserAsync: a fresh Customer wrapper per call, or null when no
        /// customer is set.
        /// </summary>
        public async Task<Customer> GetCustomerAsync()
        {
            Customer returnedValue = null;
            await CustomTaskScheduler.Schedule(() =>
            {
                if (_formAnswer.Customer != null)
                {
                    returnedValue = new Customer(_formAnswer.Customer);
                }
            });
            return returnedValue;
        }

        /// <summary>
        /// Returns null when the answer was not filled on an activity.
        /// </summary>
        public async Task<CustomerActivity> GetActivityAsync()
        {
            CustomerActivity returnedValue = null;
            await CustomTaskScheduler.Schedule(() =>
            {
                if (_formAnswer.Activity != null)
                {
                    returnedValue = new CustomerActivity(_formAnswer.Activity);
                }
            });
            return returnedValue;
        }

        /// <summary>
        /// Returns null when the answer has no trip.
        /// </summary>
        public async Task<Trip> GetTripAsync()
        {
            Trip returnedValue = null;
            await CustomTaskScheduler.Schedule(() =>
            {
                if (_formAnswer.Trip != null)
                {
                    returnedValue = new Trip(_formAnswer.Trip);
                }
            });
            return returnedValue;
        }

        /// <summary>
        /// Exposes whichever business answer is current, including one set later through
        /// SetBlFormAnswer; task filters and Equals read it through here.
        /// </summary>
        internal BusinessLayer.Forms.FormAnswer BlFormAnswer
        {
            get { return _formAnswer; }
        }

        /// <summary>
        /// Swaps the wrapped business answer; every property and getter of this class sees the new
        /// one from then on.
        /// </summary>
        protected void SetBlFormAnswer(BusinessLayer.Forms.FormAnswer formAnswer)
        {
            _formAnswer = formAnswer;
        }
    }
}
