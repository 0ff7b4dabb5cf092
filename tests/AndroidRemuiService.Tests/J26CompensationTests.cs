using System.Linq;
using System.Threading.Tasks;
using Ixritec.ApplicationLayer.Documents.Compensations;
using Xunit;

namespace AndroidRemuiService.Tests
{
    [Collection(ApplicationLayerCollection.Name)]
    public class J26CompensationTests
    {
        private readonly ApplicationLayerFixture _fixture;

        public J26CompensationTests(ApplicationLayerFixture fixture)
        {
            _fixture = fixture;
        }

        private void InsertCompensation(int id, string number, string status, string stornoId = null)
        {
            _fixture.Insert("Order_tab", ("ORD_TID", id), ("ORD_IntType", "Compensation"), ("ORD_CompensationID", number), ("ORD_Status", status),
                ("ORD_StornoID", stornoId), ("CUS_ID", 26000), ("ST_ID", 26000), ("USR_ID", 7), ("ORD_DeliveryDate", "2026-11-02"),
                ("ORD_TotalD", 121.5m), ("ORD_Total", 100m), ("ORD_MarkedForSettlement", 0));
            _fixture.Insert("Order_tabLog", ("ORD_TID", id), ("ORDL_Status", "Created"), ("ORDL_Date", "2026-11-01 10:00:00"));
        }

        [Fact]
        public async Task TheCustomerListsItsFinalCompensationsButNotDrafts()
        {
            var customer = await J46DraftAndPermissionTests.InsertCustomerAsync(_fixture, 26000, 26000);
            InsertCompensation(26001, "C-26001", "Created");
            InsertCompensation(26002, "C-26002", "Storno", "S-26002");
            InsertCompensation(26003, "C-26003", "Draft");
            InsertCompensation(26004, "C-26004", "Storno");

            var compensations = (await customer.GetFinalCompensationAsync()).ToList();

            Assert.Equal(new[] { "C-26001", "C-26002" }, compensations.Select(x => x.CompensationNumber).OrderBy(x => x).ToArray());
            var created = compensations.Single(x => x.CompensationNumber == "C-26001");
            Assert.Equal(CompensationStatus.Created, created.Status);
            Assert.Equal(121.5m, created.TotalValue);
            Assert.Equal(CompensationStatus.Cancelled, compensations.Single(x => x.CompensationNumber == "C-26002").Status);
        }
    }
}
