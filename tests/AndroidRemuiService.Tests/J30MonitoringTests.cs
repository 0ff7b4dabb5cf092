/*
 * Checks how monitoring answers are read back through the application layer, using rows written
 * straight into the fixture database. One test checks which saved answers count as a customer's
 * history and in what order. One checks that printing a saved answer through a template query
 * prints only that answer and its price. One checks that a last answer stored with invariant
 * decimals reads the same under a German culture. Each test uses its own block of ids, such as
 * 30000 to 30201, so rows from other tests in the shared database don't match its queries.
 */
using System.Linq;
using System.Text;
using Ixritec.ApplicationLayer.Infrastructure.Printing;
using Xunit;

namespace AndroidRemuiService.Tests
{
    /// <summary>
    /// xUnit runs every class in this collection one after another and hands each the same fixture
    /// instance, so rows inserted here stay visible to later tests.
    /// </summary>
    [Collection(ApplicationLayerCollection.Name)]
    public class J30MonitoringTests
    {
        private readonly ApplicationLayerFixture _fixture;

        public J30MonitoringTests(ApplicationLayerFixture fixture)
        {
            _fixture = fixture;
        }

        /// <summary>
        /// Inserts an enabled, non-mandatory definition available at visits, with real id "M" plus
        /// the id (30001 gives "M30001") and digital merchandising off. It is internal static so
        /// the shelf audit tests can reuse it with their own fixture.
        /// </summary>
        internal static void InsertMonitoring(ApplicationLayerFixture fixture, int id, string name)
        {
            fixture.Insert("MonitoringDef", ("MTD_ID", id), ("MTD_RealID", "M" + id), ("MTD_Name", name), ("MTD_Enabled", 1), ("MTD_Mandatory", 0), ("MTD_HiddenInList", 0),
                ("MTD_AvailableAt", "Visit"), ("MTD_Flags", 0), ("MTD_DigitalMerchandising", 0), ("MTD_From", "2020-01-01"));
        }

        /// <summary>
        /// The answer belongs to the fixture's user and is marked as answered by the user. A null
        /// activityId leaves APP_ID empty, so the answer is tied to no visit. The date string is
        /// stored exactly as given.
        /// </summary>
        private void InsertAnswer(int id, int monitoringId, int customerId, int? activityId, string date)
        {
            _fixture.Insert("MonitoringAns", ("MTA_ID", id), ("MTD_ID", monitoringId), ("CUS_ID", customerId), ("USR_ID", ApplicationLayerFixture.UserId),
                ("APP_ID", activityId), ("MTA_DateTime", date), ("MTA_AnsweredByUser", 1), ("MTA_Flags", 0));
        }

        [Fact]
        public async System.Threading.Tasks.Task HistoryHoldsTheCustomersAnswersOfClosedVisitsNewestFirst()
        {
            J46DraftAndPermissionTests.AllowAll(_fixture);
            var customer = await J46DraftAndPermissionTests.InsertCustomerAsync(_fixture, 30000, 30000);
            InsertMonitoring(_fixture, 30001, "J30 Shelf check");
            _fixture.Insert("Appointment", ("APP_ID", 30001), ("CUS_ID", 30000), ("USR_ID", ApplicationLayerFixture.UserId), ("APP_Status", 6), ("APP_Start", "2025-01-06 09:00:00"), ("APP_End", "2025-01-06 10:00:00"));
            _fixture.Insert("Appointment", ("APP_ID", 30002), ("CUS_ID", 30000), ("USR_ID", ApplicationLayerFixture.UserId), ("APP_Status", 2), ("APP_Start", "2025-01-07 09:00:00"), ("APP_End", "2025-01-07 10:00:00"));
            // The three answers fall on days 5, 6 and 7: the first has no visit, the second is on
            // appointment 30001 (status 6), and the third is on appointment 30002 (status 2).
            InsertAnswer(30001, 30001, 30000, null, "2026-01-05 10:00:00");
            InsertAnswer(30002, 30001, 30000, 30001, "2026-01-06 10:00:00");
            InsertAnswer(30003, 30001, 30000, 30002, "2026-01-07 10:00:00");

            // Answers without a visit and on the closed visit are history; the open visit's is not.
            var history = (await customer.GetHistoricalMonitoringsAsync()).ToList();

            // Traced through the data, the expected days 6 then 5 are answers 30002 and 30001,
            // newest first, and the day-7 answer is left out. AnsweredDate.Value throws if a
            // history entry has no date.
            Assert.Equal(new[] { 6, 5 }, history.Select(x => x.AnsweredDate.Value.Day));
            Assert.All(history, x => Assert.Equal("J30 Shelf check", x.MonitoringDefinition.Name));
            Assert.All(history, x => Assert.True(x.IsReadOnly));
        }

