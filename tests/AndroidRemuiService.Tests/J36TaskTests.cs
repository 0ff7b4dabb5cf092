/*
 * Exercises the current user's task presenter against rows inserted straight into the shared test
 * database. It covers counts of open tasks, completing an execution task, creating a task on a
 * visit, editing and removing an own task, and loading mandatory task logs. Each test inserts its
 * TaskDefinition rows through InsertTask with ids from a range of its own, and counts are compared
 * with a value read before the inserts, so rows left by other tests in the same database don't
 * change the outcome. Results raised through events are caught with a TaskCompletionSource and
 * awaited with a timeout, so a missing event fails the test instead of hanging it.
 */
using System.Linq;
using Ixritec.ApplicationLayer.Activities;
using Ixritec.ApplicationLayer.Core.AyncSupport;
using Ixritec.ApplicationLayer.Tasks;
using Ixritec.ApplicationLayer.Tasks.Filters;
using Xunit;

namespace AndroidRemuiService.Tests
{
    /// <summary>
    /// Puts the class in a shared xUnit collection, so it gets the same ApplicationLayerFixture
    /// instance, and with it the same database and signed-in user, as the other classes in that
    /// collection; xUnit does not run those classes in parallel.
    /// </summary>
    [Collection(ApplicationLayerCollection.Name)]
    public class J36TaskTests
    {
        private readonly ApplicationLayerFixture _fixture;

        public J36TaskTests(ApplicationLayerFixture fixture)
        {
            _fixture = fixture;
        }

        [Fact]
        public async System.Threading.Tasks.Task NotFinishedCountHoldsTheUsersOpenTasksOnly()
        {
            var presenter = _fixture.Context.CurrentUser.TaskPresenter;
            // Read before any insert, because earlier tests may already have left open tasks for
            // this user.
            int before = await presenter.GetNotFinishedTasksCount();
            // Links the user to sales team 36000, the team InsertTask gives a task by default.
            _fixture.Insert("User_TabST", ("ST_ID", 36000), ("USR_ID", ApplicationLayerFixture.UserId));
            InsertTask(36001, ApplicationLayerFixture.UserId);
            InsertTask(36002, ApplicationLayerFixture.UserId);
            // This task belongs to another user, so it must not be counted.
            InsertTask(36003, 8);
            // A TaskLog with status 20 for task 36002; the test expects that task to drop out of
            // the open count.
            _fixture.Insert("TaskLog", ("TL_ID", 36002), ("TD_ID", 36002), ("USR_ID", ApplicationLayerFixture.UserId), ("TL_Postponed", 0), ("TL_Status", 20), ("TL_Datetime", "2026-01-01 10:00:00"));

            // Three tasks were inserted, but one belongs to another user and one has a log, so
            // exactly one more open task is expected.
            Assert.Equal(before + 1, await _fixture.Context.CurrentUser.TaskPresenter.GetNotFinishedTasksCount());
        }

        [Fact]
        public async System.Threading.Tasks.Task CompletingAnExecutionTaskLogsItAndItIsNoLongerOpen()
        {
            _fixture.Insert("User_TabST", ("ST_ID", 36001), ("USR_ID", ApplicationLayerFixture.UserId));
            // Gives TL_ID rows the id range 36100 to 36999 for device 1, for the log row written
            // when the task is completed.
            _fixture.Insert("TABID", ("DEV_ID", 1), ("TB_ID", 36001), ("TB_NAME", "TL_ID"), ("TB_MINID", 36100), ("TB_ACTUALID", 36100), ("TB_MAXID", 36999));
            InsertTask(36101, ApplicationLayerFixture.UserId, 36001);
            InsertTask(36102, ApplicationLayerFixture.UserId, 36001);
            var presenter = _fixture.Context.CurrentUser.TaskPresenter;
            int before = await presenter.GetNotFinishedTasksCount();
            // The inserted task must come back from the execution list as an UnlinkedTask, which
            // is what SetAsCompleted is called on.
            var task = Assert.IsType<UnlinkedTask>((await presenter.GetExecutionTaskPresenter().GetExecutionTasksAsync()).Single(x => x.TaskInternalId == 36101));
            var changed = new System.Threading.Tasks.TaskCompletionSource<TaskStatus>();
            // TrySetResult keeps only the first status reported and ignores any later change
            // instead of throwing.
            task.StatusChanged += (sender, e) => changed.TrySetResult(e.Status);

            task.SetAsCompleted();

            Assert.Equal(TaskStatus.Completed, await changed.Task.WaitAsync(System.TimeSpan.FromSeconds(30)));
            // The completed task no longer counts as open, so the count is one below the value
            // read before.
            Assert.Equal(before - 1, await _fixture.Context.CurrentUser.TaskPresenter.GetNotFinishedTasksCount());
            var list = presenter.GetExecutionTaskPresenter();
            var filters = (await list.GetAvailableFiltersAsync()).ToList();
            // Completed tasks are listed only after Completed is added to the values of the single
            // status filter.
            Assert.IsType<TaskStatusFilter>(filters.Single(x => x.Type == TaskFilterType.Status)).Values.Add(TaskStatus.Completed);
            await list.SetTaskFilterAsync(filters);
            Assert.True(list.IsAnyFilterActive);
            // Only ids between 36100 and 36200 are kept, which excludes other tests' tasks; 36102
            // is still open, so only 36101 is expected.
            Assert.Equal(new int?[] { 36101 }, (await list.GetExecutionTasksAsync()).Select(x => x.TaskInternalId).Where(x => x > 36100 && x < 36200));
        }

