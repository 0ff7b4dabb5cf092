/*
 * Tests absence requests made through the current user's absence presenter. A valid part-day
 * request saves as pending and leaves the pending list once cancelled. A request whose end time is
 * before its start fails validation, is not saved and never appears among the pending absences.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Ixritec.ApplicationLayer.Absences;
using Xunit;

namespace AndroidRemuiService.Tests
{
    [Collection(ApplicationLayerCollection.Name)]
    public class J42AbsenceTests
    {
        private readonly ApplicationLayerFixture _fixture;

        public J42AbsenceTests(ApplicationLayerFixture fixture)
        {
            _fixture = fixture;
        }

        [Fact]
        public async Task ASavedRequestIsPendingUntilCancelled()
        {
            // The TABID row gives ABS_ID the range 42100 to 42999, from which the saved absence
            // takes its id.
            _fixture.Insert("TABID", ("DEV_ID", 1), ("TB_ID", 42001), ("TB_NAME", "ABS_ID"), ("TB_MINID", 42100), ("TB_ACTUALID", 42100), ("TB_MAXID", 42999));
            var presenter = _fixture.Context.CurrentUser.AbsencePresenter;
            var request = await presenter.GetNewRequest();
            request.AllDay = false;
            // Start and end are the same day, so only the times decide the duration: 10:00 - 8:00
            // = 2 hours, as checked after saving.
            request.Start = request.End = DateTime.Today.AddDays(3);
            request.StartTime = TimeSpan.FromHours(8);
            request.EndTime = TimeSpan.FromHours(10);
            request.Note = "J42 doctor";

            var absence = await request.Save();

            Assert.NotNull(absence);
            Assert.Equal(AbsenceStatus.Pending, absence.Status);
            Assert.Equal(TimeSpan.FromHours(2), await absence.GetDurationAsync());
            Assert.Contains((await presenter.GetPendingAbsences()), x => x.Note == "J42 doctor");
            await absence.CancelAsync();
            Assert.DoesNotContain((await presenter.GetPendingAbsences()), x => x.Note == "J42 doctor");
        }

        [Fact]
        public async Task ARequestEndingBeforeItStartsIsNotSaved()
        {
            var presenter = _fixture.Context.CurrentUser.AbsencePresenter;
            var request = await presenter.GetNewRequest();
            request.AllDay = false;
            request.Start = request.End = DateTime.Today.AddDays(4);
            request.StartTime = TimeSpan.FromHours(14);
            // End 10:00 before start 14:00 on the same day is what yields EndBeforeStart.
            request.EndTime = TimeSpan.FromHours(10);
            request.Note = "J42 backwards";

            var validations = await request.GetFailedValidations();

            Assert.Contains(AbsenceRequestValidation.EndBeforeStart, validations.FailedValidations);
            // A failed validation makes Save return null rather than throw, and the note is then
            // missing from the pending list.
            Assert.Null(await request.Save());
            Assert.DoesNotContain((await presenter.GetPendingAbsences()), x => x.Note == "J42 backwards");
        }
    }
}
