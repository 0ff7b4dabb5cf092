using Xunit;

namespace AndroidRemuiService.Tests
{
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
            int before = await presenter.GetNotFinishedTasksCount();
            _fixture.Insert("User_TabST", ("ST_ID", 36000), ("USR_ID", ApplicationLayerFixture.UserId));
            InsertTask(36001, ApplicationLayerFixture.UserId);
            InsertTask(36002, ApplicationLayerFixture.UserId);
            InsertTask(36003, 8);
            _fixture.Insert("TaskLog", ("TL_ID", 36002), ("TD_ID", 36002), ("USR_ID", ApplicationLayerFixture.UserId), ("TL_Postponed", 0), ("TL_Status", 20), ("TL_Datetime", "2026-01-01 10:00:00"));

            Assert.Equal(before + 1, await _fixture.Context.CurrentUser.TaskPresenter.GetNotFinishedTasksCount());
        }

        private void InsertTask(int id, int userId)
        {
            _fixture.Insert("TaskDefinition", ("TD_ID", id), ("TD_INTTYPE", 1), ("ST_ID", 36000), ("USR_ID", userId), ("TD_Subject", "Task " + id),
                ("TD_HiddenInList", 0), ("TD_Mandatory", 0), ("TD_Priority", 1), ("TD_ValidFrom", "2020-01-01"));
        }
    }
}