        [Fact]
        public async System.Threading.Tasks.Task ATaskCreatedOnAVisitIsListedInThatVisitsTasks()
        {
            var customer = await J46DraftAndPermissionTests.InsertCustomerAsync(_fixture, 36200, 36200);
            // Id range for the TD_ID of the task that the visit creates.
            _fixture.Insert("TABID", ("TB_ID", 36200), ("DEV_ID", 1), ("TB_NAME", "TD_ID"), ("TB_MINID", 36200), ("TB_ACTUALID", 36200), ("TB_MAXID", 36299));
            // Codelist entry whose key matches the APP_Type of the appointment below.
            _fixture.Insert("Codelist", ("CL_ID", 106), ("CL_KEY", 36200), ("CL_TParam", "J36 visit"), ("CL_SeqNo", 1), ("CL_Flags", 0));
            // The appointment runs from 8 to 9 today, so it falls into the list of today's
            // activities loaded next.
            _fixture.Insert("Appointment", ("APP_ID", 36200), ("APP_Type", 36200), ("USR_ID", ApplicationLayerFixture.UserId), ("CUS_ID", 36200),
                ("APP_Start", System.DateTime.Today.AddHours(8).ToString("yyyy-MM-dd HH:mm:ss")), ("APP_End", System.DateTime.Today.AddHours(9).ToString("yyyy-MM-dd HH:mm:ss")), ("APP_Status", 1), ("APP_Priority", 1), ("APP_Flags", 0));
            // Lists today's activities with no subordinate or external calendar sources and casts
            // the inserted appointment to CustomerActivity.
            var visit = (CustomerActivity)(await (await new ActivitiesPresenter().GetActivitiesListPresenterAsync(System.DateTime.Today, System.DateTime.Today, true, new ActivitySubordinateSource[0], new ActivityExternalCalendarSource[0])).Value
                .GetAllActivitiesAsync()).Single(x => x.ActivityInternalId == 36200);
            var salesTeam = await customer.TaskPresenter.GetDefaultSalesTeamAsync();

            // CreateTask is synchronous and is run through CustomTaskScheduler.Schedule, the same
            // way GetTasks is below.
            await CustomTaskScheduler.Schedule(() => visit.CreateTask(System.DateTime.Now, customer, salesTeam, null, "J36 visit task", null, TaskPriority.High));

            System.Collections.Generic.List<ExecutionTask> tasks = null;
            await CustomTaskScheduler.Schedule(() => tasks = visit.GetTasks());
            // The empty fallback makes a null task list fail as a missing subject rather than as a
            // null reference.
            Assert.Contains("J36 visit task", tasks?.Select(x => x.Subject) ?? new string[0]);
        }