        [Fact]
        public async System.Threading.Tasks.Task PrintingASavedAnswerPrintsOnlyThatAnswerWithItsPrice()
        {
            J46DraftAndPermissionTests.AllowAll(_fixture);
            var customer = await J46DraftAndPermissionTests.InsertCustomerAsync(_fixture, 30100, 30100);
            InsertMonitoring(_fixture, 30101, "J30 Prices");
            // The one definition row, and the product it is asked for, are what the answer row
            // below refers to.
            _fixture.Insert("MonitoringDefRow", ("MTDR_ID", 30101), ("MTD_ID", 30101), ("MTDR_AnsType", 16), ("MTDR_Name", "Shelf price"));
            _fixture.Insert("Product", ("prd_id", 30101), ("prd_realid", "P30101"), ("prd_name", "J30 Cola"), ("prd_price", 1), ("prd_flags", 0), ("prd_comboproduct", 0), ("PRD_BarcodeDefault", 0));
            // Two answers on days 5 and 6. Only answer 30102 (day 6) gets an answer row, holding
            // the text "12.5".
            InsertAnswer(30101, 30101, 30100, null, "2026-02-05 10:00:00");
            InsertAnswer(30102, 30101, 30100, null, "2026-02-06 10:00:00");
            _fixture.Insert("MonitoringAnsRow", ("MTA_ID", 30102), ("MTDR_ID", 30101), ("PRD_ID", 30101), ("MTAR_Answer", "12.5"));
            // One line per prepared header: its answer id and the printed price of the answer rows.
            J11PrintTemplateTests.InsertTemplate(_fixture, 30101, "Monitoring", "xlsx", J11PrintTemplateTests.CreateTemplate("db.SELECT 'J30 answer ' || \"Monitoring internal id\" || ' price ' || " +
                "coalesce((select group_concat(\"Answer text\") from PrintingMonitoringAnswersView), '-') AS CUS_Name FROM PrintingMonitoringsView"));

            // Picks answer 30102, the day-6 answer.
            var answer = (await customer.GetHistoricalMonitoringsAsync()).Single(x => x.AnsweredDate.Value.Day == 6);
            var template = (await answer.GetAvailablePrintTemplates()).Single(x => x.PrintTemplateInternalId == 30101);
            // Latin1 maps every byte to one character, so the raw PDF bytes become a string
            // without decoding errors and can be searched for the template's text.
            var text = Encoding.Latin1.GetString((await answer.PrintAsync(template, PrintEngineExportType.Pdf)).Data);

            Assert.Contains("(J30 answer 30102 price 12.5)", text);
            // The definition, its row, the product and the template all use 30101 as well. So this
            // assertion also confirms that no line such as "J30 answer 30101 price -" was printed
            // for the other answer.
            Assert.DoesNotContain("30101", text);
        }

        [Fact]
        public async System.Threading.Tasks.Task LastLinearSpaceAnswerReadsTheSameUnderACommaCulture()
        {
            J46DraftAndPermissionTests.AllowAll(_fixture);
            var customer = await J46DraftAndPermissionTests.InsertCustomerAsync(_fixture, 30200, 30200);
            InsertMonitoring(_fixture, 30201, "J30 Linear space");
            // Raw SQL sets the product group and sales team columns, which InsertMonitoring leaves
            // out. The ProdGroup row below puts product 30201 into group 30201.
            JobServer.Execute(_fixture.DatabasePath, ApplicationLayerFixture.Key, "UPDATE MonitoringDef SET GRP_IDPrd = 30201, ST_ID = 30200 WHERE MTD_ID = 30201");
            _fixture.Insert("GroupDefinition", ("GRP_ID", 30201));
            _fixture.Insert("ProdGroup", ("GRP_ID", 30201), ("PRD_ID", 30201));
            _fixture.Insert("MonitoringDefRow", ("MTDR_ID", 30201), ("MTD_ID", 30201), ("MTDR_AnsType", 12), ("MTDR_Name", "Shelf length"));
            _fixture.Insert("Product", ("prd_id", 30201), ("prd_realid", "P30201"), ("prd_name", "J30 Juice"), ("prd_price", 1), ("prd_flags", 0), ("prd_comboproduct", 0), ("PRD_BarcodeDefault", 0));
            // Stored as the question writes it: four decimals, invariant.
            _fixture.Insert("MonitoringLastAnswer", ("MTD_ID", 30201), ("MTDR_ID", 30201), ("USR_ID", ApplicationLayerFixture.UserId), ("CUS_ID", 30200), ("PRD_ID", 30201),
                ("MLA_LastAnswer", "12.5000"), ("MLA_LastAnswerDate", "2026-01-05 10:00:00"));

            var definition = (await customer.GetMonitoringDefinitionsForPreviewAsync()).Single(x => x.Name == "J30 Linear space");
            // A new answer is started from the definition, and product 30201 is fetched from its
            // editable product list.
            var answer = await definition.FillMonitoringAsync();
            var question = (await definition.GetQuestionsAsync()).OfType<Ixritec.ApplicationLayer.Monitorings.Questions.LinearSpaceMonitoringQuestion>().Single();
            var product = await (await answer.GetEditableMonitoringProductListPresenterAsync()).GetProductAsync(30201);
            // The current culture is saved and then restored in finally, so later tests on this
            // thread don't run under de-DE. Under de-DE the '.' is a group separator, so a
            // culture-bound parse of "12.5000" would give 125000 rather than the expected 12.5.
            var culture = System.Globalization.CultureInfo.CurrentCulture;
            System.Globalization.CultureInfo.CurrentCulture = new System.Globalization.CultureInfo("de-DE");
            try
            {
                Assert.Equal(12.5m, await product.GetLastAnswerAsync(question));
            }
            finally
            {
                System.Globalization.CultureInfo.CurrentCulture = culture;
            }
        }
    }
}
