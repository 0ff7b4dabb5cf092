using System.Threading.Tasks;
using Ixritec.ApplicationLayer.Customers;
using Xunit;

namespace AndroidRemuiService.Tests
{
    [Collection(ApplicationLayerCollection.Name)]
    public class J19CustomerTests
    {
        private readonly ApplicationLayerFixture _fixture;

        public J19CustomerTests(ApplicationLayerFixture fixture)
        {
            _fixture = fixture;
        }

        private void InsertCustomer(int id, string name, bool withSalesTeam = true)
        {
            _fixture.Insert("Customer", ("CUS_ID", id), ("CUS_INTTYPE", 1), ("CUS_Name", name), ("CUS_RealID", "J19-" + id), ("CUS_Distrib", 0), ("CUS_Flags", 0));
            if (withSalesTeam)
            {
                _fixture.Insert("CustomerST", ("CUS_ID", id), ("ST_ID", 19000));
            }
        }

        [Fact]
        public async Task CustomerListHoldsOnlyCustomersOfASalesTeam()
        {
            var before = (await new CustomerPresenter().GetAvailableCustomersAsync()).Count;
            InsertCustomer(19001, "J19 Zeta Market");
            InsertCustomer(19002, "J19 Alpha Market");
            InsertCustomer(19003, "J19 No Sales Team", false);

            var list = await new CustomerPresenter().GetAvailableCustomersAsync();

            Assert.Equal(before + 2, list.Count);
            Assert.Equal("J19 Alpha Market", (await list.GetCustomerAsync(19002)).Name);
            Assert.Null(await list.GetCustomerAsync(19003));
        }
    }
}
