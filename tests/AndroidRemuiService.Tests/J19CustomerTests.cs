using System.Threading.Tasks;
using DalleZo.Core.Implementations.Android.SQLiteDatabase;
using Ixritec.ApplicationLayer.Customers;
using Ixritec.BusinessLayer.Infrastructure.Database.DbWrappers;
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

        [Fact]
        public async Task ContactListHoldsThePersonsOfTheUsersSalesTeam()
        {
            _fixture.Insert("SalesTeam", ("ST_ID", 19010), ("ST_Name", "Team 19010"), ("ST_RealID", "ST19010"));
            _fixture.Insert("User_TabST", ("USR_ID", ApplicationLayerFixture.UserId), ("ST_ID", 19010));
            var before = (await new CustomerContactPresenter().GetCustomerContactsAsync(true)).Count;
            _fixture.Insert("Customer", ("CUS_ID", 19011), ("CUS_INTTYPE", 2), ("CUS_Name", "Zeman"), ("CUS_Name2", "Jan"), ("CUS_Distrib", 0), ("CUS_Flags", 0));
            _fixture.Insert("Customer", ("CUS_ID", 19012), ("CUS_INTTYPE", 2), ("CUS_Name", "Dvorak"), ("CUS_Name2", "Ivo"), ("CUS_Distrib", 0), ("CUS_Flags", 0));
            using (var database = new Database(new SQLiteConnection(_fixture.DatabasePath), ApplicationLayerFixture.Key))
            {
                database.ExecuteNonQuery("insert into CustomerST (CUS_ID, ST_ID) select 19011, ST_ID from User_TabST where USR_ID = " + ApplicationLayerFixture.UserId);
            }
            _fixture.Insert("CustomerST", ("CUS_ID", 19012), ("ST_ID", 19999));

            var list = await new CustomerContactPresenter().GetCustomerContactsAsync(true);

            Assert.Equal(before + 1, list.Count);
            var contact = await list.GetContactAsync(19011);
            Assert.Equal(("Zeman", "Jan"), (contact.Surname, contact.Name));
            Assert.Null(await list.GetContactAsync(19012));
        }
    }
}
