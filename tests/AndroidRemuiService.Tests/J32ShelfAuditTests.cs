/*
 * Checks how the customer's shelf audit presenter builds audits from closed visits that have
 * monitoring answers. A helper inserts two closed visits with digitally processed answers, one
 * whose processing is finished and one still pending. The tests then check completed counts at the
 * audit and key-figure level, that two overlapping calls share one load, and which visits become
 * audits and in what order. Visit dates are computed from the current day, so the recent visits
 * stay recent while the one 400 days back stays old.
 */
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
        /// The appointment and its answer share one id, and the answer is tied to that appointment.
        /// The end time is one hour after the start, and both are formatted as "yyyy-MM-dd
        /// HH:mm:ss". customerId defaults to 32000, the customer of the last test.
        /// </summary>
        private void InsertClosedVisit(int id, int monitoringId, DateTime start, int customerId = 32000)
        {
            _fixture.Insert("Appointment", ("APP_ID", id), ("CUS_ID", customerId), ("USR_ID", ApplicationLayerFixture.UserId), ("APP_Status", 6),
                ("APP_Start", start.ToString("yyyy-MM-dd HH:mm:ss")), ("APP_End", start.AddHours(1).ToString("yyyy-MM-dd HH:mm:ss")));
            _fixture.Insert("MonitoringAns", ("MTA_ID", id), ("MTD_ID", monitoringId), ("CUS_ID", customerId), ("USR_ID", ApplicationLayerFixture.UserId),
                ("APP_ID", id), ("MTA_DateTime", start.ToString("yyyy-MM-dd HH:mm:ss")), ("MTA_AnsweredByUser", 1), ("MTA_Flags", 0));
        }

        /// <summary>
        /// Two closed visits of a new customer, each with a digitally processed facings monitoring:
        /// on the newer one its processing is finished, on the older one still pending.
        /// </summary>
        private async System.Threading.Tasks.Task<System.Collections.Generic.List<Ixritec.ApplicationLayer.ShelfAudits.ShelfAudit>> InsertDigitalAuditsAsync(int id)
        {
            J46DraftAndPermissionTests.AllowAll(_fixture);
            var customer = await J46DraftAndPermissionTests.InsertCustomerAsync(_fixture, id, id);
            _fixture.Insert("MonitoringDef", ("MTD_ID", id), ("MTD_RealID", "M" + id), ("MTD_Name", "J32 Photo facings"), ("MTD_Enabled", 1), ("MTD_Mandatory", 0), ("MTD_HiddenInList", 0),
                ("MTD_AvailableAt", "Visit"), ("MTD_Flags", 0), ("MTD_DigitalMerchandising", 1), ("MTD_From", "2020-01-01"));
            _fixture.Insert("MonitoringDefRow", ("MTDR_ID", id), ("MTD_ID", id), ("MTDR_AnsType", 8));
            // The base day is 09:00 five days ago. Visit id+1 starts on that day and visit id+2 a
            // day later, so id+2 is the newer one.
            var day = DateTime.Now.Date.AddHours(9).AddDays(-5);
            InsertClosedVisit(id + 1, id, day, id);
            InsertClosedVisit(id + 2, id, day.AddDays(1), id);
            // InsertClosedVisit doesn't set the processed flag, so raw SQL stores 'False' for the
            // older answer and 'True' for the newer one.
            JobServer.Execute(_fixture.DatabasePath, ApplicationLayerFixture.Key, "UPDATE MonitoringAns SET MTA_DigitallyProcessed = 'False' WHERE MTA_ID = " + (id + 1));
            JobServer.Execute(_fixture.DatabasePath, ApplicationLayerFixture.Key, "UPDATE MonitoringAns SET MTA_DigitallyProcessed = 'True' WHERE MTA_ID = " + (id + 2));
            // The audits come back newest first, as the last test asserts, so index 0 is visit
            // id+2 with its processing finished.
            return (await (await customer.GetShelfAuditPresenterAsync()).GetShelfAuditsAsync()).ToList();
        }

        [Fact]
        public async System.Threading.Tasks.Task AnAuditCountsItsDigitalAnswerCompletedOnlyOnceItsProcessingIsFinished()
        {
            var counts = new System.Collections.Generic.List<int>();
            foreach (var audit in await InsertDigitalAuditsAsync(32100))
            {
                counts.Add(await audit.GetMonitoringCompletedAnalysedCountAsync());
            }

            // With 32100, the newer visit 32102 is finished and counts 1, while the older visit
            // 32101 is pending and counts 0.
            Assert.Equal(new[] { 1, 0 }, counts);
        }

        [Fact]
        public async System.Threading.Tasks.Task AKeyFigureCountsItsDigitalAnswerCompletedOnlyOnceItsProcessingIsFinished()
        {
            var counts = new System.Collections.Generic.List<int>();
            foreach (var audit in await InsertDigitalAuditsAsync(32200))
            {
                // The definition has exactly one row, so each audit has a single key-figure
                // question.
                var facings = (await audit.GetShelfAuditQuestionsAsync()).Single();
                counts.Add(await facings.GetMonitoringCompletedAnalysedCountAsync());
            }

            Assert.Equal(new[] { 1, 0 }, counts);
        }

        [Fact]
        public async System.Threading.Tasks.Task TwoCountsAskedForTogetherBothWaitForTheAnswersToLoad()
        {
            var audit = (await InsertDigitalAuditsAsync(32300)).First();

            // Both calls start before either is awaited, so the second overlaps the first one's
            // load. Both must still report 1.
            var count = audit.GetMonitoringAnalysedCountAsync();
            var secondCount = audit.GetMonitoringAnalysedCountAsync();

            Assert.Equal(new[] { 1, 1 }, await System.Threading.Tasks.Task.WhenAll(count, secondCount));
        }

        [Fact]
        public async System.Threading.Tasks.Task TwoAnswerListsAskedForTogetherAreTheSameFullList()
        {
            foreach (var audit in await InsertDigitalAuditsAsync(32400))
            {
                var answers = audit.GetAnalyzedMonitoringAnswersAsync();
                var secondAnswers = audit.GetAnalyzedMonitoringAnswersAsync();

                // Two overlapping calls must hand back the very same list instance, and each
                // audit's visit holds one answer.
                Assert.Same(await answers, await secondAnswers);
                Assert.Single(await answers);
            }
        }

        [Fact]
        public async System.Threading.Tasks.Task RecentClosedVisitsWithAKeyFigureMonitoringAreShelfAuditsNewestFirst()
        {
            J46DraftAndPermissionTests.AllowAll(_fixture);
            var customer = await J46DraftAndPermissionTests.InsertCustomerAsync(_fixture, 32000, 32000);
            J30MonitoringTests.InsertMonitoring(_fixture, 32001, "J32 Facings");
            J30MonitoringTests.InsertMonitoring(_fixture, 32002, "J32 Text only");
            _fixture.Insert("MonitoringDefRow", ("MTDR_ID", 32001), ("MTD_ID", 32001), ("MTDR_AnsType", 8));
            _fixture.Insert("MonitoringDefRow", ("MTDR_ID", 32002), ("MTD_ID", 32002), ("MTDR_AnsType", 1));
            var day = DateTime.Now.Date.AddHours(9).AddDays(-5);
            InsertClosedVisit(32001, 32001, day);
            InsertClosedVisit(32002, 32001, day.AddDays(1));
            // Visit 32003's only answer belongs to the definition whose single row has answer type
            // 1, not 8. The expected result below leaves it out.
            InsertClosedVisit(32003, 32002, day.AddDays(2));
            // Older than the monitoring days kept on the device.
            InsertClosedVisit(32004, 32001, day.AddDays(-400));

            var audits = (await (await customer.GetShelfAuditPresenterAsync()).GetShelfAuditsAsync()).ToList();

            // Expected are visits 32002 then 32001, newest first. Visit 32003 drops out for its
            // definition, and visit 32004, 400 days back, drops out for its age.
            Assert.Equal(new[] { day.AddDays(1), day }, audits.Select(x => x.Date));
        }
    }
}
