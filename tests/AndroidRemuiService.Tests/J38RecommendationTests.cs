/*
 * Checks that a customer's open recommendations are grouped by category and summed, with the
 * biggest category first. The test seeds one customer through
 * J46DraftAndPermissionTests.InsertCustomerAsync, plus a recommendation type and a category. It
 * then adds four recommendations through InsertRecommendation and reads the grouping from the
 * customer's recommendation presenter.
 */
using System.Linq;
using System.Threading.Tasks;
using Xunit;

namespace AndroidRemuiService.Tests
{
    [Collection(ApplicationLayerCollection.Name)]
    public class J38RecommendationTests
    {
        private readonly ApplicationLayerFixture _fixture;

        public J38RecommendationTests(ApplicationLayerFixture fixture)
        {
            _fixture = fixture;
        }

        /// <summary>
        /// Every row points at type, customer and sales team 38001, which the test creates first,
        /// so only status, category and priority differ between rows; the priority flag is stored
        /// as 1 or 0.
        /// </summary>
        private void InsertRecommendation(int id, string name, decimal value, int status, int? categoryId, bool highPriority = false)
        {
            _fixture.Insert("Recommendation", ("REC_ID", id), ("REC_Name", name), ("REC_Value", value), ("REC_Status", status), ("RECC_ID", categoryId),
                ("REC_HighPriority", highPriority ? 1 : 0), ("RECT_ID", 38001), ("CUS_ID", 38001), ("ST_ID", 38001));
        }

        [Fact]
        public async Task OpenRecommendationsAreSummedPerCategoryBiggestFirst()
        {
            var customer = await J46DraftAndPermissionTests.InsertCustomerAsync(_fixture, 38001, 38001);
            _fixture.Insert("RecommendationType", ("RECT_ID", 38001));
            _fixture.Insert("RecommendationCategory", ("RECC_ID", 38001), ("RECC_Name", "J38 Shelf"));
            InsertRecommendation(38001, "J38 Facings", 10m, 1, 38001);
            InsertRecommendation(38002, "J38 Second placement", 20m, 1, 38001, true);
            InsertRecommendation(38003, "J38 Done", 100m, 2, 38001);
            InsertRecommendation(38004, "J38 Price tag", 5m, 1, null);

            var categories = (await customer.RecommendationPresenter.GetAggregatedRecommendationCategoryCollectionAsync()).ToList();

            // Only the status 1 rows are counted: the shelf category sums 10 + 20 = 30, of which
            // the high-priority row gives 20, while the status 2 row of 100 is left out; the
            // uncategorised 5 forms a second group with a null category, ranked after 30.
            Assert.Equal(2, categories.Count);
            Assert.Equal("J38 Shelf", categories[0].Category.Name);
            Assert.Equal(30m, categories[0].AggregatedValue);
            Assert.Equal(20m, categories[0].AggregatedHighPriorityValue);
            Assert.Null(categories[1].Category);
            Assert.Equal(new[] { "J38 Price tag" }, categories[1].Recommendations.Select(x => x.Name));
        }
    }
}
