using System;
using System.Linq;
using Xunit;

namespace AndroidRemuiService.Tests
{
    [Collection(ApplicationLayerCollection.Name)]
    public class J32ShelfAuditTests
    {
        private readonly ApplicationLayerFixture _fixture;

        public J32ShelfAuditTests(ApplicationLayerFixture fixture)
        {
            _fixture = fixture;
        }

        /// <summary>
        /// The visit and its answer share one id. APP_Status 6 makes the visit closed, and each
        /// visit lasts one hour.
        /// </summary>
        private void InsertClosedVisit(int id, int monitoringId, DateTime start)
        {
            _fixture.Insert("Appointment", ("APP_ID", id), ("CUS_ID", 32000), ("USR_ID", ApplicationLayerFixture.UserId), ("APP_Status", 6),
                ("APP_Start", start.ToString("yyyy-MM-dd HH:mm:ss")), ("APP_End", start.AddHours(1).ToString("yyyy-MM-dd HH:mm:ss")));
            _fixture.Insert("MonitoringAns", ("MTA_ID", id), ("MTD_ID", monitoringId), ("CUS_ID", 32000), ("USR_ID", ApplicationLayerFixture.UserId),
                ("APP_ID", id), ("MTA_DateTime", start.ToString("yyyy-MM-dd HH:mm:ss")), ("MTA_AnsweredByUser", 1), ("MTA_Flags", 0));
        }

        [Fact]
        public async System.Threading.Tasks.Task RecentClosedVisitsWithAKeyFigureMonitoringAreShelfAuditsNewestFirst()
        {
            J46DraftAndPermissionTests.AllowAll(_fixture);
            var customer = await J46DraftAndPermissionTests.InsertCustomerAsync(_fixture, 32000, 32000);
            J30MonitoringTests.InsertMonitoring(_fixture, 32001, "J32 Facings");
            J30MonitoringTests.InsertMonitoring(_fixture, 32002, "J32 Text only");
            // Only the 32001 definition has a row of type 8. The 32002 definition, with only a
            // type 1 row, must not make its visit a shelf audit.
            _fixture.Insert("MonitoringDefRow", ("MTDR_ID", 32001), ("MTD_ID", 32001), ("MTDR_AnsType", 8));
            _fixture.Insert("MonitoringDefRow", ("MTDR_ID", 32002), ("MTD_ID", 32002), ("MTDR_AnsType", 1));
            // 09:00 five days ago keeps the three recent visits inside the kept period. Visit
            // 32004 at -400 days falls outside it.
            var day = DateTime.Now.Date.AddHours(9).AddDays(-5);
            InsertClosedVisit(32001, 32001, day);
            InsertClosedVisit(32002, 32001, day.AddDays(1));
            InsertClosedVisit(32003, 32002, day.AddDays(2));
            // Older than the monitoring days kept on the device.
            InsertClosedVisit(32004, 32001, day.AddDays(-400));

            var audits = (await (await customer.GetShelfAuditPresenterAsync()).GetShelfAuditsAsync()).ToList();

            // Newest first: day + 1, then day. The text-only visit at day + 2 and the old visit
            // must be absent.
            Assert.Equal(new[] { day.AddDays(1), day }, audits.Select(x => x.Date));
        }
    }
}