        [Fact]
        public async System.Threading.Tasks.Task AnOwnTaskIsEditedValidatedSavedAndRemoved()
        {
            // A sales team and TD_ID range of the test's own, so the new task can be saved.
            _fixture.Insert("SalesTeam", ("ST_ID", 36300), ("ST_Name", "Team 36300"), ("ST_RealID", "ST36300"));
            _fixture.Insert("User_TabST", ("ST_ID", 36300), ("USR_ID", ApplicationLayerFixture.UserId));
            _fixture.Insert("TABID", ("TB_ID", 36300), ("DEV_ID", 1), ("TB_NAME", "TD_ID"), ("TB_MINID", 36300), ("TB_ACTUALID", 36300), ("TB_MAXID", 36399));
            var presenter = _fixture.Context.CurrentUser.TaskPresenter;
            var list = presenter.GetExecutionTaskPresenter();
            // The list is loaded before the task is saved; the test then expects the save and the
            // removal to reach it as ExecutionTaskAdded and ExecutionTaskRemoved.
            await list.GetExecutionTasksAsync();
            var added = new System.Threading.Tasks.TaskCompletionSource<ExecutionTask>();
            var removed = new System.Threading.Tasks.TaskCompletionSource<ExecutionTask>();
            list.ExecutionTaskAdded += (sender, e) => added.TrySetResult(e.Item);
            list.ExecutionTaskRemoved += (sender, e) => removed.TrySetResult(e.Item);

            var task = await presenter.CreateNewTaskAsync();
            var data = await task.GetEditableTaskDataAsync();
            // Fresh task data fails validation with exactly one failure, the empty subject.
            Assert.Equal(new[] { TaskValidationFailure.EmptySubject }, (await task.ValidateAsync(data)).FailedValidations);
            data.Subject = "J36 own task";
            data.Priority = TaskPriority.High;
            Assert.True((await task.ValidateAsync(data)).Result);
            await task.SaveAsync(data);

            var listed = await added.Task.WaitAsync(System.TimeSpan.FromSeconds(30));
            Assert.Equal(("J36 own task", TaskPriority.High), (listed.Subject, listed.Priority));
            await task.RemoveAsync();
            Assert.Equal(task.TaskInternalId, (await removed.Task.WaitAsync(System.TimeSpan.FromSeconds(30))).TaskInternalId);
            // After removal, reloading the list no longer returns the task's id.
            Assert.DoesNotContain(task.TaskInternalId, (await list.GetExecutionTasksAsync()).Select(x => x.TaskInternalId));
        }

        [Fact]
        public async System.Threading.Tasks.Task AMandatoryTaskPastItsDeadlineIsAmongTheMandatoryTaskLogs()
        {
            InsertTask(36400, ApplicationLayerFixture.UserId);
            // Makes the task mandatory with a deadline already past.
            JobServer.Execute(_fixture.DatabasePath, ApplicationLayerFixture.Key, "update TaskDefinition set TD_Mandatory = 1, TD_Deadline = '2020-06-01' where TD_ID = 36400");
            // A log written the day after the deadline.
            _fixture.Insert("TaskLog", ("TL_ID", 36400), ("TD_ID", 36400), ("USR_ID", ApplicationLayerFixture.UserId), ("TL_Postponed", 0), ("TL_Status", 20), ("TL_Datetime", "2020-06-02 10:00:00"));
            // A business-layer filter that loads only logs of mandatory tasks.
            var filter = new Ixritec.BusinessLayer.Tasks.UserTaskLogCollectionFilterBuilder();
            filter.FilterOnlyMandatoryTasks();

            System.Collections.Generic.List<int> logs = null;
            // LoadItems yields log ids, so the TaskLog row's TL_ID is what is looked for.
            await CustomTaskScheduler.Schedule(() => logs = _fixture.Context.CurrentUser.BlUser.TaskLogCollection.LoadItems(filter).ToList());

            Assert.Contains(36400, logs);
        }

        /// <summary>
        /// Inserts a visible, non-mandatory task of the given user; the default team 36000 is the
        /// one the first test links to the user.
        /// </summary>
        private void InsertTask(int id, int userId, int salesTeamId = 36000)
        {
            _fixture.Insert("TaskDefinition", ("TD_ID", id), ("TD_INTTYPE", 1), ("ST_ID", salesTeamId), ("USR_ID", userId), ("TD_Subject", "Task " + id),
                ("TD_HiddenInList", 0), ("TD_Mandatory", 0), ("TD_Priority", 1), ("TD_RecurAfterCompletion", 0), ("TD_Flags", 0), ("TD_ValidFrom", "2020-01-01"));
        }
    }
}
