/*
 * Gathers the summary data for one trip's day from the trip, the user and a start time fixed at
 * construction. Each method runs its loading through CustomTaskScheduler, collects the results
 * into a local list and wraps it in a CollectionPresenter after the await. Activities are selected
 * by user, by the start's calendar day and by status. Completed forms and tasks are filtered by
 * the trip. The uncompleted ones come from the trip's end check. Nothing is cached, so each call
 * queries again.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Ixritec.ApplicationLayer.Activities;
using Ixritec.ApplicationLayer.Core.AyncSupport;
using Ixritec.ApplicationLayer.Core.Presenters;
using Ixritec.ApplicationLayer.Forms;
using Ixritec.ApplicationLayer.Tasks;
using Ixritec.ApplicationLayer.Users;
using BlActivities = Ixritec.BusinessLayer.Activities;
using BlForms = Ixritec.BusinessLayer.Forms;
using BlTasks = Ixritec.BusinessLayer.Tasks;

namespace Ixritec.ApplicationLayer.WorkingDay
{
	/// <summary>
	/// What a trip's day holds for its summary: the user's activities of the start day that have
	/// no trip or this trip, the forms and tasks filled on the trip, and the mandatory ones the
	/// trip end check still finds open.
	/// </summary>
	internal class DayEndSummaryPresenter
	{
		private readonly Trip _trip;
		private readonly User _user;
		/// <summary>
		/// Only its date part is used, as the start of a one-day window.
		/// </summary>
		private readonly DateTime _start;

		internal DayEndSummaryPresenter(Trip trip, User user, DateTime start)
		{
			_trip = trip;
			_user = user;
			_start = start;
		}

		/// <summary>
		/// Visits still planned, neither started nor cancelled.
		/// </summary>
		internal async Task<CollectionPresenter<Activity>> GetPendingActivitiesAsync()
		{
			// Scheduled and Confirmed are the statuses counted as pending.
			return await GetActivitiesAsync(ActivityStatus.Scheduled, ActivityStatus.Confirmed);
		}

		internal async Task<CollectionPresenter<Activity>> GetActivitiesAsync(params ActivityStatus[] statuses)
		{
			// Assigned inside the scheduled work; it is set by the time the await returns.
			List<Activity> activities = null;
			await CustomTaskScheduler.Schedule(() =>
			{
				var filterBuilder = new BlActivities.ActivityCollectionFilterBuilder();
				filterBuilder.FilterActivitiesForUser(_user.BlUser);
				// For example, a start at 14:30 gives a window from that day's 00:00 to the next
				// day's 00:00; activities with no trip count as well as those of this trip.
				filterBuilder.FilterActivitiesWithinTimespanWithEmptyTripOrWhereTripIs(_start.Date, _start.Date.AddDays(1), _trip.BlTrip);
				// Statuses are mapped by their integer value, so the application and business
				// enums must keep the same numbers.
				filterBuilder.FilterActivitiesWithStatuses(statuses.Select(x => (BlActivities.ActivityStatus)(int)x));
				var activityCollection = new BlActivities.ActivityCollection(_user.BlUser);
				activityCollection.LoadItems(filterBuilder);
				// The collection is already filtered by the builder; this only converts its items.
				activities = new ActivitiesPresenter().GetAlreadyFilteredActivities(activityCollection);
			});

			return new CollectionPresenter<Activity>(activities);
		}

		internal async Task<CollectionPresenter<FormAnswer>> GetCompletedFormsAsync()
		{
			var formAnswers = new List<FormAnswer>();
			await CustomTaskScheduler.Schedule(() =>
			{
				var filterBuilder = new BlForms.FormAnswerCollectionFilterBuilder();
				filterBuilder.FilterAnswerByTrip(_trip.BlTrip);
				var formAnswerCollection = _user.BlUser.FormAnswers;
				formAnswerCollection.LoadItems(filterBuilder);
				foreach (var formAnswer in formAnswerCollection)
				{
					// Each answer is wrapped read-only together with its own form definition.
					formAnswers.Add(new ReadOnlyFormAnswer(formAnswer, new FormDefinition(formAnswer.FormDefinition)));
				}
			});

			return new CollectionPresenter<FormAnswer>(formAnswers);
		}

		internal async Task<CollectionPresenter<FormDefinition>> GetUnCompletedFormsAsync()
		{
			var formDefinitions = new List<FormDefinition>();
			await CustomTaskScheduler.Schedule(() =>
			{
				// EndCheck runs anew on each call; GetUncompletedTasksAsync runs it again
				// separately.
				formDefinitions.AddRange(_trip.BlTrip.EndCheck().MandatoryFormsNotFilled.Select(x => new FormDefinition(x)));
			});

			return new CollectionPresenter<FormDefinition>(formDefinitions);
		}

		internal async Task<CollectionPresenter<ExecutionTask>> GetCompletedTasksAsync()
		{
			var tasks = new List<ExecutionTask>();
			await CustomTaskScheduler.Schedule(() =>
			{
				var taskPresenter = _user.TaskPresenter;
				var filterBuilder = new BlTasks.TaskCollectionFilterBuilder();
				filterBuilder.FilterOnlyTasksFilledOnTrip(_trip.BlTrip);
				var taskCollection = _user.BlUser.Tasks;
				taskCollection.LoadItems(filterBuilder);
				// The user's task presenter converts each business task into an execution task.
				tasks.AddRange(taskCollection.Select(x => taskPresenter.ToAlExecutionTask(x)));
			});

			return new CollectionPresenter<ExecutionTask>(tasks);
		}

		internal async Task<CollectionPresenter<ExecutionTask>> GetUncompletedTasksAsync()
		{
			var tasks = new List<ExecutionTask>();
			await CustomTaskScheduler.Schedule(() =>
			{
				var taskPresenter = _user.TaskPresenter;
				tasks.AddRange(_trip.BlTrip.EndCheck().MandatoryTasksNotFilled.Select(x => taskPresenter.ToAlExecutionTask(x)));
			});

			return new CollectionPresenter<ExecutionTask>(tasks);
		}
	}
}
