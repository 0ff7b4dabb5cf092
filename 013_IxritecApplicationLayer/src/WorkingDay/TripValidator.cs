/*
 * Gathers into an EndTripResult what needs attention before a trip ends. It first stores the
 * trip's pending activities. If at least one no-visit reason can be chosen, it also collects the
 * customer activities among them that have no reason. Then, on CustomTaskScheduler, it runs the
 * business trip end check. When that check fails while the trip is running, it fills in unfilled
 * mandatory forms and tasks plus paused and in-progress customer activities. UpdateIsEverythingOk
 * is called last, after every list has been assigned.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Ixritec.ApplicationLayer.Activities;
using Ixritec.ApplicationLayer.Codelists;
using Ixritec.ApplicationLayer.Core.AyncSupport;
using Ixritec.ApplicationLayer.Core.Presenters;
using Ixritec.ApplicationLayer.Forms;
using AppTasks = Ixritec.ApplicationLayer.Tasks;
using BlActivities = Ixritec.BusinessLayer.Activities;
using BlCodelists = Ixritec.BusinessLayer.Codelists;
using BlForms = Ixritec.BusinessLayer.Forms;
using BlTasks = Ixritec.BusinessLayer.Tasks;
using BlWorkingDay = Ixritec.BusinessLayer.WorkingDay;

namespace Ixritec.ApplicationLayer.WorkingDay
{
    internal class TripValidator
    {
        internal async Task ValidateTripEnding(EndTripResult endTripResult, Trip trip)
        {
            endTripResult.NotRealizedActivities = await trip.GetPendingActivitiesAsync();

            if (await AreNoVisitReasonPossibleValuesAvailableAsync())
            {
                List<CustomerActivity> activitiesWithEmptyNoVisitReason = new List<CustomerActivity>();
                foreach (Activity notRealizedActivity in endTripResult.NotRealizedActivities)
                {
                    CodelistItem noVisitReason = await notRealizedActivity.GetNoVisitReasonAsync();
                    // Only customer activities are collected, which is why the cast to
                    // CustomerActivity holds.
                    if ((notRealizedActivity.RelatedEntity == RelatedEntity.Customer) && (noVisitReason == null))
                    {
                        activitiesWithEmptyNoVisitReason.Add((CustomerActivity)notRealizedActivity);
                    }
                }

                // The property stays unset, not empty, when every pending customer activity
                // already has a reason.
                if (activitiesWithEmptyNoVisitReason.Count > 0)
                {
                    endTripResult.ActivitiesWithEmptyNoVisitReason = new CollectionPresenter<CustomerActivity>(activitiesWithEmptyNoVisitReason);
                }
            }

            await CustomTaskScheduler.Schedule(() =>
            {
                ActivitiesPresenter activitiesPresenter = new ActivitiesPresenter();
                BlWorkingDay.TripEndCheckResult tripEndCheckResult = trip.BlTrip.EndCheck();
                // Forms, tasks, paused and in-progress lists are filled only when the check
                // reports a problem and the trip is running; otherwise this method leaves them as
                // they were.
                if (!tripEndCheckResult.IsEverythingOk && endTripResult.IsTripRunning)
                {
                    endTripResult.NotFilledMandatoryForms = GetNotFilledMandatoryForms(tripEndCheckResult);
                    endTripResult.NotFilledMandatoryTasks = GetNotFilledMandatoryTasks(tripEndCheckResult);

                    // Opened activities count as paused. They pass through the presenter's
                    // filtering, and only customer ones are kept.
                    List<CustomerActivity> pausedActivities = activitiesPresenter
                        .GetAlreadyFilteredActivities(tripEndCheckResult.OpenedActivities)
                        .Where(x => x.RelatedEntity == RelatedEntity.Customer)
                        .Select(x => (CustomerActivity)x)
                        .ToList();
                    if (pausedActivities.Count > 0)
                    {
                        endTripResult.PausedActivities = new CollectionPresenter<CustomerActivity>(pausedActivities);
                    }

                    List<CustomerActivity> inProgressActivities = activitiesPresenter
                        .GetAlreadyFilteredActivities(tripEndCheckResult.InProgressActivities)
                        .Where(x => x.RelatedEntity == RelatedEntity.Customer)
                        .Select(x => (CustomerActivity)x)
                        .ToList();
                    // Like the paused list, this is set only when at least one activity remains.
                    if (inProgressActivities.Count > 0)
                    {
                        endTripResult.InProgressActivities = new CollectionPresenter<CustomerActivity>(inProgressActivities);
                    }
                }

                // Runs after all lists are assigned, so the result reflects them.
                endTripResult.UpdateIsEverythingOk();
            });
        }

        /// <summary>
        /// Wraps each business form definition. When there are none, it returns an empty presenter
        /// rather than null.
        /// </summary>
        private CollectionPresenter<FormDefinition> GetNotFilledMandatoryForms(BlWorkingDay.TripEndCheckResult tripEndCheckResult)
        {
            List<FormDefinition> formDefinitions = new List<FormDefinition>();
            if (tripEndCheckResult.MandatoryFormsNotFilled.Any())
            {
                foreach (BlForms.FormDefinition formDefinition in tripEndCheckResult.MandatoryFormsNotFilled)
                {
                    formDefinitions.Add(new FormDefinition(formDefinition));
                }
            }

            return new CollectionPresenter<FormDefinition>(formDefinitions);
        }

        /// <summary>
        /// Tasks without an editable task log are skipped. A task with a form definition becomes
        /// TaskLinkedToForm, any other becomes UnlinkedTask, and each is marked IsNew = false.
        /// </summary>
        private CollectionPresenter<AppTasks.Task> GetNotFilledMandatoryTasks(BlWorkingDay.TripEndCheckResult tripEndCheckResult)
        {
            List<AppTasks.Task> tasks = new List<AppTasks.Task>();
            if (tripEndCheckResult.MandatoryTasksNotFilled.Any())
            {
                foreach (BlTasks.Task task in tripEndCheckResult.MandatoryTasksNotFilled)
                {
                    BlTasks.EditableTaskLog editableTaskLog = task.GetEditableTaskLog();
                    if (editableTaskLog != null)
                    {
                        if (task.GetFormDefinition() != null)
                        {
                            tasks.Add(new AppTasks.TaskLinkedToForm(task, editableTaskLog, null, null, null, null) { IsNew = false });
                        }
                        else
                        {
                            tasks.Add(new AppTasks.UnlinkedTask(task, editableTaskLog, null, null, null, null) { IsNew = false });
                        }
                    }
                }
            }

            return new CollectionPresenter<AppTasks.Task>(tasks);
        }

        /// <summary>
        /// Loads the shared no-visit reason values with the
        /// FilterCodelistsWithoutMandatoryPhotoOnly filter applied. The result is true when at
        /// least one value remains.
        /// </summary>
        private async Task<bool> AreNoVisitReasonPossibleValuesAvailableAsync()
        {
            bool result = false;
            await CustomTaskScheduler.Schedule(() =>
            {
                BlCodelists.NoVisitReasonCodelistItemCollection noVisitReasons = BlActivities.Activity.NoVisitReasonPossibleValues;
                BlCodelists.NoVisitReasonCodelistItemCollectionFilterBuilder filterBuilder = new BlCodelists.NoVisitReasonCodelistItemCollectionFilterBuilder();
                filterBuilder.FilterCodelistsWithoutMandatoryPhotoOnly();
                noVisitReasons.LoadItems(filterBuilder);
                result = noVisitReasons.Count > 0;
            });

            return result;
        }
    }
}
